/*
 * Base class for script logic. Each IExportedFunctions member forwards the call, with its
 * arguments unchanged, to an implementation object supplied through Init, and returns that
 * object's result. The class holds no other state, so all behavior comes from that object, and
 * Init must run before any member is used. Calling Init again redirects every later call to the
 * new object.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.Game.Core.Scripting
{
    [Serializable]
    public abstract class LogicBase : IExportedFunctions
    {
        /* delegates all calls to a an implementation object */
        IExportedFunctions impl;

        /// <summary>
        /// Stores the target without checks. If this call is skipped, or null is passed, every
        /// later forward throws NullReferenceException. The class is [Serializable] and impl is not
        /// marked [NonSerialized], so binary serialization also writes the target, which requires
        /// its runtime type to be serializable.
        /// </summary>
        public void Init(IExportedFunctions implemtation)
        {
            impl = implemtation;
        }

        #region IExportedFunctions Members

        /// <summary>
        /// The state properties object is handed to the target as the same reference.
        /// RemoveStateProperties takes no argument, so the target alone decides what gets cleared.
        /// </summary>
        public void SetStateProperties(GalsaNia.StateChart.Engine.StateProperties properties)
        {
            impl.SetStateProperties(properties);
        }

        public void RemoveStateProperties()
        {
            impl.RemoveStateProperties();
        }

        /// <summary>
        /// No range check on channel is done here; any int, including a negative one, reaches the
        /// target.
        /// </summary>
        public void AbortSequence(int channel)
        {
            impl.AbortSequence(channel);
        }

        /// <summary>
        /// AddCharacterToParty and AddCharacterToPartyHidden differ only in which target method
        /// they call; both pass the asset id unchanged.
        /// </summary>
        public void AddCharacterToParty(string assetId)
        {
            impl.AddCharacterToParty(assetId);
        }

        public void AddCharacterToPartyHidden(string assetId)
        {
            impl.AddCharacterToPartyHidden(assetId);
        }

        /// <summary>
        /// All three arguments are strings, so swapping name and textparamname still compiles.
        /// Callers must keep the order themselves, because this layer cannot catch a mix-up.
        /// </summary>
        public void AddChoice(string assetId, string name, string textparamname)
        {
            impl.AddChoice(assetId, name, textparamname);
        }

        /// <summary>
        /// The four interaction-list adders grow in parameters: the conditioned form adds one
        /// condition, and the conditioned crossreferenced form adds two.
        /// </summary>
        public void AddItemToInteractionList(string assetId, string itemparamname)
        {
            impl.AddItemToInteractionList(assetId, itemparamname);
        }

        public void AddItemToInteractionListCrossreferenced(string assetId, string itemparamname)
        {
            impl.AddItemToInteractionListCrossreferenced(assetId, itemparamname);
        }

        public void AddItemToInteractionListConditioned(string assetId, string itemparamname, string condition)
        {
            impl.AddItemToInteractionListConditioned(assetId, itemparamname, condition);
        }

        /// <summary>
        /// conditionA and conditionB are positional. This layer does not tell them apart, so they
        /// reach the target in exactly the order the caller gave.
        /// </summary>
        public void AddItemToInteractionListConditionedCrossreferenced(string assetId, string itemparamname, string conditionA, string conditionB)
        {
            impl.AddItemToInteractionListConditionedCrossreferenced(assetId, itemparamname, conditionA, conditionB);
        }

        public void AddItemToInventory(string assetId)
        {
            impl.AddItemToInventory(assetId);
        }

        public void AddItemToInventoryOfCharacter(string assetId, string characterparamname)
        {
            impl.AddItemToInventoryOfCharacter(assetId, characterparamname);
        }

        /// <summary>
        /// slot is an int forwarded with no bounds check in this layer, as are the page and slot
        /// numbers of the other quest and note members.
        /// </summary>
        public void AddQuestSlotSimpleText(string assetId, int slot, string textparamname)
        {
            impl.AddQuestSlotSimpleText(assetId, slot, textparamname);
        }

        public void AddQuestSlotText(string assetId, int slot, string textparamname, string type, string attributes)
        {
            impl.AddQuestSlotText(assetId, slot, textparamname, type, attributes);
        }

        /// <summary>
        /// This is the only quest-slot adder that takes a page as well as a slot; the hint-image
        /// form below takes a slot only.
        /// </summary>
        public void AddQuestSlotImage(string assetId, int page, int slot, string imageId)
        {
            impl.AddQuestSlotImage(assetId, page, slot, imageId);
        }

        public void AddQuestSlotHintSimpleText(string assetId, int slot, string textparamname)
        {
            impl.AddQuestSlotHintSimpleText(assetId, slot, textparamname);
        }

        public void AddQuestSlotHintText(string assetId, int slot, string textparamname, string type, string attributes)
        {
            impl.AddQuestSlotHintText(assetId, slot, textparamname, type, attributes);
        }

        public void AddQuestSlotHintImage(string assetId, int slot, string imageId)
        {
            impl.AddQuestSlotHintImage(assetId, slot, imageId);
        }

        /// <summary>
        /// Bool, int and string results are returned exactly as the target gives them, null strings
        /// included. Nothing is cached here, so each call asks the target again.
        /// </summary>
        public bool AssetInState(string assetId, string statename)
        {
            return impl.AssetInState(assetId, statename);
        }

        public bool CharacterInDialog(string assetId)
        {
            return impl.CharacterInDialog(assetId);
        }

        public void ClearChoices()
        {
            impl.ClearChoices();
        }

        public void ClearInteractionList(string assetId)
        {
            impl.ClearInteractionList(assetId);
        }

        /// <summary>
        /// ClearInventory names no character, while ClearInventoryOfCharacter names one by asset
        /// id; each reaches its own target method.
        /// </summary>
        public void ClearInventory()
        {
            impl.ClearInventory();
        }

        public void ClearInventoryOfCharacter(string assetId)
        {
            impl.ClearInventoryOfCharacter(assetId);
        }

        /// <summary>
        /// The background forms take a channel; EnqueueSequence and PlaySequence do not. All four
        /// pass the sequence key through as a string.
        /// </summary>
        public void EnqueueBackgroundSequence(string assetId, string sequenceparamkey, int channel)
        {
            impl.EnqueueBackgroundSequence(assetId, sequenceparamkey, channel);
        }

        public void EnqueueSequence(string assetId, string sequenceparamkey)
        {
            impl.EnqueueSequence(assetId, sequenceparamkey);
        }

        public void ExitDialog()
        {
            impl.ExitDialog();
        }

        public int GetActiveGroupTopicCount(string characterId, string group)
        {
            return impl.GetActiveGroupTopicCount(characterId, group);
        }

        public string GetCurrentChapter()
        {
            return impl.GetCurrentChapter();
        }

        public string GetCurrentCharacter()
        {
            return impl.GetCurrentCharacter();
        }

        public string GetCurrentScene()
        {
            return impl.GetCurrentScene();
        }

        public string GetCurrentShot()
        {
            return impl.GetCurrentShot();
        }

        public string GetCurrentSceneOfCharacter(string assetId)
        {
            return impl.GetCurrentSceneOfCharacter(assetId);
        }

        public int GetFlags(string s)
        {
            return impl.GetFlags(s);
        }

        public string GetPreviousTopic()
        {
            return impl.GetPreviousTopic();
        }

        /// <summary>
        /// GetParam returns a string. GetProperty returns object, so callers must cast the result
        /// themselves.
        /// </summary>
        public string GetParam(string assetId, string key)
        {
            return impl.GetParam(assetId, key);
        }

        public object GetProperty(string assetId, string key)
        {
            return impl.GetProperty(assetId, key);
        }

        /// <summary>
        /// The list reference from the target is returned without a copy in this layer. Any change
        /// a caller makes is made to the very object the target returned.
        /// </summary>
        public List<string> GetTaggedAssets(string taglist)
        {
            return impl.GetTaggedAssets(taglist);
        }

        /// <summary>
        /// GoToScene and SwitchToScene both take only an asset id and reach different target
        /// methods. This layer adds nothing that tells them apart.
        /// </summary>
        public void GoToScene(string assetId)
        {
            impl.GoToScene(assetId);
        }

        public void SwitchToScene(string assetId)
        {
            impl.SwitchToScene(assetId);
        }

        public void GoToShot(string assetId, string shotName)
        {
            impl.GoToShot(assetId, shotName);
        }

        /// <summary>
        /// position and rotation are strings passed through unparsed. Their format is whatever the
        /// target expects, as is the format of the strings returned by GetAvatarPosition and
        /// GetAvatarRotation.
        /// </summary>
        public void SpawnInScene(string assetId, string shotName, string position, string rotation)
        {
            impl.SpawnInScene(assetId, shotName, position, rotation);
        }

        public bool IsMultiCharacterSceneChanged()
        {
            return impl.IsMultiCharacterSceneChanged();
        }

        public void PlaySequence(string assetId, string sequenceparamkey)
        {
            impl.PlaySequence(assetId, sequenceparamkey);
        }

        public void PlayBackgroundSequence(string assetId, string sequenceparamkey, int channel)
        {
            impl.PlayBackgroundSequence(assetId, sequenceparamkey, channel);
        }

        public void QueryChoice(string assetId)
        {
            impl.QueryChoice(assetId);
        }

        public void RemoveCharacterFromParty(string assetId)
        {
            impl.RemoveCharacterFromParty(assetId);
        }

        public void RemoveItemFromInteractionList(string assetId, string itemparamname)
        {
            impl.RemoveItemFromInteractionList(assetId, itemparamname);
        }

        public void RemoveItemFromInteractionListConditioned(string assetId, string itemparamname, string condition)
        {
            impl.RemoveItemFromInteractionListConditioned(assetId, itemparamname, condition);
        }

        public void RemoveItemFromInteractionListCrossreferenced(string assetId, string itemparamname)
        {
            impl.RemoveItemFromInteractionListCrossreferenced(assetId, itemparamname);
        }

        public void RemoveItemFromInteractionListConditionedCrossreferenced(string assetId, string itemparamname, string conditionA, string conditionB)
        {
            impl.RemoveItemFromInteractionListConditionedCrossreferenced(assetId, itemparamname, conditionA, conditionB);
        }

        public void RemoveItemFromInventory(string assetId)
        {
            impl.RemoveItemFromInventory(assetId);
        }

        public void RemoveItemFromInventoryOfCharacter(string assetId, string characterparamname)
        {
            impl.RemoveItemFromInventoryOfCharacter(assetId, characterparamname);
        }

        /// <summary>
        /// data is an object that may be null and is forwarded untouched. In the delayed form, this
        /// method does not wait for delaytime; it returns as soon as the target method returns.
        /// </summary>
        public void SendToAsset(string assetId, string eventString, object data)
        {
            impl.SendToAsset(assetId, eventString, data);
        }

        public void SendToAssetDelayed(string assetId, string eventString, object data, float delaytime)
        {
            impl.SendToAssetDelayed(assetId, eventString, data, delaytime);
        }

        public void ResetHistory(string assetId)
        {
            impl.ResetHistory(assetId);
        }

        public void SetCurrentChapter(string chapter)
        {
            impl.SetCurrentChapter(chapter);
        }

        public void SetCurrentCharacter(string assetId)
        {
            impl.SetCurrentCharacter(assetId);
        }

        public void SetCurrentCharacterName(string assetId, string textparamname)
        {
            impl.SetCurrentCharacterName(assetId, textparamname);
        }

        public void SetCurrentMouseOverText(string assetId, string textparamname)
        {
            impl.SetCurrentMouseOverText(assetId, textparamname);
        }

        public void SetCurrentMouseOverTextConditioned(string assetId, string textparamname, string itemparamname, string condition)
        {
            impl.SetCurrentMouseOverTextConditioned(assetId, textparamname, itemparamname, condition);
        }

        public void SetCurrentMouseOverTextConditionedCrossreferenced(string assetId, string textparamname, string itemparamname, string conditionA, string conditionB)
        {
            impl.SetCurrentMouseOverTextConditionedCrossreferenced(assetId, textparamname, itemparamname, conditionA, conditionB);
        }

        public void SetCurrentMouseOverTextCrossreferenced(string assetId, string textparamname, string itemparamname)
        {
            impl.SetCurrentMouseOverTextCrossreferenced(assetId, textparamname, itemparamname);
        }

        /// <summary>
        /// Names its scene with sceneId instead of assetId, but both are plain strings forwarded as
        /// given.
        /// </summary>
        public void SetCurrentShot(string sceneId, string shotname)
        {
            impl.SetCurrentShot(sceneId, shotname);
        }

        /// <summary>
        /// flags is passed as a single int, so combined flags must already be ORed together. For
        /// example, InteractionFlags.IF_OFF is 0x00030000.
        /// </summary>
        public void SetInteractionFlags(string assetId, int flags)
        {
            impl.SetInteractionFlags(assetId, flags);
        }

        /// <summary>
        /// Modes travel here as strings, not InteractionMode values. InteractionModeFatory.ToString
        /// produces the lowercase spelling, such as "used_by", that its FromString accepts.
        /// </summary>
        public void SetInteractionMode(string assetId, string mode)
        {
            impl.SetInteractionMode(assetId, mode);
        }

        public void SetInteractionSequence(string assetId, string mode, string sequenceparamname)
        {
            impl.SetInteractionSequence(assetId, mode, sequenceparamname);
        }

        public void SetItemIconTag(string assetId, string tag)
        {
            impl.SetItemIconTag(assetId, tag);
        }

        /// <summary>
        /// value is an object; this layer does no type check, so a mismatch can show up only in the
        /// target.
        /// </summary>
        public void SetProperty(string assetId, string key, object value)
        {
            impl.SetProperty(assetId, key, value);
        }

        public void SetTopicTitle(string assetId, string titleparamname)
        {
            impl.SetTopicTitle(assetId, titleparamname);
        }

        public void SetTopicSequence(string assetId, string sequenceparamname)
        {
            impl.SetTopicSequence(assetId, sequenceparamname);
        }

        public void SetUsedByInteractionSequence(string assetId, string itemparamname, string sequenceparamname)
        {
            impl.SetUsedByInteractionSequence(assetId, itemparamname, sequenceparamname);
        }

        public void SetUsedByInteractionSequenceCrossreferenced(string assetId, string itemparamname, string sequenceparamname)
        {
            impl.SetUsedByInteractionSequenceCrossreferenced(assetId, itemparamname, sequenceparamname);
        }

        public void SetUsedByInteractionSequenceConditioned(string assetId, string itemparamname, string sequenceparamname, string conditionstate)
        {
            impl.SetUsedByInteractionSequenceConditioned(assetId, itemparamname, sequenceparamname, conditionstate);
        }

        public void SetUsedByInteractionSequenceConditionedCrossreferenced(string assetId, string itemparamname, string sequenceparamname, string conditionA, string conditionB)
        {
            impl.SetUsedByInteractionSequenceConditionedCrossreferenced(assetId, itemparamname, sequenceparamname, conditionA, conditionB);
        }

        public void SetLocation(string assetId, string locatioparamnname)
        {
            impl.SetLocation(assetId, locatioparamnname);
        }

        public void RemoveFromScenes(string assetId)
        {
            impl.RemoveFromScenes(assetId);
        }

        public void SetNoTopicSequence(string assetId, string sequenceparamname)
        {
            impl.SetNoTopicSequence(assetId, sequenceparamname);
        }

        public void SetNotAllowedInteractionSequence(string assetId, string sequenceparamname)
        {
            impl.SetNotAllowedInteractionSequence(assetId, sequenceparamname);
        }

        public void SetNoTopicSequenceForCharacter(string assetId, string sequenceparamname, string characterparamname)
        {
            impl.SetNoTopicSequenceForCharacter(assetId, sequenceparamname, characterparamname);
        }

        /// <summary>
        /// Takes a plain bool. Any link to the Active system property that TopicPool gives topics
        /// is left to the target, since nothing here touches it.
        /// </summary>
        public void SetTopicActive(string assetId, bool state)
        {
            impl.SetTopicActive(assetId, state);
        }

        public void SetDialogGroup(string group)
        {
            impl.SetDialogGroup(group);
        }

        public void SetVisualState(string assetId, string statename)
        {
            impl.SetVisualState(assetId, statename);
        }

        public void StartDialog(string assetId)
        {
            impl.StartDialog(assetId);
        }

        public void SetDefaultDialogGroup(string assetId, string group)
        {
            impl.SetDefaultDialogGroup(assetId, group);
        }

        public void StartMinigame(string assetId, string minigameparamname)
        {
            impl.StartMinigame(assetId, minigameparamname);
        }

        public void StopMinigame()
        {
            impl.StopMinigame();
        }

        public void UseItem(string assetId)
        {
            impl.UseItem(assetId);
        }

        public void RemoveHandItem()
        {
            impl.RemoveHandItem();
        }

        /// <summary>
        /// Takes no arguments and returns nothing, so any result can only appear as an effect
        /// inside the target.
        /// </summary>
        public void GameOver()
        {
            impl.GameOver();
        }

        /// <summary>
        /// Takes a page and slot but no asset id, unlike RemoveQuestSlot and the quest-slot adders.
        /// </summary>
        public void SetQuestSlotState(int page, int slot, string state)
        {
            impl.SetQuestSlotState(page, slot, state);
        }

        public void RemoveQuestSlotHint(string assetId, int questtId, int slot, int hint)
        {
            impl.RemoveQuestSlotHint(assetId, questtId, slot, hint);
        }

        public void RemoveQuestSlot(string assetId, int page, int slot)
        {
            impl.RemoveQuestSlot(assetId, page, slot);
        }

        public void SetNoteTitle(string assetId, int page, int note, string textparamname)
        {
            impl.SetNoteTitle(assetId, page, note, textparamname);
        }

        public void AddNoteSimpleText(string assetId, int page, int note, string textparamname)
        {
            impl.AddNoteSimpleText(assetId, page, note, textparamname);
        }

        public void AddNoteText(string assetId, int page, int note, string textparamname, string type, string attributes)
        {
            impl.AddNoteText(assetId, page, note, textparamname, type, attributes);
        }

        /// <summary>
        /// AddNoteImage and RemoveNote take no asset id, while the other note members take one as
        /// their first argument.
        /// </summary>
        public void AddNoteImage(int page, int note, string imageId)
        {
            impl.AddNoteImage(page, note, imageId);
        }

        public void RemoveNote(int page, int note)
        {
            impl.RemoveNote(page, note);
        }

        public void SetQuestSlotHintsActive(string assetId, int slot, bool active)
        {
            impl.SetQuestSlotHintsActive(assetId, slot, active);
        }

        public void SetQuestPage(string assetId, int page)
        {
            impl.SetQuestPage(assetId, page);
        }

        /// <summary>
        /// Global flags are named by strings, separate from the int interaction flags.
        /// HasGlobalFlag returns the target's bool unchanged.
        /// </summary>
        public bool HasGlobalFlag(string flag)
        {
            return impl.HasGlobalFlag(flag);
        }

        public void AddGlobalFlag(string flag)
        {
            impl.AddGlobalFlag(flag);
        }

        public void RemoveGlobalFlag(string flag)
        {
            impl.RemoveGlobalFlag(flag);
        }

        /// <summary>
        /// Achievement ids are forwarded as given. IncrementAchievement and AddAchievementFlag
        /// likewise keep no count or flag set in this layer.
        /// </summary>
        public void GrantAchievement(string id)
        {
            impl.GrantAchievement(id);
        }

        public void IncrementAchievement(string id)
        {
            impl.IncrementAchievement(id);
        }

        public void AddAchievementFlag(string id, string flag)
        {
            impl.AddAchievementFlag(id, flag);
        }

        public string GetAvatarPosition()
        {
            return impl.GetAvatarPosition();
        }

        public string GetAvatarRotation()
        {
            return impl.GetAvatarRotation();
        }

		/// <summary>
		/// layer and enable pass through unchecked, so an out-of-range layer number reaches the
		/// target as is.
		/// </summary>
		public void SetNavigationLayer(string characterId, string sceneId, int layer, bool enable)
		{
			impl.SetNavigationLayer(characterId, sceneId, layer, enable);
		}

        #endregion
    }
}
