/*
 * Checks whether any currently loaded scene has exactly the given path, using ordinal string
 * equality and stopping at the first match; returns false when none matches.
 */
using UnityEngine.SceneManagement;

namespace Network.Scripts
{
    public static class SceneUtil
    {
        public static bool IsScenePathLoaded(string checkScenePath)
        {
            var isScenePathLoaded = false;
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.path == checkScenePath)
                {
                    isScenePathLoaded = true;
                    break;
                }
            }

            return isScenePathLoaded;
        }
    }
}
