/*
 * Builds a searchable list of emotes from the BunchOfEmotes plugin and plays a chosen one,
 * reaching into that plugin's static members by reflection because its type is known only at
 * runtime. GetEmotes finds the plugin type through PluginType and fills an empty emote table first
 * if needed. It then reads each dictionary of animation hash to name, in KnownLists order followed
 * by any other such static dictionaries, and AddFrom turns these into EmoteEntry rows. Play uses
 * an entry's hash and the player's sit ability.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Reptile;
using UnityEngine;

namespace SkinSearch
{
    /// <summary>A priority list of dictionaries to read, highest first.</summary>
    /// Each has its category name. Whichever entry ends up with the same hash as an earlier one keeps the earlier name.
    internal static class BoEBridge
    {
        public const string Guid = "com.Dragsun.BunchOfEmotes";

        /// <summary>
        /// Public and non-public members are both included, since the plugin's fields and methods
        /// are looked up by name whatever their access.
        /// </summary>
        private const BindingFlags StaticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Cached only once a plugin instance is found, so a null result is looked up again on the
        /// next read.
        /// </summary>
        private static System.Type _pluginType;

        /// <summary>
        /// Each pair is the field name and then the category shown; the order decides which
        /// category wins when one hash appears in several dictionaries.
        /// </summary>
        private static readonly string[][] KnownLists =
        {
            new[] { "myCustomAnims2", "Custom" },
            new[] { "myCustomAnims", "Game" },
            new[] { "myCustomAnimsInject", "BoE favourites" },
        };

        public static bool Installed => Chainloader.PluginInfos.ContainsKey(Guid);

        /// <summary>
        /// Looks for a field before a property and returns null when neither exists; obj must not
        /// be null.
        /// </summary>
        private static object GetInstanceMember(object obj, string name)
        {
            var t = obj.GetType();
            var field = t.GetField(name, InstanceFlags);
            if (field != null) return field.GetValue(obj);
            return t.GetProperty(name, InstanceFlags)?.GetValue(obj, null);
        }

        private static System.Type PluginType
        {
            get
            {
                if (_pluginType == null && Chainloader.PluginInfos.TryGetValue(Guid, out var info) && info.Instance != null)
                    _pluginType = info.Instance.GetType();
                return _pluginType;
            }
        }

        /// <summary>This reads and resets BoE's static list, which the game uses.</summary>
        private static Dictionary<int, string> GameEmotes(System.Type type)
        {
            var customAnims = type.GetField("myCustomAnims", StaticFlags);
            var customMenu = type.GetField("customMenu", StaticFlags);
            var initEmotes = type.GetMethod("initEmotes", StaticFlags);

            var current = (customAnims != null ? customAnims.GetValue(null) : null) as Dictionary<int, string>;
            // Without both members, or when customMenu isn't true, the table is taken as it
            // stands.
            if (customMenu == null || initEmotes == null || !(customMenu.GetValue(null) is bool) || !(bool)customMenu.GetValue(null)) return current;

            // Only when the player's up.
            var player = type.GetProperty("player", StaticFlags)?.GetValue(null, null);
            if (player == null) return current;

            var animationKey = type.GetField("myAnimationKey", StaticFlags);
            var key = animationKey != null ? animationKey.GetValue(null) : null;
            // Switching customMenu off and re-running initEmotes rebuilds myCustomAnims in its
            // other mode, which is the table read here.
            try
            {
                customMenu.SetValue(null, false);
                initEmotes.Invoke(null, null);
                return customAnims.GetValue(null) as Dictionary<int, string>;
            }
            catch (System.Exception ex)
            {
                SkinSearchPlugin.Log.LogWarning("Couldn't read BoE's game emotes: " + ex.Message);
                return current;
            }
            finally
            {
                // Put it all back the way BoE had it.
                try
                {
                    // The restore runs on success and failure alike, and myAnimationKey is saved
                    // beforehand because the second initEmotes call could change it.
                    customMenu.SetValue(null, true);
                    initEmotes.Invoke(null, null);
                    if (animationKey != null) animationKey.SetValue(null, key);
                }
                catch { }
            }
        }

        public static List<EmoteEntry> GetEmotes()
        {
            var result = new List<EmoteEntry>();
            var type = PluginType;
            if (type == null) return result;

            EnsureInitialized(type);

            var seenHash = new HashSet<int>();

            foreach (var list in KnownLists)
            {
                // The "myCustomAnims" entry goes through GameEmotes so it is read in its other
                // mode; the other two entries are read straight from their fields.
                var dict = list[0] == "myCustomAnims" ? GameEmotes(type) : type.GetField(list[0], StaticFlags)?.GetValue(null) as Dictionary<int, string>;
                AddFrom(dict, list[1], result, seenHash);
            }

            // Any other dictionaries BoE holds go in under their field name.
            foreach (var field in type.GetFields(StaticFlags))
            {
                if (field.FieldType != typeof(Dictionary<int, string>)) continue;
                // Skips the named lists already read above, so an unknown dictionary gets its
                // field name as the category.
                if (KnownLists.Any(k => k[0] == field.Name)) continue;
                AddFrom(field.GetValue(null) as Dictionary<int, string>, field.Name, result, seenHash);
            }

            return result;
        }

        private static void EnsureInitialized(System.Type type)
        {
            var customAnims = type.GetField("myCustomAnims", StaticFlags)?.GetValue(null) as Dictionary<int, string>;
            var animationClip = type.GetField("myAnim", StaticFlags)?.GetValue(null) as Object;
            // Loads only when the table exists but is empty and the clip is present; a filled
            // table or a missing clip leaves everything untouched.
            if (customAnims == null || customAnims.Count > 0 || animationClip == null) return;

            var bunchPath = type.GetField("BunchOfEmotesPath", StaticFlags)?.GetValue(null) as string;
            // A null BunchOfEmotesPath yields just "/bunchofemotes".
            type.GetMethod("AddAnimationClipToController", StaticFlags)
                ?.Invoke(null, new object[] { animationClip, bunchPath + "/bunchofemotes" });
            type.GetMethod("initEmotes", StaticFlags)?.Invoke(null, null);
        }

        private static void AddFrom(Dictionary<int, string> dict, string category, List<EmoteEntry> list, HashSet<int> seen)
        {
            if (dict == null) return;

            foreach (var kvp in dict)
            {
                // A null or empty name is skipped before the hash is recorded, so a later
                // dictionary can still supply a name for that hash.
                if (string.IsNullOrEmpty(kvp.Value) || !seen.Add(kvp.Key)) continue;

                list.Add(new EmoteEntry
                {
                    Hash = kvp.Key,
                    Key = (category + "/" + kvp.Value).Replace(",", ""),
                    DisplayName = kvp.Value,
                    Category = category,
                });
            }
        }

        /// <summary>Does the same as what BoE does.</summary>
        public static bool Play(EmoteEntry emote)
        {
            var type = PluginType;
            if (type == null) return false;

            // There's a player property. If BoE hasn't grabbed it yet the game's world handler can help out.
            var player = type.GetProperty("player", StaticFlags)?.GetValue(null, null) as Player;
            if (player == null) 
            {
                // The null-conditional means a missing WorldHandler gives null here instead of
                // throwing.
                player = WorldHandler.instance?.GetCurrentPlayer();
            }

            if (player == null) 
            {
                SkinSearchPlugin.Log.LogWarning("No player found - are you in a stage?");
                return false;
            }

            // This pulls the player's sit ability for the animation.
            var sitAbility = GetInstanceMember(player, "sitAbility") as Ability;
            if (sitAbility == null) 
            {
                SkinSearchPlugin.Log.LogWarning("Couldn't find the player's sit ability.");
                return false;
            }

            // The inAnimation flag is set before the ability and animation start; a missing field
            // is skipped without error.
            type.GetField("inAnimation", StaticFlags)?.SetValue(null, true);
            player.ActivateAbility(sitAbility);
            player.PlayAnim(emote.Hash);

            var ui = GetInstanceMember(player, "ui");
            // Only a TurnOn overload taking a single bool is matched, and it is skipped when the
            // player has no ui member.
            var turnOn = ui?.GetType().GetMethod("TurnOn", InstanceFlags, null, new[] { typeof(bool) }, null);
            turnOn?.Invoke(ui, new object[] { true });

            SkinSearchPlugin.Log.LogInfo($"Played emote {emote.DisplayName} ({emote.Category})");
            return true;
        }
    }
}
