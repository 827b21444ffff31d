/*
 * Shows a processing text while the server manager creates and serves a uniquely named match, and
 * replaces it with the failure info if that fails.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

namespace Network.Scripts.Server.SceneControllers
{
    public class ServerCreateMatchSceneController : MonoBehaviour
    {
        [SerializeField]
        private Text _processingText;

        [SerializeField]
        private Text _errorText;

        private IEnumerator Start()
        {
            _processingText.gameObject.SetActive(true);
            _errorText.gameObject.SetActive(false);

            // Start returns the manager's coroutine rather than yielding it, so Unity runs that
            // coroutine as this Start; on success the processing text simply stays visible.
            return ServerNetworkManager.Instance.CreateAndServeUniqueMatchCoroutine((success, info, matchName, match) =>
            {
                if (!success)
                {
                    _processingText.gameObject.SetActive(false);
                    _errorText.text = info;
                    _errorText.gameObject.SetActive(true);
                }
            });
        }
    }
}
