// Stand-in for Unity's engine (UnityEngine): GameObject, the holder of components in a scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        internal bool _activeSelf = true, _asset;
        internal SceneData _scene;
        /// <summary>
        /// Tag and layer are plain fields here, so any value is kept; Unity throws when a tag that
        /// is not defined is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            _scene = EngineHost._building ?? EngineHost._active;
            EngineHost._objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only an exact name matches here; Unity also accepts a '/'-separated path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) => EngineHost._objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public void SetActive(bool value)
        {
            var was = activeInHierarchy;
            _activeSelf = value;
            EngineHost.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (var r in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                if (!r._type.IsAbstract && !r._type.IsInterface && GetComponent(r._type) == null)
                {
                    AddComponent(r._type);
                }
            }
            if (componentType == typeof(RectTransform))
            {
                return ToRect();
            }
            var c = Attach(EngineHost.Create(componentType));
            EngineHost.Added(new[] { c });
            return c;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = transform; t != null; t = t._parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject._components.OfType<T>());
                }
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g._components.OfType<T>()).ToArray();

        // Calls the method (any visibility, most derived) on every MonoBehaviour of the object.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var m in _components.OfType<MonoBehaviour>().ToList())
            {
                EngineHost.Call(m, methodName, value, true);
            }
        }

        internal IEnumerable<GameObject> Tree() => transform._children.ToList().SelectMany(c => c.gameObject.Tree()).Prepend(this);

        internal Component Attach(Component c)
        {
            c._go = this;
            c._id = ++EngineHost._ids;
            _components.Add(c);
            if (!_asset && c is MonoBehaviour m)
            {
                EngineHost._behaviours.Add(m);
                EngineHost._sorted = false;
            }
            return c;
        }

        // Replaces the Transform by a RectTransform that keeps its place, parent and children.
        internal RectTransform ToRect()
        {
            if (transform is RectTransform r)
            {
                return r;
            }
            var old = transform;
            var rect = new RectTransform
            {
                _go = this, _id = old._id, localPosition = old.localPosition, localRotation = old.localRotation,
                _parent = old._parent, _children = old._children
            };
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = rect;
            }
            rect._children.ForEach(c => c._parent = rect);
            _components[0] = transform = rect;
            old._destroyed = true;
            return rect;
        }
    }
}
