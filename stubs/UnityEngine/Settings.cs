// Stand-in for the Unity engine, written from this game's calls: PlayerPrefs (kept in the host's file), Screen modes, Cursor and Application.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);
        private static bool loaded;

        public static float GetFloat(string key, float defaultValue = 0f) => Get(key) is float value ? value : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is int value ? value : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);

        // One line a key: key, a kind letter (f, i, s) and the value, separated by tabs.
        public static void Save()
        {
            string path = Host.PrefsPath;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            EnsureLoaded();
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                string kind = pair.Value is float ? "f" : pair.Value is int ? "i" : "s";
                string value = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                    : pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture)
                    : (string)pair.Value;
                text.Append(Escape(pair.Key)).Append('\t').Append(kind).Append('\t').Append(Escape(value)).Append('\n');
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, text.ToString());
        }

        internal static void HostReset()
        {
            values.Clear();
            loaded = false;
        }

        private static object Get(string key)
        {
            EnsureLoaded();
            return values.TryGetValue(key, out object value) ? value : null;
        }

        private static void Set(string key, object value)
        {
            EnsureLoaded();
            values[key] = value;
        }

        private static void EnsureLoaded()
        {
            if (loaded)
            {
                return;
            }

            loaded = true;
            string path = Host.PrefsPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            CultureInfo inv = CultureInfo.InvariantCulture;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }

                string key = Unescape(parts[0]);
                string value = Unescape(parts[2]);
                if (parts[1] == "f" && float.TryParse(value, NumberStyles.Float, inv, out float f))
                {
                    values[key] = f;
                }
                else if (parts[1] == "i" && int.TryParse(value, NumberStyles.Integer, inv, out int i))
                {
                    values[key] = i;
                }
                else if (parts[1] == "s")
                {
                    values[key] = value;
                }
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            StringBuilder text = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length)
                {
                    text.Append(s[i]);
                    continue;
                }

                char next = s[++i];
                text.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
            }

            return text.ToString();
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        private static Resolution[] modes;
        private static Resolution current;

        static Screen()
        {
            HostReset();
        }

        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution => current;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            int rate = 60;
            foreach (Resolution mode in modes)
            {
                if (mode.width == width && mode.height == height)
                {
                    rate = mode.refreshRate;
                    break;
                }
            }

            // The new size shows in width and height at once, while Unity switches resolution only
            // after the current frame ends.
            current = new Resolution { width = width, height = height, refreshRate = rate };
            fullScreen = fullscreen;
        }

        // The host's display: 1280x720 windowed, with 1280x720 listed once per refresh rate.
        // The cursor is part of the display state, so it is put back here too.
        internal static void HostReset()
        {
            modes = new[]
            {
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1280, height = 720, refreshRate = 144 },
                new Resolution { width = 1600, height = 900, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 }
            };
            current = modes[0];
            fullScreen = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static bool isPlaying => true;

        // As in the engine, quitting saves the PlayerPrefs.
        public static void Quit()
        {
            PlayerPrefs.Save();
            Host.QuitRequested = true;
        }
    }
}
