/*
 * Named input phase plus the latest two-axis value written for it.
 */
using UnityEngine;

namespace Player.Input
{
	public class AxesInput : ActionInput
	{
		public Vector2 Axes { get; set; }

	}

}
