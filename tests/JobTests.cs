/*
 * Drives the whole plug-in from outside, one test per job. Each test calls Game.Start for a fresh
 * game, optionally with a config text or without the emotes or gambling plug-ins. It then sends
 * Game.Run commands such as "key F9", "type neon", "click Maps", "frame", "screen 400 300" or
 * "toggle <tab>", and asserts on the screen text that comes back. Game.Config reads the saved
 * settings file, Game.Log collects everything logged, and Game.Restart starts again over the same
 * files, which is how persistence is checked.
 */
using System.IO;
using System.Linq;
using BunchOfEmotes;
using Reptile;
using UnityEngine;
using Xunit;

namespace SkinSearch.Tests
{
    /// <summary>One test a job, each driving the window from the example start.</summary>
    public class JobTests
    {
        /// <summary>
        /// Keeps only result rows, the lines that open with a star box: "[☆]  (img:frank_neon_tag)
        /// [*Frank Neon  [frank]*]" is kept, while the title, tab bar and "(&lt;&lt;)  (&lt;)  Page
        /// 1 / 2" bar are dropped.
        /// </summary>
        private static string[] Rows(string screen)
        {
            return screen.Split('\n').Where(l => l.StartsWith("[☆]") || l.StartsWith("[★]")).ToArray();
        }

        /// <summary>
        /// The Rewired controllers the input blocker switches off, so a test can act like the game
        /// turning them back on.
        /// </summary>
        private static Rewired.Player.ControllerHelper Controllers
        {
            get { return Core.Instance.GameInput.rewiredMappingHandler.GetRewiredPlayer().controllers; }
        }

        [Fact]
        public void Load_BindsSettingsAndBuildsTheTabsOfTheInstalledPlugins()
        {
            // With both optional plug-ins absent, startup logs the warning and only Skins and Maps
            // are built; asterisks mark the selected tab.
            Assert.Contains("Bunch of Emotes not installed - Emotes tab disabled.", Game.Start(emotes: false, gambling: false));
            Assert.Contains("\n[*Skins*]  [Maps]\n", Game.Run("key F9"));
            // The first load writes every setting with its default to the config file.
            foreach (var setting in new[] { "ToggleKey = F9", "ShowThumbnails = True", "SortMode = Name", "BlockGameInput = True", "SkinsPerPage = 25" })
                Assert.Contains(setting, Game.Config());

            Game.Start();
            Assert.Contains("\n[*Skins*]  [Emotes]  [Maps]  [Cash & Gambling]\n", Game.Run("key F9"));
        }

        [Fact]
        public void Window_OpensFreesTheCursorBlocksInputAndClosesAsItWas()
        {
            Game.Start();
            string open = Game.Run("key F9");
            // At the stub's 1920x1080 screen the window sits at 40,40 and is 520x580; on a 400x300
            // screen the expected rectangle becomes 0,0 400x300.
            Assert.StartsWith("== Skin Search == (40,40 520x580)", open);
            // The status line shows that opening switched off mouse and keyboard and unlocked and
            // showed the cursor.
            Assert.EndsWith("mouse off keyboard off | cursor shown None", open.Trim());
            // The game switching its input back on is undone in LateUpdate.
            Controllers.Mouse.enabled = true;
            Assert.Contains("mouse off keyboard off", Game.Run("frame"));
            // Escape puts everything back as it was before opening: inputs on, cursor hidden and
            // Locked.
            Assert.Equal("-- character girl1 outfit 0 | anim 0 | ability none | stage square | mouse on keyboard on | cursor hidden Locked",
                Game.Run("key Escape").Trim());
            // Closing through X or a second F9 restores the same state as Escape.
            Assert.Contains("cursor hidden Locked", Game.Run("key F9", "click X"));
            Assert.Contains("cursor hidden Locked", Game.Run("key F9", "key F9"));
            Assert.Contains("== Skin Search == (0,0 400x300)", Game.Run("key F9", "screen 400 300"));

            // With BlockGameInput off, the controllers stay on but the cursor is still freed.
            Game.Start(config: "[General]\nBlockGameInput = false\n");
            Assert.Contains("mouse on keyboard on | cursor shown None", Game.Run("key F9"));
        }

