// Stand-in for PlayGen's SUGAR Unity client: the base of the account (sign-in) panel.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PlayGen.SUGAR.Unity
{
    public class BaseAccountInterface : MonoBehaviour
    {
        [SerializeField] private InputField _name;
        [SerializeField] private Button _loginButton;

        private Action<bool> _onComplete;

        internal void Show(Action<bool> onComplete)
        {
            _onComplete = onComplete;
            _loginButton.onClick.RemoveListener(OnLoginClicked);
            _loginButton.onClick.AddListener(OnLoginClicked);
            gameObject.SetActive(true);
        }

        private void OnLoginClicked()
        {
            _loginButton.onClick.RemoveListener(OnLoginClicked);
            // Sign-in takes only this name, while SUGAR's account panel also has a password field.
            var userName = (_name.text ?? "").Trim();
            var signedIn = userName.Length > 0;
            if (signedIn)
            {
                SUGARManager.SignIn(userName);
                gameObject.SetActive(false);
            }
            var onComplete = _onComplete;
            _onComplete = null;
            onComplete(signedIn);
        }
    }
}
