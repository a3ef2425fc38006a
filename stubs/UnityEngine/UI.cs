// Stand-in for the Unity engine: the canvas and the UI components. Value setters raise onValueChanged only
// when the value changes. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>A screen-space canvas covering the whole screen.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>Canvas units to screen pixels: 1, or what a <see cref="CanvasScaler"/> on the canvas gives.</summary>
        public float scaleFactor
        {
            // In this stub the value is computed on every read from a CanvasScaler on the same
            // object. In Unity scaleFactor is a settable property that the scaler writes during
            // its own update.
            get
            {
                CanvasScaler scaler = GetComponent<CanvasScaler>();
                return scaler ? scaler.ScaleFactor : 1;
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Scales with the screen size: the width and height ratios to the reference, mixed logarithmically.</summary>
    [RequireComponent(typeof(Canvas))]
    public sealed class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }

        internal float ScaleFactor
        {
            get
            {
                // This stub always uses the scale-with-screen-size formula. Unity's CanvasScaler
                // has a uiScaleMode that defaults to constant pixel size, which uses a fixed
                // factor instead.
                if (referenceResolution.x <= 0 || referenceResolution.y <= 0) return 1;
                float w = MathF.Log2(Screen.width / referenceResolution.x), h = MathF.Log2(Screen.height / referenceResolution.y);
                return MathF.Pow(2, w + (h - w) * Mathf.Clamp01(matchWidthOrHeight));
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        string value = string.Empty;

        public string text
        {
            get => value;
            set => this.value = value ?? string.Empty;
        }

        public int fontSize { get; set; } = 14;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool value;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }

    }

    /// <summary>The value stays within <see cref="minValue"/> and <see cref="maxValue"/>, rounded if <see cref="wholeNumbers"/>.</summary>
    public class Slider : Selectable
    {
        float min, max = 1, current;
        bool whole;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current, true);
            }
        }

        public bool wholeNumbers
        {
            get => whole;
            set
            {
                whole = value;
                Set(current, true);
            }
        }

        public float value
        {
            get => current;
            set => Set(value, true);
        }


        void Set(float input, bool notify)
        {
            float value = Mathf.Clamp(input, min, max);
            if (whole) value = Mathf.Round(value);
            if (value == current) return;
            current = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    /// <summary>The value is the chosen option's index, kept within the options; the caption shows its text.</summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) => this.text = text;
            public string text { get; set; }
        }

        int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        public int value
        {
            get => current;
            set => Set(value, true);
        }


        void Set(int input, bool notify)
        {
            int value = options.Count == 0 ? 0 : Math.Clamp(input, 0, options.Count - 1);
            if (value == current) return;
            current = value;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(value);
        }

        /// <summary>Empties the list and selects the first item, without notifying.</summary>
        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) this.options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText) captionText.text = current < options.Count ? options[current].text : string.Empty;
        }
    }

    public class InputField : Selectable
    {
        string value = string.Empty;

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        public string text
        {
            get => value;
            set
            {
                value ??= string.Empty;
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
