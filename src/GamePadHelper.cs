using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    /// <summary>
    /// One pad's input merged with the keys bound to it in Settings.
    /// </summary>
    public class GamePadHelper
    {
        public GamePadHelper(PlayerIndex player) { }

        public GamePadState State { get; private set; }
        public float ThumbStickLeftX { get; private set; }
        public float ThumbStickLeftY { get; private set; }
        public bool APressed { get; private set; }
        public bool BPressed { get; private set; }
        public bool XPressed { get; private set; }
        public bool YPressed { get; private set; }
        public bool StartPressed { get; private set; }
        public bool UpPressed { get; private set; }
        public bool DownPressed { get; private set; }
        public bool LeftPressed { get; private set; }
        public bool RightPressed { get; private set; }
        public bool LeftTriggerPressed { get; private set; }
        public bool RightTriggerPressed { get; private set; }
        public bool AHeld { get; private set; }
        public bool BHeld { get; private set; }
        public bool UpHeld { get; private set; }
        public bool DownHeld { get; private set; }
        public bool LeftHeld { get; private set; }
        public bool RightHeld { get; private set; }

        public void Init(PlayerIndex player) { }
        public void Update(Game game, KeyboardState keyState) { }
        public Keys GetKey(GamePadKeys key) { return Keys.None; }
        public Keys[] GetPressedKeys() { return new Keys[0]; }
    }
}
