/*
 * After the client connects, sends a fixed loadout set in the Inspector to the server and shows it
 * in the loadout panel.
 */
using Network.Messages;
using Network.Scripts.Client;
using UnityEngine;

namespace Network.Client.SceneSetupControllers
{
	/// <summary>
	/// Awake reads ClientNetworkManager.Instance, so that manager must already be initialized.
	/// </summary>
	[ExecutionOrderAttributes.ExecuteAfter(typeof(ClientNetworkManager))]
	public class ClientLoadoutSceneSetupController : MonoBehaviour
	{
		[SerializeField] private Player.Loadout _loadout;
		[SerializeField] private ClientLoadoutController _loadoutController;

		private void Awake()
		{
			ClientNetworkManager.Instance.ClientConnected += SetupLoadout;
		}

		private void OnDestroy()
		{
			if (ClientNetworkManager.Instance != null)
			{
				ClientNetworkManager.Instance.ClientConnected -= SetupLoadout;
			}
		}

		private void SetupLoadout()
		{
			// Unsubscribing first means the loadout is sent only on the first connection.
			ClientNetworkManager.Instance.ClientConnected -= SetupLoadout;
			
			ClientMessageManager.Instance.SendNetworkMessageToServer(new LoadoutMessage()
			{
				Loadout = _loadout
			});

			_loadoutController.UpdateLoadout(_loadout);
		}
	}
}
