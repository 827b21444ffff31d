/*
 * Drives the server through its state cycle: CreateMatch, Lobby, Game, GameOver, then back to
 * CreateMatch. Entering CreateMatch or Lobby subscribes a handler to ServerStarted or
 * AllPlayersReady, and exiting that state unsubscribes it, so each trigger advances the cycle only
 * while its state is current. Game and GameOver advance only when SetStateCompleted is called with
 * them. Entering Game broadcasts an EnteredStateMessage to all clients.
 */
using JetBrains.Annotations;
using Network.Scripts.NetworkMessaging.Messages;
using UnityEngine;

namespace Network.Scripts.Server
{
    [ExecutionOrderAttributes.ExecuteAfter(typeof(ServerStateSwitcher))]
    public class ServerStateController : MonoBehaviour
    {
        public static ServerStateController Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);

                // Keeps the server updating while its window is unfocused.
                Application.runInBackground = true;

                ServerStateSwitcher.Instance.StateExited += OnStateExited;
                ServerStateSwitcher.Instance.StateEntered += OnStateEntered;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;

                if (ServerStateSwitcher.Instance != null)
                {
                    ServerStateSwitcher.Instance.StateExited -= OnStateExited;
                    ServerStateSwitcher.Instance.StateEntered -= OnStateEntered;
                }
            }
        }

        /// <summary>
        /// Any state other than Game or GameOver only logs a warning and stays put; for example,
        /// completing Lobby changes nothing.
        /// </summary>
        public void SetStateCompleted(ServerStates completedState)
        {
            switch (completedState)
            {
                case ServerStates.Game:
                    ServerStateSwitcher.Instance.ChangeState(ServerStates.GameOver, null);
                    break;
                case ServerStates.GameOver:
                    ServerStateSwitcher.Instance.ChangeState(ServerStates.CreateMatch, null);
                    break;
                default:
                    Debug.LogWarning($"Unhandled case: {completedState}.");
                    break;
            }
        }

        private void OnStateEntered(ServerStates enteredState, object data)
        {
            // Each subscription here is matched by an unsubscription in OnStateExited; two enters
            // without an exit would add the handler twice and advance twice.
            switch (enteredState)
            {
                case ServerStates.CreateMatch:
                    ServerNetworkManager.Instance.ServerStarted += ChangeStateLobby;
                    break;
                case ServerStates.Lobby:
                    ServerPlayerManager.Instance.AllPlayersReady += ChangeStateGame;
                    break;
                case ServerStates.Game:
                    // The state travels to clients as its enum name string.
                    ServerMessageManager.Instance.SendNetworkMessageToAll(new EnteredStateMessage {EnteredState = enteredState.ToString()});
                    break;
                case ServerStates.GameOver:
                    break;
            }
        }

        private void OnStateExited(ServerStates exitedState, object data)
        {
            switch (exitedState)
            {
                case ServerStates.CreateMatch:
                    ServerNetworkManager.Instance.ServerStarted -= ChangeStateLobby;
                    break;
                case ServerStates.Lobby:
                    ServerPlayerManager.Instance.AllPlayersReady -= ChangeStateGame;
                    break;
                case ServerStates.Game:
                    break;
                case ServerStates.GameOver:
                    break;
            }
        }

        /// <summary>
        /// Invoked by ServerStarted, so a server start during CreateMatch moves on to Lobby.
        /// </summary>
        private void ChangeStateLobby()
        {
            ServerStateSwitcher.Instance.ChangeState(ServerStates.Lobby, null);
        }

        /// <summary>
        /// Invoked by AllPlayersReady during Lobby, moving on to Game.
        /// </summary>
        private void ChangeStateGame()
        {
            ServerStateSwitcher.Instance.ChangeState(ServerStates.Game, null);
        }
    }
}
