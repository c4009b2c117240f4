/*
 * Scene object for an ItemAsset: the constructor only passes the manager, asset and identifier to
 * LogicSceneObjectBase and adds no behaviour of its own.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// An item asset placed in the scene.
    /// </summary>
    public class SceneItem : LogicSceneObjectBase
    {
        public SceneItem(SceneManager manager, ItemAsset asset, SceneObjectIdentifier identifier)
            : base(manager, asset, identifier)
        {
        }
    }
}
