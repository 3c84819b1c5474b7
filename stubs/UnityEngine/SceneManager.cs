// Stand-in for the Unity engine: SceneManager, Scene (a load is applied at the end of the frame).
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string mName;
        internal Scene(string name) { mName = name; }
        public string name { get { return mName; } }
    }

    public static class SceneManager
    {
        static string sActive = "";

        // Raised after a load's old objects are destroyed; the host builds the new scene's roots here.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) { EngineLoop.sPendingScene = sceneName; }
        public static Scene GetActiveScene() { return new Scene(sActive); }

        internal static void activated(string name)
        {
            sActive = name;
            sceneLoaded?.Invoke(new Scene(name), LoadSceneMode.Single);
        }

        internal static void reset() { sActive = ""; sceneLoaded = null; }
    }
}
