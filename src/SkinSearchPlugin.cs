/*
 * Runs a toggleable IMGUI window that hosts the list tabs. Awake binds the shared settings and
 * builds the tab list, adding the emotes and gambling tabs only when their bridges provide them.
 * Update opens or closes the window on the toggle key. Open refreshes the active tab if needed,
 * saves the cursor state and shows the cursor, and Close restores that state. Each OnGUI pass
 * handles keys, updates results for standard tabs and draws the window: a tab strip, search field,
 * sort toggle, paged rows and pager, all acting on the active tab. Tabs with CustomDraw draw their
 * own content instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Reptile;
using UnityEngine;

namespace SkinSearch
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("CrewBoom", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Dragsun.BunchOfEmotes", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.chimp.brcgambling", BepInDependency.DependencyFlags.SoftDependency)]
    public class SkinSearchPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "chimp.brc.skinsearch";
        public const string PluginName = "Skin Search";
        public const string PluginVersion = "1.3.0";

        internal enum SortMode { Name, Recent }

        internal static ManualLogSource Log;
        private readonly List<ListTab> _tabs = new List<ListTab>();
        /// <summary>
        /// Awake always adds the skins tab first, so index 0 is valid from the start.
        /// </summary>
        private ListTab Tab { get { return _tabs[_activeTab]; } }

        /// <summary>
        /// Lets the static entry points reach the running plugin; it is null before Awake.
        /// </summary>
        private static SkinSearchPlugin _instance;

        private ConfigEntry<KeyCode> _toggleKey;

        /// <summary>
        /// Static so ListTab can read sort mode and page size without a reference to the plugin.
        /// </summary>
        internal static ConfigEntry<SortMode> SortConfig;
        internal static ConfigEntry<bool> ShowThumbnails;
        internal static ConfigEntry<int> PageSize;
        internal static ConfigEntry<bool> BlockGameInput;

        private int _activeTab;
        private bool _open;
        private bool _focusSearchField;
        /// <summary>
        /// Cursor state saved in Open and put back in Close.
        /// </summary>
        private bool _prevCursorVisible;
        private CursorLockMode _prevCursorLock;

        private Rect _windowRect = new Rect(40f, 40f, 520f, 580f);
        internal const float RowHeight = 44f;

        private GUIStyle _rowStyle, _rowStyleSelected, _starStyle, _tabStyle, _tabStyleActive;

        void Awake()
        {
            Log = Logger;
            _instance = this;
            _toggleKey = Config.Bind("General", "ToggleKey", KeyCode.F9,
                "Opens/closes the search window.");
            ShowThumbnails = Config.Bind("General", "ShowThumbnails", true,
                "Show each skin's graffiti as a thumbnail.");
            SortConfig = Config.Bind("General", "SortMode", SortMode.Name,
                "How lists are sorted (favorites always stay on top).");
            BlockGameInput = Config.Bind("General", "BlockGameInput", true,
                "While the window is open, the game ignores keyboard and mouse " +
                "(no accidental tricks when clicking).");
            // The range keeps the page size between 5 and 200, so the page arithmetic always
            // divides by a positive number.
            PageSize = Config.Bind("General", "SkinsPerPage", 25,
                new ConfigDescription("How many entries are shown per page.",
                    new AcceptableValueRange<int>(5, 200)));

            _tabs.Add(new SkinTab(Config));
            if (BoEBridge.Installed) _tabs.Add(new EmoteTab(Config));
            else Log.LogInfo("Bunch of Emotes not installed - Emotes tab disabled.");
            _tabs.Add(new MapTab(Config));

            // CreateTab can return null, and then no tab is added.
            var gambling = GamblingBridge.CreateTab();
            if (gambling != null) _tabs.Add(gambling);
        }

        internal static void RequestClose() { if (_instance != null) _instance.Close(); }

        /// <summary>Togglebar fran andra plugins.</summary>
        public static void ToggleTab(string title)
        {
            var plugin = _instance;
            if (plugin == null) return;
            // Matches the title exactly; an unknown title does nothing.
            int i = plugin._tabs.FindIndex(t => t.Title == title);
            if (i < 0) return;

            // Closes the window if that tab is already showing, opens on it if the window is shut,
            // and otherwise switches tabs inside the open window.
            if (plugin._open && plugin._activeTab == i) plugin.Close();
            else if (!plugin._open) { plugin._activeTab = i; plugin.Open(); }
            else plugin.SwitchTab(i); // samma GUI i fonstret, bara fliken byts
        }

        void Update()
        {
            if (Input.GetKeyDown(_toggleKey.Value))
            {
                if (_open) Close(); else Open();
            }
        }

        void Open()
        {
            // Refreshes only on the first open or while the tab is empty; MarkDirty below makes
            // results rebuild against the current query.
            if (Tab.NeedsRefresh) Tab.Refresh();
            Tab.OnOpen();
            _open = true;
            _focusSearchField = true;
            Tab.MarkDirty();
            // Saved before changing, so Close can restore what the game had.
            _prevCursorVisible = Cursor.visible;
            _prevCursorLock = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            if (BlockGameInput.Value) InputBlocker.Block();
        }

        void LateUpdate() { InputBlocker.Tick(); }
        /// <summary>
        /// Releases the block here as Close does, for the case where the plugin is destroyed while
        /// the window is open.
        /// </summary>
        void OnDestroy() { InputBlocker.Release(); }

        void Close()
        {
            // Clears keyboard focus so the search field does not keep it after closing.
            GUI.FocusControl(null);
            _open = false;
            InputBlocker.Release();
            Cursor.visible = _prevCursorVisible;
            Cursor.lockState = _prevCursorLock;
        }

        void SwitchTab(int index)
        {
            if (index == _activeTab) return;
            GUI.FocusControl(null);
            _activeTab = index;
            if (Tab.NeedsRefresh) Tab.Refresh();
            Tab.OnOpen();
            Tab.MarkDirty();
            // Only standard tabs have a search field to focus.
            _focusSearchField = !Tab.CustomDraw;
        }

        // ---------- GUI ----------

        void OnGUI()
        {
            if (!_open) return;
            InitStyles();

            var e = Event.current;
            HandleKeyboard(e);
            // HandleKeyboard can close the window on Escape, so _open is checked again before
            // drawing.
            if (!_open) return;

            // Brings results up to date before DrawWindow reads them; UpdateResults returns at
            // once when nothing has changed.
            if (!Tab.CustomDraw)
                Tab.UpdateResults();

            _windowRect = GUILayout.Window(23578, _windowRect, DrawWindow, PluginName);
            // Shrinks first, then clamps: a 520-wide window at x 900 on a 1280-wide screen moves
            // to x 760.
            ClampWindowToScreen();
        }

        void ClampWindowToScreen()
        {
            _windowRect.width = Mathf.Min(_windowRect.width, Screen.width);
            _windowRect.height = Mathf.Min(_windowRect.height, Screen.height);
            _windowRect.x = Mathf.Clamp(_windowRect.x, 0, Screen.width - _windowRect.width);
            _windowRect.y = Mathf.Clamp(_windowRect.y, 0, Screen.height - _windowRect.height);
        }

        void InitStyles()
        {
            // GUI.skin can only be used inside OnGUI, so the styles are built on the first pass
            // and kept.
            if (_rowStyle != null) return;
            _rowStyle = new GUIStyle(GUI.skin.button)
            {
                alignment = TextAnchor.MiddleLeft,
                fixedHeight = RowHeight
            };
            _rowStyleSelected = new GUIStyle(_rowStyle);
            _rowStyleSelected.normal.textColor = Color.yellow;
            _rowStyleSelected.hover.textColor = Color.yellow;
            _starStyle = new GUIStyle(GUI.skin.button)
            { fontSize = 18, fixedHeight = RowHeight, fixedWidth = 32f };
            _tabStyle = new GUIStyle(GUI.skin.button) { fixedHeight = 26f };
            _tabStyleActive = new GUIStyle(_tabStyle) { fontStyle = FontStyle.Bold };
            _tabStyleActive.normal.textColor = Color.yellow;
            _tabStyleActive.hover.textColor = Color.yellow;
        }

        void HandleKeyboard(Event e)
        {
            // Acts only on KeyDown; custom tabs react to Escape alone, and their other keys are
            // left to their own drawing.
            if (e.type != EventType.KeyDown) return;
            var tab = Tab;

            if (tab.CustomDraw)
            {
                if (e.keyCode == KeyCode.Escape)
                {
                    Close();
                    e.Use();
                }
                return;
            }

            switch (e.keyCode)
            {
                case KeyCode.DownArrow:
                    // The page follows the selection: with PageSize 25, moving from 24 to 25 turns
                    // to page 1 (25 / 25).
                    tab.Selected = Math.Min(tab.Selected + 1, tab.Results.Count - 1);
                    tab.SetPage(tab.Selected / PageSize.Value);
                    e.Use();
                    break;
                case KeyCode.UpArrow:
                    tab.Selected = Math.Max(tab.Selected - 1, 0);
                    tab.SetPage(tab.Selected / PageSize.Value);
                    e.Use();
                    break;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    // The bounds check covers an empty or shrunken result list.
                    if (tab.Selected >= 0 && tab.Selected < tab.Results.Count)
                        tab.Apply(tab.Results[tab.Selected]);
                    e.Use();
                    break;
                case KeyCode.Escape:
                    Close();
                    e.Use();
                    break;
            }
        }

        void DrawWindow(int id)
        {
            // The strip appears only with more than one tab; custom tabs get their close button
            // here because they return before the search row.
            if (_tabs.Count > 1)
            {
                GUILayout.BeginHorizontal();
                for (int i = 0; i < _tabs.Count; i++)
                {
                    var style = i == _activeTab ? _tabStyleActive : _tabStyle;
                    if (GUILayout.Button(_tabs[i].Title, style)) SwitchTab(i);
                }
                if (Tab.CustomDraw && GUILayout.Button("X", _tabStyle, GUILayout.Width(28))) Close();
                GUILayout.EndHorizontal();
            }

            // Read after the strip, so a click on another tab draws that tab in this same pass.
            var tab = Tab;
            if (tab.CustomDraw)
            {
                tab.Draw();
                // DragWindow comes last in both paths, so the controls drawn before it get clicks
                // first.
                GUI.DragWindow();
                return;
            }

            GUILayout.BeginHorizontal();
            // Named so the focus request below can target it; focus is set once, after the field
            // exists.
            GUI.SetNextControlName("SkinSearchField");
            tab.Query = GUILayout.TextField(tab.Query, GUILayout.ExpandWidth(true));
            if (GUILayout.Button("Refresh", GUILayout.Width(70)))
                tab.Refresh();
            if (GUILayout.Button("X", GUILayout.Width(28)))
                Close();
            GUILayout.EndHorizontal();

            if (_focusSearchField)
            {
                GUI.FocusControl("SkinSearchField");
                _focusSearchField = false;
            }

            // Sortering, miniatyrer och antal
            GUILayout.BeginHorizontal();
            string sortLabel = SortConfig.Value == SortMode.Recent ? "Sort: Recent" : "Sort: A-Z";
            if (GUILayout.Button(sortLabel, GUILayout.Width(110)))
            {
                SortConfig.Value = SortConfig.Value == SortMode.Recent ? SortMode.Name : SortMode.Recent;
                // The sort mode is shared, so every tab has to re-sort, and this tab goes back to
                // page one.
                foreach (var t in _tabs) t.MarkDirty();
                tab.SetPage(0);
            }
            if (tab.SupportsThumbnails)
                ShowThumbnails.Value = GUILayout.Toggle(ShowThumbnails.Value, " Thumbnails", GUILayout.Width(110));
            GUILayout.FlexibleSpace();
            GUILayout.Label(string.Format("{0} / {1}   ★ {2}",
                tab.Results.Count, tab.All.Count, tab.Favorites.Count));
            GUILayout.EndHorizontal();

            // Only the current page's slice is drawn: page 2 at 25 per page covers indexes 50 to
            // 74, cut short by the result count.
            int first = tab.Page * PageSize.Value;
            int last = Math.Min(first + PageSize.Value, tab.Results.Count);
            bool thumbs = tab.SupportsThumbnails && ShowThumbnails.Value;
            // The newest recent key gets the last-used marker.
            string lastKey = tab.Recent.Count > 0 ? tab.Recent[0] : null;

            tab.Scroll = GUILayout.BeginScrollView(tab.Scroll);
            // Tells "nothing loaded" apart from "nothing matches the query".
            if (tab.All.Count == 0)
                GUILayout.Label(tab.EmptyMessage);
            else if (tab.Results.Count == 0)
                GUILayout.Label("No matches.");

            for (int i = first; i < last; i++)
            {
                var entry = tab.Results[i];
                bool isFav = tab.Favorites.Contains(entry.Key);

                GUILayout.BeginHorizontal();
                // Toggling marks the tab dirty, so the new order shows on the next pass.
                if (GUILayout.Button(isFav ? "★" : "☆", _starStyle))
                    tab.ToggleFavorite(entry);

                if (thumbs)
                {
                    var tex = tab.GetThumbnail(entry);
                    // The cell is reserved even without a texture, so rows stay aligned; a missing
                    // texture shows a "?".
                    var rect = GUILayoutUtility.GetRect(RowHeight, RowHeight,
                        GUILayout.Width(RowHeight), GUILayout.Height(RowHeight));
                    if (tex != null) GUI.DrawTexture(rect, tex, ScaleMode.ScaleToFit);
                    else GUI.Box(rect, "?");
                }

                string marker = (entry.Key == lastKey) ? "  • " + tab.LastUsedLabel : "";
                if (GUILayout.Button(entry.DisplayName + tab.Tag(entry) + marker,
                    i == tab.Selected ? _rowStyleSelected : _rowStyle))
                {
                    // A click both selects the row and applies it.
                    tab.Selected = i;
                    tab.Apply(entry);
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal();
            // GUI.enabled greys out the first two buttons on page one and the last two on the last
            // page, and is reset to true after each pair.
            GUI.enabled = tab.Page > 0;
            if (GUILayout.Button("<<", GUILayout.Width(40))) tab.SetPage(0);
            if (GUILayout.Button("<", GUILayout.Width(40))) tab.SetPage(tab.Page - 1);
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.Label(string.Format("Page {0} / {1}", tab.Page + 1, tab.PageCount));
            GUILayout.FlexibleSpace();
            GUI.enabled = tab.Page < tab.PageCount - 1;
            if (GUILayout.Button(">", GUILayout.Width(40))) tab.SetPage(tab.Page + 1);
            if (GUILayout.Button(">>", GUILayout.Width(40))) tab.SetPage(tab.PageCount - 1);
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUI.DragWindow();
        }
    }
}
