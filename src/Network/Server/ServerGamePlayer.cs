using Network.Scripts.Server;
using Player;

namespace Network.Server
{
	public class ServerGamePlayer
	{
		public ServerPlayer Player { get; set; }
		public Team Team { get; set; }
		public Loadout Loadout { get; set; }
		public bool IsDisabled { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Spawned when the server enters Game, and gone with the game scene.
		/// </summary>
		public PlayerController Avatar { get; set; }
	}
}
