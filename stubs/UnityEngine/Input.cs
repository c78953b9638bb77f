// Stand-in for the Unity engine, written from this game's calls: the Input System's keyboard and mouse,
// pressed, held and released by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space, E, F, Q, Mouse0 }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool down;
        internal int pressedFrame = -1;
        internal int releasedFrame = -1;

        public bool isPressed => down;
        // True on the first frame the button is down.
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        internal void Set(bool value, int frame)
        {
            if (value == down)
            {
                return;
            }

            down = value;
            if (value)
            {
                pressedFrame = frame;
            }
            else
            {
                releasedFrame = frame;
            }
        }
    }

    public sealed class KeyControl : ButtonControl
    {
    }

    public sealed class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public sealed class Keyboard
    {
        private readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        /// <summary>
        /// Always an instance here, whereas the Input System's Keyboard.current is null when no
        /// keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        private KeyControl Key(string name)
        {
            if (!keys.TryGetValue(name, out KeyControl key))
            {
                key = new KeyControl();
                keys[name] = key;
            }

            return key;
        }

        public KeyControl wKey => Key("w");
        public KeyControl aKey => Key("a");
        public KeyControl sKey => Key("s");
        public KeyControl dKey => Key("d");
        public KeyControl cKey => Key("c");
        public KeyControl eKey => Key("e");
        public KeyControl fKey => Key("f");
        public KeyControl gKey => Key("g");
        public KeyControl qKey => Key("q");
        public KeyControl spaceKey => Key("space");
        public KeyControl leftShiftKey => Key("shift");
        public KeyControl leftCtrlKey => Key("ctrl");
        public KeyControl enterKey => Key("enter");
        public KeyControl numpadEnterKey => Key("numpadenter");
        public KeyControl escapeKey => Key("escape");

        internal bool Has(string name) => name switch
        {
            "w" or "a" or "s" or "d" or "c" or "e" or "f" or "g" or "q" or "space" or "shift" or "ctrl" or "enter" or "escape" => true,
            _ => false
        };

        internal KeyControl Get(string name) => Key(name);

        internal void ReleaseAll()
        {
            foreach (KeyControl key in keys.Values)
            {
                key.down = false;
                key.pressedFrame = key.releasedFrame = -1;
            }
        }
    }

    public sealed class Mouse
    {
        /// <summary>
        /// Always an instance here, whereas the Input System gives null when no mouse is connected.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }
}
