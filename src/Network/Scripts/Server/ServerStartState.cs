/*
 * Enters a configured starting server state through ServerStateSwitcher. This happens right away
 * from Start or, when _waitForServerStart is set, once after the first ServerStarted event.
 */
using System.Collections;
using UnityEngine;

namespace Network.Scripts.Server
{
    [ExecutionOrderAttributes.ExecuteAfter(typeof(ServerNetworkManager))]
    public class ServerStartState : MonoBehaviour
    {
        [SerializeField] private ServerStates _startState;
        [SerializeField] private bool _waitForServerStart;

        private void Awake()
        {
            if (_waitForServerStart)
            {
                ServerNetworkManager.Instance.ServerStarted += OnServerStarted;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing is harmless when already done or never subscribed.
            if (ServerNetworkManager.Instance != null)
            {
                ServerNetworkManager.Instance.ServerStarted -= OnServerStarted;
            }
        }

        private void OnServerStarted()
        {
            // Unsubscribes first, so later server restarts do not enter the start state again.
            ServerNetworkManager.Instance.ServerStarted -= OnServerStarted;
            StartCoroutine(StartState());
        }

        /// <summary>
        /// Start runs as a coroutine so the state change can be awaited; it does nothing when
        /// waiting for the server.
        /// </summary>
        private IEnumerator Start()
        {
            if (!_waitForServerStart)
            {
                yield return StartState();
            }
        }

        /// <summary>
        /// The change runs on the persistent switcher, so the scene load it starts does not stop it.
        /// </summary>
        private IEnumerator StartState()
        {
            yield return ServerStateSwitcher.Instance.StartCoroutine(ServerStateSwitcher.Instance.ChangeStateCoroutine(_startState, null));
        }
    }
}
