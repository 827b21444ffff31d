/*
 * Keeps one ServerGamePlayer per network connection. A record is created when ServerPlayerManager
 * reports a player and removed, together with its avatar, when that player leaves. Name and
 * loadout messages overwrite the record. Entering Game spawns an avatar for each player at its
 * team's position and starts listening for filed forms. Button and axes input is then passed to
 * the avatar, favour calls spend the loadout and ask FormManager to activate the team's box, and
 * each form's filer gets a FormFiledMessage. Every handler indexes _players by the sender's
 * connection, so the sender must already be added; Dictionary's indexer throws
 * KeyNotFoundException otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network.Messages;
using Network.Messages;
using Network.Scripts.Client;
using Network.Scripts.NetworkMessaging.Messages;
using Network.Scripts.Server;
using Player;
using Player.Input;
using UnityEngine;
using UnityEngine.Networking;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;

namespace Network.Server
{
	/// <summary>
	/// The game side of the server's players: team, name, loadout and avatar. Awake reads the
	/// ServerPlayerManager, ServerMessageManager and ServerStateSwitcher singletons.
	/// </summary>
	[ExecutionOrderAttributes.ExecuteAfter(typeof(ServerPlayerManager))]
	[ExecutionOrderAttributes.ExecuteAfter(typeof(ServerMessageManager))]
	[ExecutionOrderAttributes.ExecuteAfter(typeof(ServerStateSwitcher))]
	public class ServerGamePlayerManager : MonoBehaviour
	{
		/// <summary>
		/// Each instance needs a PlayerController and a NetworkPlayerInputController, which
		/// OnStateEntered and GetAvatarInput look up on it.
		/// </summary>
		[SerializeField] private GameObject _playerPrefab;
		[SerializeField] private Vector3 _teamASpawnPosition;
		[SerializeField] private Vector3 _teamBSpawnPosition;

		public static ServerGamePlayerManager Instance { get; private set; }

		/// <summary>
		/// Builds a new list on each read. Later adds and removes don't change the returned list,
		/// but the ServerGamePlayer objects in it are the live records.
		/// </summary>
		public IReadOnlyList<ServerGamePlayer> Players => _players.Values.ToList();

		private readonly Dictionary<NetworkConnection, ServerGamePlayer> _players = new Dictionary<NetworkConnection, ServerGamePlayer>();

		public void Disable(ServerGamePlayer player)
		{
			SetEnabled(player, false);
		}

		public void Enable(ServerGamePlayer player)
		{
			SetEnabled(player, true);
		}

		/// <summary>
		/// Reads three other singletons' Instance. Each must already be set when this runs, or the
		/// subscriptions throw NullReferenceException.
		/// </summary>
		private void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
				DontDestroyOnLoad(gameObject);

				ServerPlayerManager.Instance.PlayerAdded += OnPlayerAdded;
				ServerPlayerManager.Instance.PlayerRemoved += OnPlayerRemoved;
				ServerStateSwitcher.Instance.StateEntered += OnStateEntered;

				ServerMessageManager.Instance.TryAddListener<NameMessage>(OnNameMessage);
				ServerMessageManager.Instance.TryAddListener<LoadoutMessage>(OnLoadoutMessage);
				ServerMessageManager.Instance.TryAddListener<EnteredStateMessage>(OnEnteredStateMessage);
				ServerMessageManager.Instance.TryAddListener<CallInFavourMessage>(OnCallInFavourMessage);
				ServerMessageManager.Instance.TryAddListener<ButtonMessage>(OnButtonMessage);
				ServerMessageManager.Instance.TryAddListener<AxesMessage>(OnAxesMessage);
			}
			else
			{
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// The other singletons are null-checked because their Instance may already be cleared when
		/// this object goes.
		/// </summary>
		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;

				if (ServerPlayerManager.Instance != null)
				{
					ServerPlayerManager.Instance.PlayerAdded -= OnPlayerAdded;
					ServerPlayerManager.Instance.PlayerRemoved -= OnPlayerRemoved;
				}

				if (ServerStateSwitcher.Instance != null)
				{
					ServerStateSwitcher.Instance.StateEntered -= OnStateEntered;
				}

				if (ServerMessageManager.Instance != null)
				{
					ServerMessageManager.Instance.TryRemoveListener<NameMessage>(OnNameMessage);
					ServerMessageManager.Instance.TryRemoveListener<LoadoutMessage>(OnLoadoutMessage);
					ServerMessageManager.Instance.TryRemoveListener<EnteredStateMessage>(OnEnteredStateMessage);
					ServerMessageManager.Instance.TryRemoveListener<CallInFavourMessage>(OnCallInFavourMessage);
					ServerMessageManager.Instance.TryRemoveListener<ButtonMessage>(OnButtonMessage);
					ServerMessageManager.Instance.TryRemoveListener<AxesMessage>(OnAxesMessage);
				}

				// Removing a handler that was never added does nothing, so this is harmless when
				// Game was never entered.
				if (FormManager.Instance != null)
				{
					FormManager.Instance.FormSubmitted -= OnFormSubmitted;
				}
			}
		}

		/// <summary>
		/// The new player joins the team with fewer players, A on a tie.
		/// </summary>
		private void OnPlayerAdded(ServerPlayer serverPlayer)
		{
			var teamACount = _players.Values.Count(p => p.Team == Team.A);
			// With 2 players on A and 1 on B, 2 <= 1 is false, so the new player goes to B. With 1
			// on each, 1 <= 1 is true, so A.
			var team = teamACount <= _players.Count - teamACount ? Team.A : Team.B;

			// Add throws ArgumentException for a connection already present, so each connection
			// must be reported once between removals.
			_players.Add(serverPlayer.Connection, new ServerGamePlayer
			{
				Player = serverPlayer,
				Team = team,
				Loadout = new Loadout()
			});
			Debug.Log($"Added game player to team {team} for connection: {serverPlayer.Connection}.");
		}

		private void OnPlayerRemoved(ServerPlayer serverPlayer)
		{
			// Unity's null check also catches an avatar already destroyed along with the game
			// scene, so only a live one is destroyed here.
			if (_players.Remove(serverPlayer.Connection, out var player) && player.Avatar != null)
			{
				Destroy(player.Avatar.gameObject);
			}
		}

		private void OnStateEntered(ServerStates enteredState, object data)
		{
			if (enteredState == ServerStates.Game)
			{
				// Only players present when Game is entered get an avatar. A player added later
				// has none, and its input is dropped by GetAvatarInput.
				foreach (var player in _players.Values)
				{
					var position = player.Team == Team.A ? _teamASpawnPosition : _teamBSpawnPosition;
					// Instantiate clones the prefab; GetComponent yields null if the prefab lacks
					// a PlayerController, and SetTeam would then throw.
					player.Avatar = Instantiate(_playerPrefab, position, Quaternion.identity).GetComponent<PlayerController>();
					player.Avatar.SetTeam(player.Team);
					// Name stays null until a NameMessage arrives for this connection.
					player.Avatar.SetName(player.Name);
					player.IsDisabled = false;
				}

				// FormManager is built in the Server/Game scene, so it can only be reached once
				// Game is entered.
				FormManager.Instance.FormSubmitted += OnFormSubmitted;
			}
		}

		private void OnNameMessage(NetworkMessage message)
		{
			_players[message.Connection].Name = ((NameMessage) message).Name;
		}

		private void OnLoadoutMessage(NetworkMessage message)
		{
			_players[message.Connection].Loadout = ((LoadoutMessage) message).Loadout;
		}

		/// <summary>
		/// A client entering Game gets its loadout, so its game screen can show the counts.
		/// </summary>
		private void OnEnteredStateMessage(NetworkMessage message)
		{
			// States are compared by name, because the message carries the state as a string;
			// renaming a ClientStates member changes what matches here.
			if (((EnteredStateMessage) message).EnteredState == ClientStates.Game.ToString())
			{
				SendLoadout(_players[message.Connection]);
			}
		}

		/// <summary>
		/// A favour with none left does nothing. Otherwise it is used up, even when its box is
		/// already active.
		/// </summary>
		private void OnCallInFavourMessage(NetworkMessage message)
		{
			var player = _players[message.Connection];
			var favourType = ((CallInFavourMessage) message).FavourType;

			if (TryUseFavour(player.Loadout, favourType))
			{
				// Only the calling client hears whether its box was activated, and the updated
				// loadout follows. A favour with none left sends nothing at all.
				ServerMessageManager.Instance.SendNetworkMessage(message.Connection, new FavourUsageMessage
				{
					FormType = favourType,
					DidSuccessfullyCallIn = FormManager.Instance.TryActivateFormSubmit(player.Team, favourType)
				});
				SendLoadout(player);
			}
		}

		private void OnButtonMessage(NetworkMessage message)
		{
			// Null until the player has an avatar, so input sent before Game is dropped, not
			// queued.
			var input = GetAvatarInput(message);
			if (input != null)
			{
				input.Receive((ButtonMessage) message);
			}
		}

		private void OnAxesMessage(NetworkMessage message)
		{
			var input = GetAvatarInput(message);
			if (input != null)
			{
				input.Receive((AxesMessage) message);
			}
		}

		/// <summary>
		/// The carrier is the Rigidbody of the avatar that last picked up the form.
		/// </summary>
		private void OnFormSubmitted(FormSubmitBox.SubmitType submitType, Rigidbody carrier)
		{
			// FirstOrDefault picks the first avatar whose Rigidbody is the carrier. If none
			// matches, no message is sent.
			var filer = _players.Values.FirstOrDefault(p => p.Avatar != null && p.Avatar.GetComponent<Rigidbody>() == carrier);
			if (filer != null)
			{
				ServerMessageManager.Instance.SendNetworkMessage(filer.Player.Connection, new FormFiledMessage
				{
					SubmitType = submitType
				});
			}
		}

		private NetworkPlayerInputController GetAvatarInput(NetworkMessage message)
		{
			var avatar = _players[message.Connection].Avatar;
			return avatar != null ? avatar.GetComponent<NetworkPlayerInputController>() : null;
		}

		private void SendLoadout(ServerGamePlayer player)
		{
			ServerMessageManager.Instance.SendNetworkMessage(player.Player.Connection, new LoadoutMessage
			{
				Loadout = player.Loadout
			});
		}

		/// <summary>
		/// IsDisabled is set even without an avatar, but the PlayerController is toggled only when
		/// the avatar exists. OnStateEntered resets IsDisabled to false for each new avatar.
		/// </summary>
		private void SetEnabled(ServerGamePlayer player, bool isEnabled)
		{
			player.IsDisabled = !isEnabled;
			if (player.Avatar != null)
			{
				player.Avatar.enabled = isEnabled;
			}
		}

		/// <summary>
		/// Only the four favour types have counts. Department or any other type logs a warning and
		/// returns false, so the caller sends nothing. For example, RebudgetCount 1 becomes 0 and
		/// returns true, and a second call finds 0 and returns false.
		/// </summary>
		private static bool TryUseFavour(Loadout loadout, FormSubmitBox.SubmitType favourType)
		{
			switch (favourType)
			{
				case FormSubmitBox.SubmitType.OfficeResupply:
					return TryDecrement(ref loadout.OfficeResupplyCount);
				case FormSubmitBox.SubmitType.Interspionage:
					return TryDecrement(ref loadout.InterspionageCount);
				case FormSubmitBox.SubmitType.DiplomaticMission:
					return TryDecrement(ref loadout.DiplomaticMissionCount);
				case FormSubmitBox.SubmitType.Rebudget:
					return TryDecrement(ref loadout.RebudgetCount);
				default:
					Debug.LogWarning($"Unsupported case: {favourType}.");
					return false;
			}
		}

		/// <summary>
		/// A count is decremented only while above zero, so it never falls below zero; a negative
		/// count also returns false.
		/// </summary>
		private static bool TryDecrement(ref int count)
		{
			if (count > 0)
			{
				count--;
				return true;
			}

			return false;
		}
	}
}
