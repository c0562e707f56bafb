/*
 * Lists every character the player can become and switches the player to the one picked. Load
 * first adds one entry per game character slot, then every CrewBoom custom character, reading
 * CrewBoom's private bundle-path and slot tables through Database. Each entry records whether the
 * game's cypher would hide it. Tag builds the label suffix from that flag. GetThumbnail fetches a
 * CrewBoom graffiti texture once per entry and caches it. ApplyEntry registers a CrewBoom override
 * before SetCharacter so the custom skin is the one that loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using CrewBoom;
using CrewBoom.Data;
using CrewBoomAPI;
using Reptile;
using UnityEngine;

namespace SkinSearch
{
    /// <summary>Spelets egna karaktarer och alla CrewBoom-skins.</summary>
    internal class SkinTab : ListTab
    {
        public SkinTab(ConfigFile config) : base(config, "Skins") { }

        public override string Title { get { return "Skins"; } }
        public override bool SupportsThumbnails { get { return true; } }

        protected override void Load()
        {
            // CrewBoom keeps its bundle paths and slots private, so they are read by reflection.
            var paths = Database<Dictionary<Guid, string>>("_characterBundlePaths");
            // Either table is null when the field is missing or has another type; the game's
            // characters are still listed, but none is marked hidden.
            var slots = Database<Dictionary<Characters, List<Guid>>>("_characterReplacementIds");

            // Runs from the value after NONE up to but not including MAX, so neither marker value
            // becomes an entry.
            for (var c = Characters.NONE + 1; c < Characters.MAX; c++)
                All.Add(new SkinEntry
                {
                    Key = c.ToString(),
                    DisplayName = c.ToString(),
                    Category = "Vanilla",
                    Slot = c,
                    IsVanilla = true,
                    // A skin that takes the slot is what the cypher shows instead.
                    HiddenFromCypher = slots != null && slots.ContainsKey(c)
                });

            // Stops after the game's characters when CrewBoom is not initialized or either table
            // could not be read.
            if (!CrewBoomAPIDatabase.IsInitialized || paths == null || slots == null) return;
            foreach (var slot in slots)
                foreach (var id in slot.Value)
                {
                    CustomCharacter character, shown;
                    // A GUID in a slot list with no character in the database is skipped.
                    if (!CharacterDatabase.GetCharacter(id, out character)) continue;
                    string path;
                    All.Add(new SkinEntry
                    {
                        Key = id.ToString(),
                        DisplayName = character.Definition.CharacterName,
                        FileName = paths.TryGetValue(id, out path) ? Path.GetFileName(path) : null,
                        Category = "CrewBoom",
                        Guid = id,
                        Slot = slot.Key,
                        // Slots after MAX are new characters, not one of the game's.
                        IsReplacement = slot.Key > Characters.NONE && slot.Key < Characters.MAX,
                        // The cypher shows only the first skin of a slot.
                        HiddenFromCypher = CharacterDatabase.GetCharacter(slot.Key, out shown) && shown != character
                    });
                }
        }

        /// <summary>
        /// Reads a static non-public field of CharacterDatabase by name; the result is null when
        /// the field is missing or is not a T.
        /// </summary>
        private static T Database<T>(string field) where T : class
        {
            return typeof(CharacterDatabase).GetField(field, BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as T;
        }

        public override string Tag(ListEntry entry)
        {
            var skin = (SkinEntry)entry;
            // An empty SlotName adds no bracket part, and a hidden entry gets "  (hidden)"
            // appended either way, so a hidden entry with no slot name is tagged "  (hidden)"
            // alone.
            string tag = skin.SlotName.Length > 0 ? "  [" + skin.SlotName + "]" : "";
            return skin.HiddenFromCypher ? tag + "  (hidden)" : tag;
        }

        public override Texture GetThumbnail(ListEntry entry)
        {
            var skin = (SkinEntry)entry;
            // ThumbnailTried makes the lookup run only once per entry, even when it finds nothing,
            // so game characters and skins without graffiti keep returning null without searching
            // again.
            if (skin.ThumbnailTried) return skin.Thumbnail;
            skin.ThumbnailTried = true;
            CustomCharacter character;
            if (!skin.IsVanilla && CharacterDatabase.GetCharacter(skin.Guid, out character)
                && character.Definition.Graffiti != null)
                skin.Thumbnail = character.Definition.Graffiti.mainTexture;
            return skin.Thumbnail;
        }

        protected override bool ApplyEntry(ListEntry entry)
        {
            var skin = (SkinEntry)entry;
            // The null-conditional also covers a missing WorldHandler, which then ends in the same
            // warning.
            var player = WorldHandler.instance?.GetCurrentPlayer();
            if (player == null)
            {
                SkinSearchPlugin.Log.LogWarning("No player found - are you in a stage?");
                return false;
            }
            // CrewBoom swaps its skin in when the slot's character next loads.
            if (!skin.IsVanilla) CrewBoomAPIDatabase.OverrideNextCharacterLoadedWithGuid(skin.Guid);
            // The outfit is always reset to 0.
            player.SetCharacter(skin.Slot, 0);
            return true;
        }
    }
}
