/*
 * A joinable group item: its label text is the name used to find the server group, and its join
 * button's click event is exposed for wiring.
 */
using PlayGen.SUGAR.Common;
using UnityEngine;
using UnityEngine.UI;

namespace SUGAR.UI
{
	public class Group : MonoBehaviour
	{
		[SerializeField] private Text _groupName;
		[SerializeField] private Button _joinButton;

		public Button.ButtonClickedEvent JoinClickedEvent
		{
			get { return _joinButton.onClick; }
		}

		public string GroupName
		{
			get { return _groupName.text; }
		}
    }
}
