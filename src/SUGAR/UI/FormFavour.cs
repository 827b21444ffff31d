/*
 * A form button that raises ClickedEvent with its form type and count label while it is enabled,
 * so a listener can spend a favour and update that label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SUGAR.UI
{
	public class FormFavour : MonoBehaviour
	{
		public event Action<FormSubmitBox.SubmitType, Text> ClickedEvent;

		[SerializeField] private Button _button;
		[SerializeField] private Text _amount;
		[SerializeField] private FormSubmitBox.SubmitType _favourType;

		public int Amount
		{
			// int.Parse throws if the label text isn't an integer.
			get { return int.Parse(_amount.text); }
			set { _amount.text = value.ToString(); }
		}

		public FormSubmitBox.SubmitType FavourType
		{
			get { return _favourType; }
		}

		private void OnEnable()
		{
			_button.onClick.AddListener(OnClick);
		}

		private void OnDisable()
		{
			_button.onClick.RemoveListener(OnClick);
		}

		private void OnClick()
		{
			// With no subscriber, the click is logged as an error and dropped.
			if (ClickedEvent == null)
			{
				Debug.LogError("Nothing is listening for this click event. This should have have been setup.");
				return;
			}

			ClickedEvent(_favourType, _amount);
		}
	}
}
