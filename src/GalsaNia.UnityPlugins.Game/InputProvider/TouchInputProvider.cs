/*
 * Turns touch input, or mouse buttons in the editor and the Windows player, into actions. Update
 * classifies the current contact as short touch, long touch or drag from the touch count, the time
 * held and the distance moved. It then maps each type to an action and sets the base class's
 * activated, active and deactivated bit masks. These come from comparing this frame's type with
 * the type stored at the end of the previous Update. The start position of the touch is kept for
 * drags and is cleared after a long touch or a release.
 */
using Pixelpracht.Geometry2D;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    public class TouchInputProvider : AbstractInputProvider
    {
        public enum TouchType
        {
            None = 0,
            ShortTouch,
            LongTouch,
            Drag
        }

        /// <summary>
        /// Seconds held before a short touch becomes a long touch, and the distance in pixels the
        /// finger must move from its start point to count as a drag.
        /// </summary>
        private const float SHORT_TOUCH_TIME = 0.5f;
        private const float START_DRAG_DISTANCE = 24;

        float _touchTime = 0;
        int _lastTouchCount = 0;
        Vector2 _lastTouchPosition = new Vector2(0, 0);

        private Vector2? _touchStartPosition = null;
        private TouchType _currentTouchType = TouchType.None;
        private TouchType _lastTouchType = TouchType.None;


        /// <summary>
        /// Measures from the position where the touch began. After a long touch or a release that
        /// position is null, so no drag can start.
        /// </summary>
        private bool FingerMoved()
        {
            var currentPos = GetCursorPosition();
            if (_touchStartPosition == null || currentPos == null) return false;
            return Vector2.Distance(currentPos.Value, _touchStartPosition.Value) > START_DRAG_DISTANCE;
        }

        public override void Update()
        {
            base.Update();
            int currentTouchCount = GetTouchCount();

            // Only a change from zero touches to exactly one starts a new touch. Counts of two or
            // more, for example both mouse buttons, leave the type unchanged until the count falls
            // back to 0.
            if (_lastTouchCount == 0 && currentTouchCount == 1)
            {
                _touchTime = 0f; // start measuring this touch
                _touchStartPosition = GetCursorPosition();
                _currentTouchType = TouchType.ShortTouch;
            }
            else if (_lastTouchCount == 1 && currentTouchCount == 1)
            {
                _touchTime += Time.deltaTime;
                // The drag test comes before the time test, so a finger moved 30 px within 0.3 s
                // becomes Drag and stays Drag. A finger still held after 0.5 s without moving 24
                // px becomes LongTouch.
                if (FingerMoved() && _currentTouchType != TouchType.Drag)
                {
                    _currentTouchType = TouchType.Drag; // the long puch in the mdidle of a drag is irritating, too, so we end the "long" touch if we detect a drag
                }
                else if (_touchTime >= SHORT_TOUCH_TIME && _currentTouchType != TouchType.Drag)
                {
                    _touchStartPosition = null; // we want to differentiate between drag actions and long-touch actions, so no drag is detected after a long touch
                    _currentTouchType = TouchType.LongTouch; // the user is still holding his finger on the screen   
                }
            }
            else if (_lastTouchCount > 0 && currentTouchCount == 0)
            {
                _touchStartPosition = null;
                _currentTouchType = TouchType.None; // the user stopped touching the screen
            }

            // The count is stored only after it has been compared, because the next frame detects
            // start and end of a touch against it.
            _lastTouchCount = currentTouchCount;

            MapAction(InputAction.BackAction, KeyCode.Escape);
            MapAction(InputAction.MainAction, TouchType.ShortTouch);
            MapAction(InputAction.SecondaryAction, TouchType.LongTouch);
            MapAction(InputAction.DragAction, TouchType.Drag);


            if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                MapAction(InputAction.HotspotAction, KeyCode.Space);

            // The type is stored after all mappings, because MapAction compares the previous
            // frame's type with the current one.
            _lastTouchType = _currentTouchType;
        }

        public override float GetTriggerAxis()
        {
            return 0;
        }

        public override Vector2 GetMainVector()
        {
            return Vector2.zero;
        }

        public override Vector2 GetSecondaryVector()
        {
            return Vector2.zero;
        }

        /// <summary>
        /// Returns the first touch, or the mouse while the left button is down in the editor or
        /// Windows player. Otherwise it returns the last position it recorded, so the result is
        /// never null.
        /// </summary>
        public override Vector2? GetCursorPosition()
        {
            if (Input.touchCount > 0)
                _lastTouchPosition = Input.touches[0].position;
            else if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (Input.GetMouseButton(0))
                    _lastTouchPosition = Input.mousePosition;
            }
            return _lastTouchPosition;
        }

        public override Vector2? GetDragStartPosition()
        {
            return _touchStartPosition;
        }

        /// <summary>
        /// For each type the action is activated on entering it (from None for ShortTouch, from
        /// ShortTouch for LongTouch and Drag), kept active while the type holds, and deactivated on
        /// release straight from that type.
        /// </summary>
        protected void MapAction(InputAction action, TouchType touchType)
        {
            switch (touchType)
            {
                case TouchType.ShortTouch:
                    if (_lastTouchType == TouchType.None && _currentTouchType == TouchType.ShortTouch)
                    {
                        activatedActions |= (int)action;
                    }
                    if (_currentTouchType == TouchType.ShortTouch)
                    {
                        activeActions |= (int)action;
                    }
                    if (_lastTouchType == TouchType.ShortTouch && _currentTouchType == TouchType.None)
                    {
                        deactivatedActions |= (int)action;
                    }
                    break;
                case TouchType.LongTouch:
                    if (_lastTouchType == TouchType.ShortTouch && _currentTouchType == TouchType.LongTouch)
                    {
                        activatedActions |= (int)action;
                    }
                    if (_currentTouchType == TouchType.LongTouch)
                    {
                        activeActions |= (int)action;
                    }
                    if (_lastTouchType == TouchType.LongTouch && _currentTouchType == TouchType.None)
                    {
                        deactivatedActions |= (int)action;
                    }
                    break;

                case TouchType.Drag:
                    if (_lastTouchType == TouchType.ShortTouch && _currentTouchType == TouchType.Drag)
                    {
                        activatedActions |= (int)action;
                    }
                    if (_currentTouchType == TouchType.Drag)
                    {
                        activeActions |= (int)action;
                    }
                    if (_lastTouchType == TouchType.Drag && _currentTouchType == TouchType.None)
                    {
                        deactivatedActions |= (int)action;
                    }
                    break;


            }
        }

        /// <summary>
        /// In the editor and the Windows player, a held left or right mouse button each add one to
        /// the real touch count. Holding both counts as two touches.
        /// </summary>
        public static int GetTouchCount()
        {
            int touchCount = Input.touchCount;
            if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // ist eingentlich nur ein Touch, aber wir tun so für die TouchInputEvents, als ob es einer von den beiden wäre
                if (Input.GetMouseButton(0))
                    touchCount++;
                if (Input.GetMouseButton(1))
                    touchCount++;
            }
            return touchCount;
        }
    }
}
