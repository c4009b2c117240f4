/*
 * A scene object that keeps its visual state and enabled flag in its PersistenceState, so both
 * come back when the object is initialised again. InitState reads the saved values. EnableAsset
 * and DisableAsset write the flag before delegating to the base class. OnVisualStateChanged
 * records each new state reported by the visual-state provider.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// Atmospheric Object
    /// </summary>
    public class SceneAtmoObject : SceneObjectBase
    {
        public SceneAtmoObject(SceneManager manager, SceneObjectIdentifier identifier)
            : base(manager, identifier)
        {
        }

        /// <summary>
        /// Prepare object
        /// </summary>
        internal override void InitState(string currentSceneId, PersistenceState persistence)
        {
            // The base call stores _persistence first, so the EnableAsset or DisableAsset calls
            // below write the flag back into it.
            base.InitState(currentSceneId, persistence);

            // default
            SetVisualState(persistence.GetData("visualState", "value", "default"));

            // enabled state
            if (persistence.HasData("enabled"))
            {
                if (persistence.GetData<bool>("enabled", "value"))
                    EnableAsset();
                else
                    DisableAsset();
            }
            else
            {
                // With no saved flag, the asset is neither enabled nor disabled here. Only an
                // auto-animation controller, if present, is switched on, unless the identifier is
                // marked defaultDisabled.
                AbstractAutoAnimationController aaC = GameObject.GetComponent<AbstractAutoAnimationController>();
                if (aaC != null)
                    aaC.SetStatus(!Identifier.defaultDisabled);
            }
        }

        /// <summary>
        /// Enable object
        /// </summary>
        public override void EnableAsset()
        {
            // Stored as the bool's text, "True" or "False".
            if (_persistence != null)
                _persistence.SetData("enabled", "value", true.ToString());

            base.EnableAsset();
        }

        /// <summary>
        /// Disable object
        /// </summary>
        public override void DisableAsset(bool ignoreSfx = false)
        {
            if (_persistence != null)
                _persistence.SetData("enabled", "value", false.ToString());

            base.DisableAsset(ignoreSfx);
        }

        protected override void OnVisualStateChanged(AbstractAnimationProvider provider, string newState)
        {
            // save visual state
            if (_persistence != null)
                _persistence.SetData("visualState", "value", newState);
        }
    }
}
