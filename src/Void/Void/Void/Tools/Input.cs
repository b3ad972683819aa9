/*
 * Polls the keyboard and four gamepads once per frame, when Game.Update calls Update, and answers
 * every query from that snapshot. The keyboard is read through the readKeyboard delegate, which
 * the tests replace to script key presses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Tools.it {
    class Input {
        public Func<KeyboardState> readKeyboard = Keyboard.GetState;
        public KeyboardState keyboard;
        public GamePadState[] gamePads = new GamePadState[4], lastGamePads = new GamePadState[4];

        public void Update() {
            keyboard = readKeyboard();
            for (int i = 0; i < gamePads.Length; i++) {
                // The previous state is saved before the new poll so that IsButtonPressed can tell
                // a fresh press from a held button.
                lastGamePads[i] = gamePads[i];
                gamePads[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// True on every frame the key is held; no earlier keyboard state is kept, so a fresh press
        /// cannot be told from a held key.
        /// </summary>
        public bool IsKeyPressed(Keys key) {
            return keyboard.IsKeyDown(key);
        }

        public bool IsButtonHeld(Buttons button, PlayerIndex index) {
            return gamePads[(int)index].IsButtonDown(button);
        }

        /// <summary>
        /// True only on the first frame the button is down.
        /// </summary>
        public bool IsButtonPressed(Buttons button, PlayerIndex index) {
            return gamePads[(int)index].IsButtonDown(button) && lastGamePads[(int)index].IsButtonUp(button);
        }

        public void GetLeftStickPosition(PlayerIndex index, out float x, out float y) {
            x = gamePads[(int)index].ThumbSticks.Left.X;
            y = gamePads[(int)index].ThumbSticks.Left.Y;
        }
    }
}
