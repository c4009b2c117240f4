/*
 * Preloads animation asset bundles for every auto-animation controller found in the loaded scenes,
 * then runs the base scene manager's preload. Controllers without a config are skipped. For the
 * rest, every animation item of every state in the config loads its bundle through the
 * application's coroutine runner, one item after another, and the base step starts only after all
 * of them.
 */
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
    using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
    using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
    using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    internal class AndroidSceneManager : SceneManager
    {
        public AndroidSceneManager(AbstractGameApplication application) : base(application)
        {
        }

        /// <summary>
        /// Will preload animation Items
        /// </summary>
        protected override System.Collections.IEnumerator PreloadAnimationsAsync()
        {
            AbstractAutoAnimationController[] autoAnimationControllers = UnityEngine.Object.FindObjectsOfType<AbstractAutoAnimationController>();

            for (int i = 0; i < autoAnimationControllers.Length; ++i)
            {
                AbstractAutoAnimationController autoAnimation = autoAnimationControllers[i];
                if (autoAnimation.Config == null)
                {
                    continue;
                }

                SceneObjectIdentifier identifier = autoAnimation.GetComponent<SceneObjectIdentifier>();

                foreach (AutoAnimationState state in autoAnimation.Config.States)
                {
                    foreach (AutoAnimationItem item in state.Animations)
                    {
                        // Each bundle load is yielded on, so the next item starts only after this
                        // one completes.
                        yield return base.Application.RunAsync(item.LoadBundleAsync());
                    }
                }
            }
            yield return base.Application.RunAsync(base.PreloadAnimationsAsync());
        }
    }
}
