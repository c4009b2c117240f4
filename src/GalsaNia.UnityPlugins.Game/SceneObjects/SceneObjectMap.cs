/*
 * Indexes scene objects by asset id and then by location id. One Insert builds a SceneAtmoObject
 * under the empty location id. The other builds a SceneCharacter or SceneItem and stores that one
 * object under each of the identifier's position ids. Find tries the exact location, then any
 * object of that asset, then any object whose identifier lists the id as an alternative, and
 * returns null if none match. Destroy calls Destroy on every stored entry and then empties the
 * map.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.SceneObjects {
	class LocationMap : Dictionary<string, SceneObjectBase> {
	}

	class SceneObjectMap : Dictionary<string, LocationMap> {
		private SceneManager _manager;
		public SceneObjectMap(SceneManager manger) {
			_manager = manger;
		}

		public void Destroy() {
			foreach (var map in Values) {
				foreach (var item in map.Values) item.Destroy();
			}
			Clear();
		}

		public SceneObjectBase Insert(SceneObjectIdentifier identifier, string currentSceneId) {
			var item = new SceneAtmoObject(_manager, identifier);
			if (!ContainsKey(identifier.AssetId)) Add(identifier.AssetId, new LocationMap());
			// Dictionary.Add throws on a duplicate key, so a second atmo object for the same asset
			// id fails here.
			this[identifier.AssetId].Add("", item);
			return item;
		}

		public SceneObjectBase Insert(ItemAsset asset, SceneObjectIdentifier identifier, string currentSceneId) {
			SceneObjectBase item = null;
			if (asset is Character) item = new SceneCharacter(_manager, asset as Character, identifier);
			else item = new SceneItem(_manager, asset, identifier);

			if (!ContainsKey(asset.Id)) Add(asset.Id, new LocationMap());
			foreach (var pos in identifier.PositionIds) this[asset.Id].Add(pos, item);
			return item;
		}

		public SceneObjectBase Find(string itemId, string locationId) {
			if (ContainsKey(itemId) && this[itemId].ContainsKey(locationId)) return this[itemId][locationId];
			else if (ContainsKey(itemId) && this[itemId].Count > 0) return this[itemId].Values.First();
			foreach (var set in Values) {
				foreach (var item in set.Values) {
					if (item.Identifier.AlternativeAssetIds != null && item.Identifier.AlternativeAssetIds.Contains(itemId)) return item;
				}
			}
			return null;
		}
	}
}
