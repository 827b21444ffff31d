/*
 * Names the favour resource and the game data keys sent to SUGAR; the loadout selector uses the
 * resource key and the taken, given and traded keys.
 */
namespace SUGAR
{
	public static class SUGARKeys
	{
		public static readonly string Favours_Resource = "Favours";

		public static readonly string FavoursTaken_GameData = "FavoursTaken";
		public static readonly string FavoursGiven_GameData = "FavoursGiven";
		public static readonly string FavoursTraded_GameData = "FavoursTraded";

		public static readonly string FavourWasted_GameData = "FavourWasted";
		public static readonly string FavourUsed_GameData = "FavourUsed";
		public static readonly string FormFiled_GameData = "FormFiled";
	}
}
