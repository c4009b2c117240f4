/*
 * Fronts the quest log for game code. Most queries and changes are passed on to the QuestlogState
 * taken from the game state, and a separate field records whether the log is closed, on its index
 * or on a detail view. Start and Reset both fetch the current log state and close the log, while
 * Stop clears it. The members that pass calls on therefore need Start or Reset first, and throw
 * NullReferenceException after Stop. SolveQuest also raises the game-wide solved count before
 * passing the call on.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class QuestSystem : GameComponent
    {
        /// <summary>
        /// Tracks which view of the log is showing. Start and Reset set it to Closed; otherwise it
        /// keeps whatever callers last assigned.
        /// </summary>
        private QuestlogOpenState questlogOpenState;
        /// <summary>
        /// Target of every forwarded call. It is null from construction until Start or Reset, and
        /// again after Stop.
        /// </summary>
        private QuestlogState currentState;

        public QuestSystem(GameContext context)
            : base(context)
        {
            currentState = null;
        }

        public QuestlogOpenState QuestLogOpenState
        {
            get { return questlogOpenState; }
            set { questlogOpenState = value; }
        }

        public IEnumerable<Quest> Quests
        {
            get
            {
                return currentState.GetQuests();
            }
        }

        public void Start(GameContext gameContext)
        {
            // Fetched fresh on each call rather than cached at construction, so the log always
            // matches the game state current at that moment.
            currentState = gameContext.GameState.GetQuestLogState();
            QuestLogOpenState = QuestlogOpenState.Closed;
        }

       public  void Reset(GameContext gameContext)
        {
            // Takes the same steps as Start, so calling it after the game state is replaced points
            // the log at the new state and closes the view.
            currentState = gameContext.GameState.GetQuestLogState();
            QuestLogOpenState = QuestlogOpenState.Closed;
        }

       public void Stop()
       {
           // Nothing else is released here, and the open state keeps its last value until the next
           // Start or Reset.
           currentState = null;
       }

       public bool HasQuests()
       {
           return currentState.HasQuests();
       }

        public void AddQuestSlot(string assetId, int slot, string simplehtml)
        {
        }

        public void SetQuestSlotState(int page, int slot, string state)
        {
        }

        public void AddQuestSlotHint(string assetId, int slot, string simplehtml)
        {
        }

        public void RemoveQuestSlotHint(int page, int slot, int hint)
        {
            currentState.RemoveQuestSlotHint(page, slot, hint);
        }

        public void RemoveQuestSlot(int page, int slot)
        {
            currentState.RemoveQuestSlot(page,slot);
        }

        public void SetQuestSlotHintsActive(string assetId, int slot, bool active)
        {
            currentState.SetQuestSlotHintsActive(assetId, slot, active);
        }

        public bool GetNextHint(int page, string slotId)
        {
           return currentState.GetNextHint(page, slotId);
        }

        public void AddNote(int page, int note, string simplehtml)
        {
        }

        public void RemoveNote(int page, int note)
        {
        }

        public string[] GetNotes(int page)
        {
            return currentState.GetNotes(page);
        }

        public string[] GetQuestSlots(int page)
        {
            return currentState.GetQuestSlots(page);
        }

        public QuestlogState.Index[] GetIndices(int page)
        {
            return currentState.GetIndices(page);
        }
        
        public void SetNoteTitle(int page, int note, string textid)
        {
            currentState.SetNoteTitle(page,note,textid);
        }
        
        public void SetQuestPage(string assetId, int page)
        {
        }

        public void InitDefaultData(XmlDocument xml)
        {
            currentState.InitDefaultData(xml);
        }

        public bool ShowNote(string noteId)
        {
            return currentState.ShowNote(noteId);
        }

        public bool ActivateQuest(string questId)
        {
            return currentState.ActivateQuest(questId);
        }

        public int SolveQuest(string questId)
        {
            // The shared counter goes up on every call before the log state is touched, whatever
            // SolveQuest then returns.
            Context.GameState.IncrementSolvedQuestsCount();
            return currentState.SolveQuest(questId);
        }

        public bool ShowQuestSlot(string questId, string slotId)
        {
            return currentState.ShowQuestSlot(questId, slotId);
        }

        public void EnableQuestSlotHint(string questId, string slotId, string hintId)
        {
            currentState.EnableQuestSlotHint(questId,slotId,hintId);
        }

        public void DisableQuestSlotHint(string questId, string slotId, string hintId)
        {
            currentState.DisableQuestSlotHint(questId, slotId, hintId);
        }

        public void ShowQuestSlotHint(string questId, string slotId, string hintId)
        {
            currentState.ShowQuestSlotHint(questId, slotId, hintId);
        }

        public void SolveQuestSlot(string questId, string slotId)
        {
            currentState.SolveQuestSlot(questId,slotId);
        }

        public bool HasPage(QuestlogState.State state, int page)
        {
            return currentState.HasPage(state,page);
        }

        /// <summary>
        /// In this code only Closed is assigned; Index and Detail come from callers through
        /// QuestLogOpenState.
        /// </summary>
        public enum QuestlogOpenState
        {
            Closed, Index, Detail
        }
    }
}
