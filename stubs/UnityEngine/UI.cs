// Stand-in for the Unity engine, written from this game's calls: the retained UI (Canvas, uGUI graphics and
// controls, DefaultControls, the event system and its handler interfaces) and the host's click, set and
// describe over it. No layout is computed.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum HorizontalWrapMode { Wrap }
    public enum VerticalWrapMode { Truncate }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
    }

    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) => this.eventSystem = eventSystem;

        internal EventSystem eventSystem { get; }
    }

    /// <summary>
    /// Carries only the event system; Unity's PointerEventData also has the pointer button,
    /// position and hover data, so a handler here can't tell which button was used.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentValue;

        /// <summary>
        /// Unlike Unity, which returns the first EventSystem enabled, this caches whatever the
        /// lookup finds first and keeps it until something assigns current.
        /// </summary>
        public static EventSystem current
        {
            get => currentValue != null ? currentValue : currentValue = FindAnyObjectByType<EventSystem>();
            set => currentValue = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
            {
                return;
            }

            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            BaseEventData data = new BaseEventData(this);
            foreach (IDeselectHandler handler in UI.UiHost.Handlers<IDeselectHandler>(previous))
            {
                UI.UiHost.Guard(() => handler.OnDeselect(data), handler, "OnDeselect");
            }

            foreach (ISelectHandler handler in UI.UiHost.Handlers<ISelectHandler>(selected))
            {
                UI.UiHost.Guard(() => handler.OnSelect(data), handler, "OnSelect");
            }
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }

    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    /// <summary>
    /// Keeps only interactable and colors; Unity's Selectable also handles pointer and select
    /// events, selects itself on press, checks parent CanvasGroups in IsInteractable and tints its
    /// target graphic, none of which happens here.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public virtual bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any click counts here because eventData is never read, unlike Unity's Button, which
            // reacts only to the left pointer button.
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// No option list opens on a click as in Unity, so the value changes only through value or
    /// SetValueWithoutNotify.
    /// </summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int valueIndex;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }

        public int value
        {
            get => valueIndex;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            int clamped = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));
            if (clamped == valueIndex)
            {
                return;
            }

            valueIndex = clamped;
            RefreshShownValue();
            if (notify)
            {
                onValueChanged.Invoke(valueIndex);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            valueIndex = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> optionTexts)
        {
            foreach (string text in optionTexts)
            {
                options.Add(new OptionData(text));
            }

            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = valueIndex < options.Count ? options[valueIndex].text ?? string.Empty : string.Empty;
            }
        }
    }

    /// <summary>
    /// Has no drag handling or wholeNumbers rounding as Unity's Slider does; the value moves only
    /// when it is set.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float minimum;
        private float maximum = 1f;
        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => minimum;
            set
            {
                minimum = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => maximum;
            set
            {
                maximum = value;
                Set(current, true);
            }
        }

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, Math.Min(minimum, maximum), Math.Max(minimum, maximum));
            if (clamped == current)
            {
                return;
            }

            current = clamped;
            if (notify)
            {
                onValueChanged.Invoke(current);
            }
        }
    }

    /// <summary>
    /// Unlike Unity's Toggle, this handles no click and belongs to no group, so isOn changes only
    /// when set.
    /// </summary>
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(on);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    public static class DefaultControls
    {
        /// <summary>
        /// Empty here; Unity's Resources carries the sprites and font that the Create methods use.
        /// </summary>
        public struct Resources
        {
        }

        private static GameObject Create(string name, Transform parent, params Type[] components)
        {
            Type[] types = new Type[components.Length + 1];
            types[0] = typeof(RectTransform);
            components.CopyTo(types, 1);
            GameObject go = new GameObject(name, types);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }

            return go;
        }

        /// <summary>
        /// Builds only the root, Label and Arrow; Unity's version also builds the Template list
        /// with its viewport, item and scrollbar.
        /// </summary>
        public static GameObject CreateDropdown(Resources resources)
        {
            GameObject root = Create("Dropdown", null, typeof(Image), typeof(Dropdown));
            Text label = Create("Label", root.transform, typeof(Text)).GetComponent<Text>();
            Create("Arrow", root.transform, typeof(Image));
            root.GetComponent<Dropdown>().captionText = label;
            return root;
        }

        public static GameObject CreateSlider(Resources resources)
        {
            GameObject root = Create("Slider", null, typeof(Slider));
            Create("Background", root.transform, typeof(Image));
            GameObject fillArea = Create("Fill Area", root.transform);
            Create("Fill", fillArea.transform, typeof(Image));
            GameObject handleArea = Create("Handle Slide Area", root.transform);
            Create("Handle", handleArea.transform, typeof(Image));
            return root;
        }

        public static GameObject CreateToggle(Resources resources)
        {
            GameObject root = Create("Toggle", null, typeof(Toggle));
            GameObject background = Create("Background", root.transform, typeof(Image));
            Create("Checkmark", background.transform, typeof(Image));
            Create("Label", root.transform, typeof(Text)).GetComponent<Text>().text = "Toggle";
            root.GetComponent<Toggle>().SetIsOnWithoutNotify(true);
            return root;
        }
    }

    /// <summary>The host's side of the retained UI: clicks, control values and the screen listing.</summary>
    internal static class UiHost
    {
        internal static IEnumerable<T> Handlers<T>(GameObject go)
        {
            List<T> found = new List<T>();
            if (go == null)
            {
                return found;
            }

            foreach (Component c in go.components.ToArray())
            {
                // As the engine's event system does, disabled scripts get no events.
                if (c is T handler && !c.isDestroyed && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    found.Add(handler);
                }
            }

            return found;
        }

        // A handler that throws is logged and the event goes on, as the engine's event system does.
        internal static void Guard(Action call, object handler, string method)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                string line = $"{handler.GetType().Name}.{method}: {e.GetType().Name}: {e.Message}";
                Host.Errors.Add(line);
                Console.Error.WriteLine(line + Environment.NewLine + e.StackTrace);
            }
        }

        private static string Label(Component control)
        {
            Text text = control.GetComponentInChildren<Text>();
            return text != null ? text.text : null;
        }

        private static Button FindButton(string label, Func<string, string, bool> same)
        {
            foreach (Button button in Host.FindAll<Button>(false))
            {
                if (button.enabled && button.IsInteractable() && (same(button.name, label) || same(Label(button), label)))
                {
                    return button;
                }
            }

            return null;
        }

        internal static bool Click(string label)
        {
            Button button = FindButton(label, (a, b) => string.Equals(a, b, StringComparison.Ordinal))
                ?? FindButton(label.Trim(), (a, b) => a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase));
            if (button == null)
            {
                return false;
            }

            GameObject go = button.gameObject;
            // Unlike a real pointer in Unity, this sends only enter, down, up and click, never
            // exit or a selection change, and only to handlers on the button's own object, with no
            // bubbling to parents.
            PointerEventData data = new PointerEventData(EventSystem.current);
            foreach (IPointerEnterHandler handler in Handlers<IPointerEnterHandler>(go))
            {
                Guard(() => handler.OnPointerEnter(data), handler, "OnPointerEnter");
            }

            foreach (IPointerDownHandler handler in Handlers<IPointerDownHandler>(go))
            {
                Guard(() => handler.OnPointerDown(data), handler, "OnPointerDown");
            }

            foreach (IPointerUpHandler handler in Handlers<IPointerUpHandler>(go))
            {
                Guard(() => handler.OnPointerUp(data), handler, "OnPointerUp");
            }

            foreach (IPointerClickHandler handler in Handlers<IPointerClickHandler>(go))
            {
                Guard(() => handler.OnPointerClick(data), handler, "OnPointerClick");
            }

            return true;
        }

        internal static bool Set(string name, string value)
        {
            foreach (Selectable control in Host.FindAll<Selectable>(false))
            {
                if (control.name != name)
                {
                    continue;
                }

                switch (control)
                {
                    case Slider slider:
                        slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                        return true;
                    case Toggle toggle:
                        string answer = value.Trim().ToLowerInvariant();
                        toggle.isOn = answer == "on" || answer == "true" || answer == "1";
                        return true;
                    case Dropdown dropdown:
                        int index = dropdown.options.FindIndex(o => o.text == value);
                        dropdown.value = index >= 0 ? index : int.Parse(value, CultureInfo.InvariantCulture);
                        return true;
                }
            }

            return false;
        }

        internal static IEnumerable<string> Describe()
        {
            List<string> lines = new List<string>();
            foreach (UIBehaviour ui in Host.FindAll<UIBehaviour>(false))
            {
                if (!ui.enabled)
                {
                    continue;
                }

                switch (ui)
                {
                    case Text text when !string.IsNullOrEmpty(text.text) && !InControl(text):
                        lines.Add("text " + Quote(text.text));
                        break;
                    case Button button:
                        lines.Add($"button {button.name} {Quote(Label(button))}{(button.IsInteractable() ? string.Empty : " (disabled)")}");
                        break;
                    case Slider slider:
                        lines.Add($"slider {slider.name} {Number(slider.value)} ({Number(slider.minValue)}..{Number(slider.maxValue)})");
                        break;
                    case Toggle toggle:
                        lines.Add($"toggle {toggle.name} {(toggle.isOn ? "on" : "off")} {Quote(Label(toggle))}");
                        break;
                    case Dropdown dropdown:
                        string shown = dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : string.Empty;
                        lines.Add($"dropdown {dropdown.name} {Quote(shown)} ({dropdown.value + 1} of {dropdown.options.Count})");
                        break;
                }
            }

            return lines;
        }

        // A control's own texts are listed with the control.
        private static bool InControl(Text text)
        {
            for (Transform t = text.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Button>() != null || t.GetComponent<Toggle>() != null || t.GetComponent<Dropdown>() != null)
                {
                    return true;
                }
            }

            return false;
        }

        private static string Number(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        private static string Quote(string text) => "\"" + (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";
    }
}
