// Stand-in for Unity's Input System package, written from what this game calls; it is not its
// code. The keyboard exists once the host has pressed a key; a press counts for the next frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        F3
    }

    public class Keyboard
    {
        private HashSet<Key> _queued = new HashSet<Key>();
        private HashSet<Key> _thisFrame = new HashSet<Key>();

        public static Keyboard current { get; internal set; }

        public KeyControl this[Key key] => new KeyControl(_thisFrame.Contains(key));

        internal void Press(Key key) => _queued.Add(key);

        internal void BeginFrame()
        {
            _thisFrame = _queued;
            _queued = new HashSet<Key>();
        }

        internal void EndFrame() => _thisFrame.Clear();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal KeyControl(bool pressed) => wasPressedThisFrame = pressed;

        public bool wasPressedThisFrame { get; }
    }
}
