/*
 * Sequence action that finishes immediately: Start runs the base start and then marks itself Done,
 * and completion is left entirely to the base class.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    class UnityStubAction: StubAction, IUnityAction
    {
        private AbstractGameApplication application;

        public void SetApplication(AbstractGameApplication application)
        {
            this.application = application;
        }

        protected override void Start() {
            base.Start();
            Done = true;
        }

        protected override void Complete()
        {
            base.Complete();
        }
        }
}
