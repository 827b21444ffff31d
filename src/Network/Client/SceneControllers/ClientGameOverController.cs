/*
 * Shows the client game-over screen. On entering GameOver it disconnects, counts unused loadout
 * favours as wasted, and decides the result by comparing budgets. On a win it adds a favour bonus
 * to the player's SUGAR resources, and in every case it shows the match stats. Start logs in if
 * needed and then shows the player's group. The done button completes the GameOver state.
 */
using System;
using Assets.Scripts.Network.Client;
using Assets.Scripts.Network.Messages;
using Network.Messages;
using Network.Scripts.Client;
using static Network.Scripts.NetworkMessaging.MessageListeners;
using PlayGen.SUGAR.Client;
using PlayGen.SUGAR.Contracts;
using PlayGen.SUGAR.Unity;
using SUGAR.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Network.Client.SceneControllers
{
	[ExecutionOrderAttributes.ExecuteAfter(typeof(global::Network.Scripts.Client.ClientStateSwitcher))]
	public class ClientGameOverController : MonoBehaviour
	{
		[SerializeField] private GroupConfigs _groupConfigs;
		[SerializeField] private Text _groupName;
		[SerializeField] private Text _groupDescription;
		[SerializeField] private Image _groupIcon;
		[SerializeField] private Button _done;
		[SerializeField] private SUGAR.SUGARLogin _sugarLogin;
		[SerializeField] private SUGAR.SUGARGroupSelector _sugarGroupSelector;
		[SerializeField] private GameObject _victory;
		[SerializeField] private GameObject _defeat;
		[SerializeField] private Text _bonusText;
		[SerializeField] private Text _formsFiledText;
		[SerializeField] private Text _favoursCalledInText;
		[SerializeField] private Text _favoursWastedText;
		[SerializeField] private int _teamWinFavourBonus = 10;

		private void Awake()
		{
			_done.onClick.AddListener(SetDone);
			ClientStateSwitcher.Instance.StateEntered += OnGameOverEntered;
		}


		/// <summary>
		/// Expects data to be a GameOverMessage; the cast throws for any other type.
		/// </summary>
		private void OnGameOverEntered(ClientStates enteredState, object data)
		{
			if (enteredState == ClientStates.GameOver)
			{
				if (ClientNetworkManager.Instance.IsConnected)
				{
					ClientNetworkManager.Instance.Disconnect();
				}

				GameOverMessage gameOverMessage = (GameOverMessage)data;
				// This must run before the counts are read below, so the wasted total includes
				// unused loadout favours.
				PlayerStatsManager.Instance.ProcessWasted(gameOverMessage.PlayerLoadout);

				bool victory;
				// The comparison is strict, so equal budgets, such as 3 against 3, count as a
				// defeat for both teams.
				if (gameOverMessage.PlayerTeam == Team.A)
				{
					victory = gameOverMessage.TeamABudget > gameOverMessage.TeamBBudget;
				}
				else
				{
					victory = gameOverMessage.TeamBBudget > gameOverMessage.TeamABudget;
				}

				_victory.SetActive(victory);
				_defeat.SetActive(!victory);

				if (victory)
				{
					// The bonus text is set before the request completes, and the callback only
					// logs whether the resource was added.
					_bonusText.text = _teamWinFavourBonus.ToString();
					SUGARManager.Resource.Add(SUGAR.SUGARKeys.Favours_Resource, _teamWinFavourBonus, (success, newAmount) =>
					{
						if (success)
						{
							Debug.Log($"Added resource: {_teamWinFavourBonus} {SUGAR.SUGARKeys.Favours_Resource}.");
						}
						else
						{
							Debug.LogWarning($"Failed to add resource: {_teamWinFavourBonus} {SUGAR.SUGARKeys.Favours_Resource}.");
						}
					}, false);
				}
				
				_formsFiledText.text = PlayerStatsManager.Instance.FiledFormsCount.ToString();
				_favoursCalledInText.text = PlayerStatsManager.Instance.FavoursCalledInCount.ToString();
				_favoursWastedText.text = PlayerStatsManager.Instance.FavoursWastedCount.ToString();
			}
			else
			{
				Debug.LogWarning($"Got unexpected state: {enteredState}.");
			}
		}

		private void OnDestroy()
		{
			_done.onClick.RemoveListener(SetDone);
			if (ClientStateSwitcher.Instance != null)
			{
				ClientStateSwitcher.Instance.StateEntered -= OnGameOverEntered;
			}
		}

		private void SetDone()
		{
			ClientStateController.Instance.SetStateCompleted(ClientStates.GameOver);
		}

		private void Start()
		{
			// If no user is logged in, it logs in first and loads the group afterwards; otherwise
			// it loads the group straight away.
			if (SUGARManager.CurrentUser == null)
			{
				_sugarLogin.TryLogin(GetGroup);
			}
			else
			{
				GetGroup();
			}
		}

		private void GetGroup()
		{
			_sugarGroupSelector.GetGroup(Setup);
		}

		private void Setup(ActorResponse group)
		{
			// The group name selects the config whose colour and icon are applied.
			var config = _groupConfigs.GetConfig(group.Name);
			_groupName.text = group.Name;
			_groupName.color = config.color;
			_groupDescription.text = group.Description;
			_groupDescription.color = config.color;
			_groupIcon.sprite = config.icon;
		}
	}
}
