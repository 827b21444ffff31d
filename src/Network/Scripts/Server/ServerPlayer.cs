/*
 * Pairs a server connection with that player's readiness state.
 */
using UnityEngine.Networking;

namespace Network.Scripts.Server
{
    public class ServerPlayer
    {
        public NetworkConnection Connection { get; set; }
        public ServerPlayerStates State { get; set; }
    }
}
