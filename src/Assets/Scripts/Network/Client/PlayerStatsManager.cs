/*
 * Keeps the local player's tallies of forms filed, favours called in and favours wasted, and
 * reports each event to SUGAR game data. One instance survives scene loads. In Awake it subscribes
 * to the form-filed and favour-usage network messages. It clears all three tallies whenever the
 * client enters the Game state. At game end ProcessWasted adds the player's unused loadout favours
 * to the wasted tally, and the game-over screen then reads the three counts.
 */
using System.Collections.Generic;
using Assets.Scripts.Network.Messages;
using Network.Scripts.Client;
using Network.Scripts.NetworkMessaging;
using static Network.Scripts.NetworkMessaging.MessageListeners;
using PlayGen.SUGAR.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Network.Client
{
	/// <summary>
	/// Awake reads ClientMessageManager.Instance directly, so that manager must already have set
	/// its Instance when this component wakes.
	/// </summary>
	[ExecutionOrderAttributes.ExecuteAfter(typeof(ClientMessageManager))]
	public class PlayerStatsManager : MonoBehaviour
	{
		/// <summary>
		/// Each event adds one entry holding its form type, so the count properties are list
		/// lengths and repeated types are counted separately.
		/// </summary>
		private readonly List<FormSubmitBox.SubmitType> _filedForms = new List<FormSubmitBox.SubmitType>();
		private readonly List<FormSubmitBox.SubmitType> _favoursCalledIn = new List<FormSubmitBox.SubmitType>();
		private readonly List<FormSubmitBox.SubmitType> _favoursWasted = new List<FormSubmitBox.SubmitType>();
		
		public static PlayerStatsManager Instance { get; set; }

		public int FiledFormsCount
		{
			get { return _filedForms.Count; }
		}

		public int FavoursCalledInCount
		{
			get { return _favoursCalledIn.Count; }
		}

		public int FavoursWastedCount
		{
			get { return _favoursWasted.Count; }
		}

		/// <summary>
		/// Treats every favour still left in the loadout as wasted. For example, a loadout with 2
		/// Rebudget and 1 Interspionage adds three entries and sends three FavourWasted events.
		/// </summary>
		public void ProcessWasted(Player.Loadout loadout)
		{
			AddWasted(FormSubmitBox.SubmitType.DiplomaticMission, loadout.DiplomaticMissionCount);
			AddWasted(FormSubmitBox.SubmitType.Interspionage, loadout.InterspionageCount);
			AddWasted(FormSubmitBox.SubmitType.OfficeResupply, loadout.OfficeResupplyCount);
			AddWasted(FormSubmitBox.SubmitType.Rebudget, loadout.RebudgetCount);
		}

		private void AddWasted(FormSubmitBox.SubmitType formType, int formCount)
		{
			// A count of zero or below adds nothing, because the loop never runs.
			for (var i = 0; i < formCount; i++)
			{
				_favoursWasted.Add(formType);
				SUGARManager.GameData.Send(SUGAR.SUGARKeys.FavourWasted_GameData, formType.ToString());
			}
		}
		
		private void Awake()
		{
			// The first instance becomes the singleton and subscribes; any later copy destroys its
			// own GameObject without subscribing.
			if (Instance == null)
			{
				Instance = this;
				DontDestroyOnLoad(gameObject);

				ClientMessageManager.Instance.TryAddListener<FavourUsageMessage>(OnFavourUsed);
				ClientMessageManager.Instance.TryAddListener<FormFiledMessage>(OnFormFiled);
				
				ClientStateSwitcher.Instance.StateEntered += CheckReset;
			}
			else
			{
				Destroy(gameObject);
			}
		}

		private void CheckReset(ClientStates enteredState, object data)
		{
			// Clearing on entry to Game stops counts from an earlier match carrying into the next
			// one; all other states leave the tallies alone.
			if (enteredState == ClientStates.Game)
			{
				_filedForms.Clear();
				_favoursCalledIn.Clear();
				_favoursWasted.Clear();
			}
		}

		private void OnDestroy()
		{
			// Only the singleton unsubscribes, because duplicates never subscribed. The checks
			// skip any manager that is already gone during teardown.
			if (Instance == this)
			{
				if (ClientMessageManager.Instance)
				{
					ClientMessageManager.Instance.TryRemoveListener<FavourUsageMessage>(OnFavourUsed);
					ClientMessageManager.Instance.TryRemoveListener<FormFiledMessage>(OnFormFiled);
				}

				if (ClientStateSwitcher.Instance != null)
				{
					ClientStateSwitcher.Instance.StateEntered -= CheckReset;
				}
			}
		}

		private void OnFormFiled(NetworkMessage message)
		{
			var filedMessage = (FormFiledMessage) message;
			_filedForms.Add(filedMessage.SubmitType);
			SUGARManager.GameData.Send(SUGAR.SUGARKeys.FormFiled_GameData, filedMessage.SubmitType.ToString());
		}

		private void OnFavourUsed(NetworkMessage message)
		{
			var favourMessage = (FavourUsageMessage) message;

			string dataKey;
			// A failed call-in counts as wasted, so the same wasted tally is fed both here and by
			// ProcessWasted at game end.
			if (favourMessage.DidSuccessfullyCallIn)
			{
				_favoursCalledIn.Add(favourMessage.FormType);
				dataKey = SUGAR.SUGARKeys.FavourUsed_GameData;
			}
			else
			{
				_favoursWasted.Add(favourMessage.FormType);
				dataKey = SUGAR.SUGARKeys.FavourWasted_GameData;
			}

			SUGARManager.GameData.Send(dataKey, favourMessage.FormType.ToString());
		}
	}
}
