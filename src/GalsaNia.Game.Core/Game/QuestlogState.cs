/*
 * Presents a questlog stored in an XML element as two paged views: note pages grouped into
 * categories, and quests made of slots and hints. Rebuild wraps the stored category and quest
 * elements in QuestlogNoteCategory and Quest objects. InitDefaultData can then add categories,
 * notes, quests, slots and hints from a default document, and the Add methods append any new XML
 * elements they need. Display pages are numbered without gaps over what is currently shown. For
 * that reason GetNotes, GetQuestSlots, GetNextHint and HasPage first refresh a map from display
 * page to stored page or quest key before reading it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class QuestlogState
    {
        /// <summary>
        /// Used as the Category of every entry that GetIndices returns.
        /// </summary>
        public const string CATEGORY_INDEX = "index";
        public const string CATEGORY_NOTES = "notes";
        public const string CATEGORY_SECRETS = "secrets";

        /// <summary>
        /// Because None is -1, Index, Notes and Secrets take the values 0, 1 and 2.
        /// </summary>
        public enum State { None = -1, Index, Notes, Secrets }

        /// <summary>
        /// Maps display note pages 0, 1, 2 and so on to stored page numbers. It covers only the
        /// visible pages of visible categories and is filled by UpdateNotesTransforms.
        /// </summary>
        private Dictionary<int, int> _categoriesPagesTransforms = new Dictionary<int, int>();
        /// <summary>
        /// Sets the number of category entries per index page; GetIndices always returns an array
        /// of this length.
        /// </summary>
        private const int INDEX_PAGE_ENTRIES = 9;

        /// <summary>
        /// One table-of-contents entry. In GetIndices, Page is the display note page on which the
        /// category begins.
        /// </summary>
        public class Index
        {
            public readonly string Category;
            public readonly string TextId;
            public readonly int Page;

            public Index(string category, string textId, int page)
            {
                this.Category = category;
                this.TextId = textId;
                this.Page = page;
            }
        }

        XmlElement _dataNode;
        List<QuestlogNoteCategory> _categories = new List<QuestlogNoteCategory>();

        /// <summary>
        /// Maps display quest pages to keys of _quests, covering only active quests in key order.
        /// </summary>
        Dictionary<int, int> _questsPagesTransforms = new Dictionary<int, int>();
        /// <summary>
        /// For stored quests the key is their load position; for quests added through AddQuest it
        /// is the page argument. Because the dictionary is sorted, display order follows the key.
        /// </summary>
        SortedDictionary<int, Quest> _quests = new SortedDictionary<int, Quest>();

        public QuestlogState(XmlElement node)
        {
            this._dataNode = node;
            this.Rebuild();
        }

        public void Rebuild()
        {
            // Clear has to run first because both loaders only append, and would otherwise
            // duplicate every category and quest.
            this.Clear();
            this.LoadNotes();
            this.LoadQuests();
        }

        private void Clear()
        {
            this._quests.Clear();
            this._categories.Clear();
        }

        /// <summary>
        /// Example: visible categories A with 2 visible pages and C with 3, plus a hidden category
        /// B, produce entries A at page 0 and C at page 2. Index page 0 holds entries 0 to 8 and
        /// page 1 holds entries 9 to 17; any slot past the last entry stays null.
        /// </summary>
        public Index[] GetIndices(int page)
        {
            this.UpdateNotesTransforms();

            List<Index> nodes = new List<Index>();

            int indexCounter = 0;
            foreach (QuestlogNoteCategory category in this._categories)
            {
                if (category.Visible)
                {
                    nodes.Add(new Index(QuestlogState.CATEGORY_NOTES, category.Id, indexCounter));
                    // The next category begins after all visible pages of this one, so the Page
                    // values accumulate.
                    indexCounter += category.GetVisiblePages().Count();
                }
            }

            Index[] result = new Index[INDEX_PAGE_ENTRIES];

            for (int i = INDEX_PAGE_ENTRIES * page; i < nodes.Count && i < INDEX_PAGE_ENTRIES * (page + 1); i++)
            {
                result[i - INDEX_PAGE_ENTRIES * page] = nodes[i];
            }

            return result;
        }

        private string GetNoteTitle(int page, int note)
        {
            return null;
        }

        #region notes

        private void LoadNotes()
        {
            // This XPath starts at the document root, so it collects category elements under any
            // questlog element in the document, not only children of _dataNode.
            foreach (XmlElement category in this._dataNode.SelectNodes("//questlog/category"))
            {
                this._categories.Add(new QuestlogNoteCategory(category));
            }
        }

        internal void SetNoteTitle(int page, int note, string textid)
        {
        }

        private bool ContainsCategory(string categoryId)
        {
            foreach (QuestlogNoteCategory category in this._categories)
            {
                if (category.Id == categoryId) 
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reuses a direct child category element whose id attribute matches, and otherwise appends
        /// a new element. Either way, a new wrapper is added to _categories, given the Id, and
        /// returned.
        /// </summary>
        internal QuestlogNoteCategory AddNoteCategory(string categoryId)
        {
            XmlElement xelement = null;
            foreach (XmlNode child in this._dataNode.ChildNodes)
            {
                XmlElement candidate = child as XmlElement;
                if (candidate != null && candidate.Name == "category"
                    && candidate.HasAttribute("id") && candidate.GetAttribute("id") == categoryId)
                {
                    xelement = candidate;
                    break;
                }
            }

            if (xelement == null)
            {
                xelement = this._dataNode.OwnerDocument.CreateElement("category");
                this._dataNode.AppendChild(xelement);
            }

            QuestlogNoteCategory result = new QuestlogNoteCategory(xelement);
            result.Id = categoryId;

            this._categories.Add(result);

            return result;
        }

        /// <summary>
        /// Reveals the first hidden note with this id across all categories. It returns false when
        /// no such note exists or every match is already visible, so callers can tell whether
        /// anything changed.
        /// </summary>
        internal bool ShowNote(string noteId)
        {
            foreach (QuestlogNoteCategory category in this._categories)
            {
                foreach (QuestlogNote note in category.Notes)
                {
                    if (note.Id == noteId && !note.Visible)
                    {
                        note.Show();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns HTML strings for one display page; an unknown page gives an empty array.
        /// Example: if display page 3 maps to stored page 7 and category X contains page 7, the
        /// result is X's heading (only when 7 is X's first page) followed by each visible note on
        /// that page.
        /// </summary>
        public string[] GetNotes(int page)
        {
            this.UpdateNotesTransforms();

            List<string> results = new List<string>();

            // ..   category is visible 
            //  .. category contains page

            foreach (QuestlogNoteCategory category in this._categories)
            {
                if(category.Visible
                    && this._categoriesPagesTransforms.ContainsKey(page)
                    && category.ContainsPage(this._categoriesPagesTransforms[page])) {
                    
                    if (category.IsFirstPage(this._categoriesPagesTransforms[page])) {
                        results.Add(string.Format("<h1 size=15>{0}</h1>", category.Id));
                    }

                    foreach (QuestlogNote qnote in category.GetNotes(this._categoriesPagesTransforms[page]))
                    {
                        if (qnote.Visible) {
                            results.Add(qnote.Data);
                        }
                    }
                }
             }
            
            return results.ToArray();
        }

        /// <summary>
        /// The map is rebuilt from scratch on every call, so notes or categories revealed since the
        /// last call shift later pages along. Keys run from 0 without gaps, so Add never meets a
        /// duplicate key.
        /// </summary>
        private void UpdateNotesTransforms()
        {
            /* 
             * if an note is added after the game state has been loaded
             * we need to rebuild the transformations
             */

            this._categoriesPagesTransforms.Clear();

            int index = 0;
            foreach (QuestlogNoteCategory category in this._categories)
            {
                if (category.Visible)
                {
                    foreach (int page in category.GetVisiblePages())
                    {
                        this._categoriesPagesTransforms.Add(index++, page);
                    }
                }
            }
        }

        #endregion

        #region quests

        private void LoadQuests()
        {
            // Only direct quest children of _dataNode are read here, unlike the notes loader. A
            // quest element without an id is skipped and takes no key, so the keys stay 0, 1, 2
            // and so on.
            XmlNodeList qnodes = this._dataNode.SelectNodes("quest");
            if (qnodes != null)
            {

                int index = 0;
                foreach (XmlElement qnode in qnodes)
                {
                    if (!qnode.HasAttribute("id")) continue;

                    Quest quest = new Quest(qnode);

                    this._quests.Add(index++, quest);
                }
            }
        }

        /// <summary>
        /// If a quest already sits at this page key, it is returned unchanged and questId and
        /// points are ignored. Otherwise a new element is appended and wrapped under that key.
        /// </summary>
        public Quest AddQuest(string questId, int page, string points)
        {
            if (!this._quests.ContainsKey(page))
            {
                XmlElement qnode = this._dataNode.OwnerDocument.CreateElement("quest");
                qnode.SetAttribute("id", questId);
                qnode.SetAttribute("points", points);
                this._dataNode.AppendChild(qnode);

                this._quests.Add(page, new Quest(qnode));
            }

            return this._quests[page];
        }

        internal QuestSlot AddQuestSlot(string assetId, string slotId, string simplehtml)
        {
            // Single throws InvalidOperationException when no quest, or more than one quest, has
            // this id, so the quest has to exist before slots are added to it.
            Quest quest = this._quests.Values.Single(qst => qst.Id == assetId);

            if (quest != null)
            {
                return quest.AddSlot(slotId, simplehtml);
            }

            return null;
        }

        public QuestSlot.Hint AddQuestSlotHint(string questId, string slotId, string hintId, string simplehtml)
        {
            // Uses the same Single lookup as AddQuestSlot, so exactly one quest must carry
            // questId.
            Quest quest = this._quests.Values.Single(qst => qst.Id == questId);

            if (quest != null)
            {
                return quest.AddSlotHint(slotId, hintId, simplehtml);
            }

            return null;
        }

        public void RemoveQuestSlotHint(int page, int slot, int hint)
        {
        }

        public void SetQuestSlotHintsActive(string assetId, int slot, bool active)
        {
            // Uses the same Single lookup; slot is passed to Quest as an index, not as a slot id.
            Quest quest = this._quests.Values.Single(qst => qst.Id == assetId);

            if (quest != null)
                quest.SetSlotHintsActive(slot, active);
        }

        public void RemoveQuestSlot(int page, int slot)
        {
        }

        public bool HasQuests()
        {
            return this._quests.Count > 0;
        }

        public IEnumerable<Quest> GetQuests()
        {
            return this._quests.Values;
        }

        /// <summary>
        /// Reveals the first hidden hint of the named slot in the quest shown on this display page.
        /// It returns true only when a hint was revealed, and it does not check whether the hint is
        /// enabled.
        /// </summary>
        public bool GetNextHint(int page, string slotId)
        {
            this.UpdateQuestTransforms();

            if (this._questsPagesTransforms.ContainsKey(page))
            {
                var quests = this._quests[this._questsPagesTransforms[page]];
                foreach (QuestSlot slot in quests.Slots)
                {
                    if (slot.Id == slotId) {
                        foreach (QuestSlot.Hint hint in slot.Hints) {
                            if (!hint.Visible) {
                                hint.Show();
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each slot the output order is: the slot HTML if the slot is visible, then each
        /// visible hint, then a notebook_hint marker paragraph carrying the slot id when HasHints
        /// is true. Returns null for an unknown page or an inactive quest.
        /// </summary>
        public string[] GetQuestSlots(int page)
        {
            this.UpdateQuestTransforms();

            if (this._questsPagesTransforms.ContainsKey(page)) {

                if (this._quests.ContainsKey(this._questsPagesTransforms[page])) 
                {
                    var quest = this._quests[this._questsPagesTransforms[page]];
                    
                    if (quest.Active) {
                        List<string> results = new List<string>();
                        foreach (QuestSlot slot in quest.Slots)
                        {
                            if (slot.Visible)
                            {
                                results.Add(slot.Data);
                            }

                            // Visible hints are listed even when their slot is hidden.
                            if(slot.Hints != null)
                            {
                                foreach(QuestSlot.Hint hint in slot.Hints) {
                                    if(hint.Visible) {
                                        results.Add(hint.Data);
                                    }
                                }
                            }

                            if (slot.HasHints()) {
                                results.Add(string.Format("<p id=\"{0}\">notebook_hint</p>", slot.Id));
                            }
                        }

                        return results.ToArray();
                    }
                }
            }

            return null;
        }

        private void UpdateQuestTransforms()
        {
            /* 
             * if an note is added after the game state has been loaded
             * we need to rebuild the transformations
             * Same case for quests
             */

            if (this._quests.Count != this._questsPagesTransforms.Count)
            {
                // The map is rebuilt only when the counts differ. Since only active quests are
                // mapped, any inactive quest keeps the counts unequal and forces a rebuild on
                // every call; once every quest is active, the map is reused until a quest is
                // added.
                this._questsPagesTransforms.Clear();
                int index = 0;
                foreach (var pair in this._quests)
                {
                    if (pair.Value.Active)
                    {
                        // Example: keys 0, 1 and 2 with only 0 and 2 active give display page 0
                        // mapped to key 0 and display page 1 mapped to key 2.
                        this._questsPagesTransforms.Add(index++, pair.Key);
                    }
                }
            }
        }

        #endregion

        public override string ToString()
        {
            return "QuestlogState";
        }

        /// <summary>
        /// Does nothing when xml is null. Here index numbers note pages across all categories in
        /// one run: a category with two pages uses 0 and 1, and the next category starts at 2,
        /// which keeps stored page numbers unique for GetNotes.
        /// </summary>
        internal void InitDefaultData(XmlDocument xml)
        {
            if (xml != null) {

                int index = 0;
                foreach (XmlElement ncategory in xml.SelectNodes("//notes/category")) {
                    QuestlogNoteCategory category = this.AddNoteCategory(ncategory.GetAttribute("src"));
                    foreach (XmlElement npage in ncategory.SelectNodes("page")) {

                        foreach (XmlElement note in npage.SelectNodes("note")) {
                            QuestlogNote qnote = category.AddNote(index, note.GetAttribute("id"), GetHtmlFromNodes(note));
                            // Only the value "true", in any letter case, shows the note. A missing
                            // attribute reads as an empty string and leaves the note hidden.
                            if (note.GetAttribute("visible").ToLower() == "true") {
                                qnote.Show();
                            }
                        }
                        index++;
                    }

                }

                // Quest keys restart at 0 and follow the document order of the quests. If a quest
                // already exists at a key, AddQuest returns that quest instead of creating one.
                index = 0;
                foreach (XmlElement qnode in xml.SelectNodes("//quests/quest")) {
                    var assetId = qnode.GetAttribute("id");
                    var quest = this.AddQuest(assetId, index, qnode.GetAttribute("points"));

                    foreach (XmlElement slotnode in qnode.SelectNodes("slot")) {
                        var slotId = slotnode.GetAttribute("id");

                        var slot = this.AddQuestSlot(assetId, slotId, GetHtmlFromNodes(slotnode));

                        if (slotnode.GetAttribute("visible").ToLower() == "true") {
                            slot.Show();
                        }

                        foreach(XmlElement @hint in slotnode.SelectNodes("hint")) {
                            // The hint HTML wraps the src attribute in a size-9 paragraph.
                            var howtohint = this.AddQuestSlotHint(assetId, slotId, @hint.GetAttribute("id"), string.Format("<p size=\"9\" >{0}</p>", @hint.GetAttribute("src")));

                            // A hint is enabled unless the attribute is "false" in any letter
                            // case, so a missing attribute enables it. This is the opposite
                            // default from the visible attribute.
                            if (@hint.GetAttribute("enabled").ToLower() != "false") {
                                howtohint.Enable();
                            }
                        }
                    }

                    if (qnode.GetAttribute("active").ToLower() == "true") {
                        quest.Activate();
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Builds HTML from text and image children in document order: text becomes a paragraph and
        /// image becomes an img tag, both taken from src. Other elements are ignored, src values
        /// are inserted without escaping, and a note with no such children yields an empty string.
        /// </summary>
        private static string GetHtmlFromNodes(XmlElement note) {
            string result = "";
            foreach (XmlElement node in note.ChildNodes.OfType<XmlElement>()) {
                if (node.LocalName == "text") {
                    result += string.Format("<p>{0}</p>", node.GetAttribute("src"));
                }
                else if (node.LocalName == "image") {
                    result += string.Format("<img src=\"{0}\" />", node.GetAttribute("src"));
                }
            }

            return result;
        }

        /// <summary>
        /// A linear search that returns the first quest with this id, or null; unlike Single, it
        /// does not throw on duplicates or on absence.
        /// </summary>
        private Quest GetQuest(string questId)
        {
            foreach (Quest quest in this._quests.Values) {
                if (quest.Id == questId) {
                    return quest;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when an inactive quest was activated by this call.
        /// </summary>
        internal bool ActivateQuest(string questId)
        {
            var quest = this.GetQuest(questId);

            if (quest != null && !quest.Active) {
                quest.Activate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the quest's points only on the call that solves it; an unknown or already solved
        /// quest gives 0, so the points cannot be awarded twice through this method.
        /// </summary>
        internal int SolveQuest(string questId)
        {
            var quest = this.GetQuest(questId);

            if (quest != null && !quest.Solved)
            {
                quest.Solve();
                return quest.Points;
            }

            return 0;
        }

        private QuestSlot GetQuestSlot(string questId, string slotId) {
            var quest = this.GetQuest(questId);

            if(quest != null) {
                foreach(var qslot in quest.Slots) {
                    if(qslot.Id == slotId) {
                        return qslot;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the slot was hidden and has now been shown.
        /// </summary>
        internal bool ShowQuestSlot(string questId, string slotId) {
            var qslot = this.GetQuestSlot(questId, slotId);

            if (qslot != null && qslot.Id == slotId && !qslot.Visible) {
                qslot.Show();
                return true;
            }

            return false;
        }

        private QuestSlot.Hint GetQuestSlotHint(string questId, string slotId, string hintId) {
            var qslot = this.GetQuestSlot(questId, slotId);

            if (qslot != null) {
                foreach (var hint in qslot.Hints) {
                    if (hint.Id == hintId) {
                        return hint;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This method, and the disable, show and solve methods below it, silently ignore an
        /// unknown quest, slot or hint.
        /// </summary>
        internal void EnableQuestSlotHint(string questId, string slotId, string hintId) {
            var hint = this.GetQuestSlotHint(questId, slotId, hintId);

            if (hint != null) {
                hint.Enable();
            }
        }

        internal void DisableQuestSlotHint(string questId, string slotId, string hintId) {
            var hint = this.GetQuestSlotHint(questId, slotId, hintId);

            if (hint != null) {
                hint.Disable();
            }
        }

        internal void ShowQuestSlotHint(string questId, string slotId, string hintId) {
            var hint = this.GetQuestSlotHint(questId, slotId, hintId);

            if (hint != null) {
                hint.Show();
            }
        }

        internal void SolveQuestSlot(string questId, string slotId) {
            var qslot = this.GetQuestSlot(questId, slotId);

            if (qslot != null) {
                qslot.Solve();
            }
        }

        /// <summary>
        /// Counts the visible pages of every category, including categories that are not visible
        /// themselves, unlike the note map.
        /// </summary>
        private int GetCategoryPageCount() {
            int result = 0;
            foreach (QuestlogNoteCategory category in this._categories)
            {
                foreach (int page in category.GetVisiblePages())
                {
                    result++;
                }
            }

            return result;            
        }

        internal bool HasPage(State state, int page)
        {
            switch (state) { 
                
                case State.Index:
                    // Example: with 20 category pages, page 1 gives 20 − 18 = 2 and passes, while
                    // page 2 gives 20 − 36 and fails; page 0 always passes.
                    return page >= 0 && (this.GetCategoryPageCount() - 2 * page * INDEX_PAGE_ENTRIES) >= 0;

                case State.Notes:
                    // Notes and Secrets refresh their maps first, so the answer reflects what is
                    // visible or active right now.
                    this.UpdateNotesTransforms();
                    return this._categoriesPagesTransforms.ContainsKey(page);

                case State.Secrets:
                    this.UpdateQuestTransforms();
                    return this._questsPagesTransforms.ContainsKey(page);
                default:
                    return false;
            }
        }
    }
}
