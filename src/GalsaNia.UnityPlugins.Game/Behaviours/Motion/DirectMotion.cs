using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    // Direct input of a controller stick: a short nudge turns the character on the spot, a held stick walks it.
    public class DirectMotion
    {
        /// <summary>
        /// Dead zone: sticks below 0.3 magnitude read as zero.
        /// </summary>
        private const float MOVE_THRESHOLD = 0.3f;
        /// <summary>
        /// Seconds the stick must be held before it counts as a walk, e.g. 24 frames at 60 fps.
        /// </summary>
        private const float NUDGE_TIME = 0.4f;

        public enum InputCommand
        {
            Evaluate, Turn, Move
        }

        public InputCommand command = InputCommand.Evaluate;
        public Vector2 commandVector = Vector2.zero;
        public bool isCommandHandled = false;

        private readonly IControllerAxisProvider _axis;
        private float _heldTime = 0.0f;

        public DirectMotion(IControllerAxisProvider axis)
        {
            _axis = axis;
        }

        public Vector2 Vector
        {
            get
            {
                Vector2 v = _axis.QueryLeftStick().ToUnityVector();
                return v.magnitude < MOVE_THRESHOLD ? Vector2.zero : v;
            }
        }

        // true while the stick is held too briefly to tell a nudge from a walk
        public bool Evaluate()
        {
            Vector2 v = Vector;
            if (v.magnitude > 0.0f)
            {
                commandVector = v;
                _heldTime += Time.deltaTime;
                if (_heldTime < NUDGE_TIME)
                    return true;
                // Held for NUDGE_TIME or longer, the input becomes a walk. Released earlier after
                // some hold time, it becomes a turn.
                command = InputCommand.Move;
            }
            else if (_heldTime > 0.0f)
                command = InputCommand.Turn;

            return false;
        }
    }
}
