// Plain stand-in for the Unity engine's scene manager, player prefs, resources and JSON utility,
// written from what the scripts in src/ call. Scenes come from the host's build list (Engine.Scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public class Scene
    {
        public Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        internal static readonly Scene dontDestroyScene = new Scene("DontDestroyOnLoad");
        internal static Scene loadingScene;
        static Scene active;
        static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();

        public static int sceneCount { get { return loaded.Count; } }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static Scene GetSceneAt(int index)
        {
            return loaded[index];
        }

        /// <summary>Takes effect at the end of the frame; a name not in the build list loads nothing.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pending.Add((sceneName, mode));
        }

        internal static void ApplyPending()
        {
            foreach (var (name, mode) in pending.ToList())
            {
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var go in Engine.objects.ToList())
                    {
                        if (go && go.transform.parent == null && go.scene != dontDestroyScene && !Engine.Prefabs.ContainsValue(go))
                        {
                            Object.DestroyNow(go);
                        }
                    }
                    loaded.Clear();
                }
                var scene = new Scene(name);
                loaded.Add(scene);
                if (mode == LoadSceneMode.Single)
                {
                    active = scene;
                }
                loadingScene = scene;
                try
                {
                    Engine.Scenes[name]();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
                loadingScene = null;
            }
        }

        internal static void Clear()
        {
            pending.Clear();
            loaded.Clear();
            active = new Scene("");
            loaded.Add(active);
        }

        static SceneManager()
        {
            Clear();
        }
    }
}

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// The prefs start empty every run and are never read back from FilePath, unlike Unity,
        /// where saved prefs are there on the next run.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        /// <summary>Where Save writes the prefs (a host setting).</summary>
        public static string FilePath = Path.Combine(Path.GetTempPath(), "playerprefs.json");

        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static void SetFloat(string key, float value) { prefs[key] = value; }
        public static void SetString(string key, string value) { prefs[key] = value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void DeleteAll()
        {
            prefs.Clear();
        }

        public static void Save()
        {
            // Writes JSON to a host-chosen file rather than to Unity's platform store.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }

    public static class Resources
    {
        /// <summary>Textures from Engine.ResourcesFolder (path.png or path.jpg); GameObjects from Engine.Prefabs.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return Engine.Prefabs.TryGetValue(path, out GameObject go) ? (T)(Object)go : null;
            }
            foreach (var ext in new[] { ".png", ".jpg" })
            {
                string file = Path.Combine(Engine.ResourcesFolder, path + ext);
                if (File.Exists(file) && typeof(T).IsAssignableFrom(typeof(Texture2D)))
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(file));
                    tex.name = Path.GetFileName(path);
                    return (T)(Object)tex;
                }
            }
            return null;
        }

        /// <summary>Nothing native is held here to free; the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Reads public fields; as the engine's serializer, leaves no string field null.</summary>
        public static T FromJson<T>(string json)
        {
            // Unlike Unity's JsonUtility, this reads public properties as well as fields, ignores
            // private SerializeField fields and accepts a top-level array, which Unity rejects.
            T result = JsonSerializer.Deserialize<T>(json, options);
            FillStrings(result);
            return result;
        }

        static void FillStrings(object o)
        {
            if (o == null || o is string || o.GetType().IsPrimitive)
            {
                return;
            }
            if (o is IEnumerable list)
            {
                foreach (var item in list)
                {
                    FillStrings(item);
                }
                return;
            }
            foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(string) && f.GetValue(o) == null)
                {
                    f.SetValue(o, "");
                }
                else
                {
                    FillStrings(f.GetValue(o));
                }
            }
        }
    }
}
