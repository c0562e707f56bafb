using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Reptile;
using UnityEngine;

namespace SkinSearch
{
    /// <summary>
    /// The one way to dig into Bunch of Emotes: its plugin object, its own emote lists and its
    /// own routine for playing one. Reflection by name (not by assembly identity), and it leans on
    /// BoE itself rather than duplicating its logic.
    /// </summary>
    internal static class BoEBridge
    {
        public const string Guid = "com.Dragsun.BunchOfEmotes";

        // Members can be private, protected or nested on a base class. Always searching the whole
        // flag set (rather than a narrowed subset) keeps everything findable.
        private const BindingFlags StaticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Null until BoE's plugin instance exists. Only a found type is cached, so lookups before
        /// BoE loads are retried on the next access.
        /// </summary>
        private static Type _pluginType;

        public static bool Installed => Chainloader.PluginInfos.ContainsKey(Guid);

        /// <summary>
        /// A field wins over a property with the same name. Gives null when neither exists, and a
        /// property getter may run code on the object.
        /// </summary>
        private static object GetInstanceMember(object obj, string name)
        {
            Type t = obj.GetType();
            FieldInfo f = t.GetField(name, InstanceFlags);
            if (f != null) return f.GetValue(obj);
            return t.GetProperty(name, InstanceFlags)?.GetValue(obj, null);
        }

        private static Type PluginType
        {
            get
            {
                // Caches only a non-null result, so a missing or not-yet-created instance never
                // sticks.
                if (_pluginType == null
                    && Chainloader.PluginInfos.TryGetValue(Guid, out PluginInfo info)
                    && info.Instance != null)
                    _pluginType = info.Instance.GetType();
                return _pluginType;
            }
        }

        /// <summary>Every emote BoE knows about, against the hash the game actually plays.</summary>
        public static List<EmoteEntry> GetEmotes()
        {
            var result = new List<EmoteEntry>();
            Type type = PluginType;
            if (type == null) return result;

            EnsureInitialized(type);

            // Shared across every list, so a hash already taken by an earlier list is skipped in
            // later ones. That makes the KnownLists order the precedence.
            var seen = new HashSet<int>();
            // KnownLists go first so their friendly category names win over the raw field names
            // used by the generic pass.
            foreach (string[] list in KnownLists)
                AddFrom(type.GetField(list[0], StaticFlags), list[1], result, seen);

            // Pick up any other emote lists on the plugin generically.
            foreach (FieldInfo fi in type.GetFields(StaticFlags))
            {
                // Only an exact Dictionary<int, string> qualifies. Subclasses or other value types
                // are ignored.
                if (fi.FieldType != typeof(Dictionary<int, string>)) continue;
                // Skips fields the known pass already read, so they are not listed a second time
                // under their field name.
                if (KnownLists.Any(k => k[0] == fi.Name)) continue;
                AddFrom(fi, fi.Name, result, seen);
            }

            return result;
        }

        private static void EnsureInitialized(Type type)
        {
            // An existing but empty list means BoE hasn't loaded its custom emotes yet.
            Dictionary<int, string> custom = type.GetField("myCustomAnims", StaticFlags)
                ?.GetValue(null) as Dictionary<int, string>;
            UnityEngine.Object bundle = type.GetField("myAnim", StaticFlags)?.GetValue(null) as UnityEngine.Object;
            // A missing list also stops here, as does one that already has entries. Loading is
            // attempted only when the list exists but is empty.
            if (custom == null || custom.Count > 0) return;
            if (bundle == null) return;

            string path = type.GetField("BunchOfEmotesPath", StaticFlags)?.GetValue(null) as string;
            // The clip has to be in the controller before initEmotes builds the lists from it. A
            // null path gives "/bunchofemotes".
            type.GetMethod("AddAnimationClipToController", StaticFlags)
                ?.Invoke(null, new object[] { bundle, path + "/bunchofemotes" });
            type.GetMethod("initEmotes", StaticFlags)?.Invoke(null, null);
        }

        /// <summary>
        /// Order matters: for a duplicate hash, Custom beats Game and Game beats favourites. Each
        /// entry is the field name followed by the category label.
        /// </summary>
        private static readonly string[][] KnownLists =
        {
            new[] { "myCustomAnims2", "Custom" },
            new[] { "myCustomAnims", "Game" },
            new[] { "myCustomAnimsInject", "BoE favourites" },
        };

        private static void AddFrom(FieldInfo field, string category, List<EmoteEntry> list, HashSet<int> seen)
        {
            Dictionary<int, string> dict = field?.GetValue(null) as Dictionary<int, string>;
            if (dict == null) return;
            foreach (KeyValuePair<int, string> kv in dict)
            {
                // Entries without a name aren't real emotes, and each hash is listed only once.
                if (string.IsNullOrEmpty(kv.Value) || !seen.Add(kv.Key)) continue;
                // Commas are stripped from the key, so "Game/Wave, Big" becomes "Game/Wave Big".
                list.Add(new EmoteEntry
                {
                    Hash = kv.Key,
                    Key = (category + "/" + kv.Value).Replace(",", ""),
                    DisplayName = kv.Value,
                    Category = category,
                });
            }
        }

        /// <summary>
        /// Triggers the emote through BoE's own state: flip inAnimation, activate the sit ability,
        /// PlayAnim by hash.
        /// </summary>
        public static bool Play(EmoteEntry emote)
        {
            Type type = PluginType;
            if (type == null) return false;

            // BoE's own player reference is preferred; the world's current player is the fallback.
            Player player = type.GetField("player", StaticFlags)?.GetValue(null) as Player;
            if (player == null) player = WorldHandler.instance?.GetCurrentPlayer();
            if (player == null)
            {
                SkinSearchPlugin.Log.LogWarning("No player found - are you in a stage?");
                return false;
            }

            // Activate the ability that drives the emote state before playing the animation.
            var sitAbility = GetInstanceMember(player, "sitAbility") as Ability;
            if (sitAbility == null)
            {
                SkinSearchPlugin.Log.LogWarning("Couldn't find the player's sit ability.");
                return false;
            }

            // The flag is set before the ability and the animation, so BoE sees the emote as
            // running when they start.
            type.GetField("inAnimation", StaticFlags)?.SetValue(null, true);
            player.ActivateAbility(sitAbility);
            player.PlayAnim(emote.Hash, false, false, -1f);

            // Turn the player's UI back on, whatever shape it has.
            object ui = GetInstanceMember(player, "ui");
            // Only a TurnOn overload taking one bool is matched; any other shape is skipped.
            ui?.GetType().GetMethod("TurnOn", InstanceFlags, null, new[] { typeof(bool) }, null)
                ?.Invoke(ui, new object[] { true });

            SkinSearchPlugin.Log.LogInfo("Played emote " + emote.DisplayName + " (" + emote.Category + ")");
            return true;
        }
    }
}
