// Stand-in for the Unity engine, written from this game's calls: textures, fonts, shaders, materials and Resources loading from the Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;

        /// <summary>
        /// Here the texture has no pixels or size, unlike Unity's whiteTexture, which is a small
        /// texture filled with white.
        /// </summary>
        public static Texture2D whiteTexture => white ?? (white = new Texture2D());
    }

    public sealed class Font : Object
    {
        internal Font(string name)
        {
            this.name = name;
        }

        // This stand-in has no operating system fonts to open.
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => null;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Any non-empty name gives a shader, created once and cached, unlike Unity, which returns
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (!found.TryGetValue(name, out Shader shader))
            {
                found[name] = shader = new Shader(name);
            }

            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!propertyIds.TryGetValue(name, out int id))
            {
                propertyIds[name] = id = propertyIds.Count + 1;
            }

            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        // The stand-in's shaders are names only, so a material takes every property it is given.
        public bool HasProperty(string name) => !string.IsNullOrEmpty(name);

        /// <summary>
        /// Values are only recorded here and affect no rendering, unlike a Unity material.
        /// </summary>
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => colors[nameID] = value;

        // For Renderer.GetPropertyBlock / SetPropertyBlock, which copy blocks in and out.
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            colors.Clear();
            if (other != null)
            {
                foreach (KeyValuePair<int, Color> pair in other.colors)
                {
                    colors[pair.Key] = pair.Value;
                }
            }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Font> builtin = new Dictionary<string, Font>(StringComparer.Ordinal);

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string wanted = Normalize(path);
            return Files()
                .Where(f => string.Equals(f.Key, wanted, StringComparison.OrdinalIgnoreCase))
                .Select(f => LoadFile(f.File) as T)
                .FirstOrDefault(asset => asset != null);
        }

        // As in the engine, LoadAll takes the assets directly in the folder and in its subfolders.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Normalize(path);
            string prefix = folder.Length == 0 ? string.Empty : folder + "/";
            return Files()
                .Where(f => f.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(f => LoadFile(f.File) as T)
                .Where(asset => asset != null)
                .ToArray();
        }

        // The engine's built-in font is the only built-in resource the game asks for.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if ((typeof(T) != typeof(Font) && typeof(T) != typeof(Object)) || (extension != ".ttf" && extension != ".otf"))
            {
                return null;
            }

            if (!builtin.TryGetValue(path, out Font font))
            {
                builtin[path] = font = new Font(Path.GetFileNameWithoutExtension(path));
            }

            return font as T;
        }

        private static string Normalize(string path) => (path ?? string.Empty).Replace('\\', '/').Trim('/');

        // Every file under the Resources folder, by its path without extension, in path order.
        private static IEnumerable<(string Key, string File)> Files()
        {
            string root = Root;
            if (!Directory.Exists(root))
            {
                return Enumerable.Empty<(string, string)>();
            }

            return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(root, file).Replace('\\', '/'))
                .OrderBy(relative => relative, StringComparer.Ordinal)
                .Select(relative => (Key: relative.Substring(0, relative.Length - Path.GetExtension(relative).Length), File: Path.Combine(root, relative)));
        }

        private static Object LoadFile(string file)
        {
            if (loaded.TryGetValue(file, out Object asset))
            {
                return asset;
            }

            string name = Path.GetFileNameWithoutExtension(file);
            // Only .wav and .png files become assets here; any other file loads as null and that
            // null is cached. Unity also imports other files, for example text files as TextAsset.
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".wav":
                    asset = ReadWav(file, name);
                    break;
                case ".png":
                    asset = new Texture2D { name = name };
                    break;
            }

            loaded[file] = asset;
            return asset;
        }

        // RIFF/WAVE: the fmt chunk gives channels, rate and bits; the data chunk the samples.
        // Samples are decoded for 16-bit PCM; other formats keep their length and stay silent.
        private static AudioClip ReadWav(string file, string name)
        {
            byte[] bytes = File.ReadAllBytes(file);
            if (bytes.Length < 12 || Text(bytes, 0) != "RIFF" || Text(bytes, 8) != "WAVE")
            {
                return null;
            }

            int format = 0, channels = 0, rate = 0, bits = 0;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Text(bytes, at);
                int size = BitConverter.ToInt32(bytes, at + 4);
                int body = at + 8;
                size = Math.Max(0, Math.Min(size, bytes.Length - body));
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits >= 8)
                {
                    int frameBytes = channels * (bits / 8);
                    int frames = size / frameBytes;
                    AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
                    if (format == 1 && bits == 16)
                    {
                        float[] samples = new float[frames * channels];
                        for (int i = 0; i < samples.Length; i++)
                        {
                            samples[i] = BitConverter.ToInt16(bytes, body + i * 2) / 32768f;
                        }

                        clip.SetData(samples, 0);
                    }

                    return clip;
                }

                at = body + size + (size & 1);
            }

            return null;
        }

        private static string Text(byte[] bytes, int at) => System.Text.Encoding.ASCII.GetString(bytes, at, 4);
    }
}
