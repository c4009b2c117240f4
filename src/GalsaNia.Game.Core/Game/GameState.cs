/*
 * Holds a save game as a live XML tree and exposes typed reads and writes over the root's child
 * elements. Most getters look up a named child and create it when absent, so merely reading can
 * add elements. The per-entity getters return wrapper objects bound to those live elements, so
 * changes made through the wrappers land in this document. Scene, shot and character ids are
 * cached in fields after their first read and are overwritten by their setters. The data binding
 * is kept outside the tree; it is written into a databinding child only when saving and is read
 * back by UpdateDataBinding.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Game {
	#region GameState
	/// <summary>
	/// Instances come only from the static Create overloads, since both constructors are private.
	/// </summary>
	public class GameState {
		#region Old Constructors
		public static GameState Create( XmlDocument doc, IDataBinding dataBinding ) {
			if( doc == null ) {
				throw new Exception( "error during creation of gamestate. Document is null" );
			}
			// Uses the first gamestate element found anywhere in doc without importing it, so this
			// state edits the caller's document directly. If no such element exists, the root is
			// null here rather than an exception being thrown.
			return new GameState( doc.SelectSingleNode( "//gamestate" ), dataBinding );
		}
		public static GameState Create( XmlNode gamestatenode, IDataBinding dataBinding ) {
			if( gamestatenode == null ) {
				throw new Exception( "error during creation of gamestate. Node is null" );
			}
			//this is essential. the gamestate node must be cloned from doc, otherwise the namespace has the xml document node
			XmlDocument doc = new XmlDocument();
			// Deep-copies the node into a fresh document as its document element. Later edits
			// never reach the source document, and the copy constructor's DocumentElement lookup
			// returns this same node.
			XmlNode node = doc.ImportNode( gamestatenode, true );
			doc.AppendChild( node );
			return new GameState( node, dataBinding );
		}
		public static GameState Create( GameState gameState ) {
			if( gameState == null ) {
				throw new Exception( "error during creation of gamestate. Gamestate copy is null" );
			}
			// The XML is deep-cloned, but the copy shares the same data-binding object as the
			// source.
			return new GameState( gameState, gameState.dataBinding );
		}
		public static GameState Create( GameState gameState, IDataBinding dataBinding ) {
			if( gameState == null ) {
				throw new Exception( "error during creation of gamestate. Gamestate copy is null" );
			}
			return new GameState( gameState, dataBinding );
		}

		#endregion Old Constructors
		/// <summary>
		/// Caches for the scene id and shot, filled on first read and overwritten by the setters.
		/// An empty value forces a fresh XML lookup.
		/// </summary>
		private string _currentSceneId;
		private string _currentShot;

		private XmlNode root;

		/// <summary>
		/// Raised by SaveTo and SaveToXml before the data binding is serialized and before anything
		/// is written, so handlers can still change the tree.
		/// </summary>
		public EventUtil<EventHandler> Saving = new EventUtil<EventHandler>();
		private IDataBinding dataBinding;

		// variables that are not stored within the xml structure, mainly for performance reasons
		private string _currentCharacterId;

		/// <summary>
		/// Raised by SetCurrentScore with the newly stored score.
		/// </summary>
		public EventUtil<Action<int>> OnScoreChanged = new EventUtil<Action<int>>();
		private GameState( XmlNode gamestatenode, IDataBinding dataBinding ) {
			root = gamestatenode;
			this.dataBinding = dataBinding;
		}
		private GameState( GameState obj, IDataBinding dataBinding ) {
			// Deep-clones the entire owning document and takes its document element as root, so
			// the two states share no nodes.
			root = ( (XmlDocument)obj.root.OwnerDocument.Clone() ).DocumentElement;
			this.dataBinding = dataBinding;
		}
		public void UpdateDataBinding() {
			// Reloads the binding from the databinding child that SaveTo writes into the live
			// tree.
			dataBinding.FromXml( root.SelectSingleNode( "databinding" ) );
		}
		public void ClearDataBinding() {
			// Once the binding is null, SaveTo, SaveToXml and UpdateDataBinding dereference null.
			dataBinding = null;
		}
		public XmlNode ToXml() {
			// Returns the live root, not a copy, so changes made to it change this state.
			return root;
		}

		public string GetCurrentSceneId() {
			if( !string.IsNullOrEmpty( _currentSceneId ) ) {
				return _currentSceneId;
			}
			// When no sceneid attribute is found, a currentscene element is appended and filled
			// from the scene pool's selected asset, or else from the pool's first asset. With no
			// scenes at all it returns "none" and writes no id.
			XmlNode node = root.SelectSingleNode( "currentscene/@sceneid" );
			if( node == null ) {
				node = root.OwnerDocument.CreateElement( "currentscene" );
				root.AppendChild( node );
				Scene currentScene = PoolManager.Instance.GetPool<ScenePool>().TypedSelectedAsset;
				if( currentScene == null ) {
					// find first scene in scene pool, to use as default
					Scene[] assets = PoolManager.Instance.GetPool<ScenePool>().GetTypedAssets();
					if( assets.Length > 0 ) {
						currentScene = assets[ 0 ];
					}
				}
				if( currentScene == null ) {
					//sorry, empty xml document.
					return "none";
				}
				( (XmlElement)node ).SetAttribute( "sceneid", currentScene.Id );
				return currentScene.Id;
			}
			// Only an id that was read from the XML is cached here; the fallback branch above
			// returns its id without caching it.
			_currentSceneId = node.Value;
			return node.Value;
		}
		public string GetCurrentShot() {
			if( !string.IsNullOrEmpty( _currentShot ) ) {
				return _currentShot;
			}
			XmlNode node = root.SelectSingleNode( "currentscene/@shot" );
			// A missing shot attribute yields "default", which is cached but not written to the
			// XML.
			if( node == null ) {
				_currentShot = "default";
				return "default";
			}
			_currentShot = node.Value;
			return node.Value;
		}
		public void AddDelayedEvent( string receiver, string eventstring, string eventdata, float delay ) {
			// A delayed event is keyed by its eventstring and receiver pair. Scheduling the same
			// pair again overwrites its delay and data instead of adding a second entry. A null
			// eventdata is stored as an empty string.
			XmlElement de = root.SelectSingleNode( "delayedevent[@eventstring='" + eventstring + "' and @receiver='" + receiver + "']" ) as XmlElement;
			if( de != null ) {
				de.SetAttribute( "delay", delay.ToString() );
				de.SetAttribute( "eventdata", eventdata == null ? "" : eventdata );
				return;
			}
			de = root.OwnerDocument.CreateElement( "delayedevent" );
			de.SetAttribute( "receiver", receiver );
			de.SetAttribute( "eventstring", eventstring );
			de.SetAttribute( "eventdata", eventdata == null ? "" : eventdata );
			de.SetAttribute( "delay", delay.ToString() );
			root.AppendChild( de );
		}
		/// <summary>
		/// Counts every pending delay down by seconds. For example, a stored 2.5 with seconds 1
		/// becomes 1.5 and is written back. A stored 0.5 drops to -0.5, is appended to eventsToFire
		/// and is removed from the tree. The caller's list is appended to, never cleared.
		/// </summary>
		public void UpdateDelayedEvents( float seconds, List<DelayedEvent> eventsToFire ) {
			XmlNodeList delayednodes = root.SelectNodes( "delayedevent" );
			foreach( XmlNode de in delayednodes ) {
				float delay = float.Parse( de.Attributes[ "delay" ].Value );
				delay -= seconds;
				if( delay <= 0 ) {
					eventsToFire.Add( new DelayedEvent { ReceiverId = de.Attributes[ "receiver" ].Value, Eventstring = de.Attributes[ "eventstring" ].Value, Eventdata = de.Attributes[ "eventdata" ].Value } );
					root.RemoveChild( de );
				}
				else {
					( (XmlElement)de ).SetAttribute( "delay", delay.ToString() );
				}
			}
		}

		/// <summary>
		/// Returns the id of the currently active leading character.
		/// Leading character is identified via the currentcharacter xml node
		/// </summary>
		/// <returns></returns>
		public string GetCurrentCharacterId() {
			// Uses the same fallback as the scene id: the pool's selected character, or else its
			// first one. Unlike the scene id, the chosen id is cached here as well.
			if( string.IsNullOrEmpty( _currentCharacterId ) ) {
				XmlNode node = root.SelectSingleNode( "currentcharacter/@characterid" );
				if( node == null ) {
					node = root.OwnerDocument.CreateElement( "currentcharacter" );
					root.AppendChild( node );
					Character currentCharacter = PoolManager.Instance.GetPool<CharacterPool>().TypedSelectedAsset;
					if( currentCharacter == null && PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssets().Length > 0 ) {
						currentCharacter = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssets()[ 0 ];
					}
					if( currentCharacter == null ) {
						// Nothing is cached on this path, so the next call repeats the lookup.
						return "none";
					}
					( (XmlElement)node ).SetAttribute( "characterid", currentCharacter.Id );
					_currentCharacterId = currentCharacter.Id;
				}
				else {
					_currentCharacterId = node.Value;
				}
			}
			return _currentCharacterId;
		}
		/// <summary>
		/// The read goes through GetOrCreateNode, so asking for the count adds an empty hotspots
		/// element when none exists. Empty or non-numeric text reads as 0.
		/// </summary>
		public int GetHotSpotCount() {
			XmlNode hotspotsAtt = GetOrCreateNode( "hotspots" );
			int hotspots;
			if( int.TryParse( hotspotsAtt.InnerText, out hotspots ) ) {
				return hotspots;
			}
			return 0;
		}
		public void IncrementHotSpotCount() {
			// This is a read-modify-write: a stored 4 becomes 5, and a missing element counts from
			// 0 to 1.
			SetCurrentHotSpotCount( GetHotSpotCount() + 1 );
		}
		public void SetCurrentHotSpotCount( int value ) {
			XmlNode hotspotsAtt = GetOrCreateNode( "hotspots" );
			hotspotsAtt.InnerText = value.ToString();
		}
		/// <summary>
		/// Hints follow the same pattern as hotspots, stored in a hints element.
		/// </summary>
		public int GetHintCount() {
			XmlNode hotspotsAtt = GetOrCreateNode( "hints" );
			int hotspots;
			if( int.TryParse( hotspotsAtt.InnerText, out hotspots ) ) {
				return hotspots;
			}
			return 0;
		}
		public void SetCurrentHintCount( int value ) {
			XmlNode hotspotsAtt = GetOrCreateNode( "hints" );
			hotspotsAtt.InnerText = value.ToString();
		}
		public void IncrementHintCount() {
			SetCurrentHintCount( GetHintCount() + 1 );
		}
		/// <summary>
		/// Solved quests follow the same counter pattern in a solved_quests element, with a missing
		/// or non-numeric value read as 0.
		/// </summary>
		public int GetSolvedQuestsCount() {
			XmlNode countAtt = GetOrCreateNode( "solved_quests" );
			int solvedquests;
			if( int.TryParse( countAtt.InnerText, out solvedquests ) ) {
				return solvedquests;
			}
			return 0;
		}
		public void SetCurrentSolvedQuestsCount( int value ) {
			XmlNode countAtt = GetOrCreateNode( "solved_quests" );
			countAtt.InnerText = value.ToString();
		}
		public void IncrementSolvedQuestsCount() {
			SetCurrentSolvedQuestsCount( GetSolvedQuestsCount() + 1 );
		}
		/// <summary>
		/// Unlike the counters, a missing or non-numeric score reads as -1.
		/// </summary>
		public int GetCurrentScore() {
			XmlNode scoreAtt = GetOrCreateNode( "score" );
			int score;
			if( int.TryParse( scoreAtt.InnerText, out score ) ) {
				return score;
			}
			return -1;
		}
		public void SetCurrentScore( int score ) {
			XmlNode scoreAtt = GetOrCreateNode( "score" );
			scoreAtt.InnerText = score.ToString();
			// Listeners are notified after the text has been stored, so a handler reading
			// GetCurrentScore sees the new value.
			OnScoreChanged.Invoke( score );
		}
		/// <summary>
		/// Applies delta only when the result stays at or above zero. For example, a score of 10
		/// with delta -15 is refused and returns false, while delta -10 stores 0. A score read as
		/// -1 enters the sum as is, so delta 1 stores 0.
		/// </summary>
		public bool TryChangeCurrentScore( int delta ) {
			int score = GetCurrentScore();
			if( score + delta >= 0 ) {
				SetCurrentScore( score + delta );
				return true;
			}
			return false;
		}
		/// <summary>
		/// Finds a direct child of root by name and appends an empty element if it is absent.
		/// Shared by the counters and the score.
		/// </summary>
		private XmlNode GetOrCreateNode( string name ) {
			XmlNode node = root.SelectSingleNode( name );
			if( node == null ) {
				node = root.OwnerDocument.CreateElement( name );
				root.AppendChild( node );
			}
			return node;
		}
		public XmlElement GetCurrentCharacterNode() {
			// The // path searches the whole owning document, not only the subtree under root.
			return root.SelectSingleNode( "//currentcharacter" ) as XmlElement;
		}
		public string GetCurrentChapter() {
			// When missing, currentchapter is created with an empty text node, so the first read
			// returns an empty string and SetCurrentChapter later finds the text node to
			// overwrite.
			XmlNode chapter = root.SelectSingleNode( "currentchapter/text()" );
			if( chapter == null ) {
				XmlNode element = root.OwnerDocument.CreateElement( "currentchapter" );
				chapter = root.OwnerDocument.CreateTextNode( "" );
				element.AppendChild( chapter );
				root.AppendChild( element );
			}

			return chapter.Value;
		}
		public void SetCurrentChapter( string chapter ) {
			XmlNode chapterNode = root.SelectSingleNode( "currentchapter/text()" );
			if( chapterNode == null ) {
				XmlNode element = root.OwnerDocument.CreateElement( "currentchapter" );
				chapterNode = root.OwnerDocument.CreateTextNode( chapter );
				element.AppendChild( chapterNode );
				root.AppendChild( element );
			}
			chapterNode.Value = chapter;
		}
		public string GetCurrentSavegameName() {
			// Read-only: a missing name returns "not set" without adding an element.
			XmlNode nameNode = root.SelectSingleNode( "savegamename/text()" );
			if( nameNode != null ) {
				return nameNode.Value;
			}
			return "not set";
		}
		public void SetCurrentSaveGameName( string name ) {
			XmlNode nameNode = root.SelectSingleNode( "savegamename/text()" );
			if( nameNode == null ) {
				XmlNode element = root.OwnerDocument.CreateElement( "savegamename" );
				nameNode = root.OwnerDocument.CreateTextNode( name );
				element.AppendChild( nameNode );
				root.AppendChild( element );
				return;
			}
			nameNode.Value = name;
		}
		public void SetCurrentSceneId( string sceneid ) {
			// Scene id and shot are two attributes of one currentscene element, so setting one
			// leaves the other intact. The cache is updated along with the XML.
			XmlNode sceneNode = root.SelectSingleNode( "currentscene" );
			if( sceneNode == null ) {
				sceneNode = root.OwnerDocument.CreateElement( "currentscene" );
				root.AppendChild( sceneNode );
			}
			( (XmlElement)sceneNode ).SetAttribute( "sceneid", sceneid );
			_currentSceneId = sceneid;
		}
		public void SetCurrentShot( string shot ) {
			XmlNode sceneNode = root.SelectSingleNode( "currentscene" );
			if( sceneNode == null ) {
				sceneNode = root.OwnerDocument.CreateElement( "currentscene" );
				root.AppendChild( sceneNode );
			}
			( (XmlElement)sceneNode ).SetAttribute( "shot", shot );
			_currentShot = shot;
		}
		public void SetCurrentCharacterId( string characterid ) {
			// Writes the attribute on the currentcharacter element and replaces the cached id, so
			// GetCurrentCharacterId returns the new value without a lookup.
			XmlNode characterNode = root.SelectSingleNode( "currentcharacter" );
			if( characterNode == null ) {
				characterNode = root.OwnerDocument.CreateElement( "currentcharacter" );
				root.AppendChild( characterNode );
			}
			( (XmlElement)characterNode ).SetAttribute( "characterid", characterid );
			_currentCharacterId = characterid;
		}
		public SceneState GetSceneState( string Id ) {
			// Finds the scene entry by idref, creating both the entry and the scenes container
			// when absent. The returned SceneState wraps the live element.
			XmlElement sceneNode = root.SelectSingleNode( "scenes/scene[@idref='" + Id + "']" ) as XmlElement;
			if( sceneNode == null ) {
				sceneNode = root.OwnerDocument.CreateElement( "scene" );
				sceneNode.SetAttribute( "idref", Id );
				XmlNode scenes = root.SelectSingleNode( "scenes" );
				if( scenes == null ) {
					scenes = root.OwnerDocument.CreateElement( "scenes" );
					root.AppendChild( scenes );
				}
				scenes.AppendChild( sceneNode );
			}
			return new SceneState( sceneNode );
		}
		public ItemState GetItemState( string Id ) {
			// Items and characters share the same items/item entries keyed by idref. CleanUp keeps
			// such an entry while either the item pool or the character pool knows the id.
			XmlElement sceneNode = root.SelectSingleNode( "items/item[@idref='" + Id + "']" ) as XmlElement;
			if( sceneNode == null ) {
				sceneNode = root.OwnerDocument.CreateElement( "item" );
				sceneNode.SetAttribute( "idref", Id );
				XmlNode scenes = root.SelectSingleNode( "items" );
				if( scenes == null ) {
					scenes = root.OwnerDocument.CreateElement( "items" );
					root.AppendChild( scenes );
				}
				scenes.AppendChild( sceneNode );
			}
			return new ItemState( sceneNode, this );
		}
		public CharacterState GetCharacterState( string Id ) {
			XmlElement sceneNode = root.SelectSingleNode( "items/item[@idref='" + Id + "']" ) as XmlElement;
			if( sceneNode == null ) {
				sceneNode = root.OwnerDocument.CreateElement( "item" );
				sceneNode.SetAttribute( "idref", Id );
				XmlNode scenes = root.SelectSingleNode( "items" );
				if( scenes == null ) {
					scenes = root.OwnerDocument.CreateElement( "items" );
					root.AppendChild( scenes );
				}
				scenes.AppendChild( sceneNode );
			}
			return new CharacterState( sceneNode, this );
		}
		public LogicState GetLogicState( string Id ) {
			// Logic entries are found or created under logics by idref and handed to LogicState
			// together with this state.
			XmlElement logicNode = root.SelectSingleNode( "logics/logic[@idref='" + Id + "']" ) as XmlElement;
			if( logicNode == null ) {
				logicNode = root.OwnerDocument.CreateElement( "logic" );
				logicNode.SetAttribute( "idref", Id );
				XmlNode scenes = root.SelectSingleNode( "logics" );
				if( scenes == null ) {
					scenes = root.OwnerDocument.CreateElement( "logics" );
					root.AppendChild( scenes );
				}
				scenes.AppendChild( logicNode );
			}
			logicNode.SetAttribute( "idref", Id );
			return new LogicState( logicNode, this );
		}

		internal TopicState GetTopicState( string Id ) {
			XmlElement sceneNode = root.SelectSingleNode( "topics/topic[@idref='" + Id + "']" ) as XmlElement;
			if( sceneNode == null ) {
				sceneNode = root.OwnerDocument.CreateElement( "topic" );
				sceneNode.SetAttribute( "idref", Id );
				XmlNode scenes = root.SelectSingleNode( "topics" );
				if( scenes == null ) {
					scenes = root.OwnerDocument.CreateElement( "topics" );
					root.AppendChild( scenes );
				}
				scenes.AppendChild( sceneNode );
			}
			sceneNode.SetAttribute( "idref", Id );
			return new TopicState( sceneNode );
		}
		/// <summary>
		/// Inventory, party, global state and quest log are each a single child element of root,
		/// created on first request and wrapped live.
		/// </summary>
		public InventoryState GetInventoryState() {
			XmlElement invNode = root.SelectSingleNode( "inventory" ) as XmlElement;
			if( invNode == null ) {
				invNode = root.OwnerDocument.CreateElement( "inventory" );
				root.AppendChild( invNode );
			}
			return new InventoryState( invNode );
		}
		public PartyState GetPartyState() {
			XmlElement partyNode = root.SelectSingleNode( "party" ) as XmlElement;
			if( partyNode == null ) {
				partyNode = root.OwnerDocument.CreateElement( "party" );
				root.AppendChild( partyNode );
			}
			return new PartyState( partyNode );
		}
		public GlobalState GetGlobalState() {
			XmlElement globalstateNode = root.SelectSingleNode( "global" ) as XmlElement;
			if( globalstateNode == null ) {
				globalstateNode = root.OwnerDocument.CreateElement( "global" );
				root.AppendChild( globalstateNode );
			}
			return new GlobalState( globalstateNode );
		}
		/// <summary>
		/// Replaces any existing global element with a deep copy of state.DataNode imported into
		/// this document. The returned GlobalState wraps that copy, so later edits to the passed-in
		/// state do not reach this one. GetGlobalState finds the copy afterwards only if the
		/// imported element is named global.
		/// </summary>
		public GlobalState ImportGlobalState( GlobalState state ) {
			XmlElement globalstateNode = root.SelectSingleNode( "global" ) as XmlElement;
			if( globalstateNode != null ) {
				globalstateNode.ParentNode.RemoveChild( globalstateNode );
			}
			globalstateNode = root.OwnerDocument.ImportNode( state.DataNode, true ) as XmlElement;
			root.AppendChild( globalstateNode );
			return new GlobalState( globalstateNode );
		}
		public QuestlogState GetQuestLogState() {
			XmlElement questNode = root.SelectSingleNode( "questlog" ) as XmlElement;
			if( questNode == null ) {
				questNode = root.OwnerDocument.CreateElement( "questlog" );
				root.AppendChild( questNode );
			}
			return new QuestlogState( questNode );
		}
		/// <summary>
		/// Persistences are keyed by an idref attribute under a persistences container, with both
		/// the container and the entry created on demand.
		/// </summary>
		public PersistenceState GetPersistenceState( string id ) {
			XmlElement persistsNode = root.SelectSingleNode( "persistences" ) as XmlElement;
			if( persistsNode == null ) {
				persistsNode = root.OwnerDocument.CreateElement( "persistences" );
				root.AppendChild( persistsNode );
			}
			XmlElement persistNode = persistsNode.SelectSingleNode( "persistence[@idref='" + id + "']" ) as XmlElement;
			if( persistNode == null ) {
				persistNode = root.OwnerDocument.CreateElement( "persistence" );
				persistNode.SetAttribute( "idref", id );
				persistsNode.AppendChild( persistNode );
			}
			return new PersistenceState( persistNode );
		}
		
		/// <summary>
		/// Unlike the other entries, achievements are keyed by an id attribute rather than idref.
		/// </summary>
		public AchievementState GetAchievementState( string id ) {
			XmlElement achievesNode = root.SelectSingleNode( "achievements" ) as XmlElement;
			if( achievesNode == null ) {
				achievesNode = root.OwnerDocument.CreateElement( "achievements" );
				root.AppendChild( achievesNode );
			}
			XmlElement achieveNode = achievesNode.SelectSingleNode( "achievement[@id='" + id + "']" ) as XmlElement;
			if( achieveNode == null ) {
				achieveNode = root.OwnerDocument.CreateElement( "achievement" );
				achieveNode.SetAttribute( "id", id );
				achievesNode.AppendChild( achieveNode );
			}
			return new AchievementState( achieveNode );
		}

		/// <summary>
		/// The order matters: Saving handlers run first, then the binding is serialized into the
		/// databinding child of the live tree, then the owning document is written to filename. As
		/// a result, the in-memory tree keeps the binding snapshot that was saved.
		/// </summary>
		public void SaveTo( string filename ) {
			Saving.Invoke( this, EventArgs.Empty );
			XmlElement databindingNode = (XmlElement)root.SelectSingleNode( "databinding" );
			if( databindingNode == null ) {
				databindingNode = root.OwnerDocument.CreateElement( "databinding" );
				root.AppendChild( databindingNode );
			}
			dataBinding.ToXml( databindingNode );
			root.OwnerDocument.Save( filename );
		}
		/// <summary>
		/// Fires Saving, then serializes the binding into a fresh deep copy of root rather than the
		/// live tree. The live databinding child is left as it was.
		/// </summary>
		public XmlDocument SaveToXml() {
			Saving.Invoke( this, EventArgs.Empty );
			XmlDocument doc = new XmlDocument();
			XmlNode node = doc.ImportNode( root, true );
			doc.AppendChild( node );
			XmlElement databindingNode = node.SelectSingleNode( "databinding" ) as XmlElement;
			if( databindingNode == null ) {
				databindingNode = doc.CreateElement( "databinding" );
				node.AppendChild( databindingNode );
			}
			dataBinding.ToXml( databindingNode );
			return doc;
		}
		/// <summary>
		/// Prunes entries whose referenced asset no longer resolves. It removes scenes by idref
		/// and, inside the scenes it keeps, sceneobjects with an unknown itemref and puppets with
		/// an unknown characterref. It also removes items whose idref is in neither the item pool
		/// nor the character pool, logics the pool manager's GetAssetById cannot resolve, and
		/// topics missing from the topic pool. Entries that lack the reference attribute are always
		/// kept.
		/// </summary>
		public void CleanUp() {
			PoolManager poolManager = PoolManager.Instance;
			ScenePool scenePool = poolManager.GetPool<ScenePool>();
			ItemPool itemPool = poolManager.GetPool<ItemPool>();
			TopicPool topicPool = poolManager.GetPool<TopicPool>();
			CharacterPool characterPool = poolManager.GetPool<CharacterPool>();
			XmlNode scenes = root.SelectSingleNode( "scenes" );
			if( scenes != null ) {
				XmlNodeList scenenodes = scenes.SelectNodes( "scene" );
				foreach( XmlNode sceneNode in scenenodes ) {
					if( sceneNode.Attributes[ "idref" ] != null ) {
						string sceneAssetId = sceneNode.Attributes[ "idref" ].Value;
						if( scenePool.GetAssetById( sceneAssetId ) == null ) {
							scenes.RemoveChild( sceneNode );
						}
						else {
							XmlNodeList souldels = sceneNode.SelectNodes( "sceneobject" );
							foreach( XmlNode soulde in souldels ) {
								if( soulde.Attributes[ "itemref" ] != null ) {
									string assetid = soulde.Attributes[ "itemref" ].Value;
									if( itemPool.GetAssetById( assetid ) == null ) {
										sceneNode.RemoveChild( soulde );
									}
								}
							}
							XmlNodeList puppetdels = sceneNode.SelectNodes( "puppet" );
							foreach( XmlNode soulde in puppetdels ) {
								if( soulde.Attributes[ "characterref" ] != null ) {
									string assetid = soulde.Attributes[ "characterref" ].Value;
									if( characterPool.GetAssetById( assetid ) == null ) {
										sceneNode.RemoveChild( soulde );
									}
								}
							}
						}
					}
				}
			}
			{
				XmlNode itemnodes = root.SelectSingleNode( "items" );
				if( itemnodes != null ) {
					XmlNodeList itemnode = itemnodes.SelectNodes( "item" );
					foreach( XmlNode item in itemnode ) {
						if( item.Attributes[ "idref" ] != null ) {
							string itemAssetId = item.Attributes[ "idref" ].Value;
							if( itemPool.GetAssetById( itemAssetId ) == null && characterPool.GetAssetById( itemAssetId ) == null ) {
								itemnodes.RemoveChild( item );
							}
						}
					}
				}
			}
			{
				XmlNode logicnodes = root.SelectSingleNode( "logics" );
				if( logicnodes != null ) {
					XmlNodeList logicnode = logicnodes.SelectNodes( "logic" );
					foreach( XmlNode logic in logicnode ) {
						if( logic.Attributes[ "idref" ] != null ) {
							string logicAssetId = logic.Attributes[ "idref" ].Value;
							if( poolManager.GetAssetById( logicAssetId ) == null ) {
								logicnodes.RemoveChild( logic );
							}
						}
					}
				}
			}
			{
				XmlNode topicnodes = root.SelectSingleNode( "topics" );
				if( topicnodes != null ) {
					XmlNodeList topicnode = topicnodes.SelectNodes( "topic" );
					foreach( XmlNode topic in topicnode ) {
						if( topic.Attributes[ "idref" ] != null ) {
							string topicAssetId = topic.Attributes[ "idref" ].Value;
							if( topicPool.GetAssetById( topicAssetId ) == null ) {
								topicnodes.RemoveChild( topic );
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the live preferences element, created if missing, for callers to edit in place.
		/// </summary>
		public XmlNode GetPreferences() {
			XmlNode prefNode = root.SelectSingleNode( "preferences" );
			if( prefNode == null ) {
				prefNode = root.OwnerDocument.CreateElement( "preferences" );
				root.AppendChild( prefNode );
			}
			return prefNode;
		}
		/// <summary>
		/// Value read back from an onScreenText element: the asset id and its stored x and y.
		/// </summary>
		public struct PersistentOnScreenText {
			public string assetId;
			public float x, y;
		}
		internal void AddPersistentOnScreenText( string assetId, float x, float y ) {
			// There is one entry per assetId, so adding the same id again moves the existing entry
			// instead of duplicating it.
			XmlElement onsTextNode = root.SelectSingleNode( "onScreenText[@assetId='" + assetId + "']" ) as XmlElement;
			if( onsTextNode != null ) {
				onsTextNode.SetAttribute( "x", x.ToString() );
				onsTextNode.SetAttribute( "y", y.ToString() );
				return;
			}
			onsTextNode = root.OwnerDocument.CreateElement( "onScreenText" );
			onsTextNode.SetAttribute( "assetId", assetId );
			onsTextNode.SetAttribute( "x", x.ToString() );
			onsTextNode.SetAttribute( "y", y.ToString() );
			root.AppendChild( onsTextNode );
		}
		internal void RemovePersistentOnScreenText( string assetId ) {
			// Removing an id that has no entry does nothing.
			XmlElement onsTextNode = root.SelectSingleNode( "onScreenText[@assetId='" + assetId + "']" ) as XmlElement;
			if( onsTextNode != null ) {
				onsTextNode.ParentNode.RemoveChild( onsTextNode );
			}
		}
		public List<PersistentOnScreenText> GetPersistentOnScreenTexts() {
			List<PersistentOnScreenText> result = new List<PersistentOnScreenText>();
			// Parses x and y from attribute text. A missing attribute comes back as an empty
			// string, which makes float.Parse throw, as does any non-numeric value.
			foreach( XmlElement onsTextNode in root.SelectNodes( "onScreenText" ) ) {
				PersistentOnScreenText p = new PersistentOnScreenText();
				p.assetId = onsTextNode.GetAttribute( "assetId" );
				p.x = float.Parse( onsTextNode.GetAttribute( "x" ) );
				p.y = float.Parse( onsTextNode.GetAttribute( "y" ) );
				result.Add( p );
			}
			return result;
		}
	}
	#endregion GameState
}
