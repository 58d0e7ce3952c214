// Stand-in for Unity's SceneManager: scenes are not files; the host registers a builder for each scene name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> __builders = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<string, AsyncOperation>> __loading = new List<KeyValuePair<string, AsyncOperation>>();

        /// <summary>The host says how a scene's objects are made.</summary>
        public static void RegisterScene(string name, Action build)
        {
            __builders[name] = build;
        }

        /// <summary>The name of the scene loaded last.</summary>
        public static string activeSceneName { get; private set; }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (sceneName == null || !__builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            __loading.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        internal static void __Reset()
        {
            __loading.Clear();
            activeSceneName = null;
        }

        /// <summary>Each frame a loading scene gets closer; on its third frame the old scene's roots go and the new one is built.</summary>
        internal static void __Step()
        {
            foreach (KeyValuePair<string, AsyncOperation> load in __loading.ToArray())
            {
                AsyncOperation op = load.Value;
                if (op.progress < 0.9f)
                {
                    op.progress = Mathf.Min(op.progress + 0.3f, 0.9f);
                    continue;
                }
                __loading.Remove(load);
                foreach (GameObject go in GameObject.__all.ToArray())
                {
                    if (go != null && go.transform.parent == null && !go.__dontDestroyOnLoad)
                    {
                        Object.DestroyImmediate(go);
                    }
                }
                activeSceneName = load.Key;
                __builders[load.Key]();
                op.__Complete();
            }
        }
    }
}
