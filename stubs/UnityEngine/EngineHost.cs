// Stand-in for Unity's engine (UnityEngine): the host side, what Unity itself does - scenes, the frame loop, lifecycle, input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static event Action NetworkUpdate;
        internal static event Action Resetting;

        private static readonly Dictionary<string, Action> _builders = new();
        private static readonly List<(SceneData scene, LoadSceneMode mode, AsyncOperation op)> _loads = new();
        private static readonly Dictionary<(Type, string, Type), MethodInfo> _methods = new();
        private static readonly HashSet<Assembly> _inited = new();
        private static readonly HashSet<Type> _everRun = new();
        private static List<Component> _pending;
        internal static readonly List<GameObject> _objects = new();
        internal static readonly List<MonoBehaviour> _behaviours = new();
        internal static readonly List<SceneData> _scenes = new();
        internal static readonly List<Object> _destroys = new();
        internal static readonly List<Coroutine> _routines = new();
        internal static readonly Dictionary<Type, int> _orders = new();
        internal static readonly HashSet<KeyCode> _keys = new();
        internal static readonly Dictionary<KeyCode, int> _keyDown = new(), _keyUp = new();
        internal static readonly Dictionary<string, float> _axes = new();
        internal static readonly SceneData Persistent = new SceneData { _path = "DontDestroyOnLoad" };
        internal static SceneData _active, _building;
        internal static double _time, _accumulated;
        internal static int _frame, _fixedCount;
        internal static long _ids;
        internal static bool _inFrame, _inFixed, _sorted;

        public static void RegisterScene(string path, Action build) => _builders[path] = build;

        public static void Frame(float deltaTime = 0.02f)
        {
            _frame++;
            _inFrame = true;
            _time += deltaTime;
            try
            {
                NetworkUpdate?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            // Fixed steps catch up without limit: with a fixedDeltaTime of 0.02, a single
            // Frame(1f) runs 50 FixedUpdates in a row, while Unity caps the catch-up at
            // Time.maximumDeltaTime.
            for (_accumulated += deltaTime; _accumulated >= Time.fixedDeltaTime - 1e-5; _accumulated -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                _inFixed = true;
                _fixedCount++;
                RunStarts();
                Run("FixedUpdate");
                foreach (var body in _objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Rigidbody>()).Where(b => b.useGravity).ToList())
                {
                    // Gravity here is always 9.81 downward, added straight to the velocity, rather
                    // than read from Physics.gravity as in Unity.
                    body.velocity += new Vector3(0, -9.81f, 0) * Time.fixedDeltaTime;
                }
                Physics.Simulate(Time.fixedDeltaTime);
                _inFixed = false;
                Resume(true);
            }
            Time.deltaTime = deltaTime;
            RunStarts();
            Run("Update");
            Resume(false);
            while (_destroys.Count > 0 || _loads.Count > 0)
            {
                var destroys = _destroys.ToList();
                _destroys.Clear();
                destroys.ForEach(DestroyNow);
                if (_loads.Count > 0)
                {
                    var load = _loads[0];
                    _loads.RemoveAt(0);
                    Load(load.scene, load.mode, load.op);
                }
            }
            _inFrame = false;
        }

        public static void RunFor(float seconds, float deltaTime = 0.02f)
        {
            for (var i = (int)Math.Ceiling(seconds / deltaTime - 1e-4); i > 0; i--)
            {
                Frame(deltaTime);
            }
        }

        // Sleeps a moment between frames so that socket threads progress.
        public static bool RunUntil(Func<bool> condition, float realSecondsLimit = 10f, float deltaTime = 0.02f)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > realSecondsLimit)
                {
                    return false;
                }
                Frame(deltaTime);
                Thread.Sleep(1);
            }
            return true;
        }

        // Sets a public or private (also inherited) field, as the scene loader does.
        public static void SetField(object target, string name, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    var convert = value is IConvertible && !f.FieldType.IsInstanceOfType(value) && f.FieldType.IsPrimitive;
                    f.SetValue(target, convert ? Convert.ChangeType(value, f.FieldType) : value);
                    return;
                }
            }
            throw new ArgumentException($"{target.GetType().Name} has no field {name}.");
        }

        // The object and its hierarchy become a prefab: in no scene, never running, copied by Instantiate.
        public static void MarkAsset(GameObject go)
        {
            foreach (var g in go.Tree())
            {
                g._asset = true;
                g._scene = null;
                _objects.Remove(g);
                g._components.ForEach(c => _behaviours.Remove(c as MonoBehaviour));
            }
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held ? _keys.Add(key) : _keys.Remove(key))
            {
                (held ? _keyDown : _keyUp)[key] = _frame + (_inFrame ? 0 : 1);
            }
        }

        public static void SetAxis(string name, float value) => _axes[name] = value;

        // Destroys every object (OnDisable and OnDestroy run) and forgets all but the scene builders.
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var g in _objects.Where(g => g.transform._parent == null).ToList())
            {
                DestroyNow(g);
            }
            _objects.Clear();
            _behaviours.Clear();
            _scenes.Clear();
            _loads.Clear();
            _destroys.Clear();
            _routines.Clear();
            Physics.Reset();
            _keys.Clear();
            _keyDown.Clear();
            _keyUp.Clear();
            _axes.Clear();
            _inited.Clear();
            _orders.Clear();
            _active = _building = null;
            _time = _accumulated = 0;
            _frame = _fixedCount = 0;
            Time.deltaTime = 0;
        }

        internal static AsyncOperation RequestLoad(string path, LoadSceneMode mode)
        {
            if (path == null || !_builders.ContainsKey(path))
            {
                Debug.LogError($"Scene '{path}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var load = (new SceneData { _path = path }, mode, new AsyncOperation());
            _scenes.Add(load.Item1);
            _loads.Add(load);
            return load.Item3;
        }

        // A single load first destroys the objects of the scenes loaded before it, but for DontDestroyOnLoad ones.
        private static void Load(SceneData scene, LoadSceneMode mode, AsyncOperation op)
        {
            if (_scenes.Contains(scene))
            {
                if (mode == LoadSceneMode.Single)
                {
                    var old = _scenes.TakeWhile(s => s != scene).ToList();
                    _scenes.RemoveAll(old.Contains);
                    var doomed = _objects.Where(g => g.transform._parent == null && (g._scene == null || old.Contains(g._scene))).ToList();
                    doomed.ForEach(DestroyNow);
                    _active = scene;
                }
                _building = scene;
                _pending = new();
                try
                {
                    _builders[scene._path]();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                _building = null;
                _active ??= scene;
                Activate(_pending);
            }
            op.isDone = true;
        }

        internal static Component Create(Type type)
        {
            InitAssembly(type.Assembly);
            return (Component)Activator.CreateInstance(type, true);
        }

        // Runs the [InitializeOnLoad] static constructors of an assembly once (again after a Reset).
        internal static void InitAssembly(Assembly assembly)
        {
            if (!_inited.Add(assembly))
            {
                return;
            }
            foreach (var t in Types(assembly).Where(t => t.IsDefined(typeof(UnityEditor.InitializeOnLoadAttribute), false)))
            {
                try
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    if (!_everRun.Add(t) && t.TypeInitializer != null)
                    {
                        // The runtime runs a static constructor once; after a Reset it is called again directly.
                        var rerun = new DynamicMethod("", null, null, t, true);
                        var il = rerun.GetILGenerator();
                        il.Emit(OpCodes.Call, t.TypeInitializer);
                        il.Emit(OpCodes.Ret);
                        rerun.Invoke(null, null);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.InnerException ?? e);
                }
            }
        }

        internal static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // New components: held back while a scene builds, else woken at once.
        internal static void Added(IEnumerable<Component> components)
        {
            if (_building != null)
            {
                _pending.AddRange(components);
            }
            else
            {
                Activate(components);
            }
        }

        // Awake (once) then OnEnable, component after component in execution order.
        internal static void Activate(IEnumerable<Component> components)
        {
            foreach (var c in components.OrderBy(Order).ThenBy(c => c._id).ToList())
            {
                if (c._destroyed || c._go._asset || !c._go.activeInHierarchy)
                {
                    continue;
                }
                if (!c._awoken)
                {
                    c._awoken = true;
                    Call(c, "Awake");
                }
                if (c is Behaviour b && b._enabled && !b._enabledCalled && !b._destroyed && b._go.activeInHierarchy)
                {
                    b._enabledCalled = true;
                    Call(b, "OnEnable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b._enabled && _building == null)
            {
                Activate(new[] { b });
            }
            else if (!b._enabled)
            {
                Disable(b);
            }
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (was == g.activeInHierarchy || _building != null || g._asset)
            {
                return;
            }
            var components = g.Tree().SelectMany(x => x._components).ToList();
            if (was)
            {
                components.ForEach(Disable);
                components.ForEach(Stop);
            }
            else
            {
                Activate(components);
            }
        }

        private static void Disable(Component c)
        {
            if (c is Behaviour b && b._enabledCalled)
            {
                b._enabledCalled = false;
                Call(b, "OnDisable");
            }
        }

        private static void Stop(Component c) => _routines.ForEach(r => r._done |= r._owner == (object)c);

        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform is silently ignored here, whereas Unity logs an error and
            // destroys nothing.
            if (!Object.Alive(o) || o is Transform)
            {
                return;
            }
            var root = o as GameObject;
            var objects = root?.Tree().ToList() ?? new List<GameObject>();
            var components = o is Component one ? new List<Component> { one } : objects.SelectMany(x => x._components).ToList();
            components.ForEach(Disable);
            foreach (var c in components.Where(c => c._awoken))
            {
                Call(c, "OnDestroy");
            }
            foreach (var c in components)
            {
                c._destroyed = true;
                _behaviours.Remove(c as MonoBehaviour);
                Stop(c);
                if (o is Component)
                {
                    c._go._components.Remove(c);
                }
            }
            foreach (var x in objects)
            {
                x._destroyed = true;
                _objects.Remove(x);
            }
            root?.transform._parent?._children.Remove(root.transform);
            o._destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner._go.activeInHierarchy || owner._destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            _routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        private static void Resume(bool fixedStep)
        {
            foreach (var r in _routines.ToList().Where(r => !r._done && r.Ready(fixedStep)))
            {
                r.Step();
            }
            _routines.RemoveAll(r => r._done);
        }

        private static List<MonoBehaviour> Sorted()
        {
            if (!_sorted)
            {
                _behaviours.Sort((a, b) => Order(a) != Order(b) ? Order(a).CompareTo(Order(b)) : a._id.CompareTo(b._id));
                _sorted = true;
            }
            return _behaviours.ToList();
        }

        private static int Order(Component c) => _orders.TryGetValue(c.GetType(), out var order) ? order : 0;

        // Start runs once, before the component's first Update; a Start returning IEnumerator runs as a coroutine.
        private static void RunStarts()
        {
            foreach (var b in Sorted().Where(b => !b._started && b.isActiveAndEnabled))
            {
                b._started = true;
                if (Call(b, "Start") is IEnumerator routine)
                {
                    StartCoroutine(b, routine);
                }
            }
        }

        private static void Run(string method)
        {
            foreach (var b in Sorted())
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    Call(b, method);
                }
            }
        }

        // Calls the most derived method of that name (any visibility); an exception is logged as an error.
        internal static object Call(object target, string name, object arg = null, bool withArg = false)
        {
            var type = target.GetType();
            var argType = withArg ? arg?.GetType() ?? typeof(object) : null;
            if (!_methods.TryGetValue((type, name, argType), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethod && m.GetParameters() is var p
                            && (p.Length == 0 || argType != null && p.Length == 1 && p[0].ParameterType.IsAssignableFrom(argType)));
                }
                _methods[(type, name, argType)] = method;
            }
            try
            {
                return method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }
    }
}
