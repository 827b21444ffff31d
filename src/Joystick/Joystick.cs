/*
 * Drives an on-screen joystick. Pointer down records the press position, and drags move the
 * RectTransform by the offset from that position, kept within a circle of radius _movementRange.
 * Release snaps the stick back, and GetAxes turns the current local position into values from -1
 * to 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Joystick
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Joystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private RectTransform _rectTransform;
        [SerializeField] private int _movementRange = 100;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            _startPos = Vector2.zero;
        }

        public Vector2 GetAxes()
        {
            var joystickPosition = _rectTransform.localPosition;

            // For example, x = 50 with a range of 100 gives 0.5, and x = 150 clamps to 1.
            var xAxes = Mathf.Clamp(joystickPosition.x / _movementRange, -1f, 1f);
            var yAxes = Mathf.Clamp(joystickPosition.y / _movementRange, -1f, 1f);

            return new Vector2(xAxes, yAxes);
        }

        public void OnDrag(PointerEventData data)
        {
            var x = (int) (data.position.x - _startDragPos.x);
            var y = (int) (data.position.y - _startDragPos.y);

            var newPos = new Vector2(x, y);

            // Clamps the offset to the circle: an offset of (300, 400) has length 500, so it
            // becomes (0.6, 0.8) × 100 = (60, 80).
            if (newPos.magnitude > _movementRange)
            {
                newPos = Vector3.Normalize(newPos) * _movementRange;
            }

            _rectTransform.localPosition = newPos;
        }

        public void OnPointerUp(PointerEventData data)
        {
            _rectTransform.localPosition = _startPos;
        }

        public void OnPointerDown(PointerEventData data)
        {
            _startDragPos = new Vector2(data.position.x, data.position.y);
        }
    }
}
