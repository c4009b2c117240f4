namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Keeps the achievement states in the game state and tells the application
    /// when an achievement is granted or its state changed.
    /// </summary>
    public class AchievementSystem : GameComponent
    {
        public delegate void AchievementGrantedDelegate(string id);
        public delegate void AchievementUpdatedDelegate(AchievementState state);

        /// <summary>
        /// Called when an achievement is granted directly.
        /// </summary>
        public AchievementGrantedDelegate OnAchievementGranted;

        /// <summary>
        /// Called when the count or the flags of an achievement changed.
        /// </summary>
        public AchievementUpdatedDelegate OnAchievementUpdated;

        public AchievementSystem(GameContext context) : base(context)
        {
        }

        /// <summary>
        /// Only notifies the application and leaves the stored state unchanged. Disabled
        /// achievements are ignored.
        /// </summary>
        public void GrantAchievement(string id)
        {
            if (Context.GameState.GetAchievementState(id).Disabled)
            {
                return;
            }
            if (OnAchievementGranted != null)
            {
                OnAchievementGranted(id);
            }
        }

        /// <summary>
        /// A disabled achievement neither counts up nor raises an update.
        /// </summary>
        public void IncrementAcievement(string id)
        {
            AchievementState state = Context.GameState.GetAchievementState(id);
            if (state.Disabled)
            {
                return;
            }
            state.Increment();
            DispatchUpdated(state);
        }

        /// <summary>
        /// Disabling stores the flag but raises no update.
        /// </summary>
        public void DisableAchievement(string id)
        {
            Context.GameState.GetAchievementState(id).Disable();
        }

        public void AddAchievementFlag(string id, string flag)
        {
            AchievementState state = Context.GameState.GetAchievementState(id);
            if (state.Disabled)
            {
                return;
            }
            state.AddFlag(flag);
            DispatchUpdated(state);
        }

        private void DispatchUpdated(AchievementState state)
        {
            if (OnAchievementUpdated != null)
            {
                OnAchievementUpdated(state);
            }
        }

        /// <summary>
        /// The delegates are dropped before base.Destroy, so no further callbacks reach the
        /// application.
        /// </summary>
        public override void Destroy()
        {
            OnAchievementGranted = null;
            OnAchievementUpdated = null;
            base.Destroy();
        }
    }
}
