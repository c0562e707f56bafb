/*
 * Gives the Cash & Gambling plug-in a tab without a compile-time link to it. CreateTab finds the
 * loaded plug-in by GUID in Chainloader.PluginInfos and wraps it in a tab whose Draw calls the
 * plug-in's public DrawTab method by reflection.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;

namespace SkinSearch
{
    /// <summary>Cash & Gambling ritar sin egen flik; den nas bara genom reflection.</summary>
    internal static class GamblingBridge
    {
        public const string Guid = "com.chimp.brcgambling";

        public static ListTab CreateTab()
        {
            PluginInfo info;
            // Gives null when the plug-in is not registered or has no instance, so callers must be
            // ready to leave the tab out.
            if (!Chainloader.PluginInfos.TryGetValue(Guid, out info) || info.Instance == null) return null;
            return new GamblingTab(info.Instance);
        }

        private class GamblingTab : ListTab
        {
            private readonly object _plugin;
            private readonly MethodInfo _drawTab;

            public GamblingTab(object plugin)
            {
                _plugin = plugin;
                // GetMethod gives null when there is no public instance DrawTab, and Draw then
                // draws nothing.
                _drawTab = plugin.GetType().GetMethod("DrawTab", BindingFlags.Instance | BindingFlags.Public);
            }

            public override string Title { get { return "Cash & Gambling"; } }
            /// <summary>
            /// CustomDraw hands all drawing to Draw, so the tab has no entries: Load adds none and
            /// ApplyEntry always reports failure.
            /// </summary>
            public override bool CustomDraw { get { return true; } }
            public override bool NeedsRefresh { get { return false; } }
            public override void Draw() { _drawTab?.Invoke(_plugin, null); }

            protected override void Load() { }
            protected override bool ApplyEntry(ListEntry entry) { return false; }
        }
    }
}
