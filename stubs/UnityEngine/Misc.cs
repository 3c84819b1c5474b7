// Stand-in for the Unity engine: Debug, Application, Screen, Resolution, Display, SystemInfo, Caching, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Application
    {
        /// <summary>
        /// Settable here; in Unity this path is read-only and fixed by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "mahjong-standin-data");
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Only records the URL in OpenedUrls and opens nothing; Unity hands the URL to the system
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); }

        // Ends the host's frame loop after the scripts got OnApplicationQuit.
        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            EngineLoop.broadcast("OnApplicationQuit");
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };

        /// <summary>
        /// Updates width, height and fullScreen at once; in Unity the switch takes effect only
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed at 1920 by 1080 whatever Screen is set to; Unity reports the display's native
        /// size.
        /// </summary>
        public int systemWidth { get { return 1920; } }
        public int systemHeight { get { return 1080; } }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        /// <summary>
        /// Always this fixed string; Unity gives a per-device value.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "standin-device"; } }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    // Kept as "key<TAB>value" lines in playerprefs.txt under persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> sValues;
        static string sFile;

        static Dictionary<string, string> values()
        {
            string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
            if (sValues != null && sFile == file) return sValues;
            sFile = file;
            sValues = new Dictionary<string, string>();
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) sValues[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
                }
            return sValues;
        }

        public static string GetString(string key) { string v; return values().TryGetValue(key, out v) ? v : ""; }

        /// <summary>
        /// Rewrites the whole file on every call; Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            values()[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = new List<string>();
            foreach (var kv in sValues) lines.Add(kv.Key + "\t" + kv.Value.Replace("\n", "\\n"));
            File.WriteAllLines(sFile, lines);
        }

        internal static void reset() { sValues = null; }
    }
}
