/*
 * Runs the client favour panel. The panel starts hidden; the show button opens it, and cancel or
 * any favour click closes it. Clicking a favour sends a call-in request for that type to the
 * server. Favour counts change only when a loadout arrives, either from a server LoadoutMessage or
 * directly from the setup controller.
 */
using Assets.Scripts.Network.Messages;
using Network.Messages;
using Network.Scripts.Client;
using static Network.Scripts.NetworkMessaging.MessageListeners;
using SUGAR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Network.Client
{
	/// <summary>
	/// Awake reads ClientMessageManager.Instance, so that manager must already be initialized.
	/// </summary>
	[ExecutionOrderAttributes.ExecuteAfter(typeof(ClientMessageManager))]
	public class ClientLoadoutController : MonoBehaviour
	{
		[SerializeField] private GameObject _loadoutItemsVisibility;
		[SerializeField] private Button _showButton;
		[SerializeField] private Button _cancelButton;

		private FormFavour[] _formFavours;
		
		private void Awake()
		{
			Hide();
			// Passing true includes inactive children. This is needed because the panel was just
			// hidden above.
			_formFavours = GetComponentsInChildren<FormFavour>(true);
			_showButton.onClick.AddListener(Show);
			_cancelButton.onClick.AddListener(Hide);
			foreach (var formFavour in _formFavours)
			{
				formFavour.ClickedEvent += FormFavourOnClickedEvent;
			}
			ClientMessageManager.Instance.TryAddListener<LoadoutMessage>(UpdateLoadout);
		}

		private void Show()
		{
			_loadoutItemsVisibility.SetActive(true);
		}
		
		private void Hide()
		{
			_loadoutItemsVisibility.SetActive(false);
		}

		/// <summary>
		/// Only asks the server; the shown amount stays unchanged until a new loadout arrives.
		/// </summary>
		private void FormFavourOnClickedEvent(FormSubmitBox.SubmitType favourType, Text amount)
		{
			Hide();
			ClientMessageManager.Instance.SendNetworkMessageToServer(new CallInFavourMessage()
			{
				FavourType = favourType
			});
		}

		private void OnDestroy()
		{
			if (ClientMessageManager.Instance != null)
			{
				ClientMessageManager.Instance.TryRemoveListener<LoadoutMessage>(UpdateLoadout);
			}
		}

		private void UpdateLoadout(Scripts.NetworkMessaging.NetworkMessage message)
		{
			UpdateLoadout(((LoadoutMessage) message).Loadout);
		}

		/// <summary>
		/// Copies the loadout count that matches each favour's type. Any other type, such as
		/// Department, logs a warning and shows 0.
		/// </summary>
		internal void UpdateLoadout(Player.Loadout loadout)
		{
			foreach (var favour in _formFavours)
			{
				int amount = 0;
				switch (favour.FavourType)
				{
					case FormSubmitBox.SubmitType.OfficeResupply:
						amount = loadout.OfficeResupplyCount;
						break;
					case FormSubmitBox.SubmitType.Interspionage:
						amount = loadout.InterspionageCount;
						break;
					case FormSubmitBox.SubmitType.DiplomaticMission:
						amount = loadout.DiplomaticMissionCount;
						break;
					case FormSubmitBox.SubmitType.Rebudget:
						amount = loadout.RebudgetCount;
						break;
					default:
						Debug.LogWarning($"Unsupported case: {favour.FavourType}.");
						break;
				}
				favour.Amount = amount;
			}
		}
	}
}
