/*
 * Wraps a quest log category element and mirrors its page/note XML tree in memory. The constructor
 * groups existing note elements by page id into a dictionary sorted by page number. AddNote
 * updates both the XML and that dictionary, so the two stay in step while notes are added only
 * through it. Visibility is derived from the notes: a page, or the whole category, counts as
 * visible when any of its notes is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    class QuestlogNoteCategory
    {
        XmlElement _element;
        SortedDictionary<int, List<QuestlogNote>> _notes = new SortedDictionary<int, List<QuestlogNote>>();

        public QuestlogNoteCategory(XmlElement element)
        {
            _element = element;

            foreach (XmlNode page in _element.SelectNodes("page"))
            {
                // A page whose id isn't an integer is skipped together with all its notes, and a
                // page with no notes never gets a dictionary entry.
                int pageNr = -1;
                XmlElement pageElement = page as XmlElement;
                if (Int32.TryParse(pageElement.GetAttribute("id"), out pageNr))
                {
                    foreach (XmlNode noteNode in page.SelectNodes("note"))
                    {
                        if (!_notes.ContainsKey(pageNr))
                            _notes.Add(pageNr, new List<QuestlogNote>());

                        _notes[pageNr].Add(new QuestlogNote(noteNode as XmlElement));
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the id attribute on the element itself, with no cached copy.
        /// </summary>
        public string Id
        {
            get { return _element.GetAttribute("id"); }
            set { _element.SetAttribute("id", value); }
        }

        public bool Visible
        {
            get
            {
                foreach (List<QuestlogNote> notes in _notes.Values)
                {
                    foreach (QuestlogNote note in notes)
                    {
                        if (note.Visible)
                            return true;
                    }
                }

                return false;
            }
        }

        public IEnumerable<int> Pages
        {
            // Keys come out in ascending page order because the dictionary is sorted, and pages
            // with only hidden notes are included.
            get { return _notes.Keys; }
        }

        /// <param name="page">Page number</param>
        /// <returns>IEnumerable with notes that have that page set</returns>
        public IEnumerable<QuestlogNote> GetNotes(int page)
        {
            // Returns null, not an empty sequence, for a page with no entry, so callers must check
            // for it.
            if (_notes.ContainsKey(page))
                return _notes[page];
            return null;
        }

        /// <returns>All notes in the category</returns>
        public IEnumerable<QuestlogNote> Notes
        {
            // Builds a new list on every call, page by page in ascending order, and within a page
            // in load or insertion order.
            get
            {
                List<QuestlogNote> notes = new List<QuestlogNote>();

                foreach (List<QuestlogNote> list in _notes.Values)
                    notes.AddRange(list);

                return notes;
            }
        }

        /// <summary>
        /// Reuses a note with the same id on that page, or creates it, and in both cases passes
        /// noteData to AddData. For example, AddNote(3, "a", d) called twice creates page 3 and
        /// note a once and calls AddData twice.
        /// </summary>
        public QuestlogNote AddNote(int page, string noteId, string noteData)
        {
            if (!_notes.ContainsKey(page))
                _notes.Add(page, new List<QuestlogNote>());

            //try to find page element
            XmlElement pageNode = _element.SelectSingleNode(string.Format("page[@id={0}]", page)) as XmlElement;

            // The page is looked up by its numeric id, as in page[@id=3]; a missing page is
            // created and appended to the category element.
            if (pageNode == null) //page doesn't exist yet, create it
            {
                pageNode = _element.OwnerDocument.CreateElement("page");
                pageNode.SetAttribute("id", page.ToString());
                _element.AppendChild(pageNode);
            }

            // Note ids are matched only within this page, so the same id on another page is a
            // separate note.
            XmlElement noteElement = pageNode.SelectSingleNode(string.Format("note[@id='{0}']", noteId)) as XmlElement;
            bool isNewNote = noteElement == null;

            if (noteElement == null)
            {
                noteElement = pageNode.OwnerDocument.CreateElement("note");
                pageNode.AppendChild(noteElement);
            }

            // A new wrapper is built even for an existing note, but only new notes join the list,
            // so the returned object can differ from the instance stored there.
            QuestlogNote note = new QuestlogNote(noteElement);
            note.Id = noteId;
            note.AddData(noteData);
            if (isNewNote)
                _notes[page].Add(note);

            return note;
        }

        internal bool ContainsPage(int page)
        {
            return _notes.ContainsKey(page);
        }

        internal bool IsFirstPage(int page)
        {
            // Compares against the first visible page, which is the lowest number because the keys
            // are sorted. For example, with visible pages 2 and 5, only 2 counts as the first
            // page.
            return _notes.Keys.Count != 0 && GetVisiblePages().ToArray()[0] == page;
        }

        public IEnumerable<int> GetVisiblePages()
        {
            List<int> list = new List<int>();

            foreach (var page in _notes)
            {
                // A page is listed when at least one of its notes is visible, and the output keeps
                // the sorted key order.
                if (page.Value.Any(n => n.Visible))
                {
                    list.Add(page.Key);
                }
            }

            return list;
}
    }
}
