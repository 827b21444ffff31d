/*
 * Moves the client into a configured start state through ClientStateSwitcher. This happens either
 * at Start or, when _waitForClientStart is set, on the first ClientConnected event only.
 */
using System.Collections;
using UnityEngine;
using ExecutionOrderAttributes;

namespace Network.Scripts.Client
{
    [ExecuteAfter(typeof(ClientNetworkManager))]
    public class ClientStartState : MonoBehaviour
    {
        [SerializeField] ClientStates _startState;
        [SerializeField] bool _waitForClientStart;
        
        #region Unity Event Functions
        private void Awake()
        {
            if (_waitForClientStart)
            {
                ClientNetworkManager.Instance.ClientConnected += OnClientConnected;
            }
            
        }

        private void OnDestroy()
        {
            if (ClientNetworkManager.Instance != null)
            {
                // Removing a handler that was never added is harmless, so this runs whether or not
                // Awake subscribed.
                ClientNetworkManager.Instance.ClientConnected -= OnClientConnected;
            }
        }

        private void OnClientConnected()
        {
            // Unsubscribes first so a later reconnect does not enter the start state again.
            ClientNetworkManager.Instance.ClientConnected -= OnClientConnected;
            
            StartCoroutine(StartState());
        }
        
        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, and yielding the nested enumerator waits
        /// for the state change to finish.
        /// </summary>
        private IEnumerator Start()
        {
            if (!_waitForClientStart)
            {
                yield return StartState();
            }
        }
        #endregion

        /// <summary>
        /// Passes no data to the start state. The change runs on the persistent switcher, so the
        /// scene load it starts does not stop it.
        /// </summary>
        private IEnumerator StartState()
        {
            yield return ClientStateSwitcher.Instance.StartCoroutine(ClientStateSwitcher.Instance.ChangeStateCoroutine(_startState, null));
        }
    }
}
