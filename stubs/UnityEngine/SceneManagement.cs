// Stand-in for Unity's scene manager: scenes are built by the builders the host registers (Runtime.AddScene);
// loads and unloads take effect at the start of the next frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene wraps a SceneData record from Runtime's list, and two Scenes are equal when they hold
    /// the same record.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public SceneData(string name) => Name = name;

        public string Name { get; }
        public List<GameObject> Roots { get; } = new List<GameObject>();
        public bool Loaded { get; set; } = true;
    }

    public struct Scene
    {
        private readonly SceneData _data;

        internal Scene(SceneData data) => _data = data;

        public string name => _data?.Name;
        public bool isLoaded => _data != null && _data.Loaded;
        public bool IsValid() => _data != null;
        public GameObject[] GetRootGameObjects() => _data?.Roots.ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a._data == b._data;
        public static bool operator !=(Scene a, Scene b) => a._data != b._data;
        public override bool Equals(object other) => other is Scene s && s._data == _data;
        public override int GetHashCode() => _data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static int sceneCount => Runtime.Scenes.Count;

        public static Scene GetSceneAt(int index) => new Scene(Runtime.Scenes[index]);
        public static Scene GetActiveScene() => new Scene(Runtime.Active);
        public static Scene GetSceneByName(string name) => new Scene(Runtime.Scenes.FirstOrDefault(s => s.Name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Runtime.Active = Runtime.Scenes.First(s => new Scene(s) == scene);
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Runtime.QueueLoad(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Runtime.QueueLoad(sceneName, mode);

        /// <summary>
        /// Unloading the only loaded scene goes ahead here, unlike Unity, which refuses it and
        /// returns null.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) =>
            Runtime.QueueUnload(Runtime.Scenes.FirstOrDefault(s => new Scene(s) == scene));
    }
}
