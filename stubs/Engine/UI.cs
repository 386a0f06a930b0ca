// Stand-in for Unity's UI, events and TextMeshPro: the values the project sets and reads, and
// buttons that the host's "click" presses. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new();
        public bool interactable { get; set; } = true;
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// Any value is kept as set here; Unity's Slider clamps value to its minValue and maxValue.
        /// </summary>
        public float value { get; set; }
    }

    public class Image : MonoBehaviour
    {
        /// <summary>
        /// Any value is kept as set here; Unity's Image clamps fillAmount to the range 0 to 1.
        /// </summary>
        public float fillAmount { get; set; } = 1;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : MonoBehaviour { }
    public class TMP_Dropdown : MonoBehaviour { }
}
