// Stand-in for Unity's engine (UnityEngine): Object (null once destroyed), Instantiate's deep copy, ScriptableObject, assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal string _name;
        internal bool _destroyed;

        public string name
        {
            get => (this is Component c ? c.gameObject : this)._name;
            set => (this is Component c ? c.gameObject : this)._name = value;
        }

        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Reference equality only; Unity's Equals uses the same destroyed-counts-as-null
        /// comparison as ==, so a destroyed object equals null there but not here.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";
        internal static bool Alive(Object o) => (object)o != null && !o._destroyed;

        /// <summary>
        /// A null original ends in a NullReferenceException here, where Unity throws an
        /// ArgumentException saying the object to instantiate is null.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, g =>
            {
                g.transform.position = position;
                g.transform.rotation = rotation;
            });

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (Alive(obj) && !EngineHost._destroys.Contains(obj))
            {
                EngineHost._destroys.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = (target as Component)?.gameObject ?? target as GameObject;
            while (g?.transform._parent != null)
            {
                g = g.transform._parent.gameObject;
            }
            foreach (var x in g?.Tree() ?? Enumerable.Empty<GameObject>())
            {
                x._scene = EngineHost.Persistent;
            }
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            EngineHost._objects.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g._components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

        private static T Clone<T>(T original, Action<GameObject> place) where T : Object
        {
            if (!(original is GameObject) && !(original is Component))
            {
                // A shallow copy that also takes non-serialized fields, so lists, arrays and
                // nested objects are shared with the original here, while Unity's Instantiate
                // builds the copy from the asset's serialized fields.
                var copy = (T)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var src = original as GameObject ?? (original as Component).gameObject;
            var root = Copy(src, map, null);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            place?.Invoke(root);
            EngineHost.Added(map.Values.OfType<Component>().ToList());
            return (T)map[original];
        }

        private static GameObject Copy(GameObject src, Dictionary<Object, Object> map, Transform parent)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, _activeSelf = src._activeSelf };
            map[src] = g;
            foreach (var c in src._components)
            {
                map[c] = c is RectTransform ? g.ToRect() : c is Transform ? g.transform : g.Attach(EngineHost.Create(c.GetType()));
            }
            if (parent != null)
            {
                g.transform._parent = parent;
                parent._children.Add(g.transform);
            }
            foreach (var child in src.transform._children.ToList())
            {
                Copy(child.gameObject, map, g.transform);
            }
            return g;
        }

        // Public and [SerializeField] fields, as Unity serializes them; references into the copied
        // hierarchy are pointed at the copies.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null; t = t.BaseType)
            {
                foreach (var f in Fields(t))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
            if (from is Behaviour b)
            {
                ((Behaviour)to)._enabled = b._enabled;
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var n) ? n : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++)
                    {
                        array.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                    return array;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l)
                    {
                        list.Add(CopyValue(x, map));
                    }
                    return list;
            }
            if (!Custom(v.GetType()))
            {
                return v;
            }
            var copy = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, map);
            return copy;
        }

        private static readonly Dictionary<Type, FieldInfo[]> _fields = new();

        private static FieldInfo[] Fields(Type t) => _fields.TryGetValue(t, out var f) ? f : _fields[t] =
            t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => (x.IsPublic || x.IsDefined(typeof(SerializeField))) && !x.IsInitOnly
                    && !x.IsDefined(typeof(NonSerializedAttribute)) && Serializable(x.FieldType)).ToArray();

        private static bool Serializable(Type t) => t.IsArray ? Serializable(t.GetElementType())
            : t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
            : t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType && t.Namespace == "UnityEngine" || Custom(t);

        // A [Serializable] class or struct of the game or the engine (not the BCL's, not a delegate).
        private static bool Custom(Type t) => t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            EngineHost.InitAssembly(typeof(T).Assembly);
            var o = (T)Activator.CreateInstance(typeof(T), true);
            EngineHost.Call(o, "Awake");
            EngineHost.Call(o, "OnEnable");
            return o;
        }
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Sprite : Object
    {
    }
}
