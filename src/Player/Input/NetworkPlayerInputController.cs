/*
 * Turns a remote client's button and axis messages into the per-frame action states of the
 * PlayerInput base, which it fetches through GetAction and GetAxes. Receive only buffers: button
 * states queue per name, while axes keep just the latest vector. Update advances every name ever
 * received once per frame, so a name with no new message still moves on, for example from Start to
 * Continue.
 */
using System.Collections.Generic;
using Network.Messages;
using UnityEngine;

namespace Player.Input
{
	/// <summary>
	/// Plays a client's button and axes messages back as KeyboardPlayerInputController plays keys.
	/// </summary>
	public class NetworkPlayerInputController : PlayerInput
	{
		/// <summary>
		/// Per button name, the Down and Up states not yet applied, oldest first.
		/// </summary>
		readonly Dictionary<string, Queue<ButtonMessage.States>> _buttonEvents = new Dictionary<string, Queue<ButtonMessage.States>>();
		readonly Dictionary<string, Vector2> _receivedAxes = new Dictionary<string, Vector2>();

		public void Receive( ButtonMessage message )
		{
			if ( !_buttonEvents.TryGetValue( message.Name, out var events ) )
			{
				events = new Queue<ButtonMessage.States>();
				_buttonEvents.Add( message.Name, events );
			}
			events.Enqueue( message.State );
		}

		public void Receive( AxesMessage message )
		{
			// An Up message stores zero, so the next Update reports End for these axes.
			_receivedAxes[ message.Name ] = message.State == AxesMessage.States.Up ? Vector2.zero : message.Axes;
		}

		private void Update()
		{
			foreach ( var button in _buttonEvents )
			{
				UpdateAction( GetAction( button.Key ), button.Value );
			}

			foreach ( var axes in _receivedAxes )
			{
				UpdateAxes( GetAxes( axes.Key ), axes.Value );
			}
		}

		void UpdateAxes( AxesInput action, Vector2 axes )
		{
			// Compares the axes already on the action with the new ones. For example, (0,0) then
			// (0.5,0) gives Start, a nonzero value again gives Continue, a return to zero gives
			// End, and zero again gives Inactive.
			if ( action.Axes.magnitude == 0 && axes.magnitude > 0 )
			{
				action.State = ActionInput.States.Start;
			}
			else if ( action.Axes.magnitude != 0 && axes.magnitude == 0 )
			{
				action.State = ActionInput.States.End;
			}
			else if ( axes.magnitude != 0 )
			{
				action.State = ActionInput.States.Continue;
			}
			else
			{
				action.State = ActionInput.States.Inactive;
			}

			action.Axes = axes;
		}

		/// <summary>
		/// One queued Down or Up per frame, so a press and release between two frames still give
		/// Start and then End.
		/// </summary>
		void UpdateAction( ActionInput action, Queue<ButtonMessage.States> events )
		{
			if ( events.Count > 0 )
			{
				action.State = events.Dequeue() == ButtonMessage.States.Down ? ActionInput.States.Start : ActionInput.States.End;
			}
			else if ( action.State == ActionInput.States.Start || action.State == ActionInput.States.Continue )
			{
				action.State = ActionInput.States.Continue;
			}
			else
			{
				action.State = ActionInput.States.Inactive;
			}
		}
	}

}
