/*
 * Holds the game's global state and lets callers test, add and remove flags on it. Start must run
 * before any other call. It either imports a given state into the game state or takes the existing
 * global state. ExportState returns that state's export.
 */
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Game
{
    public class GlobalSystem : GameComponent
    {
        private GlobalState currentState;

        public GlobalSystem(GameContext context) : base(context)
        {
        }

        public void Start(GlobalState importState = null)
        {
            if (importState != null)
            {
                currentState = Context.GameState.ImportGlobalState(importState);
            }
            else
            {
                currentState = Context.GameState.GetGlobalState();
            }
        }

        public GlobalState ExportState()
        {
            return currentState.Export();
        }

        public bool HasFlag(string flag)
        {
            return currentState.HasFlag(flag);
        }

        public void AddFlag(string flag)
        {
            currentState.AddFlag(flag);
        }

        public void RemoveFlag(string flag)
        {
            currentState.RemoveFlag(flag);
        }
    }
}
