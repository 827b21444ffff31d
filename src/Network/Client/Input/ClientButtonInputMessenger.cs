/*
 * Sends the press and release of a UI button to the server as a ButtonMessage named by _inputName.
 * Down is sent on pointer down and Up on pointer up, so the server can read the button as a held
 * input.
 */
using Network.Messages;
using Network.Scripts.Client;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Network.Client.Input
{
	[RequireComponent(typeof(Button))]
	public class ClientButtonInputMessenger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private string _inputName;

		public void OnPointerDown(PointerEventData eventData)
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new ButtonMessage()
			{
				State = ButtonMessage.States.Down,
				Name = _inputName
			});
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new ButtonMessage()
			{
				State = ButtonMessage.States.Up,
				Name = _inputName
			});
		}
	}
}
