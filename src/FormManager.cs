/*
 * Runs the server side of a match. It holds the two team budgets and shows them as text, counts
 * down the match time, and sends each player a game-over message when time runs out. Submit boxes
 * register themselves by team and type. Department boxes start active, while favour boxes stay
 * inactive until TryActivateFormSubmit opens them. Submit raises FormSubmitted, applies the box's
 * effect, closes favour boxes again and sends the form back to a team spawner. Instance is set in
 * Awake, and FormSubmitBox.Awake depends on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Network.Server;
using Network.Scripts.Server;
using Assets.Scripts.Network.Messages;
using UnityEngine;
using UnityEngine.UI;

public class FormManager : MonoBehaviour
{
	[SerializeField] private FormSpawner _teamASpawner;
	[SerializeField] private FormSpawner _teamBSpawner;
	/// <summary>
	/// Seconds to wait after Start before each team's first form is created.
	/// </summary>
	[SerializeField] private float _spawnDelay = 3.0f;
	[SerializeField] private float _startingBudget = 1.0f;
	[SerializeField] private float _gameLengthMinutes = 5.0f;
	[SerializeField] private Text _teamABudgetText;
	[SerializeField] private Text _teamBBudgetText;
	[SerializeField] private Text _countdown;

	public Action<FormSubmitBox.SubmitType, Rigidbody> FormSubmitted;

	/// <summary>
	/// Budget gained by a team each time it submits to its Department box.
	/// </summary>
	private float _mainValue = 2f;
	private float _rebudgetValue = 1f;
	private float _budgetSubtractionPerSecond;

	public static FormManager Instance { get; private set; }

	/// <summary>
	/// The setter also updates the label, rounding up: 2.1 shows "$ 3 million", and -0.5 shows "$ 0
	/// million".
	/// </summary>
	public float TeamABudget
	{
		get { return _teamABudget; }
		private set
		{
			_teamABudget = value;
			_teamABudgetText.text = $"$ {Mathf.CeilToInt(value)} million";
		}
	}

	public float TeamBBudget
	{
		get { return _teamBBudget; }
		private set
		{
			_teamBBudget = value;
			_teamBBudgetText.text = $"$ {Mathf.CeilToInt(value)} million";
		}
	}

	private float _teamABudget;
	private float _teamBBudget;
	private float _elapsedSeconds;

	/// <summary>
	/// Holds one box per type for each team. Dictionary.Add throws if a second box of the same type
	/// registers for the same team.
	/// </summary>
	private readonly Dictionary<Team, Dictionary<FormSubmitBox.SubmitType, FormSubmitBox>> _submitBoxes =
		new Dictionary<Team, Dictionary<FormSubmitBox.SubmitType, FormSubmitBox>>()
		{
			{Team.A, new Dictionary<FormSubmitBox.SubmitType, FormSubmitBox>()},
			{Team.B, new Dictionary<FormSubmitBox.SubmitType, FormSubmitBox>()}
		};

	/// <summary>
	/// While _isInterspionageActive is set, every returned form goes to this team's spawner.
	/// </summary>
	private Team _interspionageTeam;
	private bool _isInterspionageActive;
	[SerializeField] private float _interspionageDuration = 30f;
	[SerializeField] private float _diplomaticMissionDuration = 30f;
	[SerializeField] private AreaSpawner _teamAResupplySpawner;
	[SerializeField] private AreaSpawner _teamBResupplySpawner;

	public void RegisterSubmitBox(FormSubmitBox formSubmitBox)
	{
		// Throws for a duplicate team and type pair. Only Department boxes start open; all favour
		// types start closed.
		_submitBoxes[formSubmitBox.Team].Add(formSubmitBox.Type, formSubmitBox);
		switch (formSubmitBox.Type)
		{
			case FormSubmitBox.SubmitType.Department:
			{
				formSubmitBox.Activate();
				break;
			}
			case FormSubmitBox.SubmitType.OfficeResupply:
			case FormSubmitBox.SubmitType.Interspionage:
			case FormSubmitBox.SubmitType.DiplomaticMission:
			case FormSubmitBox.SubmitType.Rebudget:
			{
				formSubmitBox.Deactivate();
				break;
			}
		}
	}

	public void UnregisterSubmitBox(FormSubmitBox formSubmitBox)
	{
		_submitBoxes[formSubmitBox.Team].Remove(formSubmitBox.Type);
	}

	/// <summary>
	/// Throws KeyNotFoundException if no box of that type is registered for the team. Returns false
	/// when the box is already open, so calling the same favour twice does not stack.
	/// </summary>
	public bool TryActivateFormSubmit(Team team, FormSubmitBox.SubmitType submitType)
	{
		var submitBox = _submitBoxes[team][submitType];
		if (!submitBox.IsActive)
		{
			submitBox.Activate();
			return true;
		}

		return false;
	}

	public void Submit(FormSubmitBox submitBox, Form form)
	{
		// The last carrier is read before form.Reset runs, so listeners get the player who
		// delivered the form.
		FormSubmitted?.Invoke(submitBox.Type, form.GetComponent<Pickupable>().LastCarrier);
		form.Reset();

		switch (submitBox.Type)
		{
			case FormSubmitBox.SubmitType.Department:
			{
				switch (submitBox.Team)
				{
					case Team.A:
					{
						TeamABudget += _mainValue;
						break;
					}
					case Team.B:
					{
						TeamBBudget += _mainValue;
						break;
					}
				}

				break;
			}
			case FormSubmitBox.SubmitType.OfficeResupply:
			{
				// Resupply spawns at the other team's resupply spawner: a team A submission
				// triggers team B's spawner.
				switch (submitBox.Team)
				{
					case Team.A:
					{
						_teamBResupplySpawner.Spawn();
						break;
					}
					case Team.B:
					{
						_teamAResupplySpawner.Spawn();
						break;
					}
				}

				submitBox.Deactivate();
				break;
			}
			case FormSubmitBox.SubmitType.Interspionage:
			{
				StartCoroutine(ActivateInterspionage(submitBox.Team));
				submitBox.Deactivate();
				break;
			}
			case FormSubmitBox.SubmitType.DiplomaticMission:
			{
				StartCoroutine(ActivateDiplomaticMission(submitBox.Team));
				submitBox.Deactivate();
				break;
			}
			// Moves the same amount from one budget to the other, so the combined total stays the
			// same. A budget can go below zero.
			case FormSubmitBox.SubmitType.Rebudget:
			{
				switch (submitBox.Team)
				{
					case Team.A:
					{
						TeamBBudget -= _rebudgetValue;
						TeamABudget += _rebudgetValue;
						break;
					}
					case Team.B:
					{
						TeamABudget -= _rebudgetValue;
						TeamBBudget += _rebudgetValue;
						break;
					}
				}

				submitBox.Deactivate();
				break;
			}
		}

		// During interspionage, forms from both teams' boxes return to the spying team. For
		// example, if A's interspionage is running and B files at its Department box, B gains
		// budget but the form appears at A's spawner.
		if (_isInterspionageActive)
		{
			Spawn(_interspionageTeam, form);
		}
		else
		{
			Spawn(submitBox.Team, form);
		}
	}

	private bool _isGameOver;

	private void Update()
	{
		_elapsedSeconds += Time.deltaTime;
		// Worked example: 5 minutes gives 300 seconds. After 12.4 seconds, 287.6 remain, which
		// shows as "04:47".
		var totalSeconds = _gameLengthMinutes * 60f;
		var remainingSeconds = totalSeconds - _elapsedSeconds;

		// Game over is sent once. The countdown holds at zero.
		if (remainingSeconds < 0)
		{
			remainingSeconds = 0;
			if (!_isGameOver)
			{
				_isGameOver = true;

				IssueGameOver();
			}
		}

		var remainingTime = TimeSpan.FromSeconds(remainingSeconds);
		_countdown.text = remainingTime.ToString(@"mm\:ss");
	}

	/// <summary>
	/// Each player gets a separate message holding both budgets, its own team and its loadout. The
	/// client uses the loadout to count unused favours as wasted. The server Game state is
	/// completed only after all messages are sent.
	/// </summary>
	private void IssueGameOver()
	{
		foreach (var serverGamePlayer in ServerGamePlayerManager.Instance.Players)
		{
			ServerMessageManager.Instance.SendNetworkMessage(serverGamePlayer.Player.Connection, new GameOverMessage()
			{
				TeamABudget = _teamABudget,
				TeamBBudget = _teamBBudget,
				PlayerTeam = serverGamePlayer.Team,
				PlayerLoadout = serverGamePlayer.Loadout
			});
		}
		
		ServerStateController.Instance.SetStateCompleted(ServerStates.Game);
	}

	/// <summary>
	/// Setting the budgets through the properties makes the labels show the starting value straight
	/// away.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		TeamABudget = _startingBudget;
		TeamBBudget = _startingBudget;
	}
	
	private void Start()
	{
		StartCoroutine(SpawnDelay());
	}

	private IEnumerator SpawnDelay()
	{
		yield return new WaitForSeconds(_spawnDelay);
		_teamASpawner.Spawn();
		_teamBSpawner.Spawn();
	}

	/// <summary>
	/// Picks one opposing player who is not disabled, at random, disables that player for the
	/// mission duration, then enables them again. If no opponent qualifies, nothing happens.
	/// </summary>
	private IEnumerator ActivateDiplomaticMission(Team team)
	{
		List<ServerGamePlayer> activeOppositionTeamPlayers = ServerGamePlayerManager.Instance.Players
			.Where(p => p.Team != team && !p.IsDisabled).ToList();

		if (activeOppositionTeamPlayers.Count == 0)
		{
			yield break;
		}

		ServerGamePlayer randomOpponent =
			activeOppositionTeamPlayers[UnityEngine.Random.Range(0, activeOppositionTeamPlayers.Count)];
		ServerGamePlayerManager.Instance.Disable(randomOpponent);

		yield return new WaitForSeconds(_diplomaticMissionDuration);

		ServerGamePlayerManager.Instance.Enable(randomOpponent);
	}

	/// <summary>
	/// Sets the redirect team and flag, then clears the flag once the duration has passed.
	/// </summary>
	private IEnumerator ActivateInterspionage(Team team)
	{
		_interspionageTeam = team;
		_isInterspionageActive = true;
		yield return new WaitForSeconds(_interspionageDuration);
		_isInterspionageActive = false;
	}

	private void Spawn(Team team, Form form)
	{
		// Team values other than A and B leave the form where it is.
		switch (team)
		{
			case Team.A:
			{
				_teamASpawner.Spawn(form);
				break;
			}
			case Team.B:
			{
				_teamBSpawner.Spawn(form);
				break;
			}
		}
	}
}
