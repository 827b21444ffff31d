/*
 * Adds a configured scene on top of the current ones when this object wakes, unless SceneUtil
 * reports that path as already loaded, which keeps repeated loads from stacking copies.
 */
using Network.Scripts.Inspector;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Network.Scripts.Components
{
    public class AdditiveSceneLoader : MonoBehaviour
    {
        [BuildScenePath]
        [SerializeField] string _loadSceneName;

        #region Unity Event Functions
        private void Awake ()
        {
            if (!SceneUtil.IsScenePathLoaded(_loadSceneName))
            {
                SceneManager.LoadScene(_loadSceneName, LoadSceneMode.Additive);
            }
        }
        #endregion
    }
}
