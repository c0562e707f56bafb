/*
 * Plain data records for the search lists: a shared base with key, names, category and a cached
 * thumbnail, plus subclasses that add what each kind of entry needs when it is applied.
 */
using System;
using Reptile;
using UnityEngine;

namespace SkinSearch
{
    internal class ListEntry
    {
        public string Key;          // unikt i flikens konfig
        public string DisplayName;
        public string FileName;
        public string Category;     // soks med, men rankas lagre
        public Texture Thumbnail;
        public bool ThumbnailTried;
    }

    // Outfit
    internal class SkinEntry : ListEntry
    {
        public Guid Guid;
        public Characters Slot;
        public bool IsReplacement;
        public bool HiddenFromCypher;
        public bool IsVanilla;

        /// <summary>
        /// Empty unless the entry is a replacement or vanilla, so only those entries get a slot
        /// label.
        /// </summary>
        public string SlotName { get { return (IsReplacement || IsVanilla) ? Slot.ToString() : ""; } }
    }

    internal class EmoteEntry : ListEntry
    {
        public int Hash;            // den hash spelet spelar
    }

    internal class MapEntry : ListEntry
    {
        public Stage Stage;
    }
}
