/*
 * Exposes game operations to scripts as methods tagged with ScriptFunction, each turning string
 * asset ids and parameter keys into calls on the shared GameContext, the asset pools and asset
 * logic. Most functions look up an asset by id through PoolManager, and many then ask that asset's
 * logic to resolve a parameter key into a second asset id before acting. When a lookup fails they
 * usually return silently or give a default such as false, 0 or "none". SetGameContext must run
 * before any function that touches _context, and SetStateProperties and RemoveStateProperties
 * frame the current state so its "character" property can scope interaction, mouse-over and
 * sequence settings. Deriving from MarshalByRefObject lets callers in another application domain
 * use the object through a proxy, and the virtual members let a subclass replace scene changes,
 * avatar queries and game over.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Scripting
{
    /// <summary>
    /// Declares no abstract members, so a subclass only overrides the virtual functions whose
    /// behaviour it needs to change.
    /// </summary>
    public abstract class AbstractExportedFunctions : MarshalByRefObject, IExportedFunctions
    {
        /// <summary>
        /// Gives access to the dialog, inventory, quest, sequence, party and game-state systems. It
        /// stays null until SetGameContext is called, so any function that dereferences it fails if
        /// called earlier.
        /// </summary>
        protected GameContext _context = null;
        /// <summary>
        /// Properties of the state whose script is currently running, or null outside such a state.
        /// They are read only through GetStateProperty, which turns the null case into a null
        /// result.
        /// </summary>
        protected StateProperties _currentStateProperties = null;

        /// <summary>
        /// Replaces the context reference outright. Every function reads the field at call time, so
        /// a new context takes effect from the next exported call.
        /// </summary>
        public void SetGameContext(GameContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Must be called before a state's script runs for the "character" property to reach the
        /// character-scoped functions below. Until RemoveStateProperties clears it, the last value
        /// set stays in effect.
        /// </summary>
        public void SetStateProperties(StateProperties properties)
        {
            _currentStateProperties = properties;
        }

        /// <summary>
        /// After this, GetCharacterStateProperty yields null, so interaction-list, mouse-over and
        /// interaction-mode changes are registered with a null character instead of a state's
        /// character.
        /// </summary>
        public void RemoveStateProperties()
        {
            _currentStateProperties = null;
        }

		/// <summary>
		/// Returns null rather than throwing when no state properties are set, so callers never
		/// need their own null check.
		/// </summary>
		private string GetStateProperty(string key)
		{
			if(_currentStateProperties != null)
				return _currentStateProperties.GetProperty(key);
			return null;
		}
		
		/// <summary>
		/// The value of the state's "character" property, or null. It is passed as the last
		/// argument to every function that scopes a setting to a character.
		/// </summary>
		private string GetCharacterStateProperty()
		{
			return GetStateProperty("character");
		}

        /// <summary>
        /// Every lookup goes through the PoolManager singleton rather than _context, so asset
        /// lookups themselves do not depend on SetGameContext having run.
        /// </summary>
        private Asset AssetById(string id)
        {
            return PoolManager.Instance.GetAssetById(id);
        }

        /// <summary>
        /// Passes a null asset through as null logic, so a lookup chain can be checked once at the
        /// end instead of after each step.
        /// </summary>
        private AssetLogic LogicByAsset(Asset a)
        {
            if (a == null) return null;
            return a.GetLogic();
        }

        /// <summary>
        /// The channel number is handed to the sequence player unchanged; PlaySequence and
        /// EnqueueSequence use channel -1.
        /// </summary>
        [ScriptFunction("AbortSequence", "Aborts the current sequence in a channel",
        new [] { "number of the channel"})]
        public void AbortSequence(int channel)
        {
            _context.SequencePlayer.AbortSequence(channel);
        }

        /// <summary>
        /// The as-cast turns ids of non-character assets into null, and those calls are then
        /// ignored without error. The party receives false as its second argument.
        /// </summary>
        [ScriptFunction("AddCharacterToParty", "Add a character to the party",
        new []{ "id of the asset to add"})]
        public void AddCharacterToParty(string assetId)
        {
            Character c = AssetById(assetId) as Character;
            if (c != null) _context.Party.AddCharacter(c, false);
        }

        /// <summary>
        /// Same filtering as AddCharacterToParty, but the character goes through the party's
        /// AddCharacterHidden path.
        /// </summary>
        [ScriptFunction("AddCharacterToPartyHidden", "Add a character to hidden the party",
        new []{ "id of the asset to add"})]
        public void AddCharacterToPartyHidden(string assetId)
        {
            Character c = AssetById(assetId) as Character;
            if (c != null) _context.Party.AddCharacterHidden(c);
        }
        
        /// <summary>
        /// The text parameter is resolved by the given asset's logic. The resulting id is then
        /// looked up only in the TextPool rather than through the general lookup, and if either
        /// step fails no choice is added. The name argument is the event string stored with the
        /// choice.
        /// </summary>
        [ScriptFunction("AddChoice", "Add a choice the choice system",
        new []{ "id of the asset that resolves parameters", "name of the event that should be sent", "paramname of a text asset that contains the choice-text"})]
        public void AddChoice(string assetId, string name, string textparamname)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if (l == null) return;
            string text = l.ResolveParameter(textparamname);
            TextAsset t = PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById(text);
            if (t == null) return;

            _context.DialogSystem.AddChoice(name, t);
        }
        
        /// <summary>
        /// The item to add is found by resolving itemparamname through the target item's own logic.
        /// If that id does not name an item, null is passed on to AddItemToInteractionList, while a
        /// non-item assetId does nothing.
        /// </summary>
        [ScriptFunction("AddItemToInteractionList", "Adds an item to the interactionlist of another item. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item.",
        new []{ "The id of the item, to which list the other item should be added", "key of the parameter, that specifies the item, that should be added" } )]
        public void AddItemToInteractionList(string assetId, string itemparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.Logic.AddItemToInteractionList(AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset, GetCharacterStateProperty());
        }
        
        [ScriptFunction("AddItemToInteractionListCrossreferenced", "Adds an item to the interactionlist of another item and vice versa. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item.",
        new []{ "The id of the item, to which list the other item should be added", "key of the parameter, that specifies the item, that should be added" } )]
        public void AddItemToInteractionListCrossreferenced(string assetId, string itemparamname)
        {
            // Both directions are registered only when both lookups succeed, so a failed second
            // lookup leaves neither list changed. Both entries use the same character scope.
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                ItemAsset a = AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset;
                if (a != null)
                {
                    item.Logic.AddItemToInteractionList(a, GetCharacterStateProperty());
                    a.Logic.AddItemToInteractionList(item, GetCharacterStateProperty());
                }
            }
        }
        
        /// <summary>
        /// Same resolution as AddItemToInteractionList, with the condition string stored on the
        /// entry before the character scope.
        /// </summary>
        [ScriptFunction("AddItemToInteractionListConditioned", "Adds an item to the interactionlist of another item with its condition. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item and the condition is met.",
        new []{ "The id of the item, to which list the other item should be added", "key of the parameter, that specifies the item, that should be added", "the condition string, mostly the name of a state" } )]
        public void AddItemToInteractionListConditioned(string assetId, string itemparamname, string condition)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.Logic.AddItemToInteractionList(AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset, condition, GetCharacterStateProperty());
        }
        
        /// <summary>
        /// The first condition belongs to the first item and the second to the other, and each list
        /// entry gets the condition of the item being added to it.
        /// </summary>
        [ScriptFunction("AddItemToInteractionListConditionedCrossreferenced", "Adds an item to the interactionlist of another item with its condition and vice versa. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item and the condition is met.",
        new []{ "The id of the item, to which list the other item should be added", "key of the parameter, that specifies the item, that should be added", "the condition string of the first item, mostly the name of a state",  "the condition string of the second item, mostly the name of a state" } )]
        public void AddItemToInteractionListConditionedCrossreferenced(string assetId, string itemparamname, string conditionA, string conditionB)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                ItemAsset a = AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset;
                if (a != null)
                {
                    // The item's list holds the other item with conditionB, and the other item's
                    // list holds the first item with conditionA. For example, conditionA "lit"
                    // makes the first item usable on the other only while the condition "lit"
                    // holds for it.
                    item.Logic.AddItemToInteractionList(a, conditionB, GetCharacterStateProperty());
                    a.Logic.AddItemToInteractionList(item, conditionA, GetCharacterStateProperty());
                }
            }
        }

        /// <summary>
        /// No type check is made here: an id that is not an ItemAsset is passed to the inventory as
        /// null.
        /// </summary>
        [ScriptFunction("AddItemToInventory", "Adds an item to the inventory",
        new []{ "id of the item"})]
        public void AddItemToInventory(string assetId)
        {
            _context.Inventory.AddItem(AssetById(assetId) as ItemAsset);
        }

        /// <summary>
        /// The character is resolved through the item's logic, not through a caller's logic. A
        /// character id that does not resolve reaches the inventory as null.
        /// </summary>
        [ScriptFunction("AddItemToInventoryOfCharacter", "Adds an item to the inventory of a specific character",
        new []{ "id of the item", "param name of the character" } )]
        public void AddItemToInventoryOfCharacter(string assetId, string characterparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                _context.Inventory.AddItemToCharacter(item, AssetById(item.Logic.ResolveParameter(characterparamname)) as Character);
        }

        /// <summary>
        /// Passing null type and attributes makes GetSimplehtmlText wrap the text id in a plain p
        /// element.
        /// </summary>
        [ScriptFunction("AddQuestSlotSimpleText", "Adds a text to a questslot",
        new []{ "id of the calling asset (the one that holds the quests)", "slot number", "name of the parameter that specifies the text"})]
        public void AddQuestSlotSimpleText(string assetId, int slot, string textparamname)
        {
            AddQuestSlotText(assetId, slot, textparamname, null, null);
        }

        /// <summary>
        /// The text asset is found through the calling asset's parameters. The slot is keyed by the
        /// calling asset's id and slot number, and nothing is added when the logic or the text
        /// lookup fails.
        /// </summary>
        [ScriptFunction("AddQuestSlotText", "Adds a text to a questslot",
        new []{ "id of the calling asset (the one that holds the quests)", "slot number", "name of the parameter that specifies the text" , "text type (p or h[x])", "attrebutes"})]
        public void AddQuestSlotText(string assetId, int slot, string textparamname, string type, string attributes)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
            {
                TextAsset text = AssetById( l.ResolveParameter(textparamname)) as TextAsset;
                // The stored value is the generated markup string, e.g. "<h2>textId</h2>" for type
                // "h2".
                if(text != null)
					_context.QuestSystem.AddQuestSlot(assetId, slot, GetSimplehtmlText(type, attributes, text));
            }
        }
        
        /// <summary>
        /// The logic lookup serves only as an existence check for the calling asset. imageId is
        /// placed into the src attribute verbatim, without resolving it as a parameter.
        /// </summary>
        [ScriptFunction("AddQuestSlotImage", "Adds an image to a questslot",
        new []{ "id of the calling asset (the one that holds the quests)", "page number", "slot number", "name of the image" })]
        public void AddQuestSlotImage(string assetId, int page, int slot, string imageId)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
				_context.QuestSystem.AddQuestSlot(assetId, slot, String.Format("<img src=\"{0}\" />", imageId));
        }

        /// <summary>
        /// Hint counterpart of AddQuestSlotSimpleText: null type and attributes produce a plain p
        /// element.
        /// </summary>
        [ScriptFunction("AddQuestSlotHintSimpleText", "Adds a hint text for a quest",
        new []{ "id of the calling asset (the one that holds the quests)", "slot number", "name of the parameter that specifies the text"})]
        public void AddQuestSlotHintSimpleText(string assetId, int slot, string textparamname)
        {
            AddQuestSlotHintText(assetId, slot, textparamname, null, null);
        }

        /// <summary>
        /// Same lookup chain as AddQuestSlotText, but the markup goes to AddQuestSlotHint for the
        /// same assetId and slot.
        /// </summary>
        [ScriptFunction("AddQuestSlotHintText", "Adds a hint text for a quest",
        new []{ "id of the calling asset (the one that holds the quests)", "slot number", "name of the parameter that specifies the text" , "text type (p or h[x])", "attrebutes"})]
        public void AddQuestSlotHintText(string assetId, int slot, string textparamname, string type, string attributes)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
            {
                TextAsset text = AssetById( l.ResolveParameter(textparamname)) as TextAsset;
                if(text != null)
					_context.QuestSystem.AddQuestSlotHint(assetId, slot, GetSimplehtmlText(type, attributes, text));
            }
        }
        
        /// <summary>
        /// Like AddQuestSlotImage, this requires the calling asset to have logic, then stores an
        /// img element whose src is the raw imageId.
        /// </summary>
        [ScriptFunction("AddQuestSlotHintImage", "Adds a hint image for a quest",
        new []{ "id of the calling asset (the one that holds the quests)", "slot number", "name of the image" })]
        public void AddQuestSlotHintImage(string assetId, int slot, string imageId)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
				_context.QuestSystem.AddQuestSlotHint(assetId, slot, String.Format("<img src=\"{0}\" />", imageId));
        }

        /// <summary>
        /// Delegates with null type and attributes, giving a plain p element for the note.
        /// </summary>
        [ScriptFunction("AddNoteSimpleText", "Adds a note text",
        new []{ "id of the calling asset (the one that holds the notes)", "page number", "note number", "name of the parameter that specifies the text" })]
        public void AddNoteSimpleText(string assetId, int page, int note, string textparamname)
        {
            AddNoteText(assetId, page, note, textparamname, null, null);
        }
        
        /// <summary>
        /// Notes are addressed by page and note number only; assetId is used solely to resolve the
        /// text parameter.
        /// </summary>
        [ScriptFunction("AddNoteText", "Adds a note text",
        new []{ "id of the calling asset (the one that holds the notes)", "page number", "note number", "name of the parameter that specifies the text", "text type (p or h[x])", "attrebutes"})]
        public void AddNoteText(string assetId, int page, int note, string textparamname, string type, string attributes)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
            {
                TextAsset text = AssetById( l.ResolveParameter(textparamname)) as TextAsset;
                if(text != null)
					_context.QuestSystem.AddNote(page , note, GetSimplehtmlText(type, attributes, text));
            }
        }
        
        /// <summary>
        /// Builds the markup stored in quest slots, hints and notes. The element content is the
        /// text asset's id, not its text. For example, type "h1", attributes "class=big id=t1" and
        /// text id "txt_a" give &lt;h1 class="big" id="t1"&gt;txt_a&lt;/h1&gt;.
        /// </summary>
        private static string GetSimplehtmlText(string type, string attributes, TextAsset text)
        {
            // Both null and empty type fall back to a p element.
            if(string.IsNullOrEmpty(type)) type = "p";
			
			string attrib = "";
			// If the attribute string contains any double quote it is dropped completely and the
			// element gets no attributes.
			if(!string.IsNullOrEmpty(attributes) && !attributes.Contains("\""))
			{
				// Splits on both space and equals, so "class=big id=t1" becomes class, big, id,
				// t1. Separators are not collapsed, so every space or equals sign between tokens
				// must be single, or empty tokens shift the pairing.
				string[] parts = attributes.Trim().Replace("\"", "").Split(new char[]{' ', '='});
				// Takes tokens two at a time as name and value. An odd trailing token has no
				// partner and is dropped, so "a=b c" yields only a="b".
				for(int i = 0; i + 1 < parts.Length; i += 2)
					attrib += String.Format(" {0}=\"{1}\"", parts[i], parts[i + 1]);
			}

            // Index 0 is used twice, so the closing tag always matches the opening tag name.
            return String.Format("<{0}{1}>{2}</{0}>", type, attrib, text.Id);
        }
        
        /// <summary>
        /// Unlike the other note functions this takes no asset id, so nothing is resolved or
        /// checked before the note is stored.
        /// </summary>
        [ScriptFunction("AddNoteImage", "Adds a note image",
        new []{ "page number", "note number", "name of the image" })]
        public void AddNoteImage(int page, int note, string imageId)
        {
			_context.QuestSystem.AddNote(page, note, String.Format("<img src=\"{0}\" />", imageId));
        }
        
        /// <summary>
        /// Returns false both when the id is unknown or has no logic and when the state is simply
        /// not active, so callers cannot tell these cases apart.
        /// </summary>
        [ScriptFunction("AssetInState", "returns true, if the asset has an active state of the specified name",
        new []{ "id of the asset", "name of the state"})]
        public bool AssetInState(string assetId, string statename)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if (l == null)
                return false;
            return l.InState(statename);
        }
        
        /// <summary>
        /// Compares by reference with the dialog system's active dialog character. A non-character
        /// id returns false before the comparison.
        /// </summary>
        [ScriptFunction("CharacterInDialog", "returns true, if a dialog with the character is active",
        new []{ "id of the character"})]
        public bool CharacterInDialog(string assetId)
        {
            Character c = AssetById(assetId) as Character;
            if (c == null)
                return false;
            return _context.DialogSystem.ActiveDialogCharater == c;
        }
    
        /// <summary>
        /// Removes every choice added through AddChoice; a later QueryChoice then presents only
        /// choices added after this call.
        /// </summary>
        [ScriptFunction("ClearChoices", "Clear the list of choices")]
        public void ClearChoices()
        {
            _context.DialogSystem.ClearChoices();
        }
        
        /// <summary>
        /// Non-item ids are ignored. The whole list is cleared regardless of character scope or
        /// conditions.
        /// </summary>
        [ScriptFunction("ClearInteractionList", "Clears the whole interactionlist of an item.",
        new []{ "Id of the item, whose interactionlist should be cleared." } )]
        public void ClearInteractionList(string assetId)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.Logic.ClearInteractionList();
        }

        /// <summary>
        /// The parameterless Clear acts on whatever the inventory treats as current.
        /// ClearInventoryOfCharacter passes an id instead.
        /// </summary>
        [ScriptFunction("ClearInventory", "Remove all items from the inventory of the current character")]
        public void ClearInventory()
        {
            _context.Inventory.Clear();
        }

        /// <summary>
        /// The id is passed straight through without looking up the asset, so any validation is
        /// left to the inventory.
        /// </summary>
        [ScriptFunction("ClearInventoryOfCharacter", "Remove all items from the inventory of a character",
        new []{ "Id of the character" })]
        public void ClearInventoryOfCharacter(string assetId)
        {
            _context.Inventory.Clear(assetId);
        }

        /// <summary>
        /// Resolves the sequence through the caller's parameters and returns silently at the first
        /// failed step: unknown caller, no logic, or a parameter that does not name an
        /// ActionSequence.
        /// </summary>
        [ScriptFunction("EnqueueBackgroundSequence", "Enqueues a Sequence in a background channel. IF you want to abort any running Sequence, use PlayBackgroundSeqeunce instead.",
        new []{ "Id of the caller", "key of the parameter of the sequence to enqueue", "number of the channel" })]
        public void EnqueueBackgroundSequence(string assetId, string sequenceparamkey, int channel)
        {
            Asset a = AssetById(assetId);
            if (a == null) return;
            AssetLogic l = LogicByAsset(a);
            if (l == null) return;
            ActionSequence s = AssetById(l.ResolveParameter(sequenceparamkey)) as ActionSequence;
            if (s == null) return;
            // The caller's logic is recorded on the sequence before queueing. The hand item,
            // target item and interaction event are left as they were, unlike
            // PlayBackgroundSequence.
            s.Caller = l;

            _context.SequencePlayer.EnqueueSequence(s, channel, true);
        }

        /// <summary>
        /// Channel -1 is passed, which is also what PlaySequence uses, so both share that channel.
        /// </summary>
        [ScriptFunction("EnqueueSequence", "Enqueues a Sequence. IF you want to abort any running Sequence, use PlaySeqeunce instead.",
        new []{ "Id of the caller", "key of the parameter of the sequence to enqueue" })]
        public void EnqueueSequence(string assetId, string sequenceparamkey)
        {
            EnqueueBackgroundSequence(assetId, sequenceparamkey, -1);
        }

        /// <summary>
        /// Calls ExitAll on the dialog system, not a single-dialog exit.
        /// </summary>
        [ScriptFunction("ExitDialog", "Exists the currently active dialog.")]
        public void ExitDialog()
        {
            _context.DialogSystem.ExitAll();
        }

        /// <summary>
        /// Counts topics of the given group through the character itself. A non-character id gives
        /// 0 rather than an error.
        /// </summary>
        [ScriptFunction("GetActiveGroupTopicCount", "Gets the number of Active Topics of the given Character in the given Group",
            new[] { "Asset ID of the Character", "Group Name" })]
        public int GetActiveGroupTopicCount(string characterId, string group)
        {
            Character c = AssetById(characterId) as Character;
            if (c != null) return c.GetTopicCount(group);

            return 0;
        }

        /// <summary>
        /// The chapter string is returned exactly as stored by SetCurrentChapter, with no
        /// interpretation.
        /// </summary>
        [ScriptFunction("GetCurrentChapter", "Retrieve the current chapter string.")]
        public string GetCurrentChapter()
        {
            return _context.GameState.GetCurrentChapter();
        }

        [ScriptFunction("GetCurrentCharacter", "Retrieve the id of the current player character")]
        public string GetCurrentCharacter()
        {
            return _context.GameState.GetCurrentCharacterId();
        }

        [ScriptFunction("GetCurrentScene", "Retrieve the id of the current scene")]
        public string GetCurrentScene()
        {
            return _context.GameState.GetCurrentSceneId();
        }

        /// <summary>
        /// Virtual so a subclass can supply the shot from its own scene handling instead of the
        /// game state.
        /// </summary>
        [ScriptFunction("GetCurrentShot", "Returns the current shot of the current scene.")]
        public virtual string GetCurrentShot()
        {
            return _context.GameState.GetCurrentShot();
        }

        /// <summary>
        /// Returns the literal "none" for ids that are not characters, the same marker
        /// RemoveFromScenes writes into locations.
        /// </summary>
        [ScriptFunction("GetCurrentSceneOfCharacter", "Returns the current scene of the given character.",
        new []{ "the character in question" })]
        public string GetCurrentSceneOfCharacter(string assetId)
        {
            Character c = AssetById( assetId) as Character;
            if(c != null)
                return c.CurrentState.CurrentScene;
            return "none";
        }

        /// <summary>
        /// The scene id is resolved through the character's own logic from sceneparam. A
        /// non-character id changes nothing.
        /// </summary>
        [ScriptFunction("SetCurrentSceneOfCharacter", "Returns the current scene of the given character.",
        new[] { "the character in question", "the location param name" })]
        public virtual void SetCurrentSceneOfCharacter(string assetId, string sceneparam)
        {
            Character c = AssetById(assetId) as Character;
            if (c != null)
                c.SetCurrentScene(c.Logic.ResolveParameter(sceneparam));
        }

        /// <summary>
        /// Converts a flag string into the int combination that SetInteractionFlags takes as its
        /// flags argument.
        /// </summary>
        [ScriptFunction("GetFlags", "Evaluates the string to a proper flag combination", new []{ "the string representing some flags"})]
        public int GetFlags(string s)
        {
            return InteractionFlagsFactory.FromString(s);
        }
        
        /// <summary>
        /// Returns "none" instead of null when no topic has been spoken, so scripts can compare
        /// against a string.
        /// </summary>
        [ScriptFunction("GetPreviousTopic", "Returns id of the the previously spoken topic. If none was spoken it returns 'none'")]
        public string GetPreviousTopic()
        {
            Topic t = _context.DialogSystem.PreviousTopic;
            return t == null ? "none" : t.Id;
        }
        
        /// <summary>
        /// Returns null when the asset or its logic is missing, and otherwise whatever the logic
        /// resolves for the key.
        /// </summary>
        [ScriptFunction("GetParam", "Evaluates the name of a param to a value",
        new []{ "The id of the asset that shoudl resolve the parameter", "The parameters key" })]
        public string GetParam(string assetId, string key)
        {
            Asset a = AssetById(assetId);
            AssetLogic l = LogicByAsset(a);
            return l != null ? l.ResolveParameter(key) : null;
        }
        
        /// <summary>
        /// There is no null check here, so the id must name an existing asset that has logic.
        /// </summary>
        [ScriptFunction("GetProperty", "Returns the property of the given Asset",
        new []{ "The id of the Asset", "the key of the returned property" })]
        public object GetProperty(string assetId, string key)
        {
            return AssetById(assetId).GetLogic().GetProperty(key);
        }
        
        /// <summary>
        /// The pool fills the passed list with assets matching every tag in the space-separated
        /// list. Only their ids are copied out, so an empty result is an empty list, never null.
        /// </summary>
        [ScriptFunction("GetTaggedAssets", "returns a table of assets the contain all provided tags",
        new []{ "a space separated list of tags" })]
        public List<string> GetTaggedAssets(string taglist)
        {
            var ids = new List<string>();
            var list = new List<Asset>();
            PoolManager.Instance.FindAssetsByTagList(taglist, list);
            foreach (Asset asset in list)
                ids.Add(asset.Id);

            return ids;
        }

        /// <summary>
        /// Uses the shot named "default". The as-cast means a non-scene id reaches GoToScene as
        /// null.
        /// </summary>
        [ScriptFunction("GoToScene", "Changes the current scene.",
        new []{ "Id of the target scene" })]
        public virtual void GoToScene(string assetId)
        {
            _context.GoToScene(AssetById(assetId) as Scene, "default");
        }
		
		/// <summary>
		/// Calls GoToScene with the "default" shot, exactly as GoToScene does; it is virtual so a
		/// subclass can give it separate behaviour.
		/// </summary>
		[ScriptFunction("SwitchToScene", "Changes the current scene without playing the enter sequence.",
        new []{ "Id of the target scene" })]
        public virtual void SwitchToScene(string assetId)
        {
            _context.GoToScene(AssetById(assetId) as Scene, "default");
        }

        /// <summary>
        /// Same as GoToScene but with the caller's shot name in place of "default".
        /// </summary>
        [ScriptFunction("GoToShot", "Changes the current scene and sets the current shot",
        new[] { "The Id of the target scene", "The name of the target Shot" })]
        public virtual void GoToShot(string assetId, string shotName)
        {
            _context.GoToScene(AssetById(assetId) as Scene, shotName);
        }

        /// <summary>
        /// Only the scene and shot are used here; the method is virtual so a subclass can handle
        /// position and rotation.
        /// </summary>
        [ScriptFunction("SpawnInScene", "Changes the scene and shot, also places the character at the given position and rotation",
        new[] { "The Id of the target scene", "The name of the target Shot", "The Avatar position", "The Avatar rotation"})]
        public virtual void SpawnInScene(string assetId, string shotName, string position, string rotation)
        {
            _context.GoToScene(AssetById(assetId) as Scene, shotName);
        }

        /// <summary>
        /// Reads a flag kept on the context, so its value is meaningful only while the scene change
        /// that set it is being handled.
        /// </summary>
        [ScriptFunction("IsMultiCharacterSceneChanged", "Can be used during an scene.Enter event to check if the scene change was triggerd by the change of the active character")]
        public virtual bool IsMultiCharacterSceneChanged()
        {
            return _context.IsMultiCharacterSceneChanged;
        }

        /// <summary>
        /// Channel -1 is the same channel EnqueueSequence uses, so a PlaySequence can abort a
        /// sequence queued by EnqueueSequence.
        /// </summary>
        [ScriptFunction("PlaySequence", "Start a Sequence and abort any running sequence. IF you don't want to abort, use EnqueueSeqeunce instead.",
        new []{ "Id of the caller", "key of the parameter of the sequence to play" })]
        public void PlaySequence(string assetId, string sequenceparamkey)
        {
            PlayBackgroundSequence(assetId, sequenceparamkey, -1);
        }

        /// <summary>
        /// Uses the same lookup chain and silent early returns as EnqueueBackgroundSequence.
        /// </summary>
        [ScriptFunction("PlayBackgroundSequence", "Start a Sequence and abort any running sequence. IF you don't want to abort, use EnqueueSeqeunce instead.",
        new []{ "Id of the caller", "key of the parameter of the sequence to play", "channel number" })]
        public void PlayBackgroundSequence(string assetId, string sequenceparamkey, int channel)
        {
            Asset a = AssetById(assetId);
            if (a == null) return;
            AssetLogic l = LogicByAsset(a);
            if (l == null) return;
            ActionSequence s = AssetById(l.ResolveParameter(sequenceparamkey)) as ActionSequence;
            if (s == null) return;
            // Before playing, the hand item and target item are cleared and the interaction event
            // is set to "none", so no interaction data from an earlier run is carried into this
            // one.
            s.Caller = l;
            s.HandItem = null;
            s.TargetItem = null;
            s.InteractionEvent = "none";

            _context.SequencePlayer.PlaySequence(s, channel, true);
        }

        /// <summary>
        /// The logic is passed on even when null, because there is no check here. The dialog system
        /// receives it as the target for the chosen answer's event.
        /// </summary>
        [ScriptFunction("QueryChoice", "Ask per multiple choice for a answer.",
        new []{ "id of the asset, that should receive the choice result" } )]
        public void QueryChoice(string assetId)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            _context.DialogSystem.QueryChoice(l);
        }
        
        /// <summary>
        /// Non-character ids are ignored, mirroring AddCharacterToParty.
        /// </summary>
        [ScriptFunction("RemoveCharacterFromParty", "Remove a character from the party",
        new []{ "id of the asset to remove"})]
        public void RemoveCharacterFromParty(string assetId)
        {
            Character c = AssetById(assetId) as Character;
            if (c != null) _context.Party.RemoveCharacter(c);
        }
        
        /// <summary>
        /// The item to remove is resolved through the target item's logic. Removal is scoped by the
        /// current state's character, so it matches only entries added under the same character.
        /// </summary>
        [ScriptFunction("RemoveItemFromInteractionList", "Removes an item from the interactionlist of another item. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item.",
        new []{ "The id of the item, from which list the other item should be removed", "key of the parameter, that specifies the item, that should be removed" } )]
        public void RemoveItemFromInteractionList(string assetId, string itemparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.Logic.RemoveItemFromInteractionList(AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset, GetCharacterStateProperty());
        }
        
        /// <summary>
        /// The condition must match the one given when the entry was added, and the character scope
        /// comes from the current state.
        /// </summary>
        [ScriptFunction("RemoveItemFromInteractionListConditioned", "Removes an item from the interactionlist of another item. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item.",
        new []{ "The id of the item, from which list the other item should be removed", "key of the parameter, that specifies the item, that should be removed", "The condition that was specified during the adding" } )]
        public void RemoveItemFromInteractionListConditioned(string assetId, string itemparamname, string condition)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.Logic.RemoveItemFromInteractionList(AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset, condition, GetCharacterStateProperty());
        }
        
        /// <summary>
        /// The first removal runs even when the resolved item is null, passing null on. Only the
        /// reverse removal requires the other item to exist.
        /// </summary>
        [ScriptFunction("RemoveItemFromInteractionListCrossreferenced", "Removes an item from the interactionlist of another item. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item.",
        new []{ "The id of the item, from which list the other item should be removed", "key of the parameter, that specifies the item, that should be removed" } )]
        public void RemoveItemFromInteractionListCrossreferenced(string assetId, string itemparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                ItemAsset a = AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset;
                item.Logic.RemoveItemFromInteractionList(a, GetCharacterStateProperty());
                if (a != null)
                    a.Logic.RemoveItemFromInteractionList(item, GetCharacterStateProperty());
            }
        }
        
        /// <summary>
        /// Conditions are applied crosswise, as in
        /// AddItemToInteractionListConditionedCrossreferenced: the item's list is searched with
        /// conditionB and the other's with conditionA.
        /// </summary>
        [ScriptFunction("RemoveItemFromInteractionListConditionedCrossreferenced", "Removes an item from the interactionlist of another item. " +
                                                "If an item is in the hand (hanging on the mousecursor), it only interacts with another item (sends 'used_by') " +
                                                "if it is in the interaction list of the other item.",
        new []{ "The id of the item, from which list the other item should be removed", "key of the parameter, that specifies the item, that should be removed", "The first condition that was specified during the adding", "The second condition that was specified during the adding" } )]
        public void RemoveItemFromInteractionListConditionedCrossreferenced(string assetId, string itemparamname, string conditionA, string conditionB)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                ItemAsset a = AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset;
                item.Logic.RemoveItemFromInteractionList(a, conditionB, GetCharacterStateProperty());
                if (a != null)
                    a.Logic.RemoveItemFromInteractionList(item, conditionA, GetCharacterStateProperty());
            }
        }

        /// <summary>
        /// Like AddItemToInventory, this makes no type check, so a non-item id reaches the
        /// inventory as null.
        /// </summary>
        [ScriptFunction("RemoveItemFromInventory", "Removes an item from inventory",
        new []{"id of the item"} )]
        public void RemoveItemFromInventory(string assetId)
        {
            _context.Inventory.RemoveItem(AssetById(assetId) as ItemAsset);
        }

        /// <summary>
        /// The character is resolved through the item's own logic. Nothing happens for a non-item
        /// id.
        /// </summary>
        [ScriptFunction("RemoveItemFromInventoryOfCharacter", "Removes an item from inventory",
        new []{"id of the item", "parametername of character"} )]
        public void RemoveItemFromInventoryOfCharacter(string assetId, string characterparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                _context.Inventory.RemoveItemFromCharacter(item, AssetById(item.Logic.ResolveParameter(characterparamname)) as Character);
        }

        /// <summary>
        /// Addresses the hint by page, slot and hint number; assetId is accepted but not passed to
        /// the quest system.
        /// </summary>
        [ScriptFunction("RemoveQuestSlotHint", "Removes a hint for a quest",
        new []{ "page number", "slot number", "hint number" })]
        public void RemoveQuestSlotHint(string assetId, int page, int slot, int hint)
        {
            _context.QuestSystem.RemoveQuestSlotHint(page, slot, hint);
        }
        
        /// <summary>
        /// Removes the slot by page and slot only; assetId is accepted but not passed on.
        /// </summary>
        [ScriptFunction("RemoveQuestSlot", "Removes a hint for a quest",
        new []{ "page number", "slot number" })]
        public void RemoveQuestSlot(string assetId, int page, int slot)
        {
            _context.QuestSystem.RemoveQuestSlot(page, slot);
        }
        
        [ScriptFunction("RemoveNote", "Removes a note",
        new []{ "page number", "note number" })]
        public void RemoveNote(int page, int note)
        {
            _context.QuestSystem.RemoveNote(page, note);
        }
        
        /// <summary>
        /// A delay of 0 is passed, which is the same route SendToAssetDelayed uses with its own
        /// delay.
        /// </summary>
        [ScriptFunction("SendToAsset", "Sends an eventstring to an asset",
        new []{ "Id of the asset", "string that specifies the event", "evendata-object (of any kind), mostly nil satisfies" })]
        public void SendToAsset(string assetId, string eventString, object data)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if (l == null) return;

            _context.SendToLogic(l, eventString, data, 0);
        }

        /// <summary>
        /// Same lookup and silent return as SendToAsset; delaytime is passed in seconds.
        /// </summary>
        [ScriptFunction("SendToAssetDelayed", "Sends an eventstring to an asset after a specific time, if the same event is already sent the time will be updated",
        new[] { "Id of the asset", "string that specifies the event", "evendata-object (of any kind), mostly nil satisfies", "time to wait in seconds" })]
        public void SendToAssetDelayed(string assetId, string eventString, object data, float delaytime)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if (l == null) return;

            _context.SendToLogic(l, eventString, data, delaytime);
        }

        /// <summary>
        /// Silently ignores ids without logic. Otherwise the reset is entirely up to the logic's
        /// ResetHistory.
        /// </summary>
        [ScriptFunction("ResetHistory", "Resets all history states of the given statechart",
        new[] { "Id of the asset" })]
        public void ResetHistory(string assetId)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if (l == null) return;

            l.ResetHistory();
        }

        /// <summary>
        /// The string is stored as is and read back unchanged by GetCurrentChapter.
        /// </summary>
        [ScriptFunction("SetCurrentChapter", "Sets the current chapter string.",
        new []{ "Proprietary chapter string" })]
        public void SetCurrentChapter(string chapter)
        {
            _context.GameState.SetCurrentChapter(chapter);
        }

        /// <summary>
        /// Switching goes through the context rather than the game state, and non-character ids are
        /// ignored.
        /// </summary>
        [ScriptFunction("SetCurrentCharacter", "Sets the current character controlled by the player.",
        new []{ "id of the character" })]
        public void SetCurrentCharacter(string assetId)
        {
            Character c = AssetById(assetId) as Character;
            if (c != null)
                _context.SetCurrentCharacter(c);
        }

        /// <summary>
        /// The name text is resolved through the character's own parameters. If the result is not a
        /// TextAsset, null is passed to SetCurrentName.
        /// </summary>
        [ScriptFunction("SetCurrentCharacterName", "Sets a Text as current name of the character. " +
                                                   "This text is used in SpeachActions like 'Noam (whsipers): Hello?'",
        new []{ "id of the asset", "name of the parameter that specifies the text" } )]
        public void SetCurrentCharacterName(string assetId, string textparamname)
        {
            Character item = AssetById(assetId) as Character;
            if(item != null)
                item.SetCurrentName(AssetById(item.Logic.ResolveParameter(textparamname)) as TextAsset);
        }

        /// <summary>
        /// Applies only to ItemAsset ids. The text comes from the item's own parameters and is
        /// scoped by the state's character.
        /// </summary>
        [ScriptFunction("SetCurrentMouseOverText", "Sets a Text as current mouseovertext. " +
                                                   "This text is shown whenever the mouse hovers over an asset",
        new []{ "id of the asset", "name of the parameter that specifies the text" } )]
        public void SetCurrentMouseOverText(string assetId, string textparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
				item.SetCurrentMouseOverText(AssetById(item.Logic.ResolveParameter(textparamname)) as TextAsset, GetCharacterStateProperty());
        }
        
        /// <summary>
        /// The hand item is resolved only when the target item exists. A failed resolution passes
        /// null as the hand item, so the mouse-over text is still set.
        /// </summary>
        [ScriptFunction("SetCurrentMouseOverTextConditioned", "Sets a Text as current mouseovertext. " +
                                                   "This text is shown whenever the mouse hovers over an asset with a handitem and a condition",
        new []{ "id of the asset", "name of the parameter that specifies the text", "name of the item that specifies the handItem, that must be in the hand while hovering", "optional condition: A state in which the handitem must be to show this mosueover" } )]
        public void SetCurrentMouseOverTextConditioned(string assetId, string textparamname, string itemparamname, string condition)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            ItemAsset other = item != null ? AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset : null;
            if(item != null)
                item.SetCurrentMouseOverText(AssetById(item.Logic.ResolveParameter(textparamname)) as TextAsset, other, condition, GetCharacterStateProperty());
        }
        
        /// <summary>
        /// Requires both items to resolve, unlike the non-crossreferenced variant. The same text,
        /// resolved from the first item's parameters, is set on both.
        /// </summary>
        [ScriptFunction("SetCurrentMouseOverTextConditionedCrossreferenced", "Sets a Text as current mouseovertext. " +
                                                   "This text is shown whenever the mouse hovers over an asset with a handitem and a condition and vice versa",
        new []{ "id of the asset", "name of the parameter that specifies the text", "name of the item that specifies the handItem, that must be in the hand while hovering", "optional condition: A state in which the first item must be to show this mosueover", "optional condition: A state in which the second item must be to show this mosueover" } )]
        public void SetCurrentMouseOverTextConditionedCrossreferenced(string assetId, string textparamname, string itemparamname, string conditionA, string conditionB)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            ItemAsset other = item != null ? AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset : null;
            if(item != null && other != null)
            {
                TextAsset t = AssetById(item.Logic.ResolveParameter(textparamname)) as TextAsset;
                // Crosswise conditions: the first item stores conditionB for the other as hand
                // item, and the other stores conditionA for the first.
                item.SetCurrentMouseOverText(t, other, conditionB, GetCharacterStateProperty());
                other.SetCurrentMouseOverText(t, item, conditionA, GetCharacterStateProperty());
            }
        }
        
        /// <summary>
        /// Same pairing as the conditioned crossreferenced variant but with no condition on either
        /// side.
        /// </summary>
        [ScriptFunction("SetCurrentMouseOverTextCrossreferenced", "Sets a Text as current mouseovertext. " +
                                                   "This text is shown whenever the mouse hovers over an asset with a handitem and a condition and vice versa",
        new []{ "id of the asset", "name of the parameter that specifies the text", "name of the item that specifies the handItem, that must be in the hand while hovering" } )]
        public void SetCurrentMouseOverTextCrossreferenced(string assetId, string textparamname, string itemparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            ItemAsset other = item != null ? AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset : null;
            if(item != null && other != null)
            {
                TextAsset t = AssetById(item.Logic.ResolveParameter(textparamname)) as TextAsset;
                // The cast gives the null a string type, which selects the overload whose
                // condition parameter is a string.
                item.SetCurrentMouseOverText(t, other, (string)null, GetCharacterStateProperty());
                other.SetCurrentMouseOverText(t, item, (string)null, GetCharacterStateProperty());
            }
        }
        
        /// <summary>
        /// Only the shot name reaches the context, so the change applies to the scene the context
        /// currently handles; sceneId is not forwarded.
        /// </summary>
        [ScriptFunction("SetCurrentShot", "Sets the current shot of the specified scene. If the name of the shot is invalid the default shot will be set",
        new[] { "The Id of the Scene", "The Name of the shot" })]
        public virtual void SetCurrentShot(string sceneId, string shotname)
        {
            _context.SetCurrentShot(shotname);
        }

        /// <summary>
        /// The two type checks are independent rather than else-if. An id that is neither an item
        /// nor a character leaves everything unchanged.
        /// </summary>
        [ScriptFunction("SetInteractionFlags", "Sets the current interaction flag. ",
        new []{ "id of the asset", "int with all flags set" })]
        public void SetInteractionFlags(string assetId, int flags)
        {
            Asset a = AssetById(assetId);
            ItemAsset item = a as ItemAsset;
            if(item != null)
                item.CurrentState.InteractionFlags = flags;

            Character character = a as Character;
            if(character != null)
                character.CurrentState.InteractionFlags = flags;
        }

        /// <summary>
        /// Like SetInteractionFlags, the item and character checks are independent. Both paths pass
        /// the state's character as scope.
        /// </summary>
        [ScriptFunction("SetInteractionMode", "Sets the current interaction mode. " +
                                                "That is the interaction that would pe performed if the item is leftlicked.",
        new []{ "id of the asset", "name of the interaction" } )]
        public void SetInteractionMode(string assetId, string mode)
        {
            Asset a = AssetById(assetId);
            ItemAsset item = a as ItemAsset;
            if(item != null)
                item.SetInteractionMode(mode, GetCharacterStateProperty());

            Character c = a as Character;
            if(c != null)
                c.SetInteractionMode(mode, GetCharacterStateProperty());
        }

        /// <summary>
        /// The sequence is resolved through the item's parameters and scoped by the state's
        /// character. A parameter that names no ActionSequence sets null for that interaction.
        /// </summary>
        [ScriptFunction("SetInteractionSequence", "Sets an interaction sequence for a specific interaction. " +
                                                "Whenever that interaction is performed, the sequence is played.",
        new []{ "Id of the asset for which the interaction sequence is specified and that resolves the parameter name", "name of the interaction", "name of the parameter of the secquence" } )]
        public void SetInteractionSequence(string assetId, string mode, string sequenceparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.SetInteractionSequence(mode, AssetById(item.Logic.ResolveParameter(sequenceparamname)) as ActionSequence, GetCharacterStateProperty());
        }

        /// <summary>
        /// The body is empty, so calls are accepted and have no effect in this class.
        /// </summary>
        [ScriptFunction("SetItemIconTag", "Sets the tag for inventory icons of an item. " +
                                          "if set to '', the default is used again. " +
                                          "Currently not implmented in kAPE but kAGE",
        new []{ "Id of the asset for which the tag should be added", "the tag to add" } )]
        public void SetItemIconTag(string assetId, string tag)
        {
        }

        /// <summary>
        /// The title stored is the text asset's id, not its text and not wrapped in markup as notes
        /// are. Nothing happens if the logic or the text lookup fails.
        /// </summary>
        [ScriptFunction("SetNoteTitle", "Sets a title for note",
        new []{ "id of the calling asset (the one that holds the notes)", "page number", "note number", "name of the parameter that specifies the text" })]
        public void SetNoteTitle(string assetId, int page, int note, string textparamname)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
            {
                TextAsset text = AssetById( l.ResolveParameter(textparamname)) as TextAsset;
                if(text != null)
					_context.QuestSystem.SetNoteTitle(page , note, text.Id);
            }
        }

        /// <summary>
        /// Like GetProperty, there is no null check, so the id must name an existing asset that has
        /// logic.
        /// </summary>
        [ScriptFunction("SetProperty", "Changes the value with the given key at the specified Asset",
        new[] { "The Asset", "Key of the Property", "Value of the property" })]
        public void SetProperty(string assetId, string key, object value)
        {
            AssetById(assetId).GetLogic().SetProperty(key, value);
        }
        
        /// <summary>
        /// The logic lookup is only an existence check. The page is stored under the calling
        /// asset's id.
        /// </summary>
        [ScriptFunction("SetQuestPage", "Sets the page of a quest",
        new []{ "id of the calling asset (the one that holds the quets)", "page number" })]
        public void SetQuestPage(string assetId, int page)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if(l != null)
                _context.QuestSystem.SetQuestPage(assetId, page);
        }

        /// <summary>
        /// Takes no asset id; the slot is addressed by page and slot number alone.
        /// </summary>
        [ScriptFunction("SetQuestSlotState", "Sets the state of a questslot",
        new []{ "page number", "slot number", "the state to be changed to"})]
        public void SetQuestSlotState(int page, int slot, string state)
        {
            _context.QuestSystem.SetQuestSlotState(page, slot, state);
        }

        /// <summary>
        /// Addressed by asset id and slot, matching how AddQuestSlotHint stores hints.
        /// </summary>
        [ScriptFunction("SetQuestSlotHintsActive", "Activates or deactivates hints of a questslot",
        new []{ "id of the calling asset (the one that holds the quets)", "slot number", "activate or deactivate hints" })]
        public void SetQuestSlotHintsActive(string assetId, int slot, bool active)
        {
            _context.QuestSystem.SetQuestSlotHintsActive(assetId, slot, active);
        }

        /// <summary>
        /// The resolved parameter value is passed as a string without looking it up as an asset.
        /// </summary>
        [ScriptFunction("SetTopicTitle", "Sets the title for the topic. ",
        new []{ "Id of the topic for which the title is specified and that resolves the parameter name", "name of the parameter of the title" } )]
        public void SetTopicTitle(string assetId, string titleparamname)
        {
            Topic t = AssetById(assetId) as Topic;
            if(t != null)
                t.SetCurrentTitle(t.Logic.ResolveParameter(titleparamname));
        }


        /// <summary>
        /// As with SetTopicTitle, the sequence is passed as the resolved string, not as a looked-up
        /// ActionSequence.
        /// </summary>
        [ScriptFunction("SetTopicSequence", "Sets an interaction sequence for the topic. ",
        new []{ "Id of the topic for which the sequence is specified and that resolves the parameter name", "name of the parameter of the secquence" } )]
        public void SetTopicSequence(string assetId, string sequenceparamname)
        {
            Topic t = AssetById(assetId) as Topic;
            if(t != null)
                t.SetCurrentSequence(t.Logic.ResolveParameter(sequenceparamname));
        }
        
        /// <summary>
        /// Both the item and the sequence are resolved through the target item's parameters and
        /// passed on as id strings.
        /// </summary>
        [ScriptFunction("SetUsedByInteractionSequence", "Sets an interaction sequence for the used_by interaction with a specific item. " +
                                                "Whenever an used_by-interaction is performed with that item, the sequence is played.",
        new []{ "Id of the asset for which the interaction sequence is specified and that resolves the parameter name", "name of the parameter of the item", "name of the parameter of the secquence" } )]
        public void SetUsedByInteractionSequence(string assetId, string itemparamname, string sequenceparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.SetUsedByInteractionSequence(item.Logic.ResolveParameter(itemparamname), item.Logic.ResolveParameter(sequenceparamname), GetCharacterStateProperty());
        }
        
        /// <summary>
        /// Both directions are set only when the other item exists. The sequence is resolved once
        /// through the first item's parameters, so both items play the same sequence.
        /// </summary>
        [ScriptFunction("SetUsedByInteractionSequenceCrossreferenced", "Sets an interaction sequence for the used_by interaction with a specific item and vice versa. " +
                                                "Whenever an used_by-interaction is performed with that item, the sequence is played.",
        new []{ "Id of the asset for which the interaction sequence is specified and that resolves the parameter name", "name of the parameter of the item", "name of the parameter of the secquence" } )]
        public void SetUsedByInteractionSequenceCrossreferenced(string assetId, string itemparamname, string sequenceparamname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                ItemAsset other = AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset;
                if(other != null)
                {
                	string seq = item.Logic.ResolveParameter(sequenceparamname);
                    item.SetUsedByInteractionSequence(other.Id, seq, GetCharacterStateProperty());
                    other.SetUsedByInteractionSequence(item.Id, seq, GetCharacterStateProperty());
                }
            }
        }
        
        /// <summary>
        /// Same as SetUsedByInteractionSequence with the condition state inserted before the
        /// character scope.
        /// </summary>
        [ScriptFunction("SetUsedByInteractionSequenceConditioned", "Sets an interaction sequence for the used_by interaction with a specific item under a condition (InState-Condition). " +
                                                "Whenever an used_by-interaction is performed with that item, the sequence is played, if the handitem is in that condition state",
        new []{ "Id of the asset for which the interaction sequence is specified and that resolves the parameter name", "name of the parameter of the item", "name of the parameter of the secquence", "name of the condition state"} )]
        public void SetUsedByInteractionSequenceConditioned(string assetId, string itemparamname, string sequenceparamname, string conditionstate)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.SetUsedByInteractionSequence(item.Logic.ResolveParameter(itemparamname), item.Logic.ResolveParameter(sequenceparamname), conditionstate, GetCharacterStateProperty());
        }
        
        /// <summary>
        /// Crosswise conditions again: the first item stores conditionB for the other, and the
        /// other stores conditionA for the first, with one shared sequence.
        /// </summary>
        [ScriptFunction("SetUsedByInteractionSequenceConditionedCrossreferenced", "Sets an interaction sequence for the used_by interaction with a specific item under a condition (InState-Condition) and vice versa. " +
                                                "Whenever an used_by-interaction is performed with that item, the sequence is played, if the handitem is in that condition state",
        new []{ "Id of the asset for which the interaction sequence is specified and that resolves the parameter name", "name of the parameter of the item", "name of the parameter of the secquence", "name of the condition state of the first asset", "name of the condition state of the second asset" } )]
        public void SetUsedByInteractionSequenceConditionedCrossreferenced(string assetId, string itemparamname, string sequenceparamname, string conditionA, string conditionB)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                ItemAsset other = AssetById(item.Logic.ResolveParameter(itemparamname)) as ItemAsset;
                if(other != null)
                {
                    string seq = item.Logic.ResolveParameter(sequenceparamname);
                    item.SetUsedByInteractionSequence(other.Id, seq, conditionB, GetCharacterStateProperty());
                    other.SetUsedByInteractionSequence(item.Id, seq, conditionA, GetCharacterStateProperty());
                }
            }
        }

        /// <summary>
        /// Only ItemAsset ids are handled here. The location's id, not the asset, is stored, and a
        /// parameter that names no Location leaves the current location unchanged.
        /// </summary>
        [ScriptFunction("SetLocation", "Assigns a new location asset to an item or character. " +
                                       "A location can link the item to positions in multiple scenes and shots.",
        new []{ "id of the asset to locate and to resolve the parameters", "key of a parameter that specifies the location" } )]
        public void SetLocation(string assetId, string locatioparamnname)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
            {
                Location loc = AssetById(item.Logic.ResolveParameter(locatioparamnname)) as Location;
                if(loc != null)
                    item.CurrentState.CurrentLocation = loc.Id;
            }
        }

        /// <summary>
        /// Writes the literal "none" that GetCurrentSceneOfCharacter also returns for unknown
        /// characters.
        /// </summary>
        [ScriptFunction("RemoveFromScenes", "Removes an item or character from the world by setting it's assigned location to 'none'.",
        new []{ "id of the item" } )]
        public void RemoveFromScenes(string assetId)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item == null) return;

            item.CurrentState.CurrentLocation = "none";
        }

        /// <summary>
        /// The character the sequence applies to is the state's "character" property, looked up as
        /// an asset. Outside a state, or if it is not a character, null is passed.
        /// </summary>
        [ScriptFunction("SetNoTopicSequence", "Sets a sequence for talking to a character that has no topics active",
        new []{"Id of the asset for which the sequence is specified and that resolves the parameter name", "Name of the parameter of the sequence or 'none'."} )]
        public void SetNoTopicSequence(string assetId, string sequenceparamname)
        {
            Character c = AssetById(assetId) as Character;
            if(c != null)
                c.SetNoTopicSequence(AssetById(c.Logic.ResolveParameter(sequenceparamname)) as ActionSequence, AssetById( GetCharacterStateProperty()) as Character);
        }
        
        /// <summary>
        /// The sequence is resolved through the character's own parameters. A value that names no
        /// ActionSequence sets null.
        /// </summary>
        [ScriptFunction("SetNotAllowedInteractionSequence", "Sets a sequence for interacting with an item or character with non fitting interaction flags",
        new []{"Id of the character that owns this sequence", "Name of the parameter of the sequence or 'none'."} )]
        public void SetNotAllowedInteractionSequence(string assetId, string sequenceparamname)
        {
            Character c = AssetById(assetId) as Character;
            if(c != null)
                c.SetNotAllowedInteractionSequence(AssetById(c.Logic.ResolveParameter(sequenceparamname)) as ActionSequence);
        }

        /// <summary>
        /// Same as SetNoTopicSequence, except the player character is resolved through the owning
        /// character's parameters instead of the state property.
        /// </summary>
        [ScriptFunction("SetNoTopicSequenceForCharacter", "Sets a sequence for talking to a character that has no topics active for a specific current PC",
        new[] { "Id of the asset for which the sequence is specified and that resolves the parameter name", "Name of the parameter of the sequence or 'none'.", "Name of the parameter of the Character, that has to be the current Player character" })]
        public void SetNoTopicSequenceForCharacter(string assetId, string sequenceparamname, string characterparamname)
        {
            Character c = AssetById(assetId) as Character;
            if(c != null)
                c.SetNoTopicSequence(AssetById(c.Logic.ResolveParameter(sequenceparamname)) as ActionSequence, AssetById( c.Logic.ResolveParameter(characterparamname)) as Character);
        }
        
        /// <summary>
        /// Writes the Active flag directly on the topic; non-topic ids are ignored.
        /// </summary>
        [ScriptFunction("SetTopicActive", "Set an topic active or inactive.",
        new []{ "id of the topic", "boolean that specifies, if the topic should be active"} )]
        public void SetTopicActive(string assetId, bool state)
        {
            Topic t = AssetById(assetId) as Topic;
            if(t != null)
                t.Active = state;
        }

        /// <summary>
        /// Changes the group of the dialog that is currently active; SetDefaultDialogGroup changes
        /// the stored default instead.
        /// </summary>
        [ScriptFunction("SetDialogGroup", "Sets the current group of the current dialog",
        new[] { "the name of the active group" })]
        public void SetDialogGroup(string group)
        {
            _context.DialogSystem.SetActiveGroup(group);
        }

        /// <summary>
        /// Only ItemAsset ids are handled here.
        /// </summary>
        [ScriptFunction("SetVisualState", "Sets the visual appearence of an asset.",
        new []{ "id of the asset", "name of the visual state"} )]
        public void SetVisualState(string assetId, string statename)
        {
            ItemAsset item = AssetById(assetId) as ItemAsset;
            if(item != null)
                item.SetVisualState(statename);
        }
        
        /// <summary>
        /// The character may be null for a non-character id, and it is passed on unchecked with a
        /// null group.
        /// </summary>
        [ScriptFunction("StartDialog", "Engage in a dialog with a character",
        new []{ "id of the character"} )]
        public void StartDialog(string assetId)
        {
            Character c = AssetById(assetId) as Character;
            _context.DialogSystem.StartDialog(c, null);
        }
        
        /// <summary>
        /// Same as StartDialog but with an explicit group.
        /// </summary>
        [ScriptFunction("StartDialogGroup", "Engage in a dialog with a character in a specified dialog group",
        new []{ "id of the character", "the targeted dialoggroup"} )]
        public void StartDialogGroup(string assetId, string group)
        {
            Character c = AssetById(assetId) as Character;
            _context.DialogSystem.StartDialog(c, group);
        }

        /// <summary>
        /// Relies on the character's CurrentState being a CharacterState, because the result of the
        /// as-cast is used without a check.
        /// </summary>
        [ScriptFunction("SetDefaultDialogGroup", "Sets the default Dialog-Group at the given character",
        new []{ "the assetid of the character", "the new default group" })]
        public void SetDefaultDialogGroup(string assetId, string group)
        {
            Character c = AssetById(assetId) as Character;
            if(c != null)
                (c.CurrentState as CharacterState).DefaultDialogGroup = group;
        }

        /// <summary>
        /// Returns silently when the starting asset has no logic. The minigame is resolved through
        /// that logic and may reach the minigame system as null.
        /// </summary>
        [ScriptFunction("StartMinigame", "Start a Minigame",
        new []{ "id of the starting asset", "name of the parameter of the minigame"} )]
        public void StartMinigame(string assetId, string minigameparamname)
        {
            AssetLogic l = LogicByAsset(AssetById(assetId));
            if (l == null) return;
            _context.MinigameSystem.StartMinigame(l, AssetById(l.ResolveParameter(minigameparamname)) as Minigame);
        }

        [ScriptFunction("StopMinigame", "Stop Minigame")]
        public void StopMinigame()
        {
            _context.MinigameSystem.Stop();
        }

        /// <summary>
        /// A non-item id sets the hand item to null, which has the same effect as RemoveHandItem.
        /// </summary>
        [ScriptFunction("UseItem", "Uses an item: puts the item into the hand and removes it from inventory",
        new []{ "id of the item tu use"} )]
        public void UseItem(string assetId)
        {
            _context.HandItem = AssetById(assetId) as ItemAsset;
        }

        [ScriptFunction("RemoveHandItem", "Removed HandItem from the mouse cursor")]
        public void RemoveHandItem()
        {
            _context.HandItem = null;
        }

        /// <summary>
        /// The body here is empty; it is virtual so a subclass can supply the actual ending.
        /// </summary>
        [ScriptFunction("GameOver", "Ends the game and returns to main menu")]
        public virtual void GameOver()
        {
            // do nothing
        }

        /// <summary>
        /// Virtual so a subclass can check flags somewhere other than the global system.
        /// </summary>
        [ScriptFunction("HasGlobalFlag", "Checks the global persistence for the given Flag. Returns true if it was added",
        new []{ "the flag in question" })]
        public virtual bool HasGlobalFlag(string flag)
        {
            return _context.GlobalSystem.HasFlag(flag);
        }

        [ScriptFunction("AddGlobalFlag", "Adds the given flag. If 'HasFlag' gets called on this flag, the call will return true",
        new []{ "the flag in question" })]
        public void AddGlobalFlag(string flag)
        {
            _context.GlobalSystem.AddFlag(flag);
        }

        [ScriptFunction("RemoveGlobalFlag", "Removes the given flag from the persistence, " +
                                            "If 'HasFlag' gets called on this flag, the call will return false",
        new []{ "the flag in question" })]
        public void RemoveGlobalFlag(string flag)
        {
            _context.GlobalSystem.RemoveFlag(flag);
        }

        [ScriptFunction("GrantAchievement", "Rewards the user with an achievement of the given id",
        new[] { "the id of the achievement" })]
        public void GrantAchievement(string id)
        {
            _context.AchievementSystem.GrantAchievement(id);
        }

        /// <summary>
        /// The id is passed straight through; counting and granting at the maximum are left to the
        /// achievement system.
        /// </summary>
        [ScriptFunction("IncrementAchievement", "Increments the given achievement. If the max counter is reached the achievement will be granted automatically",
        new[] { "the id of the achievement" })]
        public void IncrementAchievement(string id)
        {
            _context.AchievementSystem.IncrementAcievement(id);
        }

        [ScriptFunction("AddAchievementFlag", "Adds the given flag to the given achievement. If all flags of the achievement are set it will be granted automatically",
        new[] { "the if of the achievement", "the name of the flag" })]
        public void AddAchievementFlag(string id, string flag)
        {
            _context.AchievementSystem.AddAchievementFlag(id, flag);
        }

        /// <summary>
        /// Returns an empty string here; a subclass is expected to override it with a real
        /// position.
        /// </summary>
        [ScriptFunction("GetAvatarPosition", "Returns a string describing the position vector of the current player character")]
        public virtual string GetAvatarPosition()
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string here, like GetAvatarPosition.
        /// </summary>
        [ScriptFunction("GetAvatarRotation", "Returns a string containing the roration quaterinon if the current player character")]
        public virtual string GetAvatarRotation()
        {
            return "";
        }

        /// <summary>
        /// Toggles a single bit in the per-scene navigation mask of a character. For example, flags
        /// 5 (binary 101) with layer 1 enabled becomes 7, and then disabling layer 0 gives 6.
        /// </summary>
        [ScriptFunction("SetNavigationLayer", "Enables or disables a navigation layer for the given character in the given scene",
        new[] { "the ID of the characer", "the ID of the scene", "the index of the layer", "enable or disable (true / false)" })]
        public void SetNavigationLayer(string characterId, string sceneId, int layer, bool enable)
        {
            Character character = AssetById(characterId) as Character;
            if(character != null)
            {
                // Relies on the character's state being a CharacterState, as SetDefaultDialogGroup
                // does.
                CharacterState state = character.CurrentState as CharacterState;
                // Reads the current mask for this scene so that other layers keep their bits.
                // layer is a bit index, and C# uses only the low five bits of an int shift count,
                // so layer 32 acts like layer 0.
                int navFlags = state.GetNavigationFlags(sceneId);
                if(enable)
                    navFlags |= (1 << layer);
                else
                    navFlags &= ~(1 << layer);
                // The modified mask is written back under the same scene id it was read from.
                state.SetNavigationFlags(sceneId, navFlags);
            }
        }
    }
}
