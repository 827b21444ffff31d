/*
 * Server-side singleton that sits between the game and the lower-level NetworkManager. It creates
 * a matchmaking match, starts the server on it, and republishes server start and stop and client
 * connect and disconnect as its own events. Match creation runs as coroutines from
 * MatchMakingUtility; on success the lambda stores the match name and starts the server, then
 * passes the result to the caller's callback. IsServerStarted changes only in the handlers for
 * NetworkManager's start and stop events, so it follows what the network layer reports. Handler
 * registration and sending go directly to NetworkServer or to a NetworkConnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Network.Scripts.NetworkMessaging;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Scripts.Server
{
    [ExecutionOrderAttributes.ExecuteAfter(typeof(NetworkManager))]
    public class ServerNetworkManager : MonoBehaviour
    {
        public static ServerNetworkManager Instance { get; private set; }
        public string MatchName { get; private set; }
        public bool IsServerStarted { get; private set; }

        public event Action ServerStarted;
        public event Action ServerStopped;
        
        public event Action<NetworkConnection> ClientConnected;
        public event Action<NetworkConnection> ClientDisconnected;

        /// <summary>
        /// The caller must run the returned enumerator as a coroutine. On success the server is
        /// started before createMatchCallback runs; on failure the callback still runs and
        /// MatchName is left untouched.
        /// </summary>
        public IEnumerator CreateAndServeMatchCoroutine(string matchName, Action<bool, string, MatchInfo> createMatchCallback)
        {
            return
                MatchMakingUtility.CreateMatchCoroutine(
                    matchName, 
                    (success, info, match) =>
                    {
                        if (success)
                        {
                            MatchName = matchName;
                            StartServer(match);
                        }                        

                        createMatchCallback(success, info, match);
                    });
        }

        /// <summary>
        /// Same flow as above, except the utility chooses the match name and reports it back
        /// through the callback.
        /// </summary>
        public IEnumerator CreateAndServeUniqueMatchCoroutine(Action<bool, string, string, MatchInfo> createUniqueMatchCallback)
        {
            return
                MatchMakingUtility.CreateUniqueMatchCoroutine(
                    (success, info, matchName, match) =>
                    {
                        if (success)
                        {
                            MatchName = matchName;
                            StartServer(match);
                        }                        

                        createUniqueMatchCallback(success, info, matchName, match);
                    });
        }

        /// <summary>
        /// Passes straight through; no local state such as MatchName is cleared here.
        /// </summary>
        public IEnumerator DestroyAllMatchesCoroutine(string matchName, Action<bool, List<string>, List<MatchInfoSnapshot>> destroyAllCallback)
        {
            return MatchMakingUtility.DestroyAllCoroutine(matchName, destroyAllCallback);
        }

        public void RegisterHandler(short messageType, NetworkMessageDelegate handler)
        {
            NetworkServer.RegisterHandler(messageType, handler);
        }

        public void UnregisterHandler(short messageType)
        {
            NetworkServer.UnregisterHandler(messageType);
        }

        /// <summary>
        /// Sends on the given connection using the message's own type id.
        /// </summary>
        public void SendNetworkMessage(NetworkConnection connection, NetworkMessage message)
        {
            connection.Send(message.MessageType, message);
        }

        public void SendNetworkMessageToAll(short messageType, NetworkMessage message)
        {
            NetworkServer.SendToAll(messageType, message);
        }

        /// <summary>
        /// Only requests the stop; IsServerStarted and MatchName clear when NetworkManager's
        /// ServerStopped event arrives.
        /// </summary>
        public void StopServer()
        {
            NetworkManager.Instance.StopServer();
        }

        /// <summary>
        /// Subscribes to NetworkManager.Instance directly, so that manager must exist before this
        /// Awake; a second copy destroys itself without subscribing.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                NetworkManager.Instance.ServerStarted += OnServerStarted;
                NetworkManager.Instance.ServerStopped += OnServerStopped;
                NetworkManager.Instance.MatchDestroyed += OnMatchDestroyed;
                NetworkManager.Instance.ServerConnected += OnClientConnected;
                NetworkManager.Instance.ServerDisconnected += OnClientDisconnected;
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

                if (NetworkManager.Instance != null)
                {
                    NetworkManager.Instance.ServerStarted -= OnServerStarted;
                    NetworkManager.Instance.ServerStopped -= OnServerStopped;
                    NetworkManager.Instance.MatchDestroyed -= OnMatchDestroyed;
                    NetworkManager.Instance.ServerConnected -= OnClientConnected;
                    NetworkManager.Instance.ServerDisconnected -= OnClientDisconnected;
                }

                // Shuts down NetworkServer if it is still active, so the server does not outlive
                // its manager.
                if (NetworkServer.active)
                {
                    NetworkServer.Shutdown();
                }
            }
        }

        private void StartServer(MatchInfo match)
        {
            NetworkManager.Instance.StartServer(match);
        }

        private void OnMatchDestroyed(bool success, string info)
        {
            // Logs the old name before clearing it; IsServerStarted is left as it is.
            Debug.Log($"Match Destroyed. \nSuccess: {success} \nInfo: {info} \nClearing Match Name: {MatchName}");
            MatchName = null;
        }

        private void OnServerStarted()
        {
            Debug.Log("Started server.");
            IsServerStarted = true;
            ServerStarted?.Invoke();
        }

        private void OnServerStopped()
        {
            Debug.Log("Stopped server.");
            // State is cleared before ServerStopped is raised, so listeners already see
            // IsServerStarted as false.
            IsServerStarted = false;
            MatchName = null;
            ServerStopped?.Invoke();
        }

        /// <summary>
        /// Connection events are logged and then forwarded unchanged to subscribers.
        /// </summary>
        private void OnClientDisconnected(NetworkConnection connection)
        {
            Debug.Log($"A client disconnected. Connection: {connection}");
            ClientDisconnected?.Invoke(connection);
        }

        private void OnClientConnected(NetworkConnection connection)
        {
            Debug.Log($"A client connected. Connection: {connection}");
            ClientConnected?.Invoke(connection);
        }
    }
}
