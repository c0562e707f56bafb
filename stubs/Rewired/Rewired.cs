// Stand-in for the Rewired input library: a player whose mouse and keyboard controllers can be
// switched off.
namespace Rewired
{
    public class Controller
    {
        public bool enabled = true;
    }

    public class Player
    {
        public class ControllerHelper
        {
            public Controller Mouse = new Controller();
            public Controller Keyboard = new Controller();
        }

        public ControllerHelper controllers = new ControllerHelper();
    }
}
