// Stand-in for the CrewBoom plug-in: its character database reads stand-in bundles (text files of
// "Field: value" lines) from <ConfigPath>/CrewBoom, and its API keeps the next character override.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using CrewBoom.Data;
using CrewBoomMono;
using Reptile;
using UnityEngine;

namespace CrewBoom
{
    [BepInPlugin("CrewBoom", "Crew Boom", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        void Awake() { CharacterDatabase.Initialize(); }
    }

    public static class CharacterDatabase
    {
        private static readonly Dictionary<Guid, string> _characterBundlePaths = new Dictionary<Guid, string>();
        private static readonly Dictionary<Guid, CustomCharacter> _customCharacters = new Dictionary<Guid, CustomCharacter>();
        private static readonly Dictionary<Characters, List<Guid>> _characterReplacementIds = new Dictionary<Characters, List<Guid>>();

        public static bool Initialized { get; private set; }
        public static Guid? CharacterOverride { get; private set; }

        public static void Initialize()
        {
            _characterBundlePaths.Clear();
            _customCharacters.Clear();
            _characterReplacementIds.Clear();
            CharacterOverride = null;
            var newSlot = Characters.MAX;
            string folder = Path.Combine(Paths.ConfigPath, "CrewBoom");
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            foreach (var path in files)
            {
                var fields = File.ReadAllLines(path).Where(l => l.Contains(':'))
                    .ToDictionary(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim());
                var definition = new CharacterDefinition { CharacterName = fields["CharacterName"], Id = fields["Id"] };
                if (fields.TryGetValue("Graffiti", out var graffiti))
                    definition.Graffiti = new Material { name = graffiti, mainTexture = new Texture { name = graffiti } };
                var id = Guid.Parse(definition.Id);

                // A character that replaces none of the game's gets a slot of its own after MAX.
                Characters slot;
                if (!Enum.TryParse(fields["CharacterToReplace"], out slot) || slot == Characters.NONE) slot = ++newSlot;
                _characterBundlePaths[id] = path;
                _customCharacters[id] = new CustomCharacter { Definition = definition };
                if (!_characterReplacementIds.TryGetValue(slot, out var ids)) _characterReplacementIds[slot] = ids = new List<Guid>();
                ids.Add(id);
            }
            Initialized = true;
        }

        public static bool GetCharacter(Guid id, out CustomCharacter character)
        {
            return _customCharacters.TryGetValue(id, out character);
        }

        // The skin the game's cypher shows for a slot: the first one that takes it.
        public static bool GetCharacter(Characters slot, out CustomCharacter character)
        {
            character = null;
            return _characterReplacementIds.TryGetValue(slot, out var ids) && GetCharacter(ids[0], out character);
        }

        public static void SetCharacterOverride(Guid id)
        {
            CharacterOverride = id;
            Debug.Log("[CrewBoom] The next character loaded will be " + id);
        }
    }
}

namespace CrewBoom.Data
{
    public class CustomCharacter
    {
        public CharacterDefinition Definition;
    }
}

namespace CrewBoomMono
{
    public class CharacterDefinition : MonoBehaviour
    {
        public string CharacterName;
        public string Id;
        public Material Graffiti;
    }
}

namespace CrewBoomAPI
{
    public static class CrewBoomAPIDatabase
    {
        public static bool IsInitialized => CrewBoom.CharacterDatabase.Initialized;

        public static void OverrideNextCharacterLoadedWithGuid(Guid id)
        {
            CrewBoom.CharacterDatabase.SetCharacterOverride(id);
        }
    }
}
