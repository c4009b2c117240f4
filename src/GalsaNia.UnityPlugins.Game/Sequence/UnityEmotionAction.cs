/*
 * Sequence action that, when started, finds the named scene character through the application's
 * scene manager and sets its emotion. SetApplication must run before Start, and a missing
 * character is skipped.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityEmotionAction : EmotionAction, IUnityAction
	{
		private AbstractGameApplication _application;

		public void SetApplication(AbstractGameApplication application)
		{
			_application = application;
		}

		protected override void Start()
		{
			SceneCharacter character = _application.SceneManager.GetCharacter(Character);
			if (character != null)
				character.SetEmotion(Emotion);
		}
	}
}
