/*
 * Runs the favour screen. Show fills in the current user and group, wires the buttons and every
 * FormFavour, and starts a new loadout. OnCloseClicked unwires them and passes the loadout to the
 * caller. While the screen is open, the user can give a typed number of favours to the group, take
 * a fixed amount from the group, and spend one favour at a time on a form type, which raises that
 * type's count in the loadout. Awake must run before Show, and Show and OnCloseClicked must
 * alternate so that listeners are added once per showing.
 */
using System;
using System.Linq;
using PlayGen.SUGAR.Unity;
using SUGAR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SUGAR
{
	public class SUGARLoadoutSelector : MonoBehaviour
	{
		[SerializeField] private GroupConfigs _groupConfigs;

		[SerializeField] private GameObject _uiRoot;

		[SerializeField] private Button _closeButton;
		[SerializeField] private Text _userName;

		[SerializeField] private Text _groupName;
		[SerializeField] private Text _groupDescription;
		[SerializeField] private Image _groupIcon;

		[SerializeField] private Text _userFavoursAmount;
		[SerializeField] private InputField _userFavoursGiveAmount;
		[SerializeField] private Button _userFavoursGiveButton;

		[SerializeField] private Text _groupFavoursAmount;
		[SerializeField] private Text _groupFavoursTakeAmountText;
		/// <summary>
		/// Quantity requested from the group on each take, and the number shown beside the take
		/// button.
		/// </summary>
		[SerializeField] private int _groupFavoursTakeAmount = 3;
		[SerializeField] private Button _groupFavoursTakeButton;

		/// <summary>
		/// Set by Show and invoked by OnCloseClicked with the loadout built during that showing.
		/// </summary>
		private Action<Player.Loadout> _onClosed;

		private FormFavour[] _formFavours;
		private Player.Loadout _loadout;

		private void Awake ()
		{
			_uiRoot.SetActive(false);

			_formFavours = GetComponentsInChildren<FormFavour>(true);
		}

		public void Show(Action<Player.Loadout> onClosed)
		{
			_userName.text = SUGARManager.CurrentUser.Name;
			_userFavoursGiveButton.onClick.AddListener(GiveGroupFavours);
			UpdateUserFavours();

			// GetConfig uses Single, so the configs asset needs exactly one entry named after the
			// current group, or this line throws.
			var groupConfig = _groupConfigs.GetConfig(SUGARManager.CurrentGroup.Name);

			_groupName.text = SUGARManager.CurrentGroup.Name;
			_groupName.color = groupConfig.color;

			_groupDescription.text = SUGARManager.CurrentGroup.Description;
			_groupDescription.color = groupConfig.color;

			_groupIcon.sprite = groupConfig.icon;

			_groupFavoursTakeAmountText.text = _groupFavoursTakeAmount.ToString();
			// Turns the take button back on, since a successful take during an earlier showing
			// disabled it.
			_groupFavoursTakeButton.enabled = true;
			_groupFavoursTakeButton.onClick.AddListener(TakeGroupFavours);
			UpdateGroupFavours();

			_onClosed = onClosed;
			_closeButton.onClick.AddListener(OnCloseClicked);

			foreach (var formFavour in _formFavours)
			{
				formFavour.ClickedEvent += FormFavourOnClickedEvent;
			}

			_uiRoot.SetActive(true);

			// A new loadout for each showing, so counts from an earlier showing are not carried
			// over.
			_loadout = new Player.Loadout();
		}

		private void GiveGroupFavours()
		{
			int favourAmount;
			// Text that isn't an integer is only logged, and no transfer is attempted.
			if (!int.TryParse(_userFavoursGiveAmount.text, out favourAmount))
			{
				Debug.Log(string.Format("Invalid favours amount: \"{0}\".", _userFavoursGiveAmount.text));
				return;
			}

			// Sends the parsed quantity to the current group; only on success are both totals
			// refreshed and the amount reported as given.
			SUGARManager.Resource.Transfer(
				target: SUGARManager.CurrentGroup.Id, 
				resource: SUGARKeys.Favours_Resource, 
				quantity: favourAmount, 
				onComplete: (success, updatedAmount) =>
				{
					Debug.Log(string.Format("Attempted transfer: {0} {1} to group. Success: {2}.", 
						favourAmount, SUGARKeys.Favours_Resource, success));
					if (success)
					{
						UpdateGroupFavours();
						UpdateUserFavours();

						SUGARManager.GameData.Send(SUGARKeys.FavoursGiven_GameData, favourAmount);
					}
				}, 
				offlineModeOnly: false);
		}

		private void TakeGroupFavours()
		{
			// Both totals are refreshed whatever the outcome; only a success records the taken
			// amount and disables the button.
			SUGARManager.Resource.TryTake(
				target: SUGARManager.CurrentGroup.Id,
				resource: SUGARKeys.Favours_Resource,
				quantity: _groupFavoursTakeAmount,
				onComplete: (success, newAmount) =>
				{
					if (success)
					{
						SUGARManager.GameData.Send(SUGARKeys.FavoursTaken_GameData, _groupFavoursTakeAmount);
						_groupFavoursTakeButton.enabled = false;
					}

					UpdateGroupFavours();
					UpdateUserFavours();
				}, 
				offlineModeOnly: false);
		}

		private void FormFavourOnClickedEvent(FormSubmitBox.SubmitType type, Text amount)
		{
			// Reads the cached favour count; at zero or below, the click does nothing.
			var currentFavourAmount = SUGARManager.Resource.GetFromCache(SUGARKeys.Favours_Resource);
			if (currentFavourAmount <= 0)
			{
				return;
			}

			// Spends one favour by adding -1, then raises the matching loadout count. For example,
			// with OfficeResupplyCount at 1, a successful spend makes it 2 and the form's label
			// shows 2.
			SUGARManager.Resource.Add(SUGARKeys.Favours_Resource, -1, onComplete: (success, updatedAmount) =>
			{
				if (success)
				{
					SUGARManager.GameData.Send(SUGARKeys.FavoursTraded_GameData, 1);

					int favoursAmount = 0;
					switch (type)
					{
						case FormSubmitBox.SubmitType.OfficeResupply:
							favoursAmount = ++_loadout.OfficeResupplyCount;
							break;
						case FormSubmitBox.SubmitType.Interspionage:
							favoursAmount = ++_loadout.InterspionageCount;
							break;
						case FormSubmitBox.SubmitType.DiplomaticMission:
							favoursAmount = ++_loadout.DiplomaticMissionCount;
							break;
						case FormSubmitBox.SubmitType.Rebudget:
							favoursAmount = ++_loadout.RebudgetCount;
							break;
						// An unlisted type still spends the favour, and the label is set to 0.
						default:
							Debug.LogWarning(string.Format("Unsupported case: {0}.", type));
							break;
					}
					amount.text = favoursAmount.ToString();
					
					UpdateUserFavours();
				}
			});
		}

		private void OnCloseClicked()
		{
			_uiRoot.SetActive(false);

			foreach (var formFavour in _formFavours)
			{
				formFavour.ClickedEvent -= FormFavourOnClickedEvent;
			}

			_groupFavoursTakeButton.onClick.RemoveListener(TakeGroupFavours);
			_userFavoursGiveButton.onClick.RemoveListener(GiveGroupFavours);
			_closeButton.onClick.RemoveListener(OnCloseClicked);

			// The loadout is handed back only after every listener has been removed.
			_onClosed(_loadout);
		}

		private void UpdateUserFavours()
		{
			var amount = SUGARManager.Resource.GetFromCache(SUGARKeys.Favours_Resource);
			_userFavoursAmount.text = amount.ToString();
		}

		private void UpdateGroupFavours()
		{
			// The group total comes from the client rather than the cache and sums every returned
			// entry's quantity; with no entries it is 0.
			var groupResources = SUGARManager.Client.Resource.Get(SUGARManager.GameId, SUGARManager.CurrentGroup.Id, SUGARKeys.Favours_Resource);
			var amount = groupResources.Sum(r => r.Quantity);
			_groupFavoursAmount.text = amount.ToString();
		}
	}
}
