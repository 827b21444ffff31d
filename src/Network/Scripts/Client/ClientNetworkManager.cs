/*
 * Persistent singleton facade over NetworkManager's client. It joins a match through
 * MatchMakingUtility and starts the client on success. It forwards handler registration and
 * message sending to NetworkManager.Instance.client, and re-raises NetworkManager's connect and
 * disconnect events without their connection argument. On destruction it unsubscribes and shuts
 * down any remaining client.
 */
using System;
using System.Collections;
using ExecutionOrderAttributes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Scripts.Client
{
    [ExecuteAfter(typeof(NetworkManager))]
    public class ClientNetworkManager : MonoBehaviour
    {
        public static ClientNetworkManager Instance { get; private set; }

        public bool IsConnected
        {
            get
            {
                // Counts the client as connected as soon as the client object exists, whatever its
                // connection state.
                return NetworkManager.Instance != null && NetworkManager.Instance.client != null;
            }
        }

        public IEnumerator FindAndJoinMatch(string matchName, Action<bool, string, MatchInfo> joinMatchCallback)
        {
            // Returns the matchmaking coroutine for the caller to run. On success the client is
            // started before joinMatchCallback sees the result.
            return MatchMakingUtility.FindAndJoinMatch(matchName, (success, info, match) =>
            {
                if (success)
                {
                    StartClient(match);
                }
                joinMatchCallback.Invoke(success, info, match);
            });

        }

        public void Disconnect()
        {
            if (NetworkManager.Instance.client != null)
            {
                NetworkManager.Instance.client.Shutdown();

                Debug.Log("Issued Disconnect.");
            }
            else
            {
                Debug.LogWarning("Disconnect called when not connected.");
            }
            
        }

        public void RegisterHandler(short messageType, NetworkMessageDelegate handler)
        {
            // Requires a client; unlike UnregisterHandler, this throws a NullReferenceException
            // when none exists.
            NetworkManager.Instance.client.RegisterHandler(messageType, handler);
        }

        public void UnregisterHandler(short messageType)
        {
            NetworkManager.Instance.client?.UnregisterHandler(messageType);
        }

        public void SendNetworkMessageToServer(NetworkMessage message)
        {
            // MessageType supplies the short id, the same kind of id that RegisterHandler takes.
            NetworkManager.Instance.client.Send(message.MessageType, message);
        }
        
        public event Action ClientConnected;
        public event Action ClientDisconnected;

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

                NetworkManager.Instance.ClientConnected += OnClientConnected;
                NetworkManager.Instance.ClientDisconnected += OnClientDisconnected;
            }
            
            
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;

                // Unity's bool conversion also treats an already destroyed NetworkManager as
                // absent, which matters during scene teardown.
                if (NetworkManager.Instance)
                {
                    NetworkManager.Instance.ClientConnected -= OnClientConnected;
                    NetworkManager.Instance.ClientDisconnected -= OnClientDisconnected;
                }
                
                // Shuts down a client that is still running when this object goes, so the client
                // does not outlive the facade.
                if (IsConnected)
                {
                    Disconnect();
                }
            }
        }
        #endregion
        
        private void StartClient(MatchInfo match)
        {
            NetworkManager.Instance.StartClient(match);

            Debug.Log("Started client.");
        }
        
        private void OnClientDisconnected(NetworkConnection connection)
        {
            ClientDisconnected?.Invoke();
        }

        private void OnClientConnected(NetworkConnection connection)
        {
            ClientConnected?.Invoke();
        }
    }
}
