/*
 * tracks the single running minigame and the asset logic that started it, and forwards minigame
 * events to that logic. StartMinigame replaces any active game and caller without stopping the old
 * one, then raises MinigameStarted. Stop sends "stopped" to the caller, clears both and raises
 * MinigameStopped. Destroy empties the subscriber lists of both events.
 */
using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
    public class MinigameSystem : GameComponent
    {
        #region delegates

        public delegate void MinigameStartedEventHandler(Minigame minigame);

        public delegate void MinigameStoppedEventHandler();

        public EventUtil<MinigameStartedEventHandler> MinigameStarted = new EventUtil<MinigameStartedEventHandler>();

        public EventUtil<MinigameStoppedEventHandler> MinigameStopped = new EventUtil<MinigameStoppedEventHandler>();

        #endregion delegates

        private Minigame activeGame;
        /// <summary>
        /// the logic that receives the minigame's events; null when no game is running.
        /// </summary>
        private AssetLogic caller;

        public MinigameSystem(GameContext context)
            : base(context)
        {
        }

        public override void Destroy()
        {
            base.Destroy();

            MinigameStarted.Clear();
            MinigameStopped.Clear();
        }

        public bool IsActive
        {
            get
            {
                return activeGame != null;
            }
        }

        public Minigame ActiveGame
        {
            get
            {
                return this.activeGame;
            }
        }

        public void StartMinigame(AssetLogic caller, Minigame game)
        {
            this.activeGame = game;
            this.caller = caller;
            this.RaiseMinigameStarted(game);
        }

        public void SendEvent(string mgEvent)
        {
            if (caller != null)
                caller.Send(mgEvent, null);
        }

        /// <summary>
        /// turns an index into the active game's event list into its name; it needs an active game
        /// and caller and an index inside that list.
        /// </summary>
        public void SendEvent(int index)
        {
            this.caller.Send(this.activeGame.Events[index], null);
        }

        public void Stop()
        {
            // with no active game Stop does nothing, so calling it twice sends "stopped" and
            // raises MinigameStopped only once.
            if (!this.IsActive)
                return;
            // the caller is told before the state is cleared, and listeners hear of the stop only
            // after IsActive is already false.
            this.caller.Send("stopped", null);
            this.caller = null;
            this.activeGame = null;
            this.RaiseMinigameStopped();
        }

        protected void RaiseMinigameStarted(Minigame minigame)
        {
            MinigameStarted.Invoke(minigame);
        }

        protected void RaiseMinigameStopped()
        {
            MinigameStopped.Invoke();
        }
    }
}
