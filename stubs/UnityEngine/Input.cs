// Stand-in for Unity's Input System package (UnityEngine.InputSystem), which can't be had here:
// the keyboard keys and mouse controls that the game reads, set by the player loop each frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }
    public sealed class KeyControl : ButtonControl { }
    public class Vector2Control
    {
        internal Vector2 Value;
        public Vector2 ReadValue() => Value;
    }
    public sealed class DeltaControl : Vector2Control { }
}

namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl f2Key { get; } = new KeyControl();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
        /// <summary>The key of a typed name: d, f2, r, escape, space, 1, 2, 3.</summary>
        internal KeyControl Key(string name)
        {
            var keys = new Dictionary<string, KeyControl> { ["d"] = dKey, ["f2"] = f2Key, ["r"] = rKey, ["escape"] = escapeKey, ["space"] = spaceKey, ["1"] = digit1Key, ["2"] = digit2Key, ["3"] = digit3Key };
            return keys.TryGetValue(name.ToLowerInvariant(), out KeyControl key) ? key : null;
        }
        internal void Release() { foreach (string name in new[] { "d", "f2", "r", "escape", "space", "1", "2", "3" }) Key(name).wasPressedThisFrame = false; }
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public DeltaControl delta { get; } = new DeltaControl();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }
}
