/*
 * Carries a press or release of a named button. On the server, ServerGamePlayerManager hands it to
 * the avatar's NetworkPlayerInputController. The state is written as an Int32 before the name.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Messages
{
	public class ButtonMessage : NetworkMessage
	{
		public enum States
		{
			Down,
			Up
		}

		public override short MessageType => 1004;

		public States State;
		public string Name;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((int) State);
			writer.Write(Name);
		}

		public override void Deserialize(NetworkReader reader)
		{
			State = (States) reader.ReadInt32();
			Name = reader.ReadString();
		}
	}
}
