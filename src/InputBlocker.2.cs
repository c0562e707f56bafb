using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Reptile;
using UnityEngine;

namespace SkinSearch
{
    /// <summary>
    /// Keeps the game from reading the mouse and keyboard while the menu is up, so clicking a
    /// row or an emote can't also press something in the game.
    ///
    /// The game reads the Rewired controllers; switching the mouse and keyboard groups off blocks
    /// them and leaves the rest of the game responsive.
    ///
    /// Without Rewired present it quietly does nothing, but it logs what it found the first time.
    /// </summary>
    internal static class InputBlocker
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static
                                         | BindingFlags.Public | BindingFlags.NonPublic;

        private static bool _blocked;
        /// <summary>
        /// Default to enabled, so Release turns both groups back on if their state could never be
        /// read.
        /// </summary>
        private static bool _prevMouse = true, _prevKeyboard = true;
        /// <summary>
        /// _reported limits the diagnostic log to the first Block. _setFailed limits the write
        /// warning to one.
        /// </summary>
        private static bool _reported, _setFailed;

        public static bool Blocked => _blocked;

        public static void Block()
        {
            // Guard against a second Block, which would record the already-disabled state as the
            // one to restore.
            if (_blocked) return;

            // Same path Reptile's GameInput uses to find the Rewired player.
            object controllers = Controllers(!_reported);
            _reported = true;

            if (controllers != null)
            {
                // An unreadable state (null) counts as enabled.
                _prevMouse = GetEnabled(controllers, "Mouse") ?? true;
                _prevKeyboard = GetEnabled(controllers, "Keyboard") ?? true;
            }
            // Must be set before Tick, which does nothing unless blocked.
            _blocked = true;
            Tick();
        }

        public static void Release()
        {
            if (!_blocked) return;
            // Cleared before the lookup, so the block ends even when the controllers can't be
            // reached and nothing is restored.
            _blocked = false;

            object controllers = Controllers();
            if (controllers == null) return;
            SetEnabled(controllers, "Mouse", _prevMouse);
            SetEnabled(controllers, "Keyboard", _prevKeyboard);
        }

        /// <summary>
        /// Re-asserted every frame, not just at open, so the controllers stay off even if something
        /// switches them back on. Cheap: two property writes, gated behind the block being active.
        /// </summary>
        public static void Tick()
        {
            if (!_blocked) return;
            object controllers = Controllers();
            if (controllers != null)
            {
                SetEnabled(controllers, "Mouse", false);
                SetEnabled(controllers, "Keyboard", false);
            }
            // The cursor is forced visible and unlocked every frame while blocked. Release does
            // not change it back.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Reaches the game's mouse/keyboard controllers the way Reptile's own GameInput does:
        ///
        ///   Core.Instance.GameInput.rewiredMappingHandler.rewiredPlayer.controllers
        /// </summary>
        private static object Controllers(bool log = false)
        {
            // Any exception anywhere in the chain yields null, which callers treat as "no
            // Rewired".
            try
            {
                object core = Core.Instance;
                // Both capitalisations are tried. Get returns null for a null parent, so a broken
                // link falls through to the next steps.
                object gameInput = Get(core, "GameInput") ?? Get(core, "gameInput");
                object handler = Get(gameInput, "rewiredMappingHandler");
                object player = RewiredPlayer(handler);
                object controllers = Get(player, "controllers");
                if (log)
                {
                    Debug.Log("[InputBlocker] core=" + Name(core)
                        + " gameInput=" + Name(gameInput)
                        + " handler=" + Name(handler)
                        + " player=" + Name(player)
                        + " controllers=" + Name(controllers)
                        + " mouse=" + Name(Get(controllers, "Mouse"))
                        + " keyboard=" + Name(Get(controllers, "Keyboard")));
                }
                return controllers;
            }
            catch (Exception ex)
            {
                if (log) Debug.LogWarning("[InputBlocker] Couldn't reach the game's input: " + ex);
                return null;
            }
        }

        private static object RewiredPlayer(object handler)
        {
            // Prefer the game's mapping handler: its Rewired player is what the game reads.
            if (handler != null)
            {
                Type ht = handler.GetType();

                // A GetRewiredPlayer method is the likeliest shape; call it if present.
                foreach (MethodInfo m in ht.GetMethods(Any))
                {
                    // Every overload named GetRewiredPlayer is tried in turn.
                    if (m.Name != "GetRewiredPlayer") continue;
                    ParameterInfo[] pars = m.GetParameters();
                    object got = null;
                    // Only a zero-argument form or a single int form is called, and the int form
                    // is asked for player 0. The first non-null result wins.
                    if (pars.Length == 0) got = m.Invoke(handler, null);
                    else if (pars.Length == 1 && pars[0].ParameterType == typeof(int)) got = m.Invoke(handler, new object[] { 0 });
                    if (got != null) return got;
                }

                // Otherwise plain members - fields and properties - walking the whole base chain.
                for (Type t = ht; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Static
                        | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Matched by type name rather than by type, so no compile-time reference
                        // to Rewired is needed.
                        if (f.FieldType.FullName != "Rewired.Player") continue;
                        // Static fields are read without a target.
                        object v = f.GetValue(f.IsStatic ? null : handler);
                        if (v != null) return v;
                    }
                    foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Static
                        | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Indexers are skipped because they can't be read without arguments.
                        if (p.PropertyType.FullName != "Rewired.Player" || p.GetIndexParameters().Length != 0) continue;
                        object v = p.GetValue(handler, null);
                        if (v != null) return v;
                    }
                }
            }

