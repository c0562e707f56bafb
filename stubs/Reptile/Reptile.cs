// Stand-in for the game's own code (namespace Reptile): its characters and stages, the core with its
// input and stage manager, the world handler and the player.
using UnityEngine;

namespace Reptile
{
    public enum Characters { NONE = -1, girl1, frank, ringdude, metalHead, blockGuy, spaceGirl, MAX }

    public enum Stage { NONE = -1, hideout, downhill, square, tower, Mall, MAX }

    public class Core
    {
        public static Core Instance;
        public GameInput GameInput = new GameInput();
        public BaseModule BaseModule = new BaseModule();
    }

    public class GameInput
    {
        public RewiredMappingHandler rewiredMappingHandler = new RewiredMappingHandler();
    }

    public class RewiredMappingHandler
    {
        private readonly Rewired.Player _player = new Rewired.Player();
        public Rewired.Player GetRewiredPlayer() { return _player; }
    }

    public class BaseModule
    {
        public Stage CurrentStage;
        public StageManager StageManager;
        public BaseModule() { StageManager = new StageManager(this); }
    }

    public class StageManager
    {
        private readonly BaseModule _module;
        public StageManager(BaseModule module) { _module = module; }

        /// <summary>
        /// This stub only logs and sets CurrentStage at once, while the game's StageManager leaves
        /// the current stage and loads the new one.
        /// </summary>
        public void ExitCurrentStage(Stage newStage)
        {
            Debug.Log("Stage: leaving " + _module.CurrentStage + " for " + newStage);
            _module.CurrentStage = newStage;
        }
    }

    public class WorldHandler
    {
        public static WorldHandler instance;
        public Player player;
        public Player GetCurrentPlayer() { return player; }
    }

    public class Ability { }
    public class SitAbility : Ability { }

    public class UI
    {
        public bool on;
        public void TurnOn(bool on) { this.on = on; }
    }

    public class Player : MonoBehaviour
    {
        public Characters character;
        public int outfit;
        public int anim;
        public Ability ability;
        public SitAbility sitAbility = new SitAbility();
        public UI ui = new UI();

        public void ActivateAbility(Ability a) { ability = a; }
        /// <summary>
        /// This stub only stores the hash and ignores the other three arguments, while the game's
        /// Player plays the animation on its animator.
        /// </summary>
        public void PlayAnim(int newAnim, bool forceOverwrite = false, bool instant = false, float atTime = -1f) { anim = newAnim; }

        public void SetCharacter(Characters setChar, int setOutfit = 0)
        {
            character = setChar;
            outfit = setOutfit;
        }
    }
}
