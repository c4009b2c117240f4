/*
 * Sequence action that, after the base start, finds the character named by SceneObjectId and sets
 * its speech source pitch to TargetValue. It does nothing when no character is found.
 * SetApplication must run before Start.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPitchSpeechAction : PitchSpeechAction, IUnityAction
    {
        private AbstractGameApplication _application;

        #region IUnityAction Members

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            base.Start();
            SceneObjects.SceneCharacter character = _application.SceneManager.GetCharacter(SceneObjectId);
            if (character != null) character.GetSpeechSource().pitch = TargetValue;
        }
        #endregion
    }
}
