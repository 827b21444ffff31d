/*
 * Copies the server manager's match name into the UI text every frame; with no manager instance,
 * the text is set to null.
 */
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

namespace Network.Scripts.Server.SceneControllers
{
    public class ServerLobbySceneController : MonoBehaviour
    {
        [SerializeField]
        private Text _matchName;

        private void Update()
        {
            _matchName.text = ServerNetworkManager.Instance?.MatchName;
        }
    }
}
