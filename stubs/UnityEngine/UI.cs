// Stand-in for the Unity engine's UI (not the engine itself): data holders for what a screen shows,
// and the events a press or an edit raises. Nothing is drawn; the start prints them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke() { foreach (var l in _listeners.ToList()) Engine.Guard(() => l()); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg) { foreach (var l in _listeners.ToList()) Engine.Guard(() => l(arg)); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public enum TextureFormat { ARGB32, RGBA32, RGB24, DXT1, DXT5 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored in this stub.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>Keeps the bytes; a PNG's size is read from its header.</summary>
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            if (bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
                height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            }
            // Any non-empty array counts as loaded, and data that is not a PNG keeps the
            // constructor's size. Unity instead decodes PNG or JPG data and returns false for data
            // it cannot read.
            return bytes.Length > 0;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is ignored in this stub.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get { return GetComponent<Image>(); } }
        /// <summary>
        /// Only the field is read here, unlike Unity, where a CanvasGroup above the control can
        /// also make it non-interactable.
        /// </summary>
        public bool IsInteractable() { return interactable; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;
        ToggleGroup _group;

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null) _group.toggles.Remove(this);
                _group = value;
                if (value != null && isActiveAndEnabled && !value.toggles.Contains(this)) value.toggles.Add(this);
            }
        }

        void OnEnable() { if (_group != null && !_group.toggles.Contains(this)) _group.toggles.Add(this); }
        void OnDisable() { if (_group != null) _group.toggles.Remove(this); }

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                if (!value && _group != null && !_group.allowSwitchOff && _group.toggles.Count(t => t._isOn) == 1) return;
                _isOn = value;
                if (value && _group != null)
                    foreach (var other in _group.toggles.Where(t => t != this && t._isOn).ToList())
                    {
                        other._isOn = false;
                        other.onValueChanged.Invoke(false);
                    }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1f;
        float _value;
        /// <summary>
        /// The value is only clamped here, unlike Unity's Slider, which also raises onValueChanged
        /// and can round to whole numbers.
        /// </summary>
        public float value { get { return _value; } set { _value = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class ToggleGroup : EventSystems.UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff;
        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
    }

    /// <summary>A list to pick from: value is the index of the option picked.</summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// This is a plain field here, unlike Unity, which clamps the value to the options and
        /// raises onValueChanged.
        /// </summary>
        public int value;
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string _text = "";

        public string text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
