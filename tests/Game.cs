using System;
using System.IO;
using Xunit;

// The host is static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkinSearch.Tests
{
    /// <summary>Starts the plug-in through the example host on a game folder of its own.</summary>
    internal static class Game
    {
        public const string Neon = "3e9b7e9f-7066-4450-a6c0-1ee41b007972";
        public static string Dir;
        public static StringWriter Log;

        // Two skins for frank (bundles frank_neon and frank_retro) and one new character; emotes with
        // "Robot" both custom and game and a name with a comma.
        public static string Start(bool emotes = true, bool gambling = true, string config = null)
        {
            Dir = Path.Combine(Path.GetTempPath(), "skinsearch-" + Guid.NewGuid().ToString("N"));
            string crewBoom = Path.Combine(Dir, "BepInEx", "config", "CrewBoom");
            string plugins = Path.Combine(Dir, "BepInEx", "plugins");
            Directory.CreateDirectory(crewBoom);
            Bundle(crewBoom, "frank_neon", Neon, "Frank Neon", "frank");
            Bundle(crewBoom, "frank_retro", "a130009d-0941-4d00-9816-ed4566966a4a", "Frank Retro", "frank");
            Bundle(crewBoom, "robo_courier", "4ebf5732-4b69-4ddb-9737-60b4f142f6a1", "Robo Courier", "NONE");
            if (emotes)
            {
                Directory.CreateDirectory(Path.Combine(plugins, "BunchOfEmotes"));
                File.WriteAllText(Path.Combine(plugins, "BunchOfEmotes", "bunchofemotes"),
                    "custom: Moonwalk\ncustom: Break, Freeze\ncustom: Robot\ngame: Wave\ngame: Robot\nfavourite: Sit Down\n");
            }
            if (gambling) Directory.CreateDirectory(Path.Combine(plugins, "brcgambling"));
            if (config != null) File.WriteAllText(Path.Combine(Dir, "BepInEx", "config", "chimp.brc.skinsearch.cfg"), config);
            return Restart();
        }

        public static string Restart()
        {
            Log = new StringWriter();
            Console.SetOut(Log);
            Host.Start(Dir);
            return Log.ToString();
        }

        /// <summary>Runs each command as a frame and gives what the last one showed.</summary>
        public static string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands) screen = Host.Run(command);
            return screen;
        }

        public static string Config()
        {
            return File.ReadAllText(Path.Combine(Dir, "BepInEx", "config", "chimp.brc.skinsearch.cfg"));
        }

        private static void Bundle(string dir, string file, string id, string name, string slot)
        {
            File.WriteAllText(Path.Combine(dir, file), string.Format(
                "Id: {0}\nCharacterName: {1}\nCharacterToReplace: {2}\nGraffiti: {3}_tag\n", id, name, slot, file));
        }
    }
}
