/*
 * Persistent singleton that drives the client's state flow by reacting to ClientStateSwitcher's
 * enter and exit events. Join waits for a connection and then goes to Lobby, and finishing Lobby
 * goes to Ready. Ready reports itself to the server and waits for the server to report Game. Game
 * waits for a GameOverMessage and moves to GameOver, and finishing GameOver returns to Join. A
 * disconnect in Ready or Game also returns to Join, and each enter adds handlers that the matching
 * exit removes.
 */
using ExecutionOrderAttributes;
using UnityEngine;
using Network.Scripts.Server;
using Assets.Scripts.Network.Messages;
using Network.Scripts.NetworkMessaging;
using Network.Scripts.NetworkMessaging.Messages;

namespace Network.Scripts.Client
{
    [ExecuteAfter(typeof(ClientMessageManager))]
    [ExecuteAfter(typeof(ClientStateSwitcher))]
    public class ClientStateController : MonoBehaviour
    {
        public static ClientStateController Instance { get; private set; }

        /// <summary>
        /// Called by scene controllers, such as the lobby's ready button, when the player finishes
        /// a state. Only Lobby and GameOver have a follow-up, so any other value just logs an
        /// error.
        /// </summary>
        public void SetStateCompleted(ClientStates completedState)
        {
            switch (completedState)
            {
                case ClientStates.Lobby:
                    ClientStateSwitcher.Instance.ChangeState(ClientStates.Ready, null);
                    break;
                case ClientStates.GameOver:
                    ClientStateSwitcher.Instance.ChangeState(ClientStates.Join, null);
                    break;
                default:
                    Debug.LogError($"Unhandled state submitted for submission: {completedState}.");
                    break;
            }
        }

        #region Unity Event Functions

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;

                DontDestroyOnLoad(gameObject);

                // Awake reads ClientStateSwitcher.Instance, which is why this class is ordered
                // after the switcher.
                ClientStateSwitcher.Instance.StateExited += OnStateExited;
                ClientStateSwitcher.Instance.StateEntered += OnStateEntered;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;

                if (ClientStateSwitcher.Instance != null)
                {
                    ClientStateSwitcher.Instance.StateExited -= OnStateExited;
                    ClientStateSwitcher.Instance.StateEntered -= OnStateEntered;
                }
            }
        }

        private void OnStateEntered(ClientStates enteredState, object data)
        {
            switch (enteredState)
            {
                case ClientStates.Join:
                    // Subscribing only while in Join keeps a later connect from pulling another
                    // state back to Lobby.
                    ClientNetworkManager.Instance.ClientConnected += ChangeStateLobby;
                    break;
                case ClientStates.Ready:
                    ClientNetworkManager.Instance.ClientDisconnected += OnDisconnected;
                    ClientMessageManager.Instance.TryAddListener<EnteredStateMessage>(CheckServerEnteredGame);
                    // Tells the server by name which state was entered, for example "Ready".
                    ClientMessageManager.Instance.SendNetworkMessageToServer(new EnteredStateMessage { EnteredState = enteredState.ToString() });
                    break;
                case ClientStates.Game:
                    ClientNetworkManager.Instance.ClientDisconnected += OnDisconnected;
                    ClientMessageManager.Instance.TryAddListener<GameOverMessage>(OnGameOverMessage);
                    ClientMessageManager.Instance.SendNetworkMessageToServer(new EnteredStateMessage { EnteredState = enteredState.ToString() });
                    break;
            }
        }

        private void OnDisconnected()
        {
            ClientStateSwitcher.Instance.ChangeState(ClientStates.Join, null);
        }

        /// <summary>
        /// Removes exactly what OnStateEntered added for the same state, so re-entering a state
        /// does not stack duplicate handlers.
        /// </summary>
        private void OnStateExited(ClientStates exitedState, object data)
        {
            switch (exitedState)
            {
                case ClientStates.Join:
                    ClientNetworkManager.Instance.ClientConnected -= ChangeStateLobby;
                    break;
                case ClientStates.Ready:
                    ClientNetworkManager.Instance.ClientDisconnected -= OnDisconnected;
                    ClientMessageManager.Instance.TryRemoveListener<EnteredStateMessage>(CheckServerEnteredGame);
                    break;
                case ClientStates.Game:
                    ClientNetworkManager.Instance.ClientDisconnected -= OnDisconnected;
                    ClientMessageManager.Instance.TryRemoveListener<GameOverMessage>(OnGameOverMessage);
                    break;
            }
        }

        private void CheckServerEnteredGame(NetworkMessage message)
        {
            // The cast relies on this callback being registered only under EnteredStateMessage.
            var enteredStateMessage = (EnteredStateMessage)message;

            // Enum.Parse is case-sensitive and throws ArgumentException on a name that
            // ServerStates lacks. Only "Game" moves the client on; any other parsed state is
            // logged and ignored.
            var enteredState = (ServerStates)System.Enum.Parse(typeof(ServerStates), enteredStateMessage.EnteredState);

            if (enteredState == ServerStates.Game)
            {
                ChangeStateGame();
            }
            else
            {
                Debug.LogWarning($"Ignoring server state that shouldn't have been recieved: {enteredState}.");
            }
        }

        private void OnGameOverMessage(NetworkMessage message)
        {
            var gameOverMessage = (GameOverMessage)message;

            // The message is passed as state data, so the GameOver state receives it.
            ClientStateSwitcher.Instance.ChangeState(ClientStates.GameOver, gameOverMessage);
        }

        #endregion

        private void ChangeStateLobby()
        {
            ClientStateSwitcher.Instance.ChangeState(ClientStates.Lobby, null);
        }

        private void ChangeStateGame()
        {
            ClientStateSwitcher.Instance.ChangeState(ClientStates.Game, null);
        }
    }
}
