/*
 * Each frame, polls two keys and two named axes and writes their phase into the shared input
 * objects named "Jump", "Interact" and "Movement". Key phases follow press, hold and release. Axis
 * phases follow whether the two-axis value turned nonzero, stayed nonzero or returned to zero.
 */
using UnityEngine;

namespace Player.Input
{
	public class KeyboardPlayerInputController : PlayerInput
	{
		[ SerializeField ]
		KeyCode _jump = KeyCode.Return;

		[ SerializeField ]
		KeyCode _interact = KeyCode.Space;

		[ SerializeField ]
		string _horizontalAxis = "Horizontal";

		[ SerializeField ]
		string _verticalAxis = "Vertical";

		private void Update()
		{
			UpdateActionForKey( "Jump", _jump );
			UpdateActionForKey( "Interact", _interact );
			UpdatedAxes( "Movement", _horizontalAxis, _verticalAxis );
		}

		void UpdatedAxes( string axesName, string horizontalAxis, string verticalAxis )
		{
			var action = GetAxes( axesName );
			var axes = new Vector2( UnityEngine.Input.GetAxis( horizontalAxis ), UnityEngine.Input.GetAxis( verticalAxis ) );
			// The stored previous value is compared with the new one, so State must be set before
			// Axes is overwritten; for example, (0,0) followed by (0.4,0) gives Start.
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

		void UpdateActionForKey( string actionName, KeyCode keyCode )
		{
			var action = GetAction( actionName );
			// GetKeyDown and GetKeyUp each hold for one frame only, so Start and End last one
			// frame and Continue covers the frames in between.
			if ( UnityEngine.Input.GetKeyDown( keyCode ) )
			{
				action.State = ActionInput.States.Start;
			}
			else if ( UnityEngine.Input.GetKeyUp( keyCode ) )
			{
				action.State = ActionInput.States.End;
			}
			else if ( UnityEngine.Input.GetKey( keyCode ) )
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
