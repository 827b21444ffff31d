/*
 * Reports to a client the result of its favour call: the favour's type and whether FormManager
 * activated the team's box. The enum goes out as an Int32, and Deserialize reads the fields back
 * in write order.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Assets.Scripts.Network.Messages
{
	public class FavourUsageMessage : NetworkMessage
	{
		public override short MessageType => 1008;

		public FormSubmitBox.SubmitType FormType;
		public bool DidSuccessfullyCallIn;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((int) FormType);
			writer.Write(DidSuccessfullyCallIn);
		}

		public override void Deserialize(NetworkReader reader)
		{
			FormType = (FormSubmitBox.SubmitType) reader.ReadInt32();
			DidSuccessfullyCallIn = reader.ReadBoolean();
		}
	}
}
