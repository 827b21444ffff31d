/*
 * Opens the SUGAR group achievement list on click; the listener is added on enable and removed on
 * disable, so it only responds while enabled.
 */
using PlayGen.SUGAR.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SUGAR.UI
{
	[RequireComponent(typeof(Button))]
	public class SUGARShowGroupAchievements : MonoBehaviour
	{
		private Button _button;

		private void OnEnable()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(OnClick);
		}

		private void OnDisable()
		{
			_button.onClick.RemoveListener(OnClick);
		}

		private void OnClick()
		{
			SUGARManager.Evaluation.DisplayGroupAchievementList();
		}
	}
}
