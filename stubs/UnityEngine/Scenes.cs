// Stand-in for the Unity engine, written from this game's calls: scenes of the build list that the host
// registers, each loaded by running its builder at the end of the frame.
using System;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int index) => buildIndex = index;

        public int buildIndex { get; }
        public string path => buildIndex >= 0 && buildIndex < Host.BuildList.Count ? Host.BuildList[buildIndex].Path : string.Empty;
        public string name => Path.GetFileNameWithoutExtension(path);
    }

    public static class SceneManager
    {
        private static int pendingLoad = -1;

        public static int sceneCountInBuildSettings => Host.BuildList.Count;

        public static Scene GetActiveScene() => new Scene(Host.ActiveSceneIndex);

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Host.BuildList.Count)
            {
                // Unity logs an error and loads nothing for an index outside the build list, while
                // this stub throws.
                throw new ArgumentException("scene index " + sceneBuildIndex + " is not in the build list");
            }

            pendingLoad = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            for (int i = 0; i < Host.BuildList.Count; i++)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(Host.BuildList[i].Path), sceneName, StringComparison.OrdinalIgnoreCase) || Host.BuildList[i].Path == sceneName)
                {
                    LoadScene(i);
                    return;
                }
            }

            throw new ArgumentException("scene '" + sceneName + "' is not in the build list");
        }

        internal static void ProcessPendingLoad()
        {
            if (pendingLoad < 0)
            {
                return;
            }

            int index = pendingLoad;
            pendingLoad = -1;
            Host.LoadSceneNow(index);
        }

        internal static void HostReset() => pendingLoad = -1;
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => new Scene(buildIndex).path;
    }
}
