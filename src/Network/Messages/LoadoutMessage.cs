/*
 * Carries a player's four favour counts as four Int32s in a fixed order: office resupply,
 * interspionage, diplomatic mission, rebudget. The server stores a received loadout and sends one
 * back on entering Game and after each spent favour.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Messages
{
	public class LoadoutMessage : NetworkMessage
	{
		public override short MessageType => 1002;

		public Player.Loadout Loadout;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(Loadout.OfficeResupplyCount);
			writer.Write(Loadout.InterspionageCount);
			writer.Write(Loadout.DiplomaticMissionCount);
			writer.Write(Loadout.RebudgetCount);
		}

		public override void Deserialize(NetworkReader reader)
		{
			Loadout = new Player.Loadout
			{
				OfficeResupplyCount = reader.ReadInt32(),
				InterspionageCount = reader.ReadInt32(),
				DiplomaticMissionCount = reader.ReadInt32(),
				RebudgetCount = reader.ReadInt32()
			};
		}
	}
}
