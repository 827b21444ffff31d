// Stand-in for Unity's engine (UnityEditor, the Editor's part): scripts, their execution order and [InitializeOnLoad].
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    // The stand-in runs the static constructors once per assembly, before its first script runs.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute
    {
    }

    public class MonoScript : UnityEngine.Object
    {
        private static readonly Dictionary<Type, MonoScript> _scripts = new();
        private Type _class;

        public Type GetClass() => _class;

        internal static MonoScript For(Type type) =>
            _scripts.TryGetValue(type, out var s) ? s : _scripts[type] = new MonoScript { _class = type, name = type.Name };
    }

    public static class MonoImporter
    {
        // One per concrete MonoBehaviour or ScriptableObject of the loaded game assemblies.
        public static MonoScript[] GetAllRuntimeMonoScripts() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a != typeof(MonoBehaviour).Assembly && a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine"))
            .SelectMany(EngineHost.Types)
            .Where(t => !t.IsAbstract && !t.ContainsGenericParameters
                && (typeof(MonoBehaviour).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t)))
            .Select(MonoScript.For).ToArray();

        public static int GetExecutionOrder(MonoScript script) => EngineHost._orders.TryGetValue(script.GetClass(), out var order) ? order : 0;

        public static void SetExecutionOrder(MonoScript script, int order)
        {
            EngineHost._orders[script.GetClass()] = order;
            EngineHost._sorted = false;
        }
    }
}
