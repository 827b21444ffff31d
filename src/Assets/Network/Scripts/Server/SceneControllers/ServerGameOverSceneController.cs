/*
 * Waits for the server state switcher to announce the game-over state, then after a configurable
 * delay stops the network server and tells the state controller that game-over is complete. Awake
 * reads ServerStateSwitcher.Instance, so the class is ordered to execute after the switcher.
 */
using System.Collections;
using ExecutionOrderAttributes;
using Network.Scripts.Server;
using UnityEngine;

namespace Assets.Network.Scripts.Server.SceneControllers
{
    [ExecuteAfter(typeof(ServerStateSwitcher))]
    public class ServerGameOverSceneController : MonoBehaviour
    {
        [SerializeField]
        private float _stopServerDelay = 10f;

        private void Awake()
        {
            ServerStateSwitcher.Instance.StateEntered += OnStateEntered;
        }

        private void OnDestroy()
        {
            ServerStateSwitcher.Instance.StateEntered -= OnStateEntered;
        }

        private void OnStateEntered(ServerStates enteredState, object data)
        {
            // Only the first entered state is handled; unsubscribing here keeps a later state from
            // starting a second stop.
            ServerStateSwitcher.Instance.StateEntered -= OnStateEntered;

            if (enteredState == ServerStates.GameOver)
            {
                StartCoroutine(DelayedStopServer());
            }
            else
            {
                Debug.LogWarning($"Got unexpected state: {enteredState}.");
            }
        }

        private IEnumerator DelayedStopServer()
        {
            yield return new WaitForSeconds(_stopServerDelay);

            if (ServerNetworkManager.Instance.IsServerStarted)
            {
                // Subscribed before StopServer so the stop event is caught even if it is raised
                // during the call.
                ServerNetworkManager.Instance.ServerStopped += SetGameOverCompleted;
                ServerNetworkManager.Instance.StopServer();
            }
            else
            {
                Debug.Log($"Server is already stopped.");
                // No stop event will follow, so completion is reported at once.
                SetGameOverCompleted();
            }
        }

        private void SetGameOverCompleted()
        {
            ServerNetworkManager.Instance.ServerStopped -= SetGameOverCompleted;
            ServerStateController.Instance.SetStateCompleted(ServerStates.GameOver);
        }
    }
}
