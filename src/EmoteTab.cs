/*
 * A list tab of Bunch of Emotes emotes: Load fills All from BoEBridge.GetEmotes, and applying an
 * entry passes it, as an EmoteEntry, to BoEBridge.Play.
 */
using BepInEx.Configuration;

namespace SkinSearch
{
    /// <summary>Bunch of Emotes emotes, spelade genom BoE sjalv.</summary>
    internal class EmoteTab : ListTab
    {
        public EmoteTab(ConfigFile config) : base(config, "Emotes") { }

        public override string Title { get { return "Emotes"; } }

        protected override void Load() { All.AddRange(BoEBridge.GetEmotes()); }

        protected override bool ApplyEntry(ListEntry entry) { return BoEBridge.Play((EmoteEntry)entry); }
    }
}
