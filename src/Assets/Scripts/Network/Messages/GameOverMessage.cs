/*
 * Carries the end-of-game summary for a player: both teams' budgets, the player's team and their
 * four favour counts. Serialize writes two floats, the team as an Int32, then the loadout
 * flattened to four Int32s. Deserialize reads the same seven values in the same order into a new
 * Loadout, so any new field needs the same change in both methods.
 */
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Assets.Scripts.Network.Messages
{
	public class GameOverMessage : NetworkMessage
	{
		public override short MessageType => 1007;

		public float TeamABudget;
		public float TeamBBudget;
		public Team PlayerTeam;
		public Player.Loadout PlayerLoadout;

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(TeamABudget);
			writer.Write(TeamBBudget);
			writer.Write((int) PlayerTeam);
			writer.Write(PlayerLoadout.OfficeResupplyCount);
			writer.Write(PlayerLoadout.InterspionageCount);
			writer.Write(PlayerLoadout.DiplomaticMissionCount);
			writer.Write(PlayerLoadout.RebudgetCount);
		}

		public override void Deserialize(NetworkReader reader)
		{
			TeamABudget = reader.ReadSingle();
			TeamBBudget = reader.ReadSingle();
			PlayerTeam = (Team) reader.ReadInt32();
			PlayerLoadout = new Player.Loadout
			{
				OfficeResupplyCount = reader.ReadInt32(),
				InterspionageCount = reader.ReadInt32(),
				DiplomaticMissionCount = reader.ReadInt32(),
				RebudgetCount = reader.ReadInt32()
			};
		}
	}
}
