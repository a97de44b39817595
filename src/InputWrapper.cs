/*
 * Merges keyboard and up to three gamepads into one set of logical controls. isPressed answers
 * whether a control is down on any source, and for gamepads it also reports which one. Every
 * isPressed call stores its answer per control, and wasPreviouslyPressed returns that stored
 * answer and refreshes it, so callers can detect a new press by comparing the two. The analog
 * getters add the matching thumbstick of every pad to four keyboard keys, without clamping the
 * sum.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MrBeatLoop {
    class InputWrapper {

        /// <summary>
        /// Values run 0 to 8, and maxButtons (9) is only the array size. It is not a real control
        /// and has no key or button.
        /// </summary>
        public enum GameControl : int {
            directionUp = 0,
            directionDown,
            directionRight,
            directionLeft,
            buttonStartPause,
            buttonPositive,
            buttonNegative,
            buttonX,
            buttonY,
            maxButtons
        };

        /// <summary>
        /// The most recent pressed state of each control, written by both isPressed and
        /// wasPreviouslyPressed.
        /// </summary>
        private bool[] m_previouslyPressed;

        public InputWrapper() {
            m_previouslyPressed = new bool[(int)GameControl.maxButtons];
        }

        /// <summary>
        /// Returns the state recorded by the last isPressed or wasPreviouslyPressed call for this
        /// control, then records the current state. So isPressed true together with this false
        /// means the press began since that last call. An isPressed call made in between overwrites
        /// the stored value.
        /// </summary>
        public bool wasPreviouslyPressed(GameControl control) {
            bool retval = m_previouslyPressed[(int)control];
            m_previouslyPressed[(int)control] = isPressed(control);
            return retval;
        }

        /// <summary>
        /// Players One to Three are summed, so two pads held fully right give X = 2. Pressing D as
        /// well gives 3. W adds +1 to Y, which matches the thumbstick convention where up is
        /// positive.
        /// </summary>
        public Vector2 getLeftAnalog() {
            Vector2 retVal = new Vector2();
            for (int p = 0; p < 3; p++) {
                GamePadState state = GamePad.GetState((PlayerIndex)p);
                retVal += state.ThumbSticks.Left;
            }
            KeyboardState keyState = Keyboard.GetState();
            if (keyState.IsKeyDown(Keys.A))
                retVal += new Vector2(-1, 0.0f);
            if (keyState.IsKeyDown(Keys.D))
                retVal += new Vector2(+1, 0.0f);
            if (keyState.IsKeyDown(Keys.W))
                retVal += new Vector2(0.0f, +1);
            if (keyState.IsKeyDown(Keys.S))
                retVal += new Vector2(0.0f, -1);
            return retVal;

        }

        /// <summary>
        /// Same summing as getLeftAnalog, with F/H/T/G standing in for left/right/up/down on the
        /// keyboard.
        /// </summary>
        public Vector2 getRightAnalog() {
            Vector2 retVal = new Vector2();
            for (int p = 0; p < 3; p++) {
                GamePadState state = GamePad.GetState((PlayerIndex)p);
                retVal += state.ThumbSticks.Right;
            }
            KeyboardState keyState = Keyboard.GetState();
            if (keyState.IsKeyDown(Keys.F))
                retVal += new Vector2(-1, 0.0f);
            if (keyState.IsKeyDown(Keys.H))
                retVal += new Vector2(+1, 0.0f);
            if (keyState.IsKeyDown(Keys.T))
                retVal += new Vector2(0.0f, +1);
            if (keyState.IsKeyDown(Keys.G))
                retVal += new Vector2(0.0f, -1);
            return retVal;
        }

        /// <summary>
        /// Convenience overload that throws away the controller index but still updates the stored
        /// pressed state.
        /// </summary>
        public bool isPressed(GameControl control) {
            int dummy; return isPressed(control, out dummy);
        }


        /// <summary>
        /// The keyboard is checked first and never sets controllerIndex. Keys: arrows for
        /// directions, Enter for start, Space for positive, LeftControl for negative, X and C for X
        /// and Y.
        /// </summary>
        public bool isPressed(GameControl control, out int controllerIndex) {
            controllerIndex = -1;
            KeyboardState keyState = Keyboard.GetState();
            bool isButtonPressed = false;
            switch (control) {
                case GameControl.directionUp:
                    if (keyState.IsKeyDown(Keys.Up))
                        isButtonPressed = true;
                    break;
                case GameControl.directionDown:
                    if (keyState.IsKeyDown(Keys.Down))
                        isButtonPressed = true;
                    break;
                case GameControl.directionLeft:
                    if (keyState.IsKeyDown(Keys.Left))
                        isButtonPressed = true;
                    break;
                case GameControl.directionRight:
                    if (keyState.IsKeyDown(Keys.Right))
                        isButtonPressed = true;
                    break;
                case GameControl.buttonStartPause:
                    if (keyState.IsKeyDown(Keys.Enter))
                        isButtonPressed = true;
                    break;
                case GameControl.buttonPositive:
                    if (keyState.IsKeyDown(Keys.Space))
                        isButtonPressed = true;
                    break;
                case GameControl.buttonNegative:
                    if (keyState.IsKeyDown(Keys.LeftControl))
                        isButtonPressed = true;
                    break;
                case GameControl.buttonX:
                    if (keyState.IsKeyDown(Keys.X))
                        isButtonPressed = true;
                    break;
                case GameControl.buttonY:
                    if (keyState.IsKeyDown(Keys.C))
                        isButtonPressed = true;
                    break;
            }
            // The loop does not stop early, so the highest pad index holding the button wins. With
            // pads 0 and 2 both pressing A, controllerIndex ends at 2. A keyboard-only press
            // returns true with -1.
            int p;
            for (p=0;p<3;p++) { //For now, max three controllers
                GamePadState gamepadState = GamePad.GetState((PlayerIndex)p);
                switch (control) {
                    case GameControl.directionUp:
                        if (gamepadState.IsButtonDown(Buttons.DPadUp)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.directionDown:
                        if (gamepadState.IsButtonDown(Buttons.DPadDown)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.directionLeft:
                        if (gamepadState.IsButtonDown(Buttons.DPadLeft)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.directionRight:
                        if (gamepadState.IsButtonDown(Buttons.DPadRight)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.buttonStartPause:
                        if (gamepadState.IsButtonDown(Buttons.Start)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.buttonPositive:
                        if (gamepadState.IsButtonDown(Buttons.A)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.buttonNegative:
                        if (gamepadState.IsButtonDown(Buttons.B)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.buttonX:
                        if (gamepadState.IsButtonDown(Buttons.X)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                    case GameControl.buttonY:
                        if (gamepadState.IsButtonDown(Buttons.Y)) {
                            isButtonPressed = true;
                            controllerIndex = p;
                        }
                        break;
                }
            }
            // Recording here means wasPreviouslyPressed compares against the most recent query of
            // this control, whichever method made it.
            m_previouslyPressed[(int)control] = isButtonPressed;
            return isButtonPressed;
        }

    }
}
