/*
 * Base for this project's messages: adds a routing type number and the sending connection, which
 * MessageListeners sets on receipt.
 */
using UnityEngine.Networking;

namespace Network.Scripts.NetworkMessaging
{
    public abstract class NetworkMessage : MessageBase
    {
        /// <summary>
        /// Assigned by MessageListeners after deserializing, not by the message's own Serialize or
        /// Deserialize.
        /// </summary>
        public NetworkConnection Connection { get; internal set; }

        public abstract short MessageType { get; }

        public override void Serialize(NetworkWriter writer)
        {
        }

        public override void Deserialize(NetworkReader reader)
        {
        }
    }
}
