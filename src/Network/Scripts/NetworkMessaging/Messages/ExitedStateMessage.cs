/*
 * Carries the name of an exited state as one string, written by Serialize and read back in the
 * same order by Deserialize.
 */
using UnityEngine.Networking;

namespace Network.Scripts.NetworkMessaging.Messages
{
    public class ExitedStateMessage : NetworkMessage
    {
        /// <summary>
        /// Routing number for MessageListeners, distinct from the entered-state message's number.
        /// </summary>
        public override short MessageType => 1001;

        public string ExitedState;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ExitedState);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ExitedState = reader.ReadString();
        }
    }
}
