// Stand-in for the Unity engine's scene manager, written from what this game calls; it is not
// Unity's code. A load asked for now happens at the start of the next frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        private readonly SceneData _data;

        internal Scene(SceneData data) => _data = data;

        public string name => _data.Name;

        /// <summary>Inactive roots included.</summary>
        public GameObject[] GetRootGameObjects() => _data.Roots.ToArray();
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);

        public static void LoadScene(string sceneName)
        {
            SceneDefinition definition = Engine.Scenes.Find(s => s.Name == sceneName);
            if (definition == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            Engine.LoadScene(definition);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.Scenes.Count)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            Engine.LoadScene(Engine.Scenes[sceneBuildIndex]);
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
