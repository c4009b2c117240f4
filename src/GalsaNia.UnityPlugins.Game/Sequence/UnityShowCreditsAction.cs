/*
 * Sequence action that shows the credits view and finishes when it closes, granting the credits
 * achievement only on a successful result; SetApplication must be called before Start.
 */
using UnityEngine;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityShowCreditsAction : ShowCreditsAction, IUnityAction
	{
		private AbstractGameApplication _application;

		public void SetApplication(AbstractGameApplication application) {
			_application = application;
		}
		
		protected override void Start ()
		{
			_application.CreditsView.Show(OnCreditsDone);
		}

		private void OnCreditsDone(ApplicationActionResult result)
		{
			if(result == ApplicationActionResult.Success)
				_application.Achievements.GrantSystemAchievement("complete_credits");

			Done = true;
		}
	}

}
