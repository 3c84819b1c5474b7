// Stand-in for the Unity engine: Resources (files copied beside the output; placeholder prefabs), TextAsset.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] mBytes;
        public TextAsset(string text) { this.text = text; mBytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(string text, byte[] bytes) { this.text = text; mBytes = bytes; }
        public string text { get; }
        public byte[] bytes { get { return mBytes; } }
    }

    public static class Resources
    {
        static readonly string[] sExtensions = { "", ".xml", ".txt", ".bytes", ".png", ".jpg", ".wav" };
        static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
        static Sprite sBlank;

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        // 1 world unit square: 100x100 px, pivot centre, 100 pixels per unit.
        internal static Sprite BlankSprite
        {
            get
            {
                if (sBlank == null)
                {
                    sBlank = Sprite.Create(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
                    sBlank.name = "blank";
                }
                return sBlank;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            bool prefab = systemTypeInstance == typeof(GameObject) || path.StartsWith("prefabs/");
            string key = prefab ? path : path + "|" + systemTypeInstance.Name;
            Object o;
            if (sCache.TryGetValue(key, out o)) return o;
            // A prefab is not written: a blank placeholder asset (no life cycle) stands for it.
            o = prefab ? new GameObject(Path.GetFileName(path), true, false) : load(path, systemTypeInstance);
            if (o != null) sCache[key] = o;
            return o;
        }

        static Object load(string path, Type type)
        {
            string file = null;
            // Takes the first file that exists, in sExtensions order, before the type is checked:
            // with both a.xml and a.png present, Load<Sprite>("a") finds a.xml and returns null,
            // while Unity picks the asset that matches the type.
            foreach (string ext in sExtensions)
                if (File.Exists(Path.Combine(Root, path + ext))) { file = Path.Combine(Root, path + ext); break; }
            if (file == null) return null;
            string name = Path.GetFileNameWithoutExtension(file);
            string fext = Path.GetExtension(file).ToLowerInvariant();
            Object result;
            if (fext == ".png" || fext == ".jpg" || fext == ".jpeg")
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                tex.name = name;
                if (type != typeof(Object) && type.IsAssignableFrom(typeof(Texture2D))) result = tex;
                else result = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            }
            else if (fext == ".wav")
            {
                // PCM wave: only the length is kept; nothing is played.
                byte[] wav = File.ReadAllBytes(file);
                int frequency = BitConverter.ToInt32(wav, 24), blockAlign = BitConverter.ToInt16(wav, 32);
                result = AudioClip.Create(name, (wav.Length - 44) / blockAlign, BitConverter.ToInt16(wav, 22), frequency, false);
            }
            else result = new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file));
            result.name = name;
            return type.IsInstanceOfType(result) ? result : null;
        }

        internal static void reset() { sCache.Clear(); }
    }
}
