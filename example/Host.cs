// The start: plays BepInEx and the game for the Skin Search plug-in, one frame per typed command.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Reptile;
using SkinSearch;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Takes the game folder from the first argument, else stubs/game, and runs each line of
    /// standard input as one command, printing its result until input ends. Quit then sends
    /// OnDestroy to every component.
    /// </summary>
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "stubs/game");
        string line;
        while ((line = Console.ReadLine()) != null) Console.WriteLine(Run(line));
        Engine.Quit();
    }

    /// <summary>
    /// Clears the engine and the plug-in registry so Start can run again. Paths are set first
    /// because each plug-in's constructor opens its config under Paths.ConfigPath. The game objects
    /// exist before any Awake runs. Skin Search loads last, so the plug-ins it looks up are already
    /// in Chainloader.PluginInfos.
    /// </summary>
    public static void Start(string gameDir)
    {
        Engine.Quit();
        Chainloader.PluginInfos.Clear();
        Paths.ConfigPath = Path.Combine(gameDir, "BepInEx", "config");
        Paths.PluginPath = Path.Combine(gameDir, "BepInEx", "plugins");

        Core.Instance = new Core();
        Core.Instance.BaseModule.CurrentStage = Stage.square;
        WorldHandler.instance = new WorldHandler { player = new Player { name = "Player" } };
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        Screen.width = 1920;
        Screen.height = 1080;

        Chainloader.LoadPlugin(typeof(CrewBoom.Plugin));
        // The two optional plug-ins load only when their folder exists under the plug-in path.
        if (Directory.Exists(Path.Combine(Paths.PluginPath, "BunchOfEmotes")))
            Chainloader.LoadPlugin(typeof(BunchOfEmotes.BunchOfEmotesPlugin));
        if (Directory.Exists(Path.Combine(Paths.PluginPath, "brcgambling")))
            Chainloader.LoadPlugin(typeof(BrcGambling.GamblingPlugin));
        Chainloader.LoadPlugin(typeof(SkinSearchPlugin));
    }

    // key K | type TEXT | click LABEL [#N] | toggle TITLE | screen W H | frame
    public static string Run(string line)
    {
        string command = line.Split(' ')[0];
        // The argument is everything after the first space: "toggle Cash & Gambling" gives "Cash &
        // Gambling", and a bare "frame" gives an empty string.
        string rest = line.Length > command.Length ? line.Substring(command.Length + 1) : "";
        string screen;
        switch (command)
        {
            case "key":
                KeyCode key;
                if (!Enum.TryParse(rest, true, out key)) return "unknown key: " + rest;
                screen = Engine.Frame(key);
                break;
            case "type":
                screen = Engine.Frame(typed: rest);
                break;
            case "click":
                // A trailing " #N" picks the Nth matching control: "click Play #2" gives the label
                // "Play" and nth 2. A suffix that is not a number stays in the label, and nth goes
                // back to 1 because TryParse leaves 0 on failure.
                int nth = 1, hash = rest.LastIndexOf(" #", StringComparison.Ordinal);
                if (hash >= 0 && int.TryParse(rest.Substring(hash + 2), out nth)) rest = rest.Substring(0, hash);
                else nth = 1;
                screen = Engine.Frame(click: rest, nth: nth);
                break;
            case "toggle":
                SkinSearchPlugin.ToggleTab(rest);
                screen = Engine.Frame();
                break;
            case "screen":
                // Expects width and height as two integers, as in "screen 1280 720".
                var size = rest.Split(' ').Select(int.Parse).ToArray();
                Screen.width = size[0];
                Screen.height = size[1];
                screen = Engine.Frame();
                break;
            case "frame":
                screen = Engine.Frame();
                break;
            default:
                return "unknown command: " + line;
        }
        return screen + Status();
    }

    /// <summary>
    /// Reads the state that Start created, so Start must have run first; the player part shows "no
    /// player" when the world handler has none.
    /// </summary>
    private static string Status()
    {
        var player = WorldHandler.instance.GetCurrentPlayer();
        var controllers = Core.Instance.GameInput.rewiredMappingHandler.GetRewiredPlayer().controllers;
        string who = player == null ? "no player" : string.Format("character {0} outfit {1} | anim {2} | ability {3}",
            player.character, player.outfit, player.anim, player.ability != null ? player.ability.GetType().Name : "none");
        return string.Format("-- {0} | stage {1} | mouse {2} keyboard {3} | cursor {4} {5}",
            who, Core.Instance.BaseModule.CurrentStage, controllers.Mouse.enabled ? "on" : "off",
            controllers.Keyboard.enabled ? "on" : "off", Cursor.visible ? "shown" : "hidden", Cursor.lockState);
    }
}
