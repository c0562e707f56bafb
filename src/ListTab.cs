/*
 * Holds one searchable list and how it is ranked. Refresh rebuilds All through the subclass's
 * Load, UpdateResults filters and sorts All into Results for the current query, and Apply runs the
 * subclass's ApplyEntry and records the key as recent. Favorites and Recent are read from two
 * config strings per tab and written back on every change. A dirty flag and the last query let
 * UpdateResults skip its work until the query, favorites, recents or data change. Page, Selected
 * and Scroll belong to each tab, so every tab keeps its own position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace SkinSearch
{
    /// <summary>En flik - skins, emotes, kartor, eller vad vi nu vill soka i.</summary>
    internal abstract class ListTab
    {
        public int Page;
        public int Selected;
        public Vector2 Scroll;
        public readonly List<ListEntry> All = new List<ListEntry>();
        public List<ListEntry> Results = new List<ListEntry>();
        public readonly HashSet<string> Favorites = new HashSet<string>();
        public readonly List<string> Recent = new List<string>();
        public string Query = "";
        public bool Built;

        /// <summary>
        /// Starts dirty, so the first UpdateResults builds Results even before the query changes.
        /// </summary>
        private bool _dirty = true;
        private string _lastQuery;
        private readonly ConfigEntry<string> _favoritesConfig, _recentConfig;
        private const int MaxRecent = 20;

        public abstract string Title { get; }
        protected abstract void Load();
        protected abstract bool ApplyEntry(ListEntry entry);

        /// <summary>
        /// The config fields stay null here, so ToggleFavorite and AddRecent do nothing for tabs
        /// built this way.
        /// </summary>
        protected ListTab() { }

        protected ListTab(ConfigFile config, string dataSection)
        {
            _favoritesConfig = config.Bind(dataSection, "Favorites", "",
                "Favorites, comma-separated. Managed in-game.");
            _recentConfig = config.Bind(dataSection, "Recent", "",
                "Recently used, newest first. Managed in-game.");
            foreach (var k in SplitKeys(_favoritesConfig.Value)) Favorites.Add(k);
            Recent.AddRange(SplitKeys(_recentConfig.Value));
        }

        public virtual bool SupportsThumbnails { get { return false; } }
        public virtual Texture GetThumbnail(ListEntry entry) { return null; }
        public virtual string Tag(ListEntry entry) { return ""; }
        public virtual string EmptyMessage { get { return "Nothing found."; } }
        public virtual string LastUsedLabel { get { return "last used"; } }
        public virtual void OnOpen() { }
        /// <summary>
        /// Refresh sets Built even when Load throws, so a failed load that left All empty is
        /// retried on the next open or tab switch.
        /// </summary>
        public virtual bool NeedsRefresh { get { return !Built || All.Count == 0; } }

        // Tabbar som ritar sig sjalv med egen layout (t ex Cash & Gambling):
        public virtual bool CustomDraw { get { return false; } }
        public virtual void Draw() { }

        public void Refresh()
        {
            All.Clear();
            try { Load(); }
            catch (Exception e)
            {
                SkinSearchPlugin.Log.LogError("Couldn't load " + Title + ": " + e);
            }
            Built = true;
            MarkDirty();
            SkinSearchPlugin.Log.LogInfo("Loaded " + All.Count + " " + Title.ToLowerInvariant() + ".");
        }

        public void Apply(ListEntry entry)
        {
            try
            {
                // Only a use that reports success counts as recent; an exception is logged and not
                // rethrown, so the GUI pass carries on.
                if (ApplyEntry(entry)) AddRecent(entry.Key);
            }
            catch (Exception e)
            {
                SkinSearchPlugin.Log.LogError("Failed to use " + entry.DisplayName + " (" + entry.Key + "): " + e);
            }
        }

        public void MarkDirty() { _dirty = true; }

        public void UpdateResults()
        {
            if (!_dirty && Query == _lastQuery) return;
            // A new query jumps back to the first page, while a plain dirty mark keeps the current
            // page.
            if (Query != _lastQuery) Page = 0;
            _dirty = false;
            _lastQuery = Query;
            string q = Query.Trim();
            var words = q.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // An empty query keeps every entry with score 1; otherwise entries that score 0 drop
            // out.
            var scored = All
                .Select(e => new { Entry = e, Score = q.Length == 0 ? 1 : MatchScore(e, q, words) })
                .Where(x => x.Score > 0);

            // Favorites come first in both modes. Recent mode then orders by position in Recent
            // before score, and remaining ties fall back to the name, ignoring case.
            if (SkinSearchPlugin.SortConfig.Value == SkinSearchPlugin.SortMode.Recent)
                scored = scored.OrderByDescending(x => Favorites.Contains(x.Entry.Key))
                               .ThenBy(x => RecentRank(x.Entry.Key))
                               .ThenByDescending(x => x.Score)
                               .ThenBy(x => x.Entry.DisplayName, StringComparer.OrdinalIgnoreCase);
            else
                scored = scored.OrderByDescending(x => Favorites.Contains(x.Entry.Key))
                               .ThenByDescending(x => x.Score)
                               .ThenBy(x => x.Entry.DisplayName, StringComparer.OrdinalIgnoreCase);

            Results = scored.Select(x => x.Entry).ToList();
            // Keeps both indexes valid after the list shrinks; with no results, Selected and Page
            // both become 0.
            Selected = Mathf.Clamp(Selected, 0, Math.Max(0, Results.Count - 1));
            Page = Mathf.Clamp(Page, 0, PageCount - 1);
        }

        public int PageCount
        {
            get
            {
                int size = SkinSearchPlugin.PageSize.Value;
                // Ceiling division with a floor of one page: 51 results at 25 per page gives
                // (51+24)/25 = 3, and zero results still gives 1.
                return Math.Max(1, (Results.Count + size - 1) / size);
            }
        }

        public void SetPage(int page)
        {
            int p = Mathf.Clamp(page, 0, PageCount - 1);
            if (p == Page) return;
            Page = p;
            Scroll = Vector2.zero;
        }

        private int RecentRank(string key)
        {
            int i = Recent.IndexOf(key);
            // Keys never used get int.MaxValue, so they sort after every recent key.
            return i < 0 ? int.MaxValue : i;
        }

        // Traff pa namnet rankas hogst, sen filnamnet, sen kategorin.
        private static int MatchScore(ListEntry e, string q, string[] words)
        {
            // The offsets rank name over file name over category: an exact name scores 100, a
            // file-name prefix 75-5 = 70, and a category holding all words 25-20 = 5, which is
            // still above 0 and so counts as a match.
            return Math.Max(Score(e.DisplayName, q, words),
                   Math.Max(Score(e.FileName, q, words) - 5,
                            Score(e.Category, q, words) - 20));
        }

        private static int Score(string name, string query, string[] words)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            const StringComparison cmp = StringComparison.OrdinalIgnoreCase;
            // Score tiers are exact 100, prefix 75, substring 50 minus its position capped at 40
            // (index 3 gives 47; index 0 is already caught as a prefix), every word somewhere 25,
            // and otherwise 0.
            if (name.Equals(query, cmp)) return 100;
            if (name.StartsWith(query, cmp)) return 75;
            int idx = name.IndexOf(query, cmp);
            if (idx >= 0) return 50 - Math.Min(idx, 40);
            if (words.All(w => name.IndexOf(w, cmp) >= 0)) return 25;
            return 0;
        }

        public void ToggleFavorite(ListEntry entry)
        {
            if (_favoritesConfig == null) return;
            // Remove fails only when the key is absent, so this flips membership; the whole set is
            // then saved.
            if (!Favorites.Remove(entry.Key)) Favorites.Add(entry.Key);
            _favoritesConfig.Value = string.Join(",", Favorites.ToArray());
            MarkDirty();
        }

        private void AddRecent(string key)
        {
            if (_recentConfig == null) return;
            // Removing first keeps each key once and moves a reused key to the front before the
            // list is cut to MaxRecent.
            Recent.Remove(key);
            Recent.Insert(0, key);
            if (Recent.Count > MaxRecent) Recent.RemoveRange(MaxRecent, Recent.Count - MaxRecent);
            _recentConfig.Value = string.Join(",", Recent.ToArray());
            MarkDirty();
        }

        private static IEnumerable<string> SplitKeys(string raw)
        {
            if (string.IsNullOrEmpty(raw)) yield break;
            // Trims each piece and skips blank ones, so " a, ,b" yields a and b.
            foreach (var part in raw.Split(','))
            {
                string k = part.Trim();
                if (k.Length > 0) yield return k;
            }
        }
    }
}
