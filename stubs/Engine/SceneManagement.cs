// Stand-in for UnityEngine.SceneManagement: a scene here is only a name; a Single load ends the
// objects that are neither kept by DontDestroyOnLoad nor flagged DontSave. Scene content is the
// game's and not part of this project.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None = 0 }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active = new() { name = "Launch" };
        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Debug.Log($"SceneManager: loading {sceneName} ({mode})");
            if (mode != LoadSceneMode.Single) return;
            foreach (var root in GameObject.roots.ToList())
                if (!root.dontDestroyOnLoad && (root.hideFlags & HideFlags.DontSave) != HideFlags.DontSave)
                    Object.Destroy(root);
            active = new Scene { name = sceneName };
        }
    }
}
