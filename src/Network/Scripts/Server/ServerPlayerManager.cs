/*
 * Keeps one ServerPlayer per connected client and announces when every player is ready. Connects
 * and disconnects from ServerNetworkManager add and remove entries. While the server runs, an
 * EnteredStateMessage listener marks the sender ready when it reports the client Ready state.
 * After each mark, all players are checked, and AllPlayersReady fires if none is still NotReady.
 * The listener is added on server start, or in Awake if the server is already running, and removed
 * on stop or destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Network.Scripts.NetworkMessaging;
using Network.Scripts.NetworkMessaging.Messages;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Scripts.Server
{
    [ExecutionOrderAttributes.ExecuteAfter(typeof(ServerNetworkManager))]
    [ExecutionOrderAttributes.ExecuteAfter(typeof(ServerMessageManager))]
    public class ServerPlayerManager : MonoBehaviour
    {
        /// <summary>
        /// Builds a new list on every access, so a list already taken does not change when players
        /// later join or leave.
        /// </summary>
        public IReadOnlyList<ServerPlayer> Players => _players.Values.ToList();

        public static ServerPlayerManager Instance { get; private set; }
        public event Action<ServerPlayer> PlayerAdded;
        public event Action<ServerPlayer> PlayerRemoved;
        public event Action AllPlayersReady;

        private readonly Dictionary<NetworkConnection, ServerPlayer> _players = new Dictionary<NetworkConnection, ServerPlayer>();

        [UsedImplicitly]
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                ServerNetworkManager.Instance.ClientConnected += AddPlayer;
                ServerNetworkManager.Instance.ClientDisconnected += RemovePlayer;
                ServerNetworkManager.Instance.ServerStarted += OnServerStarted;
                ServerNetworkManager.Instance.ServerStopped += OnServerStopped;

                // Covers a server that started before this Awake, whose ServerStarted event was
                // already missed.
                if (ServerNetworkManager.Instance.IsServerStarted)
                {
                    ServerMessageManager.Instance.TryAddListener<EnteredStateMessage>(CheckClientReady);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnServerStarted()
        {
            ServerMessageManager.Instance.TryAddListener<EnteredStateMessage>(CheckClientReady);
        }

        private void OnServerStopped()
        {
            ServerMessageManager.Instance.TryRemoveListener<EnteredStateMessage>(CheckClientReady);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;

                if (ServerNetworkManager.Instance != null)
                {
                    ServerNetworkManager.Instance.ClientConnected -= AddPlayer;
                    ServerNetworkManager.Instance.ClientDisconnected -= RemovePlayer;
                    ServerNetworkManager.Instance.ServerStarted -= OnServerStarted;
                    ServerNetworkManager.Instance.ServerStopped -= OnServerStopped;
                }

                if (ServerMessageManager.Instance)
                {
                    ServerMessageManager.Instance.TryRemoveListener<EnteredStateMessage>(CheckClientReady);
                }
            }
        }

        private void CheckClientReady(NetworkMessage message)
        {
            var enteredStateMessage = (EnteredStateMessage) message;
            // Compares by the enum's name string, since the message carries the state as text.
            if (enteredStateMessage.EnteredState == Client.ClientStates.Ready.ToString())
            {
                // The indexer throws KeyNotFoundException if the sending connection has no player
                // entry.
                SetPlayerReady(_players[message.Connection]);
            }
        }

        private void SetPlayerReady(ServerPlayer serverPlayer)
        {
            serverPlayer.State = ServerPlayerStates.Ready;

            // Checked on every ready message, so a repeated Ready fires AllPlayersReady again.
            // With two players, the first Ready leaves one NotReady and nothing fires; the second
            // Ready fires it.
            if (_players.Values.All(p => p.State == ServerPlayerStates.Ready))
            {
                AllPlayersReady?.Invoke();
            }
        }

        private void AddPlayer(NetworkConnection connection)
        {
            var player = new ServerPlayer
            {
                Connection = connection,
                State = ServerPlayerStates.NotReady,
            };
            
            // Dictionary.Add throws ArgumentException if the same connection is added twice.
            _players.Add(connection, player);
            Debug.Log($"Added player for connection: {connection}.");
            PlayerAdded?.Invoke(player);
        }

        private void RemovePlayer(NetworkConnection connection)
        {
            // Unknown connections are only logged, so a disconnect without a matching join is
            // tolerated.
            if (_players.TryGetValue(connection, out var player))
            {
                _players.Remove(connection);
                Debug.Log($"Removed player for connection: {connection}.");
                PlayerRemoved?.Invoke(player);
            }
            else
            {
                Debug.Log($"No player to remove for connection: {connection}.");
            }
        }
    }
}
