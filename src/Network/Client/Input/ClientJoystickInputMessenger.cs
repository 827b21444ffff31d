/*
 * Sends a joystick's state to the server as AxesMessage under _inputName. Pointer down, each drag
 * event and pointer up send Down, Move and Up, and each message carries the joystick's current
 * axes. Because every drag event sends one message, movement updates arrive as often as the event
 * system reports drags.
 */
using Joystick;
using Network.Messages;
using Network.Scripts.Client;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Network.Client.Input
{
	[RequireComponent(typeof(Joystick.Joystick))]
	public class ClientJoystickInputMessenger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
	{
		[SerializeField] private string _inputName;

		private Joystick.Joystick _joystick;

		private void Awake()
		{
			// Caches the joystick; RequireComponent ensures one is present on the object.
			_joystick = GetComponent<Joystick.Joystick>();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new AxesMessage()
			{
				State = AxesMessage.States.Down,
				Axes = _joystick.GetAxes(),
				Name = _inputName
			});
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new AxesMessage()
			{
				State = AxesMessage.States.Up,
				Axes = _joystick.GetAxes(),
				Name = _inputName
			});
		}

		public void OnDrag(PointerEventData eventData)
		{
			ClientMessageManager.Instance.SendNetworkMessageToServer(new AxesMessage()
			{
				State = AxesMessage.States.Move,
				Axes = _joystick.GetAxes(),
				Name = _inputName
			});
		}
	}
}
