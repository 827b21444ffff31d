// Stand-in for Unity's engine (UnityEngine): Component, Behaviour, MonoBehaviour, Transform, RectTransform and renderers.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _go;
        internal long _id;
        internal bool _awoken;

        public GameObject gameObject => _go;
        public Transform transform => _go.transform;

        public string tag
        {
            get => _go.tag;
            set => _go.tag = value;
        }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _go.GetComponentsInParent<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true, _enabledCalled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    EngineHost.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled => _enabledCalled && !_destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal Transform _parent;
        internal List<Transform> _children = new();

        public Vector3 position
        {
            // Combines only the parent's position and rotation, because this stub has no scale,
            // while Unity also applies the parents' scale.
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        // The object moves into the parent's scene; activation changes run their callbacks.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var (pos, rot, was) = (position, rotation, gameObject.activeInHierarchy);
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            foreach (var g in p == null ? Enumerable.Empty<GameObject>() : gameObject.Tree())
            {
                g._scene = p.gameObject._scene;
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            EngineHost.ActiveChanged(gameObject, was);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// Centres the rect on sizeDelta. Unity computes rect from anchors, pivot and sizeDelta, so
        /// the two agree only when the anchors are together and the pivot is centred.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// A plain field here, whereas Unity's material getter gives the renderer its own copy.
        /// </summary>
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }
}
