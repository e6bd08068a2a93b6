/*
 * Polls one pad each update, folds in the keyboard keys bound to it, and turns the two snapshots
 * into presses, held flags and stick values. Init fills a Keymap from Settings at construction,
 * and again whenever Update sees a different Settings object. Update moves the current pad and
 * keyboard state into the last-state fields before reading new ones, then recomputes every flag,
 * so it must run before the properties are read in that frame. Press properties are consumed by
 * Take when read, while held flags and stick values can be read any number of times.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    /// <summary>
    /// One pad's input merged with the keys bound to it in Settings (Player1* for pad One,
    /// Player2* for pad Two; Three and Four have no keys). A button counts as down when the pad
    /// button or its key is down; Pressed means it went down this update, and answers true once.
    /// </summary>
    public class GamePadHelper
    {
        private PlayerIndex player;
        private Settings settings;
        private Keymap keymap;
        private KeyboardState keyState;
        /// <summary>
        /// These are the previous update's snapshots; Pressed compares against them to find the
        /// update in which a button went down.
        /// </summary>
        private KeyboardState lastKeyState;
        private GamePadState lastState;
        /// <summary>
        /// Each Update sets these and Take clears them; the next Update overwrites them, so a press
        /// that nobody reads in that update is gone.
        /// </summary>
        private bool aPressed, bPressed, xPressed, yPressed, startPressed, upPressed, downPressed, leftPressed, rightPressed, leftTriggerPressed, rightTriggerPressed;

        public GamePadHelper(PlayerIndex player)
        {
            Init(player);
        }

        public GamePadState State { get; private set; }
        public float ThumbStickLeftX { get; private set; }
        public float ThumbStickLeftY { get; private set; }
        public bool APressed { get { return Take(ref aPressed); } }
        public bool BPressed { get { return Take(ref bPressed); } }
        public bool XPressed { get { return Take(ref xPressed); } }
        public bool YPressed { get { return Take(ref yPressed); } }
        public bool StartPressed { get { return Take(ref startPressed); } }
        public bool UpPressed { get { return Take(ref upPressed); } }
        public bool DownPressed { get { return Take(ref downPressed); } }
        public bool LeftPressed { get { return Take(ref leftPressed); } }
        public bool RightPressed { get { return Take(ref rightPressed); } }
        public bool LeftTriggerPressed { get { return Take(ref leftTriggerPressed); } }
        public bool RightTriggerPressed { get { return Take(ref rightTriggerPressed); } }
        /// <summary>
        /// Held flags are recomputed every Update and are not consumed; only A, B and the four
        /// directions have one.
        /// </summary>
        public bool AHeld { get; private set; }
        public bool BHeld { get; private set; }
        public bool UpHeld { get; private set; }
        public bool DownHeld { get; private set; }
        public bool LeftHeld { get; private set; }
        public bool RightHeld { get; private set; }

        /// <summary>
        /// Reads this pad's key bindings from the current Settings.
        /// </summary>
        public void Init(PlayerIndex player)
        {
            this.player = player;
            settings = CaveInGame.Settings;
            // A fresh Keymap is made on each Init, so re-reading Settings drops every earlier
            // binding.
            keymap = new Keymap();
            // Any index other than One reads the Player2 settings; Bind then swaps them for
            // Keys.None on Three and Four.
            bool one = (player == PlayerIndex.One);
            Bind(GamePadKeys.Start, one ? settings.Player1Start : settings.Player2Start);
            Bind(GamePadKeys.Back, one ? settings.Player1Back : settings.Player2Back);
            Bind(GamePadKeys.A, one ? settings.Player1A : settings.Player2A);
            Bind(GamePadKeys.B, one ? settings.Player1B : settings.Player2B);
            Bind(GamePadKeys.X, one ? settings.Player1X : settings.Player2X);
            Bind(GamePadKeys.Y, one ? settings.Player1Y : settings.Player2Y);
            Bind(GamePadKeys.Up, one ? settings.Player1Up : settings.Player2Up);
            Bind(GamePadKeys.Down, one ? settings.Player1Down : settings.Player2Down);
            Bind(GamePadKeys.Left, one ? settings.Player1Left : settings.Player2Left);
            Bind(GamePadKeys.Right, one ? settings.Player1Right : settings.Player2Right);
            Bind(GamePadKeys.LeftTrigger, one ? settings.Player1LeftTrigger : settings.Player2LeftTrigger);
            Bind(GamePadKeys.RightTrigger, one ? settings.Player1RightTrigger : settings.Player2RightTrigger);
            Bind(GamePadKeys.ThumbstickLeftXMin, one ? settings.Player1ThumbstickLeftXmin : settings.Player2ThumbstickLeftXmin);
            Bind(GamePadKeys.ThumbstickLeftXMax, one ? settings.Player1ThumbstickLeftXmax : settings.Player2ThumbstickLeftXmax);
            Bind(GamePadKeys.ThumbstickLeftYMin, one ? settings.Player1ThumbstickLeftYmin : settings.Player2ThumbstickLeftYmin);
            Bind(GamePadKeys.ThumbstickLeftYMax, one ? settings.Player1ThumbstickLeftYmax : settings.Player2ThumbstickLeftYmax);
        }

        private void Bind(GamePadKeys gk, Keys k)
        {
            keymap.Add(gk, (player == PlayerIndex.One || player == PlayerIndex.Two) ? k : Keys.None);
        }

        public void Update(Game game, KeyboardState keyState)
        {
            // Settings are replaced when settings.xml is loaded; take its bindings then.
            if (settings != CaveInGame.Settings)
                Init(player);

            // The shift must come before the new reads, otherwise last and current would be the
            // same state and Pressed would never fire.
            lastState = State;
            lastKeyState = this.keyState;
            State = GamePad.GetState(player);
            // The keyboard state is supplied by the caller rather than read here.
            this.keyState = keyState;

            // Keys override the pad: a stick at 0.4 with the max key down reads 1.0.
            ThumbStickLeftX = Stick(State.ThumbSticks.Left.X, GamePadKeys.ThumbstickLeftXMin, GamePadKeys.ThumbstickLeftXMax);
            ThumbStickLeftY = Stick(State.ThumbSticks.Left.Y, GamePadKeys.ThumbstickLeftYMin, GamePadKeys.ThumbstickLeftYMax);

            aPressed = Pressed(Buttons.A, GamePadKeys.A);
            bPressed = Pressed(Buttons.B, GamePadKeys.B);
            xPressed = Pressed(Buttons.X, GamePadKeys.X);
            yPressed = Pressed(Buttons.Y, GamePadKeys.Y);
            startPressed = Pressed(Buttons.Start, GamePadKeys.Start);
            upPressed = Pressed(Buttons.DPadUp, GamePadKeys.Up);
            downPressed = Pressed(Buttons.DPadDown, GamePadKeys.Down);
            leftPressed = Pressed(Buttons.DPadLeft, GamePadKeys.Left);
            rightPressed = Pressed(Buttons.DPadRight, GamePadKeys.Right);
            leftTriggerPressed = Pressed(Buttons.LeftTrigger, GamePadKeys.LeftTrigger);
            rightTriggerPressed = Pressed(Buttons.RightTrigger, GamePadKeys.RightTrigger);

            // Unlike the Pressed flags, these stay true for every update the button or key is
            // down, including the first.
            AHeld = Down(State, this.keyState, Buttons.A, GamePadKeys.A);
            BHeld = Down(State, this.keyState, Buttons.B, GamePadKeys.B);
            UpHeld = Down(State, this.keyState, Buttons.DPadUp, GamePadKeys.Up);
            DownHeld = Down(State, this.keyState, Buttons.DPadDown, GamePadKeys.Down);
            LeftHeld = Down(State, this.keyState, Buttons.DPadLeft, GamePadKeys.Left);
            RightHeld = Down(State, this.keyState, Buttons.DPadRight, GamePadKeys.Right);
        }

        /// <summary>
        /// A press is given to its first reader only, so an overlay opened by a press (the pause
        /// menu on Start, the quit question on B) does not take the same press in that update.
        /// </summary>
        private static bool Take(ref bool pressed)
        {
            // This reads and clears, so a second read in the same update returns false.
            bool b = pressed;
            pressed = false;
            return b;
        }

        private bool Down(GamePadState state, KeyboardState keys, Buttons button, GamePadKeys gk)
        {
            // Either source counts. Combined with Pressed, this means holding pad A and then
            // pressing its key gives no new press, since the combined state was already down.
            return state.IsButtonDown(button) || keys.IsKeyDown(keymap.Get(gk));
        }

        private bool Pressed(Buttons button, GamePadKeys gk)
        {
            // For example, down now and up last update gives true; down in both gives false, so a
            // held button fires only once.
            return Down(State, keyState, button, gk) && !Down(lastState, lastKeyState, button, gk);
        }

        /// <summary>
        /// A bound stick key gives the full deflection (-1 or +1, up is +1 as on a pad).
        /// </summary>
        private float Stick(float value, GamePadKeys min, GamePadKeys max)
        {
            // Min is tested first, so with both keys down the result is -1.
            if (keyState.IsKeyDown(keymap.Get(min)))
                return -1.0f;
            if (keyState.IsKeyDown(keymap.Get(max)))
                return 1.0f;
            return value;
        }

        public Keys GetKey(GamePadKeys key)
        {
            // This is Keys.None for pads Three and Four, as Bind stores it.
            return keymap.Get(key);
        }

        public Keys[] GetPressedKeys()
        {
            // Returns every key down in the last keyboard snapshot, whether bound or not.
            return keyState.GetPressedKeys();
        }
    }
}
