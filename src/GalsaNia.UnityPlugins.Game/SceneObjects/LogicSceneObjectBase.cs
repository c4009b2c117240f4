/*
 * Links a scene object to the item asset that holds its persistent state. On initialisation it
 * enables or disables itself depending on whether the asset belongs in the current scene, then
 * restores the asset's visual state. Later visual state changes are written back to the asset. The
 * scene test combines the identifier's position ids with the asset's scene and location, the
 * current character, the party and the location pool.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;


namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    public class LogicSceneObjectBase : SceneObjectBase
    {
        protected ItemAsset _asset;

        public ItemAsset Asset
        {
            get { return _asset; }
        }

        public LogicSceneObjectBase(SceneManager manager, ItemAsset asset, SceneObjectIdentifier identifier)
            : base(manager, identifier)
        {
            this._asset = asset;
        }

        internal override void InitState(string currentSceneId, PersistenceState persistence)
        {
            base.InitState(currentSceneId, persistence);

            if (IsAsssetInScene(currentSceneId))
                EnableAsset();
            else
                DisableAsset(false);

            SetVisualState(_asset.GetVisualState(), true);
        }

        internal override void Destroy()
        {
            base.Destroy();
            // With the asset cleared, later visual state callbacks and scene checks do nothing.
            this._asset = null;
        }

        protected override void OnVisualStateChanged(AbstractAnimationProvider provider, string newState)
        {
            if (this._asset != null)
                this._asset.SetVisualState(newState);
        }

        protected bool IsAsssetInScene(string sceneId)
        {
            // An object with no identifier, or whose identifier lists no position ids, is never in
            // a scene.
            if (this._identifier == null)
                return false;

            foreach (string positionId in this._identifier.PositionIds)
                if (this.IsAssetInScene(sceneId, positionId))
                    return true;

            return false;
        }

        protected bool IsAssetInScene(string sceneId, string positionId)
        {
            if (this._asset == null || this._manager == null)
                return false;

            // The first match wins: an "inactive" slot counts if the asset's current scene
            // matches, an "avatar" slot if the asset is the current character, and any slot if the
            // asset is a party member in that scene.
            if (positionId == "inactive" && this._asset.CurrentState.CurrentScene == sceneId)
                return true;

            if (this._manager.Context.CurrentCharacter.Id == this._asset.Id && positionId == "avatar")
                return true;

            if (this._manager.Context.Party.IsCharacterInParty(this._asset.Id) && this._asset.CurrentState.CurrentScene == sceneId)
                return true;

            // Otherwise the asset must stand at this exact location, and that location must list
            // the scene; an asset at location "L" is in scene "S" only if the LocationPool holds
            // "L" with an entry whose SceneId is "S".
            if (this._asset.CurrentState.CurrentLocation != positionId)
                return false;

            Location location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(positionId);
            if (location == null)
                return false;

            if (!location.Locations.Exists(info => info.SceneId == sceneId))
                return false;

            return true;
        }
    }
}
