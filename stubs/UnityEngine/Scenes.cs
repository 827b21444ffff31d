// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes, made by the builders the host registers.
namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal string _path;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal SceneData _data;

        public string path => _data?._path;
    }

    // A load happens at the end of the frame; the scene counts as loaded from the call on.
    public static class SceneManager
    {
        public static int sceneCount => EngineHost._scenes.Count;

        public static Scene GetSceneAt(int index) => new Scene { _data = EngineHost._scenes[index] };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => EngineHost.RequestLoad(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            EngineHost.RequestLoad(sceneName, mode);
    }
}
