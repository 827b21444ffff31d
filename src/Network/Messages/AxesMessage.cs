/*
 * Carries one analog input event, such as a joystick drag: its phase, its two-axis value and the
 * input's name. The state goes as an Int32 and the Vector2 as two floats, read back in write
 * order.
 */
using UnityEngine;
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Messages
{
	public class AxesMessage : NetworkMessage
	{
		public enum States
		{
			Down,
			Up,
			Move
		}

		public override short MessageType => 1005;

		public States State;
		public Vector2 Axes;
		public string Name;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((int) State);
			writer.Write(Axes);
			writer.Write(Name);
		}

		public override void Deserialize(NetworkReader reader)
		{
			State = (States) reader.ReadInt32();
			Axes = reader.ReadVector2();
			Name = reader.ReadString();
		}
	}
}
