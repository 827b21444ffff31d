/*
 * Start screen with two buttons that replace the current scene with either the client scene or the
 * server scene, each chosen in the inspector.
 */
using Network.Scripts.Inspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Network.Scripts
{
    public class ClientServerSelectSceneController : MonoBehaviour
    {
        [SerializeField] private Button _clientButton;
        [SerializeField] private Button _serverButton;
        /// <summary>
        /// BuildScenePath marks this string as a scene reference, and LoadScene accepts either a
        /// scene name or a build path.
        /// </summary>
        [BuildScenePath]
        [SerializeField] private string _clientLoadSceneName;
        [BuildScenePath]
        [SerializeField] private string _serverLoadSceneName;
        #region Unity Event Functions
        private void OnEnable()
        {
            // Listeners are added in OnEnable and removed in OnDisable, so toggling the object
            // never leaves duplicates.
            _clientButton.onClick.AddListener(OnClientClicked);
            _serverButton.onClick.AddListener(OnServerClicked);
        }

        private void OnDisable()
        {
            _clientButton.onClick.RemoveListener(OnClientClicked);
            _serverButton.onClick.RemoveListener(OnServerClicked);
        }

        #endregion

        private void OnServerClicked()
        {
            SceneManager.LoadScene(_serverLoadSceneName);
        }

        private void OnClientClicked()
        {
            SceneManager.LoadScene(_clientLoadSceneName);
        }

    }
}
