/*
 * An asset that maps group names to a colour and icon; GetConfig throws unless exactly one entry
 * has the given name.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SUGAR.UI
{
	[CreateAssetMenu]
	public class GroupConfigs : ScriptableObject
	{
		[Serializable]
		public struct GroupConfig
		{
			public string name;
			public Color color;
			public Sprite icon;
		}

		public GroupConfig[] configs;

		public GroupConfig GetConfig(string groupName)
		{
			return configs.Single(c => c.name == groupName);
		}
	}
}
