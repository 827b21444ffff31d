/*
 * Named input with a phase: inactive, starting, held or ending.
 */
using UnityEngine;

namespace Player.Input
{
	public class ActionInput
	{
		public enum States
		{
			Inactive,
			Start,
			Continue,
			End
		}

		public string Name { get; set; }

		public States State { get; set; }
	}

}
