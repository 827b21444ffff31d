/*
 * Finds the signed-in user's group for this game, or shows a join panel built from the child Group
 * items. GetGroup looks up server groups by the names shown in those items and reuses one the user
 * already belongs to. Otherwise it wires each join button to OnJoinClicked, which clears the
 * listeners, joins through SUGARManager and, on success, sets the current group and passes it to
 * the stored callback. Awake must run first, because it collects the UI groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayGen.SUGAR.Contracts;
using PlayGen.SUGAR.Unity;
using SUGAR.UI;
using UnityEngine;
using Group = SUGAR.UI.Group;

namespace SUGAR
{
	public class SUGARGroupSelector : MonoBehaviour 
	{
		[SerializeField] private GameObject _uiRoot;

		private Group[] _uiGroups;
		private Action<ActorResponse> _getGroupCallback;
		private List<GroupResponse> _gameGroups;

		public void GetGroup(Action<ActorResponse> getGroupCallback)
		{
			_gameGroups = GetGameGroups();

			// A membership counts only if its actor id matches one of the game groups found by
			// name.
			var currentUserGroup = SUGARManager.UserGroup.Groups
				.FirstOrDefault(ug => _gameGroups.Select(gg => gg.Id).Contains(ug.Actor.Id));
			if (currentUserGroup != null)
			{
				SUGARManager.SetCurrentGroup(currentUserGroup.Actor);
				getGroupCallback(currentUserGroup.Actor);
				return;
			}

			_uiRoot.SetActive(true);

			foreach (var uiGroup in _uiGroups)
			{
				// Each lambda captures its own loop item, so a click reports the name shown on
				// that item.
				uiGroup.JoinClickedEvent.AddListener(() => OnJoinClicked(uiGroup.GroupName));
			}

			_getGroupCallback = getGroupCallback;
		}

		private void OnJoinClicked(string groupName)
		{
			_uiRoot.SetActive(false);

			foreach (var uiGroup in _uiGroups)
			{
				uiGroup.JoinClickedEvent.RemoveAllListeners();
			}

			// Single throws unless exactly one game group has this name; names whose lookup found
			// nothing are not in _gameGroups.
			var group = _gameGroups.Single(g => g.Name == groupName);
			// A failed join shows the panel again, so the callback runs only once a join succeeds.
			SUGARManager.UserGroup.AddGroup(group.Id, joinAll: false, addToGame: true, onComplete: (success) =>
			{
				if (!success)
				{
					Debug.LogWarning($"Failed to join group: {groupName}.");
					GetGroup(_getGroupCallback);
					return;
				}

				SUGARManager.SetCurrentGroup(group);
				// The field is cleared before the call, so a later join cannot reuse this
				// callback.
				var callback = _getGroupCallback;
				_getGroupCallback = null;
				callback(group);
			});
		}

		private void Awake ()
		{
			_uiGroups = GetComponentsInChildren<Group>(true);
            _uiRoot.SetActive(false);

			if (!_uiGroups.Any())
			{
				Debug.LogError("Unable to find any UI Group objects.");
			}
		}

		private List<GroupResponse> GetGameGroups()
		{
			var groupResponses = new List<GroupResponse>();

			foreach (var uiGroup in _uiGroups)
			{
				var groupName = uiGroup.GroupName;

				var matchingGroups = SUGARManager.Client.Group.Get(groupName).ToArray();
				if (!matchingGroups.Any())
				{
					Debug.LogWarning(string.Format("Didn't find a group matching name: {0}.", groupName));
					continue;
				}

				// Only the first server match for each name is kept.
				groupResponses.Add(matchingGroups.First());
			}
			return groupResponses;
		}
	}
}
