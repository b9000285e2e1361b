// Stand-in for Unity's events and uGUI packages, written from what this game calls; it is not
// Unity's code. The host clicks a Button through UnityHost.ClickButton.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color selectedColor { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, selectedColor = Color.white };
    }

    public class Slider : MonoBehaviour
    {
        private float _maxValue = 1f;
        private float _value;

        /// <summary>The value is kept within 0..maxValue.</summary>
        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                this.value = _value;
            }
        }

        /// <summary>
        /// The lower bound is fixed at 0 and setting a value raises no event, whereas Unity's
        /// Slider has a settable minValue and fires onValueChanged.
        /// </summary>
        public float value
        {
            get => _value;
            set => _value = value < 0f ? 0f : value > _maxValue ? _maxValue : value;
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
