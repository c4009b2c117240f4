/*
 * Keeps a character's focus in sync with a string property on a pool asset. It polls the property
 * every frame and calls Focus or Unfocus only when the value changes. The property value "none"
 * means unfocus; any other value is used as a scene object id. Nothing happens until both an owner
 * exists and SetComponent has supplied the scene manager.
 */
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class PersistantCharacterFocus : CharacterBehaviour, IApplicationComponentBehaviour<SceneManager>
    {
        private SceneManager _sceneManager;
        private GalsaNia.Game.Core.Assets.AssetLogic _logic;

        public string focusAsset = "";
        public string focusProperty = "focus_character";
        /// <summary>
        /// Starting at "none" means a property that already reads "none" causes no Unfocus call on
        /// the first frame.
        /// </summary>
        private string _currentFocus = "none";

        public void Update()
        {
            if (Owner == null)
                return;

            if (_sceneManager == null)
                return;

            if (_logic == null)
                _logic = PoolManager.Instance.GetPoolByAssetId(focusAsset).GetAssetById(focusAsset).GetLogic();

            if (!_logic.HasProperty(focusProperty))
                return;

            var focus = _logic.GetProperty(focusProperty) as string;
            if (focus != _currentFocus)
            {
                if (focus == "none")
                    Owner.Unfocus();
                else
                    Owner.Focus(GetFocusTarget(focus), true);
                _currentFocus = focus;
            }
        }

        private SceneObjectBase GetFocusTarget(string targetId)
        {
            return _sceneManager.GetObject(targetId);
        }

        /// <summary>
        /// This is the only place the scene manager is set, so Update stays idle until it is
        /// called.
        /// </summary>
        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
        }
    }
}
