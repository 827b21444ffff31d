/*
 * Tells a client that a form it carried was filed. The box's SubmitType travels as a single Int32.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Assets.Scripts.Network.Messages
{
	public class FormFiledMessage : NetworkMessage
	{
		public override short MessageType => 1009;

		public FormSubmitBox.SubmitType SubmitType;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((int) SubmitType);
		}

		public override void Deserialize(NetworkReader reader)
		{
			SubmitType = (FormSubmitBox.SubmitType) reader.ReadInt32();
		}
	}
}
