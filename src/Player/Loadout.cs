/*
 * Serializable plain data holding four integer counts as public fields.
 */
using System;
using UnityEngine;

namespace Player
{
	[ Serializable ]
	public class Loadout
	{
		public int OfficeResupplyCount;
		public int InterspionageCount;
		public int DiplomaticMissionCount;
		public int RebudgetCount;
	}
}
