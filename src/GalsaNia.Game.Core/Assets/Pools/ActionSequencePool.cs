/*
 * Loads, saves, creates and deletes action sequences as pooled assets, turning each sequence's XML
 * node into an ActionSequence and back. AssetFromXml reads the attributes and the pre- and
 * post-sequence references. It imports the action elements, using the kapestructure element to
 * decide which actions form the main ordered list. It then restores triggers from kagestructure,
 * or rebuilds a linear trigger chain with CreateTriggerStructure for unedited sequences, and
 * AssetToXml writes the same elements back. The three factories given to the constructor handle
 * actions, conditions and optional meta data, while other pools are reached through
 * PoolManager.Instance to resolve owners, with SetSequenceOwner walking a sequence's path upward
 * to find one.
 */
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.StateChart.Engine;
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class ActionSequencePool : GenericAssetPool<ActionSequence>
    {
        #region Public Fields

        public BaseActionFactory ActionFactory
        {
            get { return actionFactory; }
        }

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// The meta factory is optional; when it is null, meta data is not created, loaded, saved
        /// or deleted.
        /// </summary>
        public ActionSequencePool(string name, BaseActionFactory actionFactory, IDataBindingFactory bindingFactory, IActionSequenceMetaFactory metaFactory = null) : base(name)
        {
            this.actionFactory = actionFactory;
            this.bindingFactory = bindingFactory;
            this.metaFactory = metaFactory;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// AssetFromXml creates the instance it fills through this hook, so a subclass can hand
        /// back a derived ActionSequence.
        /// </summary>
        protected virtual ActionSequence InstaniateActionSequence()
        {
            return new ActionSequence();
        }

        /// <summary>
        /// Any exception raised while reading is rethrown wrapped in one that names the sequence
        /// id, so a broken sequence can be found in a large asset file.
        /// </summary>
        protected override Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            string sequenceid = "";
            if (assetnode.Attributes["id"] != null)
            {
                sequenceid = assetnode.Attributes["id"].Value;
            }

            var a = InstaniateActionSequence();

            try
            {
                // meta stuff
                if (metaFactory != null)
                {
                    a.Meta = metaFactory.LoadMeta(loader, sequenceid);
                }

                // attributes
                if (assetnode.Attributes["status"] != null)
                {
                    // Enum.Parse throws on a status name that is not an ActionSequenceStatus
                    // member; a missing attribute means Unedited, which later triggers an
                    // automatic trigger rebuild.
                    a.Status = (ActionSequenceStatus)Enum.Parse(typeof(ActionSequenceStatus), assetnode.Attributes["status"].Value);
                }
                else
                {
                    a.Status = ActionSequenceStatus.Unedited;
                }

                if (assetnode.Attributes["speechFileId"] != null)
                {
                    a.SpeechFileId = int.Parse(assetnode.Attributes["speechFileId"].Value);
                }

                // The owner is stored as a reference into whichever pool PoolManager reports for
                // that id, and is resolved later through that pool.
                if (assetnode.Attributes["owner"] != null)
                {
                    string ownerid = assetnode.Attributes["owner"].Value;
                    BaseAssetPool ownerpool = PoolManager.Instance.GetPoolByAssetId(ownerid);
                    AssetRef aref = new AssetRef(ownerpool);
                    aref.AssetId = ownerid;
                    a.Owner = aref;
                }

                // Pre- and post-sequences point into the ActionSequencePool itself; an element
                // without a ref attribute is skipped, and one without a condition attribute gets
                // no condition.
                foreach (XmlNode n in assetnode.SelectNodes("preSequence"))
                {
                    if (n.Attributes["ref"] != null)
                    {
                        var cseq = new ConditionedActionSequence(bindingFactory);
                        cseq.Sequence = new AssetRef(PoolManager.Instance.GetPool<ActionSequencePool>());
                        cseq.Sequence.AssetId = n.Attributes["ref"].Value;

                        if (n.Attributes["condition"] != null)
                        {
                            // create condition
                            cseq.Condition = bindingFactory.createCondition(n.Attributes["condition"].Value);
                        }

                        a.PreSequences.Add(cseq);
                    }
                }

                foreach (XmlNode n in assetnode.SelectNodes("postSequence"))
                {
                    if (n.Attributes["ref"] != null)
                    {
                        var cseq = new ConditionedActionSequence(bindingFactory);
                        cseq.Sequence = new AssetRef(PoolManager.Instance.GetPool<ActionSequencePool>());
                        cseq.Sequence.AssetId = n.Attributes["ref"].Value;

                        if (n.Attributes["condition"] != null)
                        {
                            cseq.Condition = bindingFactory.createCondition(n.Attributes["condition"].Value);
                        }

                        a.PostSequences.Add(cseq);
                    }
                }

                // The kapestructure element lists the ids of the actions that belong to the main
                // ordered list, in the order they should run.
                bool hasStructure = false;
                var actionIds = new List<string>();
                var kapestructurenode = assetnode.SelectSingleNode("kapestructure");
                if (kapestructurenode != null)
                {
                    hasStructure = true;

                    //check for available actions in kapestructure
                    foreach (XmlNode node in kapestructurenode.SelectNodes("action"))
                    {
                        // if itis a kape action, add it to the sequence
                        if (node.Attributes["id"] != null)
                        {
                            actionIds.Add(node.Attributes["id"].Value);
                        }
                    }
                }

                // Without a kapestructure element no action elements are imported at all.
                if (hasStructure)
                {
                    // import actions
                    foreach (XmlNode n in assetnode.ChildNodes)
                    {
                        if (n is XmlElement)
                        {
                            var e = (XmlElement)n;

                            // Only direct child elements named action that carry an id are read;
                            // nested or id-less elements are ignored.
                            if (e.Name == "action" && e.Attributes["id"] != null)
                            {
                                var action = actionFactory.FromXml(n as XmlElement);
                                if (action != null)
                                {
                                    // An action whose id is listed in kapestructure joins the main
                                    // list, and any other parsed action is kept as an additional
                                    // action, so a round trip through AssetToXml keeps both groups
                                    // apart.
                                    if (actionIds.Contains(n.Attributes["id"].Value))
                                    {
                                        a.Add(action);
                                    }
                                    else
                                    {
                                        a.AddAdditionalAction(action);
                                    }
                                }
                                else
                                {
                                    // A factory result of null means the action type cannot be
                                    // handled, and loading of the whole sequence stops here.
                                    throw new Exception("The Action '" + n.Attributes["type"].Value + "' (" + n.Attributes["id"].Value + ") in Sequence '" + sequenceid + "' is not supported by kAPE. Do you want to remove it?");
                                }
                            }
                        }
                    }

                    // Actions were added in document order, so this reorders them to match the id
                    // order found in kapestructure.
                    a.SortByStructure(actionIds);
                }

                a.HasKageStructure = assetnode.SelectSingleNode("kagestructure") != null;

                // create trigger structure if not yet present
                var kagestructurenode = assetnode.SelectSingleNode("kagestructure");

                // A missing kagestructure element is created and appended to the loaded XML node
                // itself, so the source document is changed by loading.
                if (kagestructurenode == null)
                {
                    kagestructurenode = assetnode.OwnerDocument.CreateElement("kagestructure");
                    assetnode.AppendChild(kagestructurenode);
                }

                a.HasKageStructure = true;

                // Saved triggers are trusted only for edited sequences; a trigger element is kept
                // when it has exactly one input, at least one output and passes IsValid.
                if (a.Status == ActionSequenceStatus.Edited)
                {
                    foreach (XmlElement n in kagestructurenode.SelectNodes("trigger"))
                    {
                        if (n.SelectNodes("input").Count == 1 && n.SelectNodes("output").Count > 0)
                        {
                            var trigger = new KapeTrigger(a);
                            trigger.FromXml(n);
                            if (trigger.IsValid())
                            {
                                a.AddTrigger(trigger);
                            }
                        }
                    }
                }

                if (kagestructurenode.Attributes["start"] != null)
                {
                    a.SetStartAction(kagestructurenode.Attributes["start"].Value);
                }

                // Unedited sequences get their triggers rebuilt from the action order, replacing
                // whatever was read from kagestructure.
                if (a.Status == ActionSequenceStatus.Unedited)
                {
                    CreateTriggerStructure(a);
                }
            }
            catch (KapeStructureException e)
            {
                throw new Exception("An Exception occured during loading the asset '" + sequenceid + "'.", e);
            }
            catch (Exception e)
            {
                throw new Exception("An Exception occured during loading the asset '" + sequenceid + "'.", e);
            }

            return a;
        }

        /// <summary>
        /// Writes the sequence as preSequence and postSequence elements, then a kapestructure
        /// element, a kagestructure element and finally all action elements, in that order.
        /// </summary>
        protected override void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a)
        {
            var aseq = a as ActionSequence;

            // meta stuff
            if (metaFactory != null && aseq.Meta != null)
            {
                // Meta data is saved separately through the factory's loader rather than into this
                // node.
                metaFactory.SaveMeta(loader, aseq.Meta);
            }

            // status
            node.SetAttribute("status", aseq.Status.ToString());

            // An owner id of "none" is left out, and a speech file id of 0 counts as unassigned
            // and is also omitted.
            if (aseq.Owner.AssetId != "none")
            {
                node.SetAttribute("owner", aseq.Owner.AssetId);
            }

            if (aseq.SpeechFileId != 0)
            {
                node.SetAttribute("speechFileId", aseq.SpeechFileId.ToString());
            }

            // write pre/postsequences
            foreach (var cseq in aseq.PreSequences)
            {
                XmlElement ce = node.OwnerDocument.CreateElement("preSequence");
                ce.SetAttribute("ref", cseq.Sequence.AssetId);

                if (cseq.Condition != null)
                {
                    // A condition that exports to an empty string is written without a condition
                    // attribute, which reads back as an unconditioned sequence.
                    var condstring = cseq.Condition.ExportToString();
                    if (!string.IsNullOrEmpty(condstring))
                    {
                        ce.SetAttribute("condition", condstring);
                    }
                }
                node.AppendChild(ce);
            }

            foreach (var cseq in aseq.PostSequences)
            {
                XmlElement ce = node.OwnerDocument.CreateElement("postSequence");
                ce.SetAttribute("ref", cseq.Sequence.AssetId);

                if (cseq.Condition != null)
                {
                    var condstring = cseq.Condition.ExportToString();
                    if (!string.IsNullOrEmpty(condstring))
                    {
                        ce.SetAttribute("condition", condstring);
                    }
                }
                node.AppendChild(ce);
            }

            // write actions

            // create temporary ids if necessary
            var actions = aseq.GetActions();
            // Actions without an id get one from GetFreeActionId before anything is written,
            // because both the action elements and the kapestructure list refer to actions by id.
            foreach (var action in actions)
            {
                if (string.IsNullOrEmpty(action.Id))
                {
                    action.Id = aseq.GetFreeActionId();
                }
            }

            // Action elements are collected here and appended only after the structure elements,
            // so they come last in the node.
            var nn = new List<XmlNode>();

            var kapestructureelmnt = node.OwnerDocument.CreateElement("kapestructure");
            node.AppendChild(kapestructureelmnt);

            // All actions are written, including additional ones; only those returned by
            // GetKapeStructureActions are listed in kapestructure below, which is what separates
            // the two groups on load.
            foreach (var action in actions)
            {
                XmlElement r = node.OwnerDocument.CreateElement("action");
                actionFactory.ToXml(action, r);
                nn.Add(r);
            }

            //write ids to kapestructure
            foreach (var action in aseq.GetKapeStructureActions())
            {
                // Each kapestructure entry holds only the action id; its position in the list
                // carries the order.
                XmlElement r = node.OwnerDocument.CreateElement("action");
                r.SetAttribute("id", action.Id);
                kapestructureelmnt.AppendChild(r);
            }

            // The start attribute is written only when a start action id is set.
            var kagestructureelmnt = node.OwnerDocument.CreateElement("kagestructure");
            if (!string.IsNullOrEmpty(aseq.GetStartActionId()))
            {
                kagestructureelmnt.SetAttribute("start", aseq.GetStartActionId());
            }
            node.AppendChild(kagestructureelmnt);

            foreach (var trigger in aseq.GetTrigger())
            {
                trigger.ToXml(kagestructureelmnt);
            }

            foreach (var n in nn)
            {
                node.AppendChild(n);
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// New sequences use "Actionsequence" as the suggested name from which the id and display
        /// name are derived.
        /// </summary>
        public override Asset CreateNew()
        {
            return BuildNewAsset("Actionsequence");
        }

        protected override Asset BuildNewAsset(string suggestedName)
        {
            ActionSequence a = new ActionSequence();
            // The id is produced by GetValidId from the suggested name, while the display name
            // keeps the suggestion as given.
            a.Id = GetValidId(suggestedName);
            a.Displayname = suggestedName;

            // The new sequence is placed at the path currently selected in the pool's filter.
            a.Path = Filter.PathFilter;

            // meta stuff
            if (metaFactory != null)
            {
                a.Meta = metaFactory.CreateMeta(a.Id);
            }

            // Registering the asset here means the caller receives a sequence that is already in
            // the pool.
            AddAsset(a);

            return a;
        }

        public override void DeleteAssetFiles(Asset a, AbstractAssetLoader baseLoader, AbstractAssetLoader globalLoader)
        {
            var aseq = a as ActionSequence;

            if (aseq.Meta != null)
            {
                // meta stuff
                if (metaFactory != null)
                {
                    // Meta data is deleted through the global loader for global sequences and
                    // through the base loader otherwise, before the base class removes the asset's
                    // own files.
                    metaFactory.DeleteMeta(aseq.Global ? globalLoader : baseLoader, aseq.Id);
                }
            }

            base.DeleteAssetFiles(a, baseLoader, globalLoader);
        }

        #endregion Public Methods

        #region Public Methods

        /// <summary>
        /// Rebuilds the triggers of a sequence from its main action order: the first action becomes
        /// the start, each action continues to the next one, and a condition action branches on
        /// success and failure. For example, with actions A, C (Blocks 2), B1, B2, D, C succeeds to
        /// B1 and fails to D at index 1+1+2=4, skipping the two blocked actions.
        /// </summary>
        public void CreateTriggerStructure(ActionSequence sequence)
        {
            // Old triggers are cleared first so repeated calls do not duplicate the chain.
            sequence.ClearTriggers();

            var actions = sequence.GetKapeStructureActions();

            // if no other action is there we do not need any trigger structure
            if (actions.Length > 0)
            {
                sequence.SetStartAction(actions[0].Id);

                // create triggers to update trigger structure
                for (int i = 0; i + 1 < actions.Length; i++)
                {
                    // The loop stops before the last action, so the last action gets no outgoing
                    // trigger and the sequence ends there.
                    var cur = actions[i];

                    // A plain action moves on only after it reports done.
                    if (!(cur is ConditionAction))
                    {
                        var trigger = new KapeTrigger(sequence);
                        trigger.SetInput(cur.Id);
                        trigger.AddOutput(actions[i + 1].Id);
                        trigger.SetType(TriggerType.OnDone);
                        sequence.AddTrigger(trigger);
                    }
                    else
                    {
                        var condition = actions[i] as ConditionAction;

                        var success = new KapeTrigger(sequence);
                        success.SetInput(cur.Id);
                        success.AddOutput(actions[i + 1].Id);
                        success.SetType(TriggerType.OnSuccess);
                        sequence.AddTrigger(success);

                        // When the skip target lies past the end of the list, no failure trigger
                        // is added, so a failed condition then has no successor.
                        if (i + 1 + condition.Blocks < actions.Length)
                        {
                            var failure = new KapeTrigger(sequence);
                            failure.SetInput(cur.Id);
                            failure.AddOutput(actions[i + 1 + condition.Blocks].Id);
                            failure.SetType(TriggerType.OnFailed);
                            sequence.AddTrigger(failure);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only sequences whose owner reference has not been resolved are searched, so owners that
        /// are already set are kept.
        /// </summary>
        public void SetSequenceOwners()
        {
            foreach (ActionSequence seq in allAssets.Values)
            {
                if (seq.Owner.ReferencedAsset == null)
                {
                    SetSequenceOwner(seq);
                }
            }
        }

        /// <summary>
        /// Gives every sequence with speech file id 0 a new id above the largest one in use; for
        /// ids 3, 0, 7 and 0 the two zero entries get 8 and 9 in enumeration order.
        /// </summary>
        public void AssignSpeechFileIds()
        {
            // ermittle die größte verwendete id
            int mid = 0;
            foreach (ActionSequence seq in allAssets.Values)
            {
                if (seq.SpeechFileId > mid)
                {
                    mid = seq.SpeechFileId;
                }
            }
            //weise erst jetzt neue ids zu
            foreach (ActionSequence seq in allAssets.Values)
            {
                if (seq.SpeechFileId == 0)
                {
                    seq.SpeechFileId = ++mid;
                }
            }
        }

        /// <summary>
        /// Looks for an owner at the sequence's own path and then at each parent path, trying
        /// items, characters, scenes, tasks and topics in that order at each level, and takes the
        /// first asset found; for a path of the form X\Y\Z it searches X\Y\Z, then X\Y, then X, and
        /// leaves the owner unchanged when nothing matches.
        /// </summary>
        public void SetSequenceOwner(ActionSequence seq)
        {
            string searchPath = seq.Path;
            while (searchPath.Length > 0)
            {
                // Each loop returns on its first element, so it only checks whether the pool has
                // any asset at this path and takes that one.
                foreach (ItemAsset i in PoolManager.Instance.GetPool<ItemPool>().GetAssetsAtPath(searchPath))
                {
                    seq.Owner.ReferencedAsset = i;
                    return;
                }

                foreach (Character c in PoolManager.Instance.GetPool<CharacterPool>().GetAssetsAtPath(searchPath))
                {
                    seq.Owner.ReferencedAsset = c;
                    return;
                }

                foreach (Scene sc in PoolManager.Instance.GetPool<ScenePool>().GetAssetsAtPath(searchPath))
                {
                    seq.Owner.ReferencedAsset = sc;
                    return;
                }

                foreach (Task t in PoolManager.Instance.GetPool<TaskPool>().GetAssetsAtPath(searchPath))
                {
                    seq.Owner.ReferencedAsset = t;
                    return;
                }

                foreach (Topic t in PoolManager.Instance.GetPool<TopicPool>().GetAssetsAtPath(searchPath))
                {
                    seq.Owner.ReferencedAsset = t;
                    return;
                }

                // The empty path returned after the last segment ends the loop.
                searchPath = MoveBack(searchPath);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Removes the last backslash-separated segment of the path, so X\Y becomes X and X becomes
        /// the empty string.
        /// </summary>
        private string MoveBack(string path)
        {
            int ind = path.LastIndexOf('\\');
            if (ind < 0)
            {
                return string.Empty;
            }
            return path.Remove(ind, path.Length - ind);
        }

        #endregion Private Methods



        /// <summary>
        /// Builds actions from action elements and writes them back; AssetFromXml treats a null
        /// result as an unsupported action.
        /// </summary>
        private BaseActionFactory actionFactory;

        /// <summary>
        /// Used to create the conditions of pre- and post-sequences.
        /// </summary>
        private IDataBindingFactory bindingFactory;

        /// <summary>
        /// Optional; null disables all meta handling in this pool.
        /// </summary>
        private IActionSequenceMetaFactory metaFactory;
    }
}
