// Stand-in for the Unity engine, written from this game's calls: immediate-mode GUI (GUI, GUIStyle,
// GUIContent, GUISkin) that records what each frame's OnGUI draws, and answers clicks and slider values
// the host queued.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
        MiddleCenter,
        MiddleRight
    }

    public enum FontStyle { Normal, Bold }

    public enum ScaleMode { StretchToFill }

    public class GUIContent
    {
        public GUIContent(string text) => this.text = text;

        public string text { get; set; } = string.Empty;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        private const int DefaultFontSize = 13;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }

            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }

        // Get-only, so that `normal = { textColor = c }` in an object initializer sets this style's own state.
        public GUIStyleState normal { get; } = new GUIStyleState();

        private float Size => fontSize > 0 ? fontSize : DefaultFontSize;
        private float CharWidth => Size * 0.55f;
        private float LineHeight => Size * 1.3f;

        private string[] Lines(GUIContent content)
        {
            string text = content?.text ?? string.Empty;
            if (richText)
            {
                text = Regex.Replace(text, "<[^<>]+>", string.Empty);
            }

            return text.Replace("\r", string.Empty).Split('\n');
        }

        /// <summary>
        /// Sizes here are estimates, not font measurements. Each character is 0.55 of the font size
        /// wide, with 13 used when fontSize is 0, and each line is 1.3 of it tall. So "Hello" at
        /// fontSize 0 gives about 35.75 by 16.9, while Unity measures the real glyphs.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Lines(content);
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }

            return new Vector2(longest * CharWidth, lines.Length * LineHeight);
        }

        /// <summary>
        /// Wrapping goes by character count, breaking at spaces, where Unity uses measured glyph
        /// widths. For example, width 100 at size 13 fits 13 characters per line.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Math.Max(1, (int)(width / CharWidth));
            int count = 0;
            foreach (string line in Lines(content))
            {
                count += wordWrap ? WrappedLineCount(line, perLine) : 1;
            }

            return count * LineHeight;
        }

        private static int WrappedLineCount(string line, int perLine)
        {
            int count = 1;
            int used = 0;
            foreach (string word in line.Split(' '))
            {
                int needed = used == 0 ? word.Length : used + 1 + word.Length;
                if (needed <= perLine || used == 0)
                {
                    used = needed;
                }
                else
                {
                    count++;
                    used = word.Length;
                }

                // A word longer than a line breaks across lines.
                while (used > perLine)
                {
                    count++;
                    used -= perLine;
                }
            }

            return count;
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true, normal = { textColor = Color.white } };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        private sealed class Entry
        {
            public string line;
            public Rect rect;
            public Color color;
            public string texture;
        }

        private static List<Entry> current = new List<Entry>();
        private static List<Entry> last = new List<Entry>();
        private static GUISkin defaultSkin;
        private static string pendingClick;
        private static bool clickArmed;
        private static bool clickHappened;
        private static int pendingSliderIndex = -1;
        private static float pendingSliderValue;
        private static int sliderCount;

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get => defaultSkin ??= new GUISkin();
            set => defaultSkin = value;
        }

        /// <summary>
        /// Draws nothing: position and style are ignored and only the text is recorded, whereas
        /// Unity renders the text into the rect with the style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            current.Add(new Entry { line = "label " + Quote(text) });
        }

        /// <summary>
        /// Returns true only when the host queued a click for exactly this text, and only for the
        /// first button with that text in the frame; Unity returns true when the user releases the
        /// mouse over the button's rect.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            current.Add(new Entry { line = "button " + Quote(text) });
            if (clickArmed && string.Equals(text, pendingClick, StringComparison.Ordinal))
            {
                clickArmed = false;
                clickHappened = true;
                return true;
            }

            return false;
        }

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true);

        /// <summary>
        /// Nothing is drawn, and scaleMode and alphaBlend are ignored. The rect, the current
        /// GUI.color and the texture name are recorded instead, and the white texture is recorded
        /// as a plain rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            string texture = image == null || image == Texture2D.whiteTexture ? null : image.name;
            current.Add(new Entry { rect = position, color = color, texture = texture });
        }

        /// <summary>
        /// The value changes only when the host queued one for this slider's position in the
        /// frame's call order, clamped to the range; Unity moves it as the user drags the thumb.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            int index = sliderCount++;
            if (index == pendingSliderIndex)
            {
                pendingSliderIndex = -1;
                float low = Math.Min(leftValue, rightValue);
                float high = Math.Max(leftValue, rightValue);
                value = Mathf.Clamp(pendingSliderValue, low, high);
            }

            current.Add(new Entry { line = $"slider {index}: {Number(value, "0.###")} ({Number(leftValue, "0.###")}..{Number(rightValue, "0.###")})" });
            return value;
        }

        // Nothing is scrolled: what is drawn inside is recorded like anything else.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;

        public static void EndScrollView()
        {
        }

        // ---- host side ----

        internal static void BeginFrame()
        {
            current = new List<Entry>();
            sliderCount = 0;
        }

        internal static void EndFrame()
        {
            last = current;
            current = new List<Entry>();

            // A queued click or slider value is for one frame only.
            clickArmed = false;
            pendingClick = null;
            pendingSliderIndex = -1;
        }

        internal static void QueueClick(string text)
        {
            pendingClick = text;
            clickArmed = true;
            clickHappened = false;
        }

        internal static bool TakeClickResult()
        {
            bool happened = clickHappened;
            clickHappened = false;
            return happened;
        }

        internal static void QueueSlider(int index, float value)
        {
            pendingSliderIndex = index;
            pendingSliderValue = value;
        }

        internal static void HostReset()
        {
            current = new List<Entry>();
            last = new List<Entry>();
            color = Color.white;
            defaultSkin = null;
            pendingClick = null;
            clickArmed = false;
            clickHappened = false;
            pendingSliderIndex = -1;
            sliderCount = 0;
        }

        /// <summary>The last frame's record, one line per control; runs of same-coloured rectangles share a line.</summary>
        internal static IEnumerable<string> Describe()
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < last.Count; i++)
            {
                Entry entry = last[i];
                if (entry.line != null)
                {
                    lines.Add(entry.line);
                    continue;
                }

                int end = i + 1;
                Rect bounds = entry.rect;
                while (end < last.Count && last[end].line == null && last[end].color == entry.color && last[end].texture == entry.texture)
                {
                    bounds = Rect.MinMaxRect(
                        Math.Min(bounds.xMin, last[end].rect.xMin),
                        Math.Min(bounds.yMin, last[end].rect.yMin),
                        Math.Max(bounds.xMax, last[end].rect.xMax),
                        Math.Max(bounds.yMax, last[end].rect.yMax));
                    end++;
                }

                int count = end - i;
                i = end - 1;
                if (entry.color.a <= 0.001f)
                {
                    continue;
                }

                string what = entry.texture != null ? "texture " + Quote(entry.texture) : count > 1 ? $"rects {count} within" : "rect";
                lines.Add($"{what} {Number(bounds.x, "0.#")},{Number(bounds.y, "0.#")} {Number(bounds.width, "0.#")}x{Number(bounds.height, "0.#")} {Rgba(entry.color)}");
            }

            return lines;
        }

        private static string Number(float value, string format) => value.ToString(format, CultureInfo.InvariantCulture);

        private static string Rgba(Color c) => $"rgba({Number(c.r, "0.00")},{Number(c.g, "0.00")},{Number(c.b, "0.00")},{Number(c.a, "0.00")})";

        private static string Quote(string text) => "\"" + (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";
    }
}
