// Stand-in for the Bunch of Emotes plug-in, holding the static members that the Skin Search plug-in
// reads by reflection. Its bundle is a text file of "custom: X", "game: X" and "favourite: X" lines,
// and its lists stay empty until AddAnimationClipToController and initEmotes load them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Reptile;
using UnityEngine;

namespace BunchOfEmotes
{
    [BepInPlugin("com.Dragsun.BunchOfEmotes", "Bunch of Emotes", "1.0.0")]
    public class BunchOfEmotesPlugin : BaseUnityPlugin
    {
        public static Dictionary<int, string> myCustomAnims, myCustomAnims2, myCustomAnimsInject;
        public static bool customMenu;
        public static int myAnimationKey;
        public static Object myAnim;
        public static string BunchOfEmotesPath;
        public static bool inAnimation;
        private static readonly List<string> Clips = new List<string>();

        public static Player player => WorldHandler.instance?.GetCurrentPlayer();

        void Awake()
        {
            BunchOfEmotesPath = Path.Combine(Paths.PluginPath, "BunchOfEmotes");
            myCustomAnims = new Dictionary<int, string>();
            myCustomAnims2 = new Dictionary<int, string>();
            myCustomAnimsInject = new Dictionary<int, string>();
            customMenu = false;
            inAnimation = false;
            myAnimationKey = 0;
            Clips.Clear();
            string bundle = Path.Combine(BunchOfEmotesPath, "bunchofemotes");
            myAnim = File.Exists(bundle) ? new Object { name = "bunchofemotes" } : null;
        }

        public static void AddAnimationClipToController(Object anim, string path)
        {
            Clips.Clear();
            Clips.AddRange(File.ReadAllLines(path).Where(l => l.Contains(':')));
        }

        public static void initEmotes()
        {
            myCustomAnims2 = Emotes("custom");
            myCustomAnimsInject = Emotes("favourite");
            myCustomAnims = customMenu ? new Dictionary<int, string>(myCustomAnims2) : Emotes("game");
            myAnimationKey = myCustomAnims.Keys.FirstOrDefault();
        }

        private static Dictionary<int, string> Emotes(string list)
        {
            var emotes = new Dictionary<int, string>();
            foreach (var line in Clips)
            {
                int colon = line.IndexOf(':');
                if (line.Substring(0, colon).Trim() != list) continue;
                string name = line.Substring(colon + 1).Trim();
                emotes[Animator.StringToHash(name)] = name;
            }
            return emotes;
        }
    }
}
