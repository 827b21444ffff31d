// Stand-in for Unity's engine (UnityEngine): Debug, Time, Input, Application, LayerMask and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        private static void Write(string level, object message) => Console.Out.WriteLine($"[{level}] {message}");
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)EngineHost._time;
        /// <summary>
        /// Fixed at 0.02 with no setter, while in Unity 0.02 is only the default and the value can
        /// be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }
    }

    // Values come from EngineHost.SetKey and SetAxis.
    public static class Input
    {
        /// <summary>
        /// Returns the set value with no smoothing, and 0 for an unknown name. Unity smooths
        /// keyboard axes and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => EngineHost._axes.TryGetValue(axisName, out var v) ? v : 0;
        public static bool GetKey(KeyCode key) => EngineHost._keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineHost._keyDown.TryGetValue(key, out var f) && f == EngineHost._frame;
        public static bool GetKeyUp(KeyCode key) => EngineHost._keyUp.TryGetValue(key, out var f) && f == EngineHost._frame;
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public struct LayerMask
    {
        private static Dictionary<string, int> _layers;

        // Unity's built-in layers and the project's user layers from layers.txt ("8 Pickupable").
        public static int NameToLayer(string layerName)
        {
            if (_layers == null)
            {
                var layers = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
                var file = Path.Combine(AppContext.BaseDirectory, "layers.txt");
                foreach (var line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                {
                    var parts = line.Trim().Split(' ', 2);
                    if (parts.Length == 2 && int.TryParse(parts[0], out var index))
                    {
                        layers[parts[1].Trim()] = index;
                    }
                }
                _layers = layers;
            }
            return _layers.TryGetValue(layerName, out var layer) ? layer : -1;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type _type;

        public RequireComponent(Type requiredComponent) => _type = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>
    /// Takes no menuName, fileName or order, which Unity's attribute has.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;

        public string oldName { get; }
    }
}