        [Fact]
        public void Search_RanksMatchesAndSaysWhenThereAreNone()
        {
            Game.Start();
            string neon = Game.Run("key F9", "type neon");
            // "1 / 9" is matches out of all skins and "★ 0" the favourite count.
            Assert.Contains("1 / 9   ★ 0", neon);
            Assert.Equal("[☆]  (img:frank_neon_tag)  [*Frank Neon  [frank]*]", Rows(neon).Single());
            // A query with an underscore still finds Robo Courier, whose shown name has a space
            // instead.
            Assert.Contains("[*Robo Courier*]", Rows(Game.Run("type robo_courier")).Single());
            Assert.Contains("No matches.", Game.Run("type zzz"));

            // With BoE's bundle file gone, the emote list is empty, and an empty list reads
            // "Nothing found." rather than the search's "No matches.".
            File.Delete(Path.Combine(Game.Dir, "BepInEx", "plugins", "BunchOfEmotes", "bunchofemotes"));
            Game.Restart();
            Assert.Contains("Nothing found.", Game.Run("key F9", "click Emotes"));
        }

        [Fact]
        public void Favourites_StarredEntriesStayOnTopAndPersist()
        {
            Game.Start();
            // "#3" picks the third star button; Frank Neon then moves to the top row and its key
            // is saved under Favorites.
            string starred = Game.Run("key F9", "click ☆ #3");
            Assert.Contains("★ 1", starred);
            Assert.StartsWith("[★]  (img:frank_neon_tag)  [*Frank Neon", Rows(starred)[0]);
            Assert.Contains("Favorites = " + Game.Neon, Game.Config());

            Game.Restart();
            Assert.StartsWith("[★]  (img:frank_neon_tag)", Rows(Game.Run("key F9"))[0]);
            // Clicking the filled star unstars the entry again.
            Assert.Contains("★ 0", Game.Run("click ★"));
        }

        [Fact]
        public void RecentAndSort_LastUsedGoesFirstAndTheSortIsSharedAndKept()
        {
            Game.Start();
            // The query is cleared with "type " so every skin shows, and the sort button steps
            // from A-Z to Recent.
            string used = Game.Run("key F9", "type robo", "key Return", "type ", "click Sort: A-Z");
            Assert.Contains("[Sort: Recent]", used);
            Assert.Contains("Robo Courier  • last used", Rows(used)[0]);

            Game.Restart();
            Assert.Contains("Robo Courier  • last used", Rows(Game.Run("key F9"))[0]);
            // The Recent sort carries over to the Maps tab, because the setting is shared.
            Assert.Contains("[Sort: Recent]", Game.Run("click Maps"));
        }

        [Fact]
        public void KeysAndPages_SelectionMovesThePagesTurnAndEnterUsesIt()
        {
            Game.Start(config: "[General]\nSkinsPerPage = 5\n");
            // With 5 per page, 9 skins make 2 pages; parentheses mark buttons that can't be used
            // and brackets mark live ones.
            Assert.Contains("(<<)  (<)  Page 1 / 2  [>]  [>>]", Game.Run("key F9"));
            string second = Game.Run("click >");
            Assert.Contains("[<<]  [<]  Page 2 / 2  (>)  (>>)", second);
            // Page 2 holds 9 - 5 = 4 rows.
            Assert.Equal(4, Rows(second).Length);
            Assert.Contains("Page 1 / 2", Game.Run("click <<"));

            // The selection starts at index 0, and five presses reach index 5, the first row of
            // page 2, so the page turns with it; two Ups go back to index 3 on page 1.
            string down = Game.Run("key DownArrow", "key DownArrow", "key DownArrow", "key DownArrow", "key DownArrow");
            Assert.Contains("Page 2 / 2", down);
            Assert.Contains("[*metalHead", Rows(down)[0]);
            Assert.Contains("Page 1 / 2", Game.Run("key UpArrow", "key UpArrow"));
            Assert.Contains("character frank", Game.Run("key Return"));

            Game.Run("click Refresh");
            // Splitting on the message and subtracting one counts it: once at startup and once for
            // Refresh.
            Assert.Equal(2, Game.Log.ToString().Split("Loaded 9 skins.").Length - 1);
            Assert.Contains("[*Maps*]", Game.Run("click Maps"));
        }

