/*
 * event data naming which part of the quest system changed; only the content kind is stored, not
 * the sender argument.
 */
using System;

namespace GalsaNia.Game.Core.Events
{
    public class QuestSystemContentChangedEventArgs : EventArgs
    {
        #region constructor
        public QuestSystemContentChangedEventArgs(object sender, Content changedContent)
        {
            this.ChangedContent = changedContent;
        }
        #endregion constructor
        #region public enums

        public enum Content
        {
            /// <summary>
            /// None is -1 so that Index starts at 0 and the other members count up from there, from
            /// Note at 1 to QuestSlotHint at 5.
            /// </summary>
            None = -1,

            Index = 0,

            Note,

            QuestActivated,

            QuestSolved,

            QuestSlot,

            QuestSlotHint
        }
        #endregion public enums
        #region public properties

        public Content ChangedContent { get; private set; }

        #endregion public properties
    }
}
