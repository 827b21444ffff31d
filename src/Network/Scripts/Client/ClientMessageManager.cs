/*
 * Persistent singleton that lets client code send messages to the server and register callbacks
 * per message type. It wraps ClientNetworkManager's handler registration in a MessageListeners
 * object. That object's RegisterHandlers and UnregisterHandlers are tied to the connect and
 * disconnect events, so listeners added at any time reach the live client. It must wake after
 * ClientNetworkManager, because its Awake dereferences ClientNetworkManager.Instance.
 */
using ExecutionOrderAttributes;
using Network.Scripts.NetworkMessaging;
using UnityEngine;

namespace Network.Scripts.Client
{
    [ExecuteAfter(typeof(ClientNetworkManager))]
    public class ClientMessageManager : MonoBehaviour
    {
        public static ClientMessageManager Instance { get; private set; }
        private MessageListeners _messageListeners;

        public void SendNetworkMessageToServer(NetworkMessage message)
        {
            ClientNetworkManager.Instance.SendNetworkMessageToServer(message);
        }

        public bool TryAddListener<TMessage>(MessageListeners.NetworkMessageCallback callback) where TMessage : NetworkMessage, new()
        {
            return _messageListeners.TryAddListener<TMessage>(callback);
        }

        public bool TryRemoveListener<TMessage>(MessageListeners.NetworkMessageCallback callback) where TMessage : NetworkMessage, new()
        {
            return _messageListeners.TryRemoveListener<TMessage>(callback);
        }

        #region Unity Event Functions

        private void Awake()
        {
            if (Instance != null)
            {
                // A second copy, such as one from reloading a scene that holds this component,
                // removes itself so the first instance keeps its listeners.
                Destroy(gameObject);
            }
            else
            {
                Instance = this;

                DontDestroyOnLoad(gameObject);

                _messageListeners = new MessageListeners(
                    ClientNetworkManager.Instance.RegisterHandler, 
                    ClientNetworkManager.Instance.UnregisterHandler, 
                    () =>
                    {
                        // Also checks Instance for null, so the check returns false rather than
                        // throwing once ClientNetworkManager is gone.
                        return ClientNetworkManager.Instance != null && ClientNetworkManager.Instance.IsConnected;
                    });

                ClientNetworkManager.Instance.ClientConnected += _messageListeners.RegisterHandlers;
                ClientNetworkManager.Instance.ClientDisconnected += _messageListeners.UnregisterHandlers;

                // Covers waking while a client already exists, when the connect event subscribed
                // above may not fire.
                if (ClientNetworkManager.Instance.IsConnected)
                {
                    _messageListeners.RegisterHandlers();
                }
            }
            
            
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;

                if (ClientNetworkManager.Instance != null)
                {
                    ClientNetworkManager.Instance.ClientConnected -= _messageListeners.RegisterHandlers;
                    ClientNetworkManager.Instance.ClientDisconnected -= _messageListeners.UnregisterHandlers;

                    // Unregisters only while a client exists, matching the registration made on
                    // connect.
                    if (ClientNetworkManager.Instance.IsConnected)
                    {
                        _messageListeners.UnregisterHandlers();
                    }
                }
            }
        }
        #endregion
    }
}
