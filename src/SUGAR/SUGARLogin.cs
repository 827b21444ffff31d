/*
 * Runs the caller's callback once a user is signed in, showing the SUGAR login panel if needed and
 * showing it again after each failed attempt.
 */
using System;
using PlayGen.SUGAR.Unity;
using UnityEngine;

namespace SUGAR
{
	public class SUGARLogin : MonoBehaviour
	{
		private Action _loginCallback;

		public void TryLogin(Action loginCallback)
		{
			_loginCallback = loginCallback;

			if (SUGARManager.CurrentUser == null)
			{
				Login();
				return;
			}

			OnLoggedIn();
		}

		private void Login()
		{
			SUGARManager.Account.DisplayLogInPanel(didLogin =>
			{
				if (didLogin)
				{
					OnLoggedIn();
				}
				else
				{
					Debug.LogWarning("Failed to login so logging out.");
					Login();
				}
			});
		}

		private void OnLoggedIn()
		{
			_loginCallback();
		}
	}
}
