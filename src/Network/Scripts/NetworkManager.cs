/*
 * Extends UNET's NetworkManager to keep one instance per process and to re-raise its server and
 * client callbacks as C# events. Awake sets the static Instance and marks the object to survive
 * scene loads; any later copy destroys its own GameObject. Except for OnClientDisconnect, every
 * override only invokes its event and does not call the base method.
 */
using System;
using UnityEngine.Networking;

namespace Network.Scripts
{
    /// <summary>
    /// The one UNET network manager of a process, kept across scenes. It relays UNET's callbacks as
    /// events.
    /// </summary>
    public class NetworkManager : UnityEngine.Networking.NetworkManager
    {
        public static NetworkManager Instance { get; private set; }

        public event Action<NetworkConnection> ClientConnected;
        public event Action<NetworkConnection> ClientDisconnected;
        public event Action<NetworkConnection> ServerConnected;
        public event Action<NetworkConnection> ServerDisconnected;
        public event Action ServerStarted;
        public event Action ServerStopped;
        public event Action<bool, string> MatchDestroyed;

        public override void OnClientConnect(NetworkConnection conn)
        {
            ClientConnected?.Invoke(conn);
        }

        /// <summary>
        /// The base call stops the client, so listeners see it gone.
        /// </summary>
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            ClientDisconnected?.Invoke(conn);
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            ServerConnected?.Invoke(conn);
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            ServerDisconnected?.Invoke(conn);
        }

        public override void OnStartServer()
        {
            ServerStarted?.Invoke();
        }

        public override void OnStopServer()
        {
            ServerStopped?.Invoke();
        }

        public override void OnDestroyMatch(bool success, string extendedInfo)
        {
            MatchDestroyed?.Invoke(success, extendedInfo);
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // A second manager, for example one from a reloaded scene, removes its whole
                // GameObject, along with the components that share it.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Only the registered instance clears Instance, so a destroyed duplicate leaves the live
        /// one in place.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
