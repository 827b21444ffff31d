/*
 * Adds two private Vector2 position fields to the partial Joystick class.
 */
using UnityEngine;

namespace Joystick
{
    public partial class Joystick
    {
        private Vector2 _startPos;
        private Vector2 _startDragPos;
    }
}
