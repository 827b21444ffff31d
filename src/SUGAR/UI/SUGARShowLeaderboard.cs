/*
 * Opens the SUGAR leaderboard named by the inspector token, using the chosen filter type, when the
 * button is clicked. The listener is added on enable and removed on disable.
 */
using PlayGen.SUGAR.Unity;
using UnityEngine;
using UnityEngine.UI;
using LeaderboardFilterType = PlayGen.SUGAR.Common.LeaderboardFilterType;

namespace SUGAR.UI
{
	[RequireComponent(typeof(Button))]
	public class SUGARShowLeaderboard : MonoBehaviour
	{
		/// <summary>
		/// Leaderboard token passed unchanged to the display call.
		/// </summary>
		[SerializeField] private string _token;
		[SerializeField] private LeaderboardFilterType _filterType;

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
			SUGARManager.Leaderboard.Display(_token, _filterType);
		}
	}
}
