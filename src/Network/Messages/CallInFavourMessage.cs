/*
 * Asks the server to spend one favour of a given type. ServerGamePlayerManager answers with a
 * FavourUsageMessage only when a count was left.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Messages
{
	public class CallInFavourMessage : NetworkMessage
	{
		public override short MessageType => 1003;

		public FormSubmitBox.SubmitType FavourType;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((int) FavourType);
		}

		public override void Deserialize(NetworkReader reader)
		{
			FavourType = (FormSubmitBox.SubmitType) reader.ReadInt32();
		}
	}
}