            // Fall back to the whole input system: Rewired.ReInput.players.GetPlayer(0).
            Type reInput = FindType("Rewired.ReInput");
            var players = reInput?.GetProperty("players", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
            var getPlayer = players?.GetType().GetMethod("GetPlayer", new[] { typeof(int) });
            return getPlayer?.Invoke(players, new object[] { 0 });
        }

        /// <summary>Type.GetType with a plain name only checks the current assembly, which is wrong whenever Rewired is separate.</summary>
        private static Type FindType(string fullName)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(fullName, throwOnError: false);
                if (t != null) return t;
            }
            return null;
        }

        private static string Name(object o) => o == null ? "MISSING" : o.GetType().Name;

        /// <summary>
        /// Anything that isn't a bool, including a missing member, comes back as null.
        /// </summary>
        private static bool? GetEnabled(object controllers, string which)
            => Get(Get(controllers, which), "enabled") as bool?;

        private static void SetEnabled(object controllers, string which, bool value)
        {
            try
            {
                object group = Get(controllers, which);
                if (group == null) return;
                PropertyInfo pi = FindProperty(group.GetType(), "enabled");
                // A writable property is preferred. Otherwise the backing field named "enabled" is
                // written directly.
                if (pi != null && pi.CanWrite) pi.SetValue(group, value, null);
                else FindField(group.GetType(), "enabled")?.SetValue(group, value);
            }
            catch (Exception ex)
            {
                // One shot, so a build it can't reach doesn't spam every frame.
                if (!_setFailed) Debug.LogWarning("[InputBlocker] Couldn't switch " + which + " input: " + ex);
                // Set after the check, so only the first failure is reported.
                _setFailed = true;
            }
        }

        private static object Get(object obj, string name)
        {
            if (obj == null) return null;
            Type t = obj.GetType();

            // Properties take priority over fields of the same name.
            PropertyInfo pi = FindProperty(t, name);
            if (pi != null) return pi.GetValue(obj, null);

            FieldInfo fi = FindField(t, name);
            return fi?.GetValue(obj);
        }

        /// <summary>
        /// Searches level by level from the most derived type, so the nearest declaration wins.
        /// Indexers are ignored.
        /// </summary>
        private static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (p.Name == name && p.GetIndexParameters().Length == 0) return p;
            return null;
        }

        /// <summary>
        /// Walks the base chain because DeclaredOnly hides inherited private fields at each level.
        /// </summary>
        private static FieldInfo FindField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }
    }
}
