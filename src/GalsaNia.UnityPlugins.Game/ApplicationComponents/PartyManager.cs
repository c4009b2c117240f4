/*
 * Keeps the party members in the scene in line with the current avatar. After every scene change,
 * each party member other than the avatar is spawned in its retired state and CharactersPlaced is
 * set. When the context reports an avatar switch, the manager either requests an avatar scene
 * change to the target scene, or activates the new avatar in place and retires the old one toward
 * it. The event subscription follows the game context, so only the active context can trigger
 * switches.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Places the party members in the scene and switches the avatar between them:
    /// members that are not the avatar wait at their off positions.
    /// </summary>
    public class PartyManager : AbstractApplicationComponent
    {
        public bool CharactersPlaced { get; private set; }

        public PartyManager(AbstractGameApplication application) : base(application) { }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            // The handler is removed from the old context before the base class swaps contexts, so
            // a discarded context can no longer call into this manager.
            if (oldContext != null)
                (oldContext as UnityGameContext).CurrentCharacterChanged -= OnCurrentCharacterChanged;

            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            if (newContext != null)
                (newContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChanged;
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            // The flag is cleared as soon as a change starts, and set again only once the new
            // scene has placed the characters.
            CharactersPlaced = false;
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            if (Context != null)
            {
                // The current avatar is skipped. All other members whose scene character exists
                // are spawned retired, and members missing from the scene are ignored.
                foreach (Character character in Context.Party.CurrentChars)
                {
                    if (character == Context.CurrentCharacter)
                        continue;

                    SceneCharacter member = Application.SceneManager.GetCharacter(character);
                    if (member != null)
                        member.SpawnRetired();
                }
                // The flag is set only when a context exists. Without one it stays false after the
                // change.
                CharactersPlaced = true;
            }

            SetComponentBehaviours(this);
        }

        private void OnCurrentCharacterChanged(string newCharacterId, string oldCharacterId, string targetSceneId)
        {
            // A switch to a character in another scene is handed to the scene manager as an avatar
            // scene change, and nothing is activated in the current scene.
            if (targetSceneId != Context.GameState.GetCurrentSceneId())
            {
                Application.SceneManager.ChangeScene(SceneChangeFactory.BuildAvatarChangeSceneChange(targetSceneId));
                return;
            }

            SceneCharacter newAvatar = Application.SceneManager.GetCharacter(newCharacterId);
            SceneCharacter oldAvatar = Application.SceneManager.GetCharacter(oldCharacterId);

            // The old avatar is retired only when the new one exists in the scene. Otherwise the
            // old one stays as it is.
            if (newAvatar != null)
                newAvatar.Activate();
            if (oldAvatar != null && newAvatar != null)
                oldAvatar.RetireFor(newAvatar);
        }
    }
}
