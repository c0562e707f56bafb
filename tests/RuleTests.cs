/*
 * Checks the rules under the jobs directly on a ListTab subclass and on the BoE, input and player
 * statics. Tab starts a game and fills the test tab's All by hand without running Load. Find then
 * sets the query and rebuilds Results, returning keys in ranked order. Ranking, paging, stored key
 * lists, a failing load, BoE's static state, input restore and a failed apply are each tested
 * apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BunchOfEmotes;
using Reptile;
using Xunit;

namespace SkinSearch.Tests
{
    /// <summary>The rules the jobs rest on: ListTab's ordering, paging and keys, BoE's lists, input and Apply.</summary>
    public class RuleTests
    {
        private class TestTab : ListTab
        {
            /// <summary>
            /// When set, Load throws it after adding its one entry, which lets a test check what
            /// survives a failing load.
            /// </summary>
            public Exception LoadFails;

            public TestTab(string config) : base(Config(config), "Test") { }

            private static ConfigFile Config(string text)
            {
                // Each TestTab reads its settings from a fresh test.cfg holding the given text.
                string path = Path.Combine(Game.Dir, "test.cfg");
                File.WriteAllText(path, text);
                return new ConfigFile(path);
            }

            public override string Title { get { return "Test"; } }
            /// <summary>
            /// Always succeeds, so any Apply call records the entry as recent.
            /// </summary>
            protected override bool ApplyEntry(ListEntry entry) { return true; }

            protected override void Load()
            {
                All.Add(new ListEntry { Key = "only", DisplayName = "only" });
                if (LoadFails != null) throw LoadFails;
            }
        }

        private static TestTab Tab(params ListEntry[] entries)
        {
            Game.Start();
            var tab = new TestTab("");
            tab.All.AddRange(entries);
            return tab;
        }

        private static ListEntry Entry(string name, string file = null, string category = null)
        {
            return new ListEntry { Key = name, DisplayName = name, FileName = file, Category = category };
        }

        private static string[] Find(ListTab tab, string query)
        {
            tab.Query = query;
            // The tab is marked dirty before UpdateResults, so Results are rebuilt for the new
            // query.
            tab.MarkDirty();
            tab.UpdateResults();
            return tab.Results.Select(e => e.Key).ToArray();
        }

        [Fact]
        public void Ranking_NameOverFileOverCategory_ExactOverPrefixOverSubstringOverAllWords_FavouritesFirst()
        {
            var tab = Tab(Entry("xneo"), Entry("neon"), Entry("yy", category: "neo"), Entry("zz", file: "neo"),
                          Entry("neo"), Entry("qq"), Entry("ab cd"), Entry("xcd ab"));
            // For "neo": the exact name "neo", then exact file "zz", then exact category "yy",
            // then the name prefix "neon", then the substring "xneo"; qq and "ab cd" don't match.
            // So the kind of match ranks first and the field second.
            Assert.Equal(new[] { "neo", "zz", "yy", "neon", "xneo" }, Find(tab, "neo"));
            // "xcd ab" contains "cd ab" as a substring, while "ab cd" only contains both words, so
            // "xcd ab" comes first.
            Assert.Equal(new[] { "xcd ab", "ab cd" }, Find(tab, "cd ab"));

            // The favourite "xneo" jumps to the top.
            tab.ToggleFavorite(tab.All[0]);
            Assert.Equal(new[] { "xneo", "neo", "zz", "yy", "neon" }, Find(tab, "neo"));
            SkinSearchPlugin.SortConfig.Value = SkinSearchPlugin.SortMode.Recent;
            tab.Apply(tab.All[1]);
            // Under Recent, the just-applied "neon" ranks right after the favourites.
            Assert.Equal(new[] { "xneo", "neon", "neo", "zz", "yy" }, Find(tab, "neo"));
        }

        [Fact]
        public void Paging_CountsAtLeastOnePageAndClampsThePage()
        {
            var tab = Tab(Enumerable.Range(0, 51).Select(i => Entry("e" + i)).ToArray());
            Find(tab, "");
            // 51 entries at 25 a page fill 25, 25 and 1 rows, which makes 3 pages.
            Assert.Equal(3, tab.PageCount);
            // SetPage clamps to 0..PageCount-1: 9 gives 2, -1 gives 0.
            tab.SetPage(9);
            Assert.Equal(2, tab.Page);
            tab.SetPage(-1);
            Assert.Equal(0, tab.Page);
            tab.SetPage(2);
            Find(tab, "nothing");
            // Even with no results there is one page, and the page falls back to 0.
            Assert.Equal(1, tab.PageCount);
            Assert.Equal(0, tab.Page);
        }

        [Fact]
        public void StoredKeys_SkipBlankPartsAndRecentKeepsTwenty()
        {
            Game.Start();
            var tab = new TestTab("[Test]\nFavorites = a, ,b,,\n");
            // "a, ,b,," splits into parts, and blank ones are dropped, leaving a and b.
            Assert.Equal(new[] { "a", "b" }, tab.Favorites.OrderBy(k => k));

            for (int i = 0; i < 25; i++) tab.Apply(Entry("e" + i));
            Assert.Equal(20, tab.Recent.Count);
            Assert.Equal("e24", tab.Recent[0]);
            // Recent runs newest first and keeps 20: e24 down to e5, with e0-e4 dropped.
            Assert.Equal("e5", tab.Recent[19]);
        }

        [Fact]
        public void Refresh_LogsAFailingLoadAndStillCountsTheTabBuilt()
        {
            var tab = Tab();
            tab.LoadFails = new InvalidOperationException("bad bundle");
            tab.Refresh();
            Assert.True(tab.Built);
            // The entry added before the throw stays, and the tab counts as built, so the count
            // line still follows the error.
            Assert.Single(tab.All);
            Assert.Contains("Couldn't load Test: System.InvalidOperationException: bad bundle", Game.Log.ToString());
            Assert.Contains("Loaded 1 test.", Game.Log.ToString());
        }

        [Fact]
        public void BoE_GameEmotesAreReadWithCustomMenuOnAndBoEIsPutBack()
        {
            Game.Start();
            Game.Run("key F9", "click Emotes");
            BunchOfEmotesPlugin.customMenu = true;
            // BoE is put in a changed state before the refresh, so the test can show the refresh
            // leaves customMenu, myAnimationKey and myCustomAnims as they were.
            BunchOfEmotesPlugin.initEmotes();
            BunchOfEmotesPlugin.myAnimationKey = 42;
            var custom = new Dictionary<int, string>(BunchOfEmotesPlugin.myCustomAnims);

            Assert.Contains("[Wave]", Game.Run("click Refresh"));
            Assert.True(BunchOfEmotesPlugin.customMenu);
            Assert.Equal(42, BunchOfEmotesPlugin.myAnimationKey);
            Assert.Equal(custom, BunchOfEmotesPlugin.myCustomAnims);
        }

        [Fact]
        public void InputBlocker_GivesBackAControllerThatWasAlreadyOff()
        {
            Game.Start();
            Core.Instance.GameInput.rewiredMappingHandler.GetRewiredPlayer().controllers.Mouse.enabled = false;
            // A mouse that was off before opening is still off after closing; only the keyboard is
            // switched back on.
            Assert.Contains("mouse off keyboard on", Game.Run("key F9", "key Escape"));
        }

        [Fact]
        public void Apply_ThatFailsRecordsNoRecentEntry()
        {
            Game.Start();
            // With no player, the apply fails, and no recent entry is written, so Recent stays
            // empty in the config.
            WorldHandler.instance.player = null;
            string screen = Game.Run("key F9", "key Return");
            Assert.Contains("No player found - are you in a stage?", Game.Log.ToString());
            Assert.DoesNotContain("last used", screen);
            Assert.Contains("Recent = \n", Game.Config());
        }
    }
}
