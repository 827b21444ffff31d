/*
 * Carries the name of an entered state as one string; Serialize and Deserialize must write and
 * read the same fields in the same order.
 */
using UnityEngine.Networking;

namespace Network.Scripts.NetworkMessaging.Messages
{
    public class EnteredStateMessage : NetworkMessage
    {
        /// <summary>
        /// Type number that MessageListeners uses to route this class; another class with the same
        /// number is rejected there.
        /// </summary>
        public override short MessageType => 1000;

        public string EnteredState;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(EnteredState);
        }

        public override void Deserialize(NetworkReader reader)
        {
            EnteredState = reader.ReadString();
        }
    }
}
