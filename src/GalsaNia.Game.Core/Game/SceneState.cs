/*
 * Wraps the XML element that stores a scene's runtime state and exposes its sceneobject and puppet
 * children as SceneObject and Puppet wrappers. Lookups match the itemref or characterref attribute
 * through XPath queries built with XPathLiteral, optionally create a missing element in the same
 * document, and removals delete the matching element. Each call builds new wrappers around the
 * current nodes, so changes go straight into the shared XML.
 */
using System;
using System.Xml;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Game
{
	public class SceneState
	{
		public SceneState (XmlElement node)
		{
			dataNode = node;
		}

		/// <summary>
		/// Returns one new SceneObject per sceneobject child element, in document order.
		/// </summary>
		public SceneObject[] GetItems()
		{
		    var itemPool = PoolManager.Instance.GetPool<ItemPool>();
		    var locationPool = PoolManager.Instance.GetPool<LocationPool>();
            var sceneobjectNodes = dataNode.SelectNodes("sceneobject");
			var sceneobjects = new SceneObject[sceneobjectNodes.Count];

			for(int i=0;i<sceneobjectNodes.Count;i++)
				sceneobjects[i]=new SceneObject(sceneobjectNodes[i]);

			return sceneobjects;
		}

        public Puppet[] GetPuppets()
        {
            var puppetNodes = dataNode.SelectNodes("puppet");
            var puppets = new Puppet[puppetNodes.Count];

            for (int i = 0; i < puppetNodes.Count; i++)
                puppets[i] = new Puppet(puppetNodes[i]);

            return puppets;
        }

		/// <summary>
		/// With CreateIfNotPresent the new sceneobject element is added to the state node, so later
		/// lookups find it; otherwise a missing id returns null.
		/// </summary>
		public SceneObject GetSceneObjectByItemId(string itemId, bool CreateIfNotPresent)
		{
			var node = dataNode.SelectSingleNode("sceneobject[@itemref="+XPathLiteral(itemId)+"]");
		
			if(node==null)
			{
				if(CreateIfNotPresent)
				{
					node=dataNode.OwnerDocument.CreateElement("sceneobject");
					(node as XmlElement).SetAttribute("itemref",itemId);
					dataNode.AppendChild(node);
				}
				else
					return null;
					
			}
			var so = new SceneObject(node);
			return so;
		}

        /// <summary>
        /// Looks up a puppet by its characterref attribute and behaves like GetSceneObjectByItemId
        /// for missing entries.
        /// </summary>
        public Puppet GetPuppetByItemId(string characterId, bool CreateIfNotPresent)
        {
            var node = dataNode.SelectSingleNode("puppet[@characterref=" + XPathLiteral(characterId) + "]");

            if (node == null)
            {
                if (CreateIfNotPresent)
                {
                    node = dataNode.OwnerDocument.CreateElement("puppet");
                    (node as XmlElement).SetAttribute("characterref", characterId);
                    dataNode.AppendChild(node);
                }
                else
                    return null;

            }
            var so = new Puppet(node);
            return so;
        }

		public void RemoveSceneObject (SceneObject sceneObject)
		{
			if (sceneObject == null)
				return;

			// The element is found again by item id, so any sceneobject with the same itemref is
			// removed, and nothing happens if none exists.
			var node = dataNode.SelectSingleNode ("sceneobject[@itemref=" + XPathLiteral (sceneObject.ItemId) + "]");
			if (node == null)
				return;

			node.ParentNode.RemoveChild (node);
		}

        public void RemovePuppet(Puppet puppet)
        {
            if (puppet == null)
                return;

            var node = dataNode.SelectSingleNode("puppet[@characterref=" + XPathLiteral(puppet.CharacterId) + "]");
            if (node == null)
                return;

            node.ParentNode.RemoveChild(node);
        }

        /// <summary>
        /// Quotes a value as an XPath string literal: single quotes when it contains none, double
        /// quotes when it has single but no double quotes, and otherwise a concat that splices each
        /// single quote in; for a'b"c the result is concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null)
                value = string.Empty;
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

		// Data
		private XmlElement dataNode;
	}
}
