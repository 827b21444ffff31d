/*
 * Server-side singleton that forwards outgoing messages to ServerNetworkManager and routes
 * listener registration to a MessageListeners instance. Awake builds that instance from the
 * network manager's handler register and unregister methods and a check for whether the server is
 * running. It then ties the instance's handler registration to server start and stop. Awake reads
 * ServerNetworkManager.Instance directly, so that manager must already be set up; the class is
 * marked to execute after it.
 */
using Network.Scripts.NetworkMessaging;
using Network.Scripts.NetworkMessaging.Messages;
using UnityEngine;

namespace Network.Scripts.Server
{
    [ExecutionOrderAttributes.ExecuteAfter(typeof(ServerNetworkManager))]
    public class ServerMessageManager : MonoBehaviour
    {
        public static ServerMessageManager Instance { get; private set; }

        private MessageListeners _messageListeners;
        
        public void SendNetworkMessage(UnityEngine.Networking.NetworkConnection connection, NetworkMessage message)
        {
            ServerNetworkManager.Instance.SendNetworkMessage(connection, message);
        }

        /// <summary>
        /// The broadcast uses the message's own MessageType as the id.
        /// </summary>
        public void SendNetworkMessageToAll(NetworkMessage message)
        {
            ServerNetworkManager.Instance.SendNetworkMessageToAll(message.MessageType, message);
        }

        /// <summary>
        /// Both add and remove come in pairs, with or without a connection id, and pass straight
        /// through; the returned bool is decided by MessageListeners.
        /// </summary>
        public bool TryAddListener<TMessage>(int connectionId,
                                             MessageListeners.NetworkMessageCallback callback)
            where TMessage : NetworkMessage, new()
        {
            return _messageListeners.TryAddListener<TMessage>(connectionId, callback);
        }

        public bool TryAddListener<TMessage>(MessageListeners.NetworkMessageCallback callback)
            where TMessage : NetworkMessage, new()
        {
            return _messageListeners.TryAddListener<TMessage>(callback);
        }

        public bool TryRemoveListener<TMessage>(int connectionId,
                                                MessageListeners.NetworkMessageCallback callback)
            where TMessage : NetworkMessage, new()
        {
            return _messageListeners.TryRemoveListener<TMessage>(connectionId, callback);
        }

        public bool TryRemoveListener<TMessage>(MessageListeners.NetworkMessageCallback callback) 
            where TMessage : NetworkMessage, new()
        {
            return _messageListeners.TryRemoveListener<TMessage>(callback);
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                // The running check tests Instance for null first, so it stays callable after the
                // network manager is gone.
                _messageListeners = new MessageListeners(
                    ServerNetworkManager.Instance.RegisterHandler,
                    ServerNetworkManager.Instance.UnregisterHandler,
                    () => (ServerNetworkManager.Instance != null) && ServerNetworkManager.Instance.IsServerStarted);

                ServerNetworkManager.Instance.ServerStarted += _messageListeners.RegisterHandlers;
                ServerNetworkManager.Instance.ServerStopped += _messageListeners.UnregisterHandlers;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Only the live singleton unsubscribes; a duplicate destroyed in Awake never
            // subscribed.
            if (Instance == this)
            {
                Instance = null;

                if (ServerNetworkManager.Instance != null)
                {
                    ServerNetworkManager.Instance.ServerStarted -= _messageListeners.RegisterHandlers;
                    ServerNetworkManager.Instance.ServerStopped -= _messageListeners.UnregisterHandlers;
                    // Handlers are dropped on teardown even while the server is still running.
                    _messageListeners.UnregisterHandlers();
                }
            }
        }
    }
}
