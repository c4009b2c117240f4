/*
 * Builds a debug menu that toggles sub-objects of scene objects. After a scene change it finds
 * every SubObjectIdentifier, groups it under its nearest SceneObjectIdentifier, and adds a header
 * per asset id with one toggle option per distinct sub-object identifier; before the next change
 * the options are cleared.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class SubObjectDebugMode : DebugMode
	{
		private OptionsCollection _options = new OptionsCollection();

		public SubObjectDebugMode(DebugView view) : base( view )
		{
		}

		public override void OnSceneChanged( SceneChangeRequest request )
		{
            var dic = new Dictionary<SceneObjectIdentifier, List<SubObjectIdentifier>>();
		    foreach (var subObj in Object.FindObjectsOfType<SubObjectIdentifier>())
		    {
		        var obj = FindSceneObjectIdentifier(subObj.gameObject);
		        if (obj != null)
		        {
		            if (!dic.ContainsKey(obj))
		                dic.Add(obj, new List<SubObjectIdentifier>());

		            var l = dic[obj];
		            // Only the first sub-object with a given identifier under a scene object gets
		            // an option, since toggling goes by identifier.
		            if (!l.Exists(sub => sub.identifier == subObj.identifier))
		                dic[obj].Add(subObj);
		        }
		    }

		    foreach (var item in dic)
		    {
                _options.AddHeader(item.Key.AssetId);
		        foreach (var subObj in item.Value)
		        {
		            // Copied into locals each pass so every option's closure keeps its own asset
		            // and object ids.
		            var assetId = item.Key.AssetId;
		            var objectId = subObj.identifier;
		            _options.AddOption(objectId, () => ToggleSubObject(assetId, objectId));
		        }
		    }
		}

	    private void ToggleSubObject(string assetId, string objectId)
	    {
            SceneObjectBase sceneObj = View.Application.SceneManager.GetObject(assetId);
            // If no scene object has this asset id, the toggle does nothing.
            if (sceneObj != null)
            {
                var isEnabled = sceneObj.IsSubObjectEnabled(objectId, false);
                if (isEnabled)
                    sceneObj.DisableSubObject(objectId);
                else
                    sceneObj.EnableSubObject(objectId);
            }
	    }

        private SceneObjectIdentifier FindSceneObjectIdentifier(GameObject go)
        {
            // Checks the object itself first, then walks up the parents; returns null at the root
            // if none has the identifier.
            if (go.GetComponent<SceneObjectIdentifier>() != null)
                return go.GetComponent<SceneObjectIdentifier>();
            else if (go.transform.parent != null)
                return FindSceneObjectIdentifier(go.transform.parent.gameObject);
            return null;
        }

		public override void OnSceneChange( SceneChangeRequest request )
		{
            // Clearing before the change keeps options of the old scene from piling up with the
            // new ones.
            _options.Clear();
		}

		public override string Name { get { return "Sub Objects"; } }
		public override string Description { get { return "Enable / Disable Sub Objects (e.g. Outfits)"; } }

		public override void Update()
		{
			_options.Update();
		}

		public override void PrintContent ()
		{
			_options.PrintContent();
		}

	}
}
