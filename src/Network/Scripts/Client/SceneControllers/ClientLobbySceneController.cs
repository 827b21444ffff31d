/*
 * Lobby screen whose ready button reports Lobby as completed, which ClientStateController turns
 * into a change to Ready.
 */
using Network.Scripts.Client;
using UnityEngine;
using UnityEngine.UI;

namespace Network.Scripts.Client.SceneControllers
{
    public class ClientLobbySceneController : MonoBehaviour
    {
        [SerializeField] private Button _readyButton;

        #region Unity Event Functions
        private void OnEnable()
        {
            // Paired with OnDisable, so re-enabling the object does not add a second click
            // listener.
            _readyButton.onClick.AddListener(OnReadyClicked);
        }

        private void OnDisable()
        {
            _readyButton.onClick.RemoveListener(OnReadyClicked);
        }
        #endregion

        private void OnReadyClicked()
        {
            ClientStateController.Instance.SetStateCompleted(ClientStates.Lobby);
        }
    }
}
