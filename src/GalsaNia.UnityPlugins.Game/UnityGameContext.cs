using System;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Sequence;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game
{
    public class UnityGameContext: GameContext
    {
        /// <summary>
        /// Delegate to handle character changed events.
        /// </summary>
        /// <param name="oldCharacterId">The id of the character which was current before</param>
        /// <param name="newCharacterId">The id of the character which is new current</param>
        /// <param name="targetSceneId">The id of the scene the new current character belongs to</param>
        public delegate void CurrentCharacterChangedHandler(String newCharacterId, String oldCharacterId, String targetSceneId);

        /// <summary>
        /// Current character has changed from one to another and may involve a scene change.
        /// </summary>
        public EventUtil<CurrentCharacterChangedHandler> CurrentCharacterChanged = new EventUtil<CurrentCharacterChangedHandler>();

        /// <summary>
        /// Builds all game systems. The sequence player is the Unity variant, which needs the
        /// application to reach scenes.
        /// </summary>
        public UnityGameContext(AbstractGameApplication application)
        {
            _avatar = new Avatar(this);
            _party = new Party(this);
            _inventory = new Inventory(this);
            _seqPlayer = new UnitySequencePlayer(application, this);
            _dialogSystem = new DialogSystem(this);
            _mgSystem = new MinigameSystem(this);
            _questSystem = new QuestSystem(this);
            _globalSystem = new GlobalSystem(this);
            _achievementSystem = new AchievementSystem(this);
        }

        public override void Destroy()
        {
            base.Destroy();
            CurrentCharacterChanged.Clear();
        }

        public override void SetCurrentCharacter(Character character)
        {
            // Read before the id is overwritten so the event can report the previous character.
            String oldCharId = GameState.GetCurrentCharacterId();

            String id = character.Id;

            // Choosing the already current character is a no-op and raises no event.
            if (id == GameState.GetCurrentCharacterId())
                return;

            // The hand item is dropped on every character switch.
            HandItem = null;
            GameState.SetCurrentCharacterId(id);

            Avatar.Character = character;
            Inventory.CurrentCharacter = id;

            Scene charScene = character.GetCurrentScene();
            // A character without a scene falls back to the current scene id, so no scene change
            // is flagged.
            String currentSceneId = charScene != null ? charScene.Id : GameState.GetCurrentSceneId();

            if (currentSceneId != GameState.GetCurrentSceneId())
                _isMultiCharacterSceneChanged = true;

            // Arguments follow the delegate order: new id first, then old id, then target scene.
            CurrentCharacterChanged.Invoke(id, oldCharId, currentSceneId);
        }
    }
}
