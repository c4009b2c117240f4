/*
 * Plays the controller's animations through Unity's legacy Animation component, which
 * RequireComponent guarantees is present on the object.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
    [RequireComponent(typeof(Animation))]
    [AddComponentMenu("GalsaNia/Animation/Legacy AutoAnimation Player")]
    public class LegacyAutoAnimationController : AbstractAutoAnimationController
    {
        private LegacyPlaybackProvider _player;
        public override void Awake()
        {
            // The player is created before base.Awake, because base Awake binds every item to
            // GetAnimationPlayer and so needs the player to exist already.
            _player = new LegacyPlaybackProvider(gameObject.animation);
            base.Awake();
        }

        public override IAnimationPlaybackProvider GetAnimationPlayer()
        {
            return _player;
        }
    }
}
