/*
 * A debug-view mode that lists which items and characters the game logic places in the current
 * scene and whether the scene manager holds an object for each. It also lets a tester send a logic
 * event to any asset by id. SetComponent captures the SceneManager, and each scene change records
 * the target scene id and rebuilds three sets in RefreshItemInfo, which PrintContent draws on
 * every GUI pass. Until a scene change has filled the sets and a SceneManager is present,
 * PrintContent shows only "Logic not loaded!".
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class LogicMode : DebugMode
    {
        /// <summary>
        /// Set by SetComponent; null until a SceneManager component is passed in.
        /// </summary>
        private SceneManager _sceneManager;
        /// <summary>
        /// Assets whose logic location is in the current scene but which have no scene object.
        /// </summary>
        private HashSet<ItemAsset> _missingItems;
		/// <summary>
		/// Assets whose logic location is in the current scene and which have a scene object.
		/// </summary>
		private HashSet<ItemAsset> _presentItems;
        /// <summary>
        /// Scene objects whose asset location is unknown or not mapped to the current scene; listed
        /// as "Inactive Assets".
        /// </summary>
        private HashSet<ItemAsset> _misplacedItems;
        /// <summary>
        /// Target of the last scene-change request; RefreshItemInfo filters by it.
        /// </summary>
        private string _currentScene;
        /// <summary>
        /// Contents of the asset text field; also set by clicking an item or the scene-id button.
        /// </summary>
        private string _selectedAssetId = "";
        private string _event = "";

        public override string Name
        {
            get
            {
                return "Logic";
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        public LogicMode(DebugView view)
            : base(view)
        {

        }

        public override void OnSceneChanged(Game.SceneChange.SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            // The base handler runs first, then the new scene id is recorded before the sets are
            // rebuilt against it.
            _currentScene = request.TargetSceneId;

            RefreshItemInfo();
        }

        /// <summary>
        /// Builds fresh sets on each call so old results never carry over. For example, an item
        /// whose CurrentLocation matches a location at this scene but for which GetItem returns
        /// null goes into the missing set.
        /// </summary>
        private void RefreshItemInfo()
        {
            _missingItems = new HashSet<ItemAsset>();
            _presentItems = new HashSet<ItemAsset>();
            _misplacedItems = new HashSet<ItemAsset>();

            List<Location> locations = PoolManager.Instance.GetPool<LocationPool>().GetAssetsAtScene(_currentScene);
            foreach (ItemAsset item in PoolManager.Instance.GetPool<ItemPool>().GetAssets())
            {
                if (locations.Exists(loc => loc.Id == item.CurrentState.CurrentLocation))
                {
                    if (_sceneManager.GetItem(item) == null)
						_missingItems.Add(item);
					else
						_presentItems.Add(item);
                }
            }

            // Characters are checked with GetCharacter but go into the same sets as items, so
            // Character must be an ItemAsset.
            foreach (Character character in PoolManager.Instance.GetPool<CharacterPool>().GetAssets())
            {
                if (locations.Exists(loc => loc.Id == character.CurrentState.CurrentLocation))
                {
                    if (_sceneManager.GetCharacter(character) == null)
						_missingItems.Add(character);
					else
						_presentItems.Add(character);
                }
            }

            // Works the other way round from the loops above: it starts from objects in the scene
            // and flags those whose asset's location id resolves to no Location, or to one with no
            // entry for the current scene.
            foreach (SceneObjectBase obj in _sceneManager.GetAllObjects())
            {
                if (obj is SceneCharacter)
                {
                    string locationId = (obj as SceneCharacter).Asset.CurrentState.CurrentLocation;
                    Location location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(locationId);
                    if (location == null || !location.Locations.Exists(locInfo => locInfo.SceneId == _currentScene))
                        _misplacedItems.Add((obj as SceneCharacter).Asset);
                }

                if (obj is SceneItem)
                {
                    string locationId = (obj as SceneItem).Asset.CurrentState.CurrentLocation;
                    Location location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(locationId);
                    if (location == null || !location.Locations.Exists(locInfo => locInfo.SceneId == _currentScene))
                        _misplacedItems.Add((obj as SceneItem).Asset);
                }
            }
            
        }

        public override void SetComponent(AbstractApplicationComponent component)
        {
            base.SetComponent(component);
            // Other component types are ignored; the last SceneManager passed in wins.
            if (component is SceneManager)
                _sceneManager = component as SceneManager;
        }

        public override void Update()
        {

        }


        public override void PrintContent()
        {
            GUILayout.BeginVertical(GetBackgroundStyle());


            // _misplacedItems is not tested because RefreshItemInfo creates all three sets
            // together.
            if (_missingItems != null && _presentItems != null && _sceneManager != null)
            {

                GUILayout.BeginHorizontal();

                GUILayout.Label("Asset: ", GUILayout.Width(50));
                // Width comes from the menu width so the field fits beside the 50-pixel label.
                _selectedAssetId = GUILayout.TextField(_selectedAssetId, GUILayout.Width(View.menuWidth - 80));

                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();

                GUILayout.Label("Event: ", GUILayout.Width(50));
                _event = GUILayout.TextField(_event, GUILayout.Width(View.menuWidth - 80));

                GUILayout.EndHorizontal();

                if (GUILayout.Button("Send Event", GUILayout.Width(View.menuWidth - 30)))
                {
                    // Looks the id up across pools; an unknown id or an asset without logic does
                    // nothing, and the event is sent with a null argument.
                    GalsaNia.Game.Core.Assets.Asset asset = PoolManager.Instance.GetAssetById(_selectedAssetId);
                    if (asset != null)
                    {
                        AssetLogic assetLogic = asset.GetLogic();
                        if (assetLogic != null)
                            assetLogic.Send(_event, null);
                    }
                }
                
                // Shows the game state's current scene id; clicking copies the scene's id into the
                // asset field so events can target the scene itself.
                if (GUILayout.Button(_sceneManager.Context.GameState.GetCurrentSceneId(), CreateFontStyle(14, FontStyle.Bold, DebugMode.FontColor.Normal, TextAnchor.MiddleLeft)))
                    _selectedAssetId = _sceneManager.Context.CurrentScene.Id;

                GUILayout.Label(_sceneManager.Context.GameState.GetCurrentShot());

                // Otherwise the lists are only rebuilt on a scene change.
                if (GUILayout.Button("Refresh"))
                    RefreshItemInfo();

                

                if (_missingItems.Count > 0)
                {
                    GUILayout.Label(" ");
                    GUILayout.Label("Missing Assets:", CreateFontStyle(14, FontStyle.Bold, DebugMode.FontColor.Normal, TextAnchor.MiddleLeft));
                    foreach (ItemAsset item in _missingItems)
                        PrintItem(item);
                }

                if (_presentItems.Count > 0)
                {
                    GUILayout.Label(" ");
                    GUILayout.Label("Present Assets:", CreateFontStyle(14, FontStyle.Bold, DebugMode.FontColor.Normal, TextAnchor.MiddleLeft));
                    foreach (ItemAsset item in _presentItems)
                        PrintItem(item);
                }

                

                if (_misplacedItems.Count > 0)
                {
                    GUILayout.Label(" ");
                    GUILayout.Label("Inactive Assets:", CreateFontStyle(14, FontStyle.Bold, DebugMode.FontColor.Normal, TextAnchor.MiddleLeft));
                    // Passing false hides the interaction buttons, so inactive entries can only be
                    // selected.
                    foreach (ItemAsset item in _misplacedItems)
                        PrintItem(item, false);
                }
            }
            else
            {
                GUILayout.Label("Logic not loaded!");
            }

            GUILayout.EndVertical();
        }

		/// <summary>
		/// The "L" and "R" buttons call UseUtem and ExamineItem, drawn only when buttons is true
		/// and Control.MayInteract() allows it; the id button always selects the asset.
		/// </summary>
		private void PrintItem(ItemAsset item, bool buttons = true)
		{
			GUILayout.BeginHorizontal ();

			if (_sceneManager.Control.MayInteract() && buttons)
			{
				if(GUILayout.Button("L", GUILayout.Width(22))) 
					_sceneManager.Control.UseUtem(item);
			}

			if (_sceneManager.Control.MayInteract() && buttons)
			{
				if(GUILayout.Button("R", GUILayout.Width(22))) 
					_sceneManager.Control.ExamineItem(item);
			}

			if (GUILayout.Button(item.Id + " (" + item.InteractionMode + ")", CreateFontStyle(12, FontStyle.Normal, DebugMode.FontColor.Normal, TextAnchor.MiddleLeft)))
				_selectedAssetId = item.Id;

			GUILayout.EndHorizontal();
		}

    }
}
