using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Scripting
{
    /// <summary>
    /// Interface defining all functions that can be called using the "EXPORT" operator in a script expression.
    /// </summary>
    public interface IExportedFunctions
    {

        /// <summary>
        /// Counterpart of RemoveStateProperties: this one hands over a StateProperties object, and
        /// that one clears all keys of the current one.
        /// </summary>
        void SetStateProperties(StateProperties properties);
        /// <summary>
        /// Removes all keys from the current state properties dictionary.
        /// </summary>
        void RemoveStateProperties();

        /// <summary>
        /// The channel is the same int that PlayBackgroundSequence and EnqueueBackgroundSequence
        /// take and that ISequencePlayerLogger reports.
        /// </summary>
        void AbortSequence(int channel);

        /// <summary>
        /// Adds a character to the player party.
        /// </summary>
        /// <param name="assetId">id of the character asset in the data.xml</param>
        void AddCharacterToParty(string assetId);

        /// <summary>
        /// Adds a hidden character to the player party. This is different from addcharactertoparty in that the party will be hidden
        /// until the part (avatar) is shown.
        /// </summary>
        /// <param name="assetId">id of the character asset in the data.xml</param>
        void AddCharacterToPartyHidden(string assetId);

        /// <summary>
        /// textparamname is a parameter key and not the display text itself, by the convention
        /// SetCurrentCharacterName documents for its own textparamname. ClearChoices empties what
        /// is added here.
        /// </summary>
        void AddChoice(string assetId, string name, string textparamname);

        /// <summary>
        /// Adds an item asset to the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of a scene or character</param>
        /// <param name="itemparamname">Asset id (including the 'asset:' prefix) of the item</param>
        [StateChartDeprecatedAttribute("new", "The method '{oldname}' is deprecated, use method '{newname}' instead.")]
        void AddItemToInteractionList(string assetId, string itemparamname);

        /// <summary>
        /// Adds an item asset to the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of a scene or character</param>
        /// <param name="itemparamname">Asset id (including the 'asset:' prefix) of the item</param>
        void AddItemToInteractionListCrossreferenced(string assetId, string itemparamname);

        /// <summary>
        /// Adds an item asset to the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of a scene or character</param>
        /// <param name="itemparamname">Asset id (including the 'asset:' prefix) of the item</param>
        /// <param name="condition">Visual state id (e.g. used_by or open, active, etc.). If the item a visual state with id</param>
        void AddItemToInteractionListConditioned(string assetId, string itemparamname, string condition);

        /// <summary>
        /// Adds an item asset to the interaction list of another asset (e.g. character).
        /// If the item in the List is triggered whether the condition or conditionB will be in the VisualState.
        /// </summary>
        /// <param name="assetId">Asset id of a scene or character</param>
        /// <param name="itemparamname">Asset id (including the 'asset:' prefix) of the item</param>
        /// <param name="conditionA">Visual state id (e.g. used_by or open, active, etc.).</param>
        /// <param name="conditionB">Visual state id (e.g. used_by or open, active, etc.).</param>
        void AddItemToInteractionListConditionedCrossreferenced(string assetId, string itemparamname, string conditionA, string conditionB);

        /// <summary>
        /// Names only the item, so no character is chosen here; use AddItemToInventoryOfCharacter
        /// to target one.
        /// </summary>
        void AddItemToInventory(string assetId);
        /// <summary>
        /// The character is given as a parameter key (characterparamname) and not as an asset id.
        /// </summary>
        void AddItemToInventoryOfCharacter(string assetId, string characterparamname);

        /// <summary>
        /// The Simple variants take only the text key; the full variants add type and attributes
        /// strings, which are passed through as strings.
        /// </summary>
        void AddQuestSlotSimpleText(string assetId, int slot, string textparamname);
        void AddQuestSlotText(string assetId, int slot, string textparamname, string type, string attributes);
        /// <summary>
        /// Unlike the text variants, this one takes a page as well as a slot, and imageId is an id
        /// rather than a parameter key.
        /// </summary>
        void AddQuestSlotImage(string assetId, int page, int slot, string imageId);
        /// <summary>
        /// Hint counterparts of the slot methods above, with the same argument order.
        /// </summary>
        void AddQuestSlotHintSimpleText(string assetId, int slot, string textparamname);
        void AddQuestSlotHintText(string assetId, int slot, string textparamname, string type, string attributes);
        void AddQuestSlotHintImage(string assetId, int slot, string imageId);
        /// <summary>
        /// Notes are addressed by page and note index; AddNoteImage, like RemoveNote, takes no
        /// asset id.
        /// </summary>
        void AddNoteSimpleText(string assetId, int page, int note, string textparamname);
        void AddNoteText(string assetId, int page, int note, string textparamname, string type, string attributes);
        void AddNoteImage(int page, int note, string imageId);

        /// <summary>
        /// Returns true if the specified asset is in a state matching the specified name.
        /// I the state does not exist, it will still compare the names even if they do not exist.
        /// e.g. AssetInState("scene", "No_State_This_Name") will return true if the current
        /// state name is "no_state_this_name" or whatever other capitalization the state has.
        /// </summary>
        bool AssetInState(string assetId, string statename);

        /// <summary>
        /// Read side of StartDialog and ExitDialog for a given character.
        /// </summary>
        bool CharacterInDialog(string assetId);

        /// <summary>
        /// Counterpart of AddChoice; it takes no id and applies to all choices added so far.
        /// </summary>
        void ClearChoices();

        /// <summary>
        /// Removes all items from the interaction list of an asset.
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        void ClearInteractionList(string assetId);

        /// <summary>
        /// Removes all items from the player inventory, i.e. an empty inventory.
        /// </summary>
        void ClearInventory();
        /// <summary>
        /// Per-character form of ClearInventory, which takes no id.
        /// </summary>
        void ClearInventoryOfCharacter(string assetId);

        /// <summary>
        /// Enqueues a new state for a background state machine. In this version, all state machines
        /// use the same background queue. This functionality is in early stages, it is not complete now.
        /// </summary>
        /// <param name="assetId">asset to play a sequence on</param>
        /// <param name="sequenceparamkey">sequence to enqueue</param>
        [StateChartDeprecatedAttribute("new", "The method '{oldname}' is deprecated, use method '{newname}' instead.")]
        void EnqueueBackgroundSequence(string assetId, string sequenceparamkey, int channel);
        /// <summary>
        /// Unlike EnqueueBackgroundSequence, this takes no channel.
        /// </summary>
        void EnqueueSequence(string assetId, string sequenceparamkey);

        /// <summary>
        /// Takes no id, so it applies to the dialog that is currently running, unlike StartDialog,
        /// which names an asset.
        /// </summary>
        void ExitDialog();

        /// <summary>
        /// Returns the amount of topics that will make the ContinueTopicsGroup transition return to 'Talk' state (returns 0 if none)
        /// </summary>
        int GetActiveGroupTopicCount(string characterId, string group);
        /// <summary>
        /// Read side of SetCurrentChapter; the chapter is handled as a plain string in both.
        /// </summary>
        string GetCurrentChapter();

        /// <summary>
        /// Get the character that typed or clicked before this.
        /// </summary>
        /// <returns>id of the asset that was typed for before this.</returns>
        string GetCurrentCharacter();

        /// <summary>
        /// Returns the id of the scene for which a shot is displayed
        /// </summary>
        string GetCurrentScene();

        /// <summary>
        /// Returns the id of the shot that is currently displayed
        /// </summary>
        string GetCurrentShot();
        /// <summary>
        /// Unlike GetCurrentScene, which reports the displayed scene, this asks for the scene of a
        /// given character.
        /// </summary>
        string GetCurrentSceneOfCharacter(string assetId);

        /// <summary>
        /// Returns flags. Currently used flags: game.flags.dialog, game.flags.interactionsequence
        /// Note: For each key in data.xml, there is one byte available for flags, so an int is far too much.
        /// </summary>
        [StateChartDeprecatedAttribute("set", "The method '{oldname}' is deprecated for writing and will be removed in a future version.")]
        [StateChartExpression("set", "SetFlags('game.flags.dialog', value)")]
        int GetFlags(string s);

        /// <summary>
        /// Returns a topic id as a string, in the same form the topic methods below take.
        /// </summary>
        string GetPreviousTopic();

        /// <summary>
        /// Returns a parameter as a string; values stored with SetProperty are read back with
        /// GetProperty, which returns object.
        /// </summary>
        string GetParam(string assetId, string key);

        /// <summary>
        /// Returns the value for a property.
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. a character).</param>
        /// <param name="key">Key of property.</param>
        /// <returns>Value of the property</returns>
        object GetProperty(string assetId, string key);

        /// <summary>
        /// Returns all assets which are tagged with all tags in a comma separated list
        /// </summary>
        /// <param name="taglist">Comma-separated list of tags. Only assets which are tagged with all
        /// tags in this list are returned.</param>
        /// <returns>List of asset ids which are tagged with all tags in the specified comma-separated list.</returns>
        List<string> GetTaggedAssets(string taglist);

        /// <summary>
        /// Makes a scene the currently displayed scene.
        /// </summary>
        /// <param name="assetId">Id of the scene to display</param>
        void GoToScene(string assetId);

        /// <summary>
        /// Makes a scene the currently visible scene. Both scenes will remain on screen until a transition is completed.
        /// 
        /// Attention: Currently the transition is disabled.
        /// </summary>
        /// <param name="assetId">Id of the scene to display</param>
        void SwitchToScene(string assetId);

        /// <summary>
        /// Changes the visible shot of a scene.
        /// </summary>
        /// <param name="assetId">Scene id</param>
        /// <param name="shotName">Name of the shot to display</param>
        void GoToShot(string assetId, string shotName);

        /// <summary>
        /// C# callers get an obsolete warning, but every implementation still has to provide this
        /// member while it stays on the interface.
        /// </summary>
        [System.Obsolete("No longer area for any use, possibly deprecated in the future")]
        bool IsMultiCharacterSceneChanged();

        /// <summary>
        /// Spawn clone of an asset in a scene.
        /// </summary>
        /// <param name="assetId">Id of the asset to spawn.</param>
        /// <param name="shotName">Shot of the spawned clone.</param>
        /// <param name="position">Position of spawned clone on the shot.</param>
        /// <param name="rotation">Rotation of spawned clone on the shot.</param>
        void SpawnInScene(string assetId, string shotName, string position, string rotation);

        /// <summary>
        /// Same arguments as EnqueueSequence; PlayBackgroundSequence adds a channel.
        /// </summary>
        void PlaySequence(string assetId, string sequenceparamkey);

        /// <summary>
        /// The channel is the value AbortSequence takes to stop this sequence again.
        /// </summary>
        void PlayBackgroundSequence(string assetId, string sequenceparamkey, int channel);
        /// <summary>
        /// Works on the choices added with AddChoice for the given asset.
        /// </summary>
        void QueryChoice(string assetId);
        //
        // Summary:
        //     Removes a character from the player party.
        void RemoveCharacterFromParty(string assetId);

        /// <summary>
        /// Removes an item asset from the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        /// <param name="itemparamname">Itemx asset to remove.</param>
        [StateChartDeprecatedAttribute("new", "The method '{oldname}' is deprecated, use method '{newname}' instead.")]
        void RemoveItemFromInteractionList(string assetId, string itemparamname);

        /// <summary>
        /// Removes an item asset from the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        /// <param name="itemparamname">Itemx asset to remove.</param>
        void RemoveItemFromInteractionListCrossreferenced(string assetId, string itemparamname);


        /// <summary>
        /// Removes an item asset from the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        /// <param name="itemparamname">Itemx asset to remove.</param>
        /// <param name="condition">Visual state id (e.g. used_by or open, active, etc.). Only items with
        /// the expected state in the case of removing can be removed.</param>
        void RemoveItemFromInteractionListConditioned(string assetId, string itemparamname, string condition);

        /// <summary>
        /// Removes an item asset from the interaction list of another asset (e.g. character).
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        /// <param name="itemparamname">Itemx asset to remove.</param>
        /// <param name="conditionA">Visual state id (e.g. used_by or open, active, etc.). Only items with
        /// the expected state in the case of removing can be removed.</param>
        /// <param name="conditionB">Visual state id (e.g. used_by or open, active, etc.). Only items with
        /// the expected state in the case of removing can be removed.</param>
        void RemoveItemFromInteractionListConditionedCrossreferenced(string assetId, string itemparamname, string conditionA, string conditionB);


        /// <summary>
        /// Mirror of AddItemToInventory, with no character chosen.
        /// </summary>
        void RemoveItemFromInventory(string assetId);
        /// <summary>
        /// Mirror of AddItemToInventoryOfCharacter; the character is again a parameter key.
        /// </summary>
        void RemoveItemFromInventoryOfCharacter(string assetId, string characterparamname);

        /// <summary>
        /// Takes page, slot and hint index, while the hint Add methods take only a slot.
        /// </summary>
        void RemoveQuestSlotHint(string assetId, int page, int slot, int hint);
        /// <summary>
        /// Takes a page and a slot, like AddQuestSlotImage but unlike the text Add methods.
        /// </summary>
        void RemoveQuestSlot(string assetId, int page, int slot);

        /// <summary>
        /// Like AddNoteImage, this takes no asset id, only the page and note index.
        /// </summary>
        void RemoveNote(int page, int note);

        /// <summary>
        /// Sends a named event to an asset (synchronous)
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        /// <param name="eventString">Event name</param>
        /// <param name="data">additional data</param>
        void SendToAsset(string assetId, string eventString, object data);

        /// <summary>
        /// Sends a named event to an asset (asynchronous)
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. scene or character).</param>
        /// <param name="eventString">Event name</param>
        /// <param name="data">additional data</param>
        /// <param name="delaytime">delay</param>
        void SendToAssetDelayed(string assetId, string eventString, object data, float delaytime);

        /// <summary>
        /// Pairs with SetDialogGroup, whose doc states that history is reset when the group
        /// changes; this resets it for one asset directly.
        /// </summary>
        void ResetHistory(string assetId);

        /// <summary>
        /// Write side of GetCurrentChapter.
        /// </summary>
        void SetCurrentChapter(string chapter);

        /// <summary>
        /// Sets the current character involved in a conversation so that the right history and events are triggered.
        /// </summary>
        /// <param name="assetId">Id of the current character</param>
        void SetCurrentCharacter(string assetId);

        /// <summary>
        /// Sets the name in a char() statement.
        /// </summary>
        /// <param name="assetId">Asset id of the character asset</param>
        /// <param name="textparamname">Parameter key containing the name as a string.</param>
        void SetCurrentCharacterName(string assetId, string textparamname);

        /// <summary>
        /// The first parameter is the item name, which describes which item the target is.
        /// It is shown as tooltip.
        /// </summary>
        /// <param name="assetId">Asset id of the item</param>
        /// <param name="textparamname">Text parameter containing the description of the entity.</param>
        [StateChartDeprecatedAttribute("new", "The method '{oldname}' is deprecated, use method '{newname}' instead.")]
        void SetCurrentMouseOverText(string assetId, string textparamname);

        /// <summary>
        /// The first parameter is the item name, which describes which item the target is.
        /// It is shown as tooltip.
        /// </summary>
        /// <param name="assetId">Asset id of the item</param>
        /// <param name="textparamname">Text parameter containing the description of the entity.</param>
        /// <param name="itemparamname">(Asset Id of the Item) Text is only used if the item is in the CurrentMouseOverText</param>
        /// <param name="condition">Visual state id (e.g. used_by or open, active, etc.) .</param>
        void SetCurrentMouseOverTextConditioned(string assetId, string textparamname, string itemparamname, string condition);

        /// <summary>
        /// The first parameter is the item name, which describes which item the target is.
        /// It is shown as tooltip.
        /// </summary>
        /// <param name="assetId">Asset id of the item</param>
        /// <param name="textparamname">Text parameter containing the description of the entity.</param>
        /// <param name="itemparamname">(Asset Id of the Item) Text is only used if the item is in the CurrentMouseOverText</param>
        /// <param name="conditionA">Visual state id (e.g. used_by or open, active, etc.) . If the item is tirggered the condition or the conditionB must be in the VisualState</param>
        /// <param name="conditionB">Visual state id (e.g. used_by or open, active, etc.) . If the item is tirggered the condition or the conditionB must be in the VisualState</param>
        void SetCurrentMouseOverTextConditionedCrossreferenced(string assetId, string textparamname, string itemparamname, string conditionA, string conditionB);


        /// <summary>
        /// The first parameter is the item name, which describes which item the target is.
        /// It is shown as tooltip.
        /// </summary>
        /// <param name="assetId">Asset id of the item</param>
        /// <param name="textparamname">Text parameter containing the description of the entity.</param>
        /// <param name="itemparamname">(Asset Id of the Item) Text is only used if the item is in the CurrentMouseOverText</param>
        void SetCurrentMouseOverTextCrossreferenced(string assetId, string textparamname, string itemparamname);

        /// <summary>
        /// Changes the visible shot of a scene.
        /// </summary>
        /// <param name="sceneId">Scene id</param>
        /// <param name="shotname">Name of the shot to display</param>
        void SetCurrentShot(string sceneId, string shotname);

        /// <summary>
        /// Sets the interaction flags of an asset. The flags are saved in a bitfield in the game state.
        /// Only avatar (character) assets can have multiple flags, other assets can have none.
        /// </summary>
        /// <param name="assetId">Id of the character asset to set the interaction flags for.</param>
        /// <param name="flags">Bit field of the interaction flags.</param>
        void SetInteractionFlags(string assetId, int flags);
        /// <summary>
        /// The mode is passed as a free string, so a misspelled mode is not caught by the compiler.
        /// </summary>
        void SetInteractionMode(string assetId, string mode);
        /// <summary>
        /// Binds a sequence, given by parameter key, to the mode named by the string.
        /// </summary>
        void SetInteractionSequence(string assetId, string mode, string sequenceparamname);

        void SetItemIconTag(string assetId, string tag);

        /// <summary>
        /// textparamname is a parameter key, as in the other text setters.
        /// </summary>
        void SetNoteTitle(string assetId, int page, int note, string textparamname);


        /// <summary>
        /// Sets a property.
        /// </summary>
        /// <param name="assetId">Asset id of the asset (e.g. a character).</param>
        /// <param name="key">Key of the property to set.</param>
        /// <param name="value">Value of the property to set.</param>
        void SetProperty(string assetId, string key, object value );

        /// <summary>
        /// Makes a quest page the currently displayed quest page.
        /// </summary>
        /// <param name="page">Page of the quest to display</param>
        void SetQuestPage(string assetId, int page);
        /// <summary>
        /// Takes no asset id, unlike the other quest slot methods.
        /// </summary>
        void SetQuestSlotState(int page, int slot, string state);
        /// <summary>
        /// Switches the hints of one slot as a group, not one hint at a time.
        /// </summary>
        void SetQuestSlotHintsActive(string assetId, int slot, bool active);

        /// <summary>
        /// Sets the title for a topic.
        /// </summary>
        /// <param name="assetId">Asset id of the topic</param>
        /// <param name="titleparamname">key of the parameter that contains the title text.</param>
        void SetTopicTitle(string assetId, string titleparamname);

        /// <summary>
        /// Sets the sequence for a topic.
        /// </summary>
        /// <param name="assetId">Topic asset id.</param>
        /// <param name="sequenceparamname">key of the sequence parameter.</param>
        void SetTopicSequence(string assetId, string sequenceparamname);

        /// <summary>
        /// Sets the 'usedby' sequence for an item.
        /// The parameter is the item name, which describes which item this asset will be used with.
        /// </summary>
        /// <param name="assetId">Asset id of the item to set the usedby sequence for</param>
        /// <param name="itemparamname">text parameter containing the description of the entity.</param>
        /// <param name="sequenceparamname">Sequence which will be executed, if the asset is 'used'</param>
        [StateChartDeprecatedAttribute("new", "The method '{oldname}' is deprecated, use method '{newname}' instead.")]
        void SetUsedByInteractionSequence(string assetId, string itemparamname, string sequenceparamname);


        /// <summary>
        /// Sets the 'usedby' sequence for an item.
        /// The parameter is the item name, which describes which item this asset will be used with.
        /// "Crossreferenced" means the item parameter is part of the target item and not part of the used item.
        /// </summary>
        /// <param name="assetId">Asset id of the item to set the usedby sequence for</param>
        /// <param name="itemparamname">text parameter containing the description of the entity.</param>
        /// <param name="sequenceparamname">Sequence which will be executed, if the asset is 'used'</param>
        void SetUsedByInteractionSequenceCrossreferenced(string assetId, string itemparamname, string sequenceparamname);


        /// <summary>
        /// Sets the 'usedby' sequence for an item.
        /// The parameter is the item name, which describes which item this asset will be used with.
        /// </summary>
        /// <param name="assetId">Asset id of the item to set the usedby sequence for</param>
        /// <param name="itemparamname">text parameter containing the description of the entity.</param>
        /// <param name="sequenceparamname">Sequence which will be executed, if the asset is 'used'</param>
        /// <param name="conditionstate">Visual state of the item, which is necessary, to trigger the interaction</param>
        void SetUsedByInteractionSequenceConditioned(string assetId, string itemparamname, string sequenceparamname, string conditionstate);

        /// <summary>
        /// Sets the 'usedby' sequence for an item.
        /// The parameter is the item name, which describes which item this asset will be used with.
        /// </summary>
        /// <param name="assetId">Asset id of the item to set the usedby sequence for</param>
        /// <param name="itemparamname">text parameter containing the description of the entity.</param>
        /// <param name="sequenceparamname">Sequence which will be executed, if the asset is 'used'</param>
        /// <param name="conditionA">Visual state of the item, which is necessary, to trigger the interaction. If the used
        /// item is present, in the state conditionA or conditionB the interaction will be triggered.</param>
        /// <param name="conditionB">Visual state of the item, which is necessary, to trigger the interaction.  If the used
        /// item is present, in the state conditionA or conditionB the interaction will be triggered.</param>
        void SetUsedByInteractionSequenceConditionedCrossreferenced(string assetId, string itemparamname, string sequenceparamname, string conditionA, string conditionB);



        /// <summary>
        /// The location is a parameter key, as the paramname suffix of locatioparamnname marks.
        /// </summary>
        void SetLocation(string assetId, string locatioparamnname);

        /// <summary>
        /// Removes a character from all scenes, so that the character will not show up
        /// in any scene until it is spawned.
        /// </summary>
        /// <param name="assetId">Asset id of the character.</param>
        void RemoveFromScenes(string assetId);
        /// <summary>
        /// The sequence argument is a parameter key; the ForCharacter variant below adds a
        /// character parameter key.
        /// </summary>
        void SetNoTopicSequence(string assetId, string sequenceparamname);
        void SetNotAllowedInteractionSequence(string assetId, string sequenceparamname);
        void SetNoTopicSequenceForCharacter(string assetId, string sequenceparamname, string characterparamname);
        
        /// <summary>
        /// Activates or deactivates a topic asset.
        /// </summary>
        /// <param name="assetId">Asset id of the topic</param>
        /// <param name="state">active state (true = active, false = deactivated)</param>
        void SetTopicActive(string assetId, bool state);

        /// <summary>
        /// Sets the group of the dialog. A dialog group is a group of topics that belong together.
        /// If the history state will be active after a VisualState and the group is not the current
        /// group, all history will be reset.
        /// </summary>
        void SetDialogGroup(string group);

        /// <summary>
        /// AssetInState compares against these state names without regard to case, per its doc.
        /// </summary>
        void SetVisualState(string assetId, string statename);

        void StartDialog(string assetId);

        /// <summary>
        /// Per-asset default, while SetDialogGroup takes only a group and names no asset.
        /// </summary>
        void SetDefaultDialogGroup(string assetId, string group);

        /// <summary>
        /// The minigame is given by parameter key; StopMinigame takes no id, so it stops whichever
        /// one is running.
        /// </summary>
        void StartMinigame(string assetId, string minigameparamname);
        void StopMinigame();
        void UseItem(string assetId);

        /// <summary>
        /// Takes no id and acts on the current hand item.
        /// </summary>
        void RemoveHandItem();

        /// <summary>
        /// End the game in failure. Writes statistics and achievements (if they are configured in data.xml)
        /// and restarts the game.
        /// </summary>
        void GameOver();

        /// <summary>
        /// Returns true if the specified flag is included in the global flags list
        /// </summary>
        /// <param name="flag">flag to search for</param>
        bool HasGlobalFlag(string flag);

        /// <summary>
        /// Adds a flag to the local Flags list. The flag is not written to disk here (respecting that the game data might not be what the player actually wants to save).
        /// </summary>
        /// <param name="flag">flag to add</param>
        void AddGlobalFlag(string flag);

        /// <summary>
        /// Removes a flag from the local Flags list. The flag is not removed from disk here (respecting that the game data might not be what the player actually wants to save).
        /// </summary>
        /// <param name="flag">>flag to remove</param>
        void RemoveGlobalFlag(string flag);

        /// <summary>
        /// Grant an achievement to the player state (player.xml in the savegame directory)
        /// </summary>
        /// <param name="id">ID of the achievement</param>
        void GrantAchievement(string id);

        /// <summary>
        /// Increments an achievement and grants it to the player state (player.xml in the savegame directory) if reached the specific limit
        /// </summary>
        /// <param name="id">ID of the achievement</param>
        void IncrementAchievement(string id);

        /// <summary>
        /// Adds Flag to the Achievement (player.xml in the savegame directory), if Achievement is not complete
        /// </summary>
        /// <param name="id">ID of the achievement</param>
        /// <param name="flag">Flag to search for</param>
        void AddAchievementFlag(string id, string flag);


        /// <summary>
        /// Get current position of the avatar
        /// </summary>
        /// <returns>PositionString</returns>
        string GetAvatarPosition();


        /// <summary>
        /// Get current rotation of the avatar
        /// </summary>
        /// <returns>RotationString</returns>
        string GetAvatarRotation();

        /// <summary>
        /// Turns one navigation layer, given by int index, on or off for a single character in a
        /// single scene.
        /// </summary>
        void SetNavigationLayer(string characterId, string sceneId, int layer, bool enable);
    }

}
