// Stand-in for the Unity engine's legacy Input manager (UnityEngine.Input, KeyCode) and the Input
// System package (UnityEngine.InputSystem): keys, buttons, axes, pads and mice that a host presses and
// connects. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Minus, Equals,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadPlus, KeypadMinus, KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftShift, RightShift, LeftControl, RightControl,
        Mouse0, Mouse1, Mouse2,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        Joystick1Button0, Joystick1Button1
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> hostAxes = new Dictionary<string, float>();
        internal static readonly List<string> joysticks = new List<string>();

        private static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 } },
            { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } },
            { "Jump", new[] { KeyCode.Space, KeyCode.JoystickButton3 } },
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 } },
        };

        /// <summary>The host presses a key (or Mouse0-2) for the next frame; it stays held until released.</summary>
        public static void Press(KeyCode key)
        {
            held.Add(key);
            downFrame[key] = Time.frameCount + 1;
        }

        public static void Release(KeyCode key) => held.Remove(key);

        /// <summary>The host sets "Mouse X", "Mouse Y", or the project's stick axes "3rd axis" and "4th axis".</summary>
        public static void SetAxis(string axis, float value) => hostAxes[axis] = value;

        /// <summary>The host connects a joystick by the name the engine reports.</summary>
        public static void ConnectJoystick(string name) => joysticks.Add(name);

        internal static void Reset()
        {
            downFrame.Clear();
            held.Clear();
            hostAxes.Clear();
            joysticks.Clear();
            Gamepad.current = null;
            Mouse.current = null;
        }

        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool anyKeyDown => downFrame.Values.Any(f => f == Time.frameCount);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        /// <summary>
        /// An unknown button name throws KeyNotFoundException from the dictionary in this stub,
        /// unlike Unity, which throws ArgumentException saying the button is not set up; the only
        /// names defined are the four in buttons.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttons[buttonName].Any(GetKeyDown);

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
                case "Vertical": return Pair(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
                case "Mouse X":
                case "Mouse Y":
                case "3rd axis":
                case "4th axis":
                    return hostAxes.TryGetValue(axisName, out float v) ? v : 0f;
                default:
                    throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        /// <summary>
        /// GetAxisRaw and GetAxis give the same value here, and the keyboard axes jump straight to
        /// -1, 0 or 1; in Unity GetAxis smooths key axes by the Input Manager's sensitivity and
        /// gravity, and only GetAxisRaw is unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        private static float Pair(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
            => (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);

        public static string[] GetJoystickNames() => joysticks.ToArray();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private int pressFrame = -1;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        /// <summary>The host presses the button for the next frame; it stays held until released.</summary>
        public void Press()
        {
            isPressed = true;
            pressFrame = Time.frameCount + 1;
        }

        public void Release() => isPressed = false;
    }

    public class DpadControl
    {
        public ButtonControl up { get; } = new ButtonControl();
        public ButtonControl down { get; } = new ButtonControl();
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();
    }

    public class StickControl
    {
        /// <summary>The host sets the stick's position.</summary>
        public Vector2 value;

        /// <summary>
        /// Gives the value exactly as the host set it, with no deadzone, whereas Unity's gamepad
        /// sticks apply a stick deadzone processor by default.
        /// </summary>
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Gamepad
    {
        /// <summary>Null until the host connects a pad (by setting it).</summary>
        public static Gamepad current { get; set; }

        public DpadControl dpad { get; } = new DpadControl();
        public StickControl leftStick { get; } = new StickControl();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();

        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }

    public class Mouse
    {
        /// <summary>Null until the host connects a mouse (by setting it).</summary>
        public static Mouse current { get; set; }

        public Vector2 warpedTo { get; private set; }

        public void WarpCursorPosition(Vector2 position) => warpedTo = position;
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        // What a bound handler gets; the host makes one per phase, as PlayerInput does.
        public struct CallbackContext
        {
            private readonly InputActionPhase phase;

            public CallbackContext(InputActionPhase phase) { this.phase = phase; }

            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
        public Color lightBarColor { get; private set; }

        public void SetLightBarColor(Color color) => lightBarColor = color;
    }

    public class DualSenseGamepadHID : Gamepad
    {
        public Color lightBarColor { get; private set; }

        public void SetLightBarColor(Color color) => lightBarColor = color;
    }
}