        [Fact]
        public void Skins_ListsTagsAndThumbnailsAndPutsTheSkinOnThePlayer()
        {
            Game.Start();
            var rows = Rows(Game.Run("key F9"));
            // A skin with no thumbnail shows "(box:?)".
            Assert.Contains("[☆]  (box:?)  [frank  [frank]  (hidden)]", rows);
            Assert.Contains("[☆]  (img:frank_retro_tag)  [Frank Retro  [frank]  (hidden)]", rows);
            Assert.Contains("[☆]  (img:robo_courier_tag)  [Robo Courier]", rows);

            Assert.Contains("character frank outfit 0", Game.Run("type Frank Neon", "key Return"));
            Assert.Contains("The next character loaded will be " + Game.Neon, Game.Log.ToString());
            Assert.Contains("character metalHead", Game.Run("type metalHead", "key Return"));
            // Only the Frank Neon apply logs the next-character line; metalHead is applied without
            // it.
            Assert.Single(Game.Log.ToString().Split('\n'), l => l.Contains("The next character loaded"));

            // Turning thumbnails off drops every "(img:" marker, and the choice survives a
            // restart.
            string plain = Game.Run("click Thumbnails");
            Assert.Contains("[ ] Thumbnails", plain);
            Assert.DoesNotContain("(img:", plain);
            Game.Restart();
            Assert.Contains("[ ] Thumbnails", Game.Run("key F9"));
        }

        [Fact]
        public void Emotes_ListsBoEsListsOnceEachAndPlaysThroughBoE()
        {
            Game.Start();
            // All five BoE emotes are listed once each.
            Assert.Contains("5 / 5", Game.Run("key F9", "click Emotes"));
            Assert.Contains("1 / 5", Game.Run("type Robot"));

            string played = Game.Run("type Break", "key Return");
            // The animation playing is Animator.StringToHash of the emote name, the player goes
            // into SitAbility, and BoE's inAnimation flag is set.
            Assert.Contains("anim " + Animator.StringToHash("Break, Freeze") + " | ability SitAbility", played);
            Assert.True(BunchOfEmotesPlugin.inAnimation);
            Assert.Contains("Played emote Break, Freeze (Custom)", Game.Log.ToString());
            // The stored key lacks the comma of "Break, Freeze", and stored lists are split on
            // commas.
            Assert.Contains("Recent = Custom/Break Freeze", Game.Config());
            Game.Run("type Robot", "key Return");
            Assert.Contains("Played emote Robot (Custom)", Game.Log.ToString());
        }

        [Fact]
        public void Maps_TravelsClosesTheWindowAndRemembersTheStage()
        {
            Game.Start();
            string gone = Game.Run("key F9", "click Maps", "type tow", "key Return");
            // Applying a map closes the window, so no "==" title is drawn, and input comes back.
            Assert.DoesNotContain("==", gone);
            Assert.Contains("stage tower | mouse on keyboard on | cursor hidden Locked", gone);
            Assert.Contains("[*tower  • last used*]", Game.Run("key F9"));
        }

        [Fact]
        public void Gambling_TheOtherPluginDrawsTheTabAndToggleTabOpensSwitchesAndCloses()
        {
            Game.Start();
            // A toggle opens the window straight on the named tab; that tab's body, cash and bet
            // button, comes from the other plug-in.
            string open = Game.Run("toggle Cash & Gambling");
            Assert.Contains("[*Cash & Gambling*]  [X]\nCash: $100\n[Bet $10]", open);
            Assert.DoesNotContain("Cash: $100", Game.Run("click Bet"));
            Assert.DoesNotContain("==", Game.Run("toggle Cash & Gambling"));

            Game.Run("key F9", "click Skins");
            // When the window is already open on another tab, a toggle switches to the named tab
            // instead of closing.
            Assert.Contains("[*Cash & Gambling*]", Game.Run("toggle Cash & Gambling"));
            Assert.DoesNotContain("==", Game.Run("click X"));
            Assert.DoesNotContain("==", Game.Run("key F9", "key Escape"));
            // A toggle naming no known tab opens nothing.
            Assert.DoesNotContain("==", Game.Run("toggle Nope"));
        }
    }
}
