/*
 * Base component holding named input objects that are created on first request, so a writer and a
 * reader asking for the same name share one instance. Actions and axes use separate dictionaries,
 * so one name can exist in both; GetAllInputs lists actions before axes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player.Input
{
	public abstract class PlayerInput : MonoBehaviour
	{
		readonly Dictionary<string,ActionInput> _actions = new Dictionary<string, ActionInput>();
		readonly Dictionary<string,AxesInput> _axes = new Dictionary<string, AxesInput>();

		public ActionInput GetAction( string name )
		{
			if ( !_actions.TryGetValue( name, out var action ) )
			{
				action = new ActionInput { Name = name };
				_actions.Add( name, action );
			}
			return action;
		}

		public AxesInput GetAxes( string name )
		{
			if ( !_axes.TryGetValue( name, out var action ) )
			{
				action = new AxesInput { Name = name };
				_axes.Add( name, action );
			}

			return action;
		}

		public ActionInput[] GetAllInputs()
		{
			return _actions.Values.Concat( _axes.Values ).ToArray();
		}
	}
}
