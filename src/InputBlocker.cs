using System;
using System.Reflection;
using UnityEngine;

namespace SkinSearch
{
    /// <summary>
    /// Turns the game's own input layer off while the search box's typed into, so a quick <c>WASD</c>
    /// in there can't move the player, pause the game, or land on one of BoE's own shortcuts. The game's
    /// mouse and keyboard controllers each have an enabled flag, and flipping those through reflection
    /// is all it takes, so no patch is needed.
    /// </summary>
    internal static class InputBlocker
    {
        /// <summary>
        /// Every member on a type, instance or static, whatever its level of protection, since the
        /// fields and properties here aren't all public.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static
                                       | BindingFlags.Public | BindingFlags.NonPublic;

        private static bool _blocked;
        private static bool _reported;      // the first attempt is explained, later ones aren't
        private static bool _setFailed;     // only complained about once
        /// <summary>
        /// Default true, so a Release after a Block that couldn't read the controllers switches
        /// both on.
        /// </summary>
        private static bool _prevMouse = true;
        private static bool _prevKeyboard = true;

        public static bool Blocked => _blocked;

        /// <summary>
        /// Turns the game's mouse and keyboard off, remembering what they were so it can be put back
        /// as it was rather than switched on again outright.
        /// </summary>
        public static void Block()
        {
            if (_blocked) return;
            var controllers = Controllers(log: !_reported);
            // Set even when the lookup failed, so only the first Block logs the path.
            _reported = true;
            if (controllers != null)
            {
                // A missing controller or a non-bool enabled reads as on. If the controllers can't
                // be reached, the values from the previous Block are kept.
                _prevMouse    = GetEnabled(controllers, "Mouse")    ?? true;
                _prevKeyboard = GetEnabled(controllers, "Keyboard") ?? true;
            }
            _blocked = true;
            // Runs at once so input is off in this frame rather than the next.
            Tick();
        }

        /// <summary>Puts the game's input back the way it was when <see cref="Block"/> was called.</summary>
        public static void Release()
        {
            if (!_blocked) return;
            // Cleared before the lookup, so Tick stops even when the controllers can't be reached
            // and nothing gets restored.
            _blocked = false;
            var controllers = Controllers();
            if (controllers == null) return;
            SetEnabled(controllers, "Mouse", _prevMouse);
            SetEnabled(controllers, "Keyboard", _prevKeyboard);
        }

        /// <summary>
        /// Called every frame while blocked, since the game switches its input back on when you go from
        /// one menu to another. This keeps the input off, and the cursor free, for as long as it's blocked.
        /// </summary>
        public static void Tick()
        {
            if (!_blocked) return;
            var controllers = Controllers();
            // The cursor below is still freed when the controllers weren't found.
            if (controllers != null)
            {
                SetEnabled(controllers, "Mouse", false);
                SetEnabled(controllers, "Keyboard", false);
            }
            // The cursor's usually locked and hidden in a stage, which wouldn't let you reach the
            // search box or the row of results.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Walks from the game's core down to the Rewired player's controllers.
        /// </summary>
        private static object Controllers(bool log = false)
        {
            try
            {
                // Both spellings of the game's input member are tried.
                var core     = Reptile.Core.Instance;
                // Get passes null straight through, so a missing link leaves the rest null instead
                // of throwing; the catch covers exceptions from the members read.
                var gameInput = Get(core, "GameInput") ?? Get(core, "gameInput");
                var handler  = Get(gameInput, "rewiredMappingHandler");
                var player   = RewiredPlayer(handler);
                var controllers = Get(player, "controllers");
                if (log)
                    Debug.Log($"[InputBlocker] core={Name(core)} gameInput={Name(gameInput)} handler={Name(handler)} " +
                              $"player={Name(player)} controllers={Name(controllers)} " +
                              $"mouse={Name(Get(controllers, "Mouse"))} keyboard={Name(Get(controllers, "Keyboard"))}");
                return controllers;
            }
            catch (Exception ex)
            {
                if (log) Debug.LogWarning($"[InputBlocker] Couldn't reach the game's input: {ex}");
                return null;
            }
        }

        private static object RewiredPlayer(object handler)
        {
            if (handler != null)
            {
                var type = handler.GetType();

                // First any GetRewiredPlayer method on the handler.
                foreach (var m in type.GetMethods(Any))
                {
                    if (m.Name != "GetRewiredPlayer") continue;
                    var ps = m.GetParameters();
                    object result = null;
                    // Only the no-argument and single-int overloads are tried, the latter with
                    // player 0; other signatures are passed over.
                    if (ps.Length == 0) result = m.Invoke(handler, null);
                    else if (ps.Length == 1 && ps[0].ParameterType == typeof(int)) result = m.Invoke(handler, new object[] { 0 });
                    if (result != null) return result;
                }

                // And failing that, whichever of the fields or properties on it is the player itself.
                for (var t = type; t != null; t = t.BaseType)
                {
                    foreach (var f in t.GetFields(Any | BindingFlags.DeclaredOnly))
                    {
                        // Matched by full name, so this file needs no compile-time reference to
                        // Rewired.
                        if (f.FieldType.FullName != "Rewired.Player") continue;
                        var value = f.GetValue(f.IsStatic ? null : handler);
                        if (value != null) return value;
                    }
                    foreach (var p in t.GetProperties(Any | BindingFlags.DeclaredOnly))
                    {
                        if (p.PropertyType.FullName != "Rewired.Player" || p.GetIndexParameters().Length != 0) continue;
                        var value = p.GetValue(handler, null);
                        if (value != null) return value;
                    }
                }
            }

            // And failing all of that, the library's own singleton.
            var reInput = FindType("Rewired.ReInput");
            var players = reInput?.GetProperty("players", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
            var getPlayer = players?.GetType().GetMethod("GetPlayer", new[] { typeof(int) });
            // Player 0, the same one the int overload above is asked for.
            return getPlayer?.Invoke(players, new object[] { 0 });
        }

        private static Type FindType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Passing false makes a miss return null instead of throwing; the first assembly
                // holding the type wins.
                var t = assembly.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }

        private static string Name(object o) => o == null ? "MISSING" : o.GetType().Name;

        private static bool? GetEnabled(object controllers, string which)
        {
            var o = Get(controllers, which);
            return o != null ? Get(o, "enabled") as bool? : (bool?)null;
        }

        private static void SetEnabled(object controllers, string which, bool value)
        {
            try
            {
                var o = Get(controllers, which);
                if (o == null) return;
                var p = FindProperty(o.GetType(), "enabled");
                // A writable property wins; otherwise a field of that name is written, if there is
                // one.
                if (p != null && p.CanWrite) { p.SetValue(o, value, null); return; }
                FindField(o.GetType(), "enabled")?.SetValue(o, value);
            }
            catch (Exception ex)
            {
                // _setFailed is never cleared, so only the first failure ever gets logged.
                if (!_setFailed) Debug.LogWarning($"[InputBlocker] Couldn't switch {which} input: {ex}");
                _setFailed = true;
            }
        }

        private static object Get(object obj, string name)
        {
            if (obj == null) return null;
            var t = obj.GetType();
            var p = FindProperty(t, name);
            // A property takes precedence over a field of the same name.
            if (p != null) return p.GetValue(obj, null);
            return FindField(t, name)?.GetValue(obj);
        }

        private static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
                foreach (var p in t.GetProperties(Any | BindingFlags.DeclaredOnly))
                    if (p.Name == name && p.GetIndexParameters().Length == 0) return p;
            return null;
        }

        private static FieldInfo FindField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }
    }
}
