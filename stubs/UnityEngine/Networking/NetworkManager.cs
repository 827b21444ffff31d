// Stand-in for UNET (Unity's networking): the NetworkManager base that starts the matchmaker, server and client.
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public NetworkClient client;
        public NetworkMatch matchMaker;
        public MatchInfo matchInfo;

        public void StartMatchMaker()
        {
            matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public bool StartServer(MatchInfo info)
        {
            matchInfo = info;
            if (!NetworkServer.Listen(info.port, this))
            {
                return false;
            }
            OnStartServer();
            return true;
        }

        public NetworkClient StartClient(MatchInfo info)
        {
            matchInfo = info;
            client = new NetworkClient();
            client.Connect(info.address, info.port, this);
            return client;
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
            if (matchMaker != null && matchInfo != null)
            {
                matchMaker.DestroyMatch(matchInfo.networkId, matchInfo.domain, OnDestroyMatch);
            }
            matchInfo = null;
        }

        public void StopClient()
        {
            client?.Shutdown();
            client = null;
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        /// <summary>
        /// Empty here; UNET's default destroys the player objects of the disconnected connection.
        /// </summary>
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        /// <summary>
        /// Empty here; UNET's default marks the client ready and, with auto-create on, adds a
        /// player.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
        public virtual void OnDestroyMatch(bool success, string extendedInfo) { }
    }
}
