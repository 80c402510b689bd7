/*
 * Polls the keyboard, the mouse and the first gamepad, keeping both this frame's snapshot and the
 * previous one, so queries can tell a held button from one that changed this frame. Update must
 * run once per frame before any query. A second call in the same frame copies the current state
 * into the previous one, so the Down and Up queries would then usually report nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CircuitCracker
{
    static class Input
    {
        private static KeyboardState keyboard, lastKeyboard;
        private static MouseState mouse, lastMouse;
        private static GamePadState gamePad, lastGamePad;

        public static void Update()
        {
            lastKeyboard = keyboard;
            lastMouse = mouse;
            lastGamePad = gamePad;
            keyboard = Keyboard.GetState();
            mouse = Mouse.GetState();
            gamePad = GamePad.GetState(PlayerIndex.One);
        }

        public static bool GetButton(Keys key) => keyboard.IsKeyDown(key);
        public static bool GetButton(Buttons button) => gamePad.IsButtonDown(button);

        /// <summary>
        /// Down means pressed now but not in the previous snapshot, so it is true for one frame per
        /// press.
        /// </summary>
        public static bool GetButtonDown(Keys key) => keyboard.IsKeyDown(key) && lastKeyboard.IsKeyUp(key);
        public static bool GetButtonDown(Buttons button) => gamePad.IsButtonDown(button) && lastGamePad.IsButtonUp(button);
        public static bool GetButtonDown(MouseButton button) => IsPressed(mouse, button) && !IsPressed(lastMouse, button);
        public static bool GetButtonUp(MouseButton button) => !IsPressed(mouse, button) && IsPressed(lastMouse, button);

        public static Point GetMousePosition() => mouse.Position;

        private static bool IsPressed(MouseState state, MouseButton button)
        {
            // MouseButton is read as flags: the state counts as pressed when any one of the named
            // buttons is down.
            return button.HasFlag(MouseButton.Left) && state.LeftButton == ButtonState.Pressed
                || button.HasFlag(MouseButton.Middle) && state.MiddleButton == ButtonState.Pressed
                || button.HasFlag(MouseButton.Right) && state.RightButton == ButtonState.Pressed;
        }
    }
}
