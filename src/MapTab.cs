using BepInEx.Configuration;
using Reptile;

namespace SkinSearch
{
    /// <summary>Spelets banor; att valja en reser dit.</summary>
    internal class MapTab : ListTab
    {
        public MapTab(ConfigFile config) : base(config, "Maps") { }

        public override string Title { get { return "Maps"; } }

        protected override void Load()
        {
            for (var s = Stage.NONE + 1; s < Stage.MAX; s++)
                All.Add(new MapEntry { Key = s.ToString(), DisplayName = s.ToString(), Stage = s });
        }

        protected override bool ApplyEntry(ListEntry entry)
        {
            // The window closes first so cursor and input are the game's again when the stage loads.
            SkinSearchPlugin.RequestClose();
            Core.Instance.BaseModule.StageManager.ExitCurrentStage(((MapEntry)entry).Stage);
            return true;
        }
    }
}
