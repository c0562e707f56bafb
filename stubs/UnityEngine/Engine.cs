// Stand-in for the Unity engine's player loop: it holds the components, runs one frame at a time
// (Update, OnGUI with the frame's input event, OnGUI with Repaint, LateUpdate) and gives back what
// the Repaint pass drew, as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Components = new List<MonoBehaviour>();
        // Trimmed labels of the enabled buttons and toggles on the last screen, which a click aims at.
        private static List<string> _shown = new List<string>();
        private static List<string> _drawing, _row;
        private static StringBuilder _screen;
        private static string _click;
        private static int _nth, _hits;
        private static bool _exact;

        internal static KeyCode Key;
        internal static string Typed;

        public static MonoBehaviour AddComponent(Type type)
        {
            var component = (MonoBehaviour)Activator.CreateInstance(type);
            Components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public static string Frame(KeyCode key = KeyCode.None, string click = null, int nth = 1, string typed = null)
        {
            Key = key;
            Typed = typed;
            _click = click;
            _nth = nth;
            _hits = 0;
            _exact = click != null && _shown.Count(l => l == click) >= nth;
            foreach (var c in Components.ToArray()) Call(c, "Update");

            // Unlike Unity, which sends a Layout event before every other event, each frame here
            // has one input pass (Layout only when there is no key, text or click) and then a
            // Repaint with no Layout before it.
            var type = key != KeyCode.None || typed != null ? EventType.KeyDown
                     : click != null ? EventType.MouseUp : EventType.Layout;
            Pass(new Event { type = type, keyCode = key });
            Typed = null;
            _screen = new StringBuilder();
            _drawing = new List<string>();
            Pass(new Event { type = EventType.Repaint });
            string screen = _screen.ToString();
            _shown = _drawing;
            _screen = null;

            foreach (var c in Components.ToArray()) Call(c, "LateUpdate");
            Key = KeyCode.None;
            return screen;
        }

        public static void Quit()
        {
            foreach (var c in Components.ToArray()) Call(c, "OnDestroy");
            Components.Clear();
            _shown.Clear();
        }

        private static void Pass(Event e)
        {
            Event.current = e;
            foreach (var c in Components.ToArray())
            {
                GUI.enabled = true;
                Call(c, "OnGUI");
                EndRow();
            }
        }

        private static void Call(MonoBehaviour component, string message)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // As in Unity, an exception is logged and the frame goes on.
            try { method?.Invoke(component, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        internal static void Draw(string part)
        {
            if (_screen == null) return;
            if (_row != null) _row.Add(part);
            else _screen.AppendLine(part);
        }

        internal static void BeginRow() { if (_screen != null) _row = new List<string>(); }

        internal static void EndRow()
        {
            if (_row == null) return;
            string line = string.Join("  ", _row);
            _row = null;
            Draw(line);
        }

        internal static bool Hit(string label)
        {
            if (!GUI.enabled) return false;
            string trimmed = label.Trim();
            if (_screen != null) { _drawing.Add(trimmed); return false; }
            if (Event.current.type != EventType.MouseUp) return false;
            if (!(_exact ? trimmed == _click : trimmed.StartsWith(_click, StringComparison.Ordinal))) return false;
            if (++_hits != _nth) return false;
            Event.current.Use();
            return true;
        }
    }
}
