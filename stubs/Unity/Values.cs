// Stand-in for the Unity engine, written from what this game calls; it is not Unity's code.
// Log, maths, random numbers, plain value types, the application and the marker attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        internal static readonly List<string> Lines = new List<string>();

        public static void Log(object message) => Write(Convert.ToString(message));
        /// <summary>
        /// Warnings and errors go to the same list and console with a text prefix, whereas Unity
        /// logs them at their own levels without adding such words.
        /// </summary>
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);

        private static void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        /// <summary>Halves round to the even number, as in Unity.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        internal static void Seed(int seed) => _random = new System.Random(seed);

        /// <summary>The top is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : _random.Next(minInclusive, maxExclusive);
        }

        /// <summary>
        /// NextDouble never gives 1, whereas Unity's Random.value can return 1.0 because its range
        /// is inclusive.
        /// </summary>
        public static float value => (float)_random.NextDouble();
    }

    public static class Application
    {
        internal static bool QuitRequested;

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return Engine.Scenes.Exists(s => s.Name == levelName);
        }

        public static void Quit() => QuitRequested = true;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
    }

    /// <summary>
    /// Empty here, whereas Unity's Vector2 carries x and y.
    /// </summary>
    public struct Vector2
    {
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class RectOffset
    {
        /// <summary>
        /// The four values are dropped, whereas Unity's RectOffset keeps them as left, right, top
        /// and bottom.
        /// </summary>
        public RectOffset(int left, int right, int top, int bottom)
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
    }

    // Attributes: they only mark, but for RequireComponent, DefaultExecutionOrder and
    // ContextMenu, which the engine and the host read.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// This stub takes only one type, whereas Unity's RequireComponent also accepts two or
        /// three, kept in m_Type1 and m_Type2.
        /// </summary>
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) => this.order = order;

        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName) => menuItem = itemName;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
    }
}
