// Stand-in for Unity's UnityEngine core types: only the members the plug-in and the other stand-ins call.
using System;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class MonoBehaviour : Object { }

    public class Texture : Object { }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, writable 1920x1080 fields, unlike Unity, whose Screen.width and height are
        /// read-only and report the real screen.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, F9 = 290 }

    public static class Input
    {
        /// <summary>
        /// Reports a key only when it equals Engine.Key, unlike Unity, which reads the real
        /// keyboard; KeyCode.None never counts.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == Engine.Key;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Animator
    {
        // FNV-1a over the name, so a name gives the same hash in every run.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
    }
}
