/*
 * Opens the signed-in user's SUGAR skill list on click; the listener exists only while the
 * component is enabled.
 */
using PlayGen.SUGAR.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SUGAR.UI
{
	[RequireComponent(typeof(Button))]
	public class SUGARShowUserSkills : MonoBehaviour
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
			SUGARManager.Evaluation.DisplaySkillList();
		}
	}
}
