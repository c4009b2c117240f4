/*
 * Reads and edits the saved state of one logic directly in its XML element, so each change lands
 * in the XML document at once. Getters build new lists and dictionaries from the child elements on
 * every call. The setters replace all children of one name, so edits to a returned list take
 * effect only once it is passed back to the matching setter. The interaction list decides which
 * hand items may be used here, filtered by the current character and by the hand item's logic
 * state.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Game {
	/// <summary>
	/// The saved state of an asset logic: &lt;logic idref&gt; with &lt;active id/&gt;, &lt;history id&gt;&lt;target id/&gt;&lt;/history&gt;,
	/// &lt;property key value/&gt; and the interaction list &lt;interact itemref [condition] [characterId]/&gt;.
	/// </summary>
	public class LogicState {
		private XmlElement node;
		private GameState gameState;

		public LogicState( XmlNode logicNode, GameState gameState ) {
			node = logicNode as XmlElement;
			this.gameState = gameState;
		}

		public List<string> GetActiveStateIds() {
			List<string> ids = new List<string>();
			foreach( XmlElement active in node.SelectNodes( "active" ) ) {
				ids.Add( active.GetAttribute( "id" ) );
			}
			return ids;
		}
		/// <summary>
		/// Drops all existing active elements first, so the list passed in becomes the complete
		/// set, in its order.
		/// </summary>
		public void SetActiveStates( List<string> activeStateIds ) {
			RemoveChildren( "active" );
			foreach( string id in activeStateIds ) {
				XmlElement active = node.OwnerDocument.CreateElement( "active" );
				active.SetAttribute( "id", id );
				node.AppendChild( active );
			}
		}

		public Dictionary<string, List<string>> GetHistories() {
			Dictionary<string, List<string>> histories = new Dictionary<string, List<string>>();
			foreach( XmlElement history in node.SelectNodes( "history" ) ) {
				List<string> targets = new List<string>();
				foreach( XmlElement target in history.SelectNodes( "target" ) ) {
					targets.Add( target.GetAttribute( "id" ) );
				}
				// A repeated history id keeps the targets of the last element with that id.
				histories[ history.GetAttribute( "id" ) ] = targets;
			}
			return histories;
		}
		public void SetHistories( Dictionary<string, List<string>> histories ) {
			RemoveChildren( "history" );
			foreach( KeyValuePair<string, List<string>> kvp in histories ) {
				XmlElement history = node.OwnerDocument.CreateElement( "history" );
				history.SetAttribute( "id", kvp.Key );
				foreach( string id in kvp.Value ) {
					XmlElement target = node.OwnerDocument.CreateElement( "target" );
					target.SetAttribute( "id", id );
					history.AppendChild( target );
				}
				node.AppendChild( history );
			}
		}

		public Dictionary<string, string> GetProperties() {
			Dictionary<string, string> properties = new Dictionary<string, string>();
			foreach( XmlElement property in node.SelectNodes( "property" ) ) {
				// As with histories, a repeated key resolves to the last value found.
				properties[ property.GetAttribute( "key" ) ] = property.GetAttribute( "value" );
			}
			return properties;
		}
		/// <summary>
		/// Updates the first property with a matching key in place, otherwise appends a new one; an
		/// existing key never gets a second element.
		/// </summary>
		public void SetProperty( string key, string value ) {
			foreach( XmlElement property in node.SelectNodes( "property" ) ) {
				if( property.GetAttribute( "key" ) == key ) {
					property.SetAttribute( "value", value );
					return;
				}
			}
			XmlElement newProperty = node.OwnerDocument.CreateElement( "property" );
			newProperty.SetAttribute( "key", key );
			newProperty.SetAttribute( "value", value );
			node.AppendChild( newProperty );
		}

		public void CleatInteractionList() {
			RemoveChildren( "interact" );
		}
		/// <summary>
		/// Null and empty condition or characterId are treated alike. The attribute is left out,
		/// and FindInteraction compares against an empty string, so the same entry is never added
		/// twice.
		/// </summary>
		public void AddItemToInteractionList( ItemAsset item, string condition, string characterId ) {
			if( FindInteraction( item, condition, characterId ) != null ) {
				return;
			}
			XmlElement interact = node.OwnerDocument.CreateElement( "interact" );
			interact.SetAttribute( "itemref", item.Id );
			if( !string.IsNullOrEmpty( condition ) ) {
				interact.SetAttribute( "condition", condition );
			}
			if( !string.IsNullOrEmpty( characterId ) ) {
				interact.SetAttribute( "characterId", characterId );
			}
			node.AppendChild( interact );
		}
		public void RemoveItemFromInteractionList( ItemAsset item, string condition, string characterId ) {
			XmlElement interact = FindInteraction( item, condition, characterId );
			if( interact != null ) {
				node.RemoveChild( interact );
			}
		}

		/// <summary>
		/// True if the hand item is in the interaction list for the current character
		/// and, where a condition (a statechart state name) is given, the hand item's logic is in that state.
		/// </summary>
		public bool CanInteractWith( ItemAsset handItem ) {
			string characterId = gameState.GetCurrentCharacterId();
			foreach( XmlElement interact in node.SelectNodes( "interact" ) ) {
				if( interact.GetAttribute( "itemref" ) != handItem.Id ) {
					continue;
				}
				// An entry with no characterId applies to every character. For example, an entry
				// with characterId "b" is skipped while the current character is "a".
				if( interact.HasAttribute( "characterId" ) && interact.GetAttribute( "characterId" ) != characterId ) {
					continue;
				}
				string condition = interact.GetAttribute( "condition" );
				// An empty condition, including a missing attribute, allows the interaction
				// unconditionally; otherwise the first matching entry whose state holds wins.
				if( condition == "" || handItem.Logic.InState( condition ) ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clears all four kinds of child elements; the logic element itself and its attributes
		/// stay.
		/// </summary>
		public void Reset() {
			RemoveChildren( "active" );
			RemoveChildren( "history" );
			RemoveChildren( "property" );
			RemoveChildren( "interact" );
		}

		private XmlElement FindInteraction( ItemAsset item, string condition, string characterId ) {
			foreach( XmlElement interact in node.SelectNodes( "interact" ) ) {
				// GetAttribute returns an empty string for a missing attribute, which is why null
				// inputs are mapped to empty before comparing.
				if( interact.GetAttribute( "itemref" ) == item.Id && interact.GetAttribute( "condition" ) == ( condition ?? "" )
					&& interact.GetAttribute( "characterId" ) == ( characterId ?? "" ) ) {
					return interact;
				}
			}
			return null;
		}
		private void RemoveChildren( string name ) {
			foreach( XmlNode child in node.SelectNodes( name ) ) {
				node.RemoveChild( child );
			}
		}
	}
}
