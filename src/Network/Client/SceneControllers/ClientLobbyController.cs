/*
 * Runs the lobby steps in a chain of callbacks. Login sends the player's name to the server and
 * then fetches the group. The group opens the loadout selector. The chosen loadout is sent to the
 * server, and then the Lobby state is completed.
 */
using Network.Messages;
using Network.Scripts.Client;
using PlayGen.SUGAR.Client;
using PlayGen.SUGAR.Contracts;
using PlayGen.SUGAR.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Network.Client.SceneControllers
{
	public class ClientLobbyController : MonoBehaviour
	{
		[SerializeField] private SUGAR.SUGARLogin _sugarLogin;
		[SerializeField] private SUGAR.SUGARGroupSelector _sugarGroupSelector;
		[SerializeField] private SUGAR.SUGARLoadoutSelector _sugarLoadoutSelector;

		private void Start()
		{
			_sugarLogin.TryLogin(OnLoggedIn);
		}

		private void OnLoggedIn()
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new NameMessage()
			{
				Name = SUGARManager.CurrentUser.Name
			});
			
			_sugarGroupSelector.GetGroup(OnGotGroup);
		}

		private void OnGotGroup(ActorResponse group)
		{
			_sugarLoadoutSelector.Show(OnLoadoutSelectionComplete);
		}

		public void OnLoadoutSelectionComplete(Player.Loadout loadout)
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new LoadoutMessage()
			{
				Loadout = loadout
			});

			// The state completes only after the loadout message is sent.
			ClientStateController.Instance.SetStateCompleted(ClientStates.Lobby);
		}
	}
}
