/*
 * Carries a player's display name to the server, which stores it and sets it on the player's
 * avatar when Game starts.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Messages
{
	public class NameMessage : NetworkMessage
	{
		public override short MessageType => 1006;

		public string Name;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(Name);
		}

		public override void Deserialize(NetworkReader reader)
		{
			Name = reader.ReadString();
		}
	}
}
