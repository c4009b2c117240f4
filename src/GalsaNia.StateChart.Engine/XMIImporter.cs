/*
 * Reads a UML state machine from an XMI file into a StateChartTemplate, with separate parsers for
 * the 1.2 and 2.1 dialects chosen by the document's version attribute. ImportStateChart loads the
 * file, registers the namespace prefixes and hands the state machine node to the matching parser.
 * The parser adds states to the chart as soon as it builds them, but records transitions only as
 * TempTransition entries that hold source and target ids. After parsing, those ids are resolved to
 * states, each transition is attached to its source state, and the root's initial state is set.
 * The chart, document, namespace manager and transition list are shared fields set up by
 * ImportStateChart, so the parse helpers work only during that call, and calls on one instance
 * must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.StateChart.Engine
{
    class XMIImporter : IStateChartImporter
    {
        IDataBindingFactory dbFactory;
        /// <summary>
        /// Target chart of the running import. It is assigned at the start of ImportStateChart and
        /// set back to null after a completed import.
        /// </summary>
        StateChartTemplate chart;
        /// <summary>
        /// Loaded document. The 2.1 initial-state lookup and the 1.2 trigger lookup query it as a
        /// whole, not just the current subtree.
        /// </summary>
        XmlDocument doc;
        /// <summary>
        /// Prefix table for every XPath query below. Attribute lookups such as Attributes["xmi:id"]
        /// match the literal qualified name and do not use it.
        /// </summary>
        XmlNamespaceManager nsm;
        /// <summary>
        /// Transitions collected during parsing, waiting for their ids to be linked once every
        /// state exists.
        /// </summary>
        List<TempTransition> transitions;

        /// <summary>
        /// Id of the state that the top-level initial pseudostate points to in 2.1 files. The 1.2
        /// parsers never write it, so on that path it keeps whatever value the field already holds.
        /// </summary>
        string initialId;

        #region IStateChartImporter Members

        public bool ImportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // basic init
            chart = sc;
            this.dbFactory = dbFactory;
            // The chart id is the file name between the last backslash and the last dot. For
            // "C:\\m\\door.xmi" the backslash is at 4 and the dot at 9, giving Substring(5, 4) =
            // "door". The path needs a dot after its last backslash, or the length goes negative.
            chart.StateChartRoot.Id = filename.Substring(filename.LastIndexOf('\\') + 1, filename.LastIndexOf('.') - filename.LastIndexOf('\\') - 1);
            
            doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            // create XML document and read namespace
            doc.Load(filename);
            // A fresh list for each import, so transitions left from an earlier call are not
            // linked into this chart.
            transitions = new List<TempTransition>();

            nsm = new XmlNamespaceManager(doc.NameTable);
            // "XMI" and "xmi" are bound to the same namespace, so queries may use either prefix.
            nsm.AddNamespace("UML", "org.omg.xmi.namespace.UML");
            nsm.AddNamespace("XMI", "http://schema.omg.org/spec/XMI/2.1");
            nsm.AddNamespace("xmi", "http://schema.omg.org/spec/XMI/2.1");

            // check for XMI version
            XmlNode xmiVersion = doc.SelectSingleNode("//@xmi.version");
            // XMI 1.x writes the version as a plain attribute named xmi.version, while 2.x uses
            // the namespaced xmi:version, so the second query runs only if the first finds
            // nothing. With neither, the method returns false before adding any states.
            if( xmiVersion == null)
                xmiVersion = doc.SelectSingleNode("//@xmi:version", nsm);
            if (xmiVersion == null)
                return false;


            // xmi version 1.2 handling
            if (xmiVersion.Value == "1.2")
            {
                // parse StateMachine from XML document
                XmlNode stateMachine = doc.SelectSingleNode("descendant::UML:StateMachine", nsm);
                // Versions other than "1.2" and "2.1" match neither branch, so no states are
                // parsed and the linking loop runs over an empty list.
                ParseStateChart_1_2(stateMachine);
            }

            // xmi version 2.1 handling
            if (xmiVersion.Value == "2.1")
            {
                // parse StateMachine from XML document
                XmlNode stateMachine = doc.SelectSingleNode("//*[@xmi:type='uml:StateMachine']", nsm);
                ParseStateChart_2_1(stateMachine);
            }

            // link transition targets
            foreach (TempTransition temp in transitions)
            {
                // Ids are resolved only now, after all states are in the chart, so a transition
                // may name a state that appears later in the file.
                BasicState startState = chart.GetStateByName(temp.StartStateId);


                // Targets are space-separated, so "s2 s3" gives two lookups, and ids that match no
                // state are dropped. The transition is added even when no target resolved.
                // TargetStateIds must not be null, so every 1.2 transition needs a
                // Transition.target child.
                string[] ids = temp.TargetStateIds.Split(' ');
                List<BasicState> targets = new List<BasicState>();
                foreach (string s in ids)
                {
                    BasicState tmp = chart.GetStateByName(s);
                    if (tmp != null)
                        targets.Add(tmp);
                }
                temp.t.TargetStates = targets;
                chart.AddTransition(temp.t, startState);
            }
            // The 2.1 path has already stored the target of the top-level initial pseudostate, so
            // that target, not the pseudostate, becomes the root's initial state.
            chart.StateChartRoot.InitialState = chart.GetStateByName(initialId);

            doc = null;
            chart = null;
            return true;
        }

        void ParseStateChart_2_1(XmlNode stateChartNode)
        {
            // Each region of the state machine is parsed with a null parent, which places its
            // states at the top level of the chart.
            for (XmlNode node = stateChartNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.LocalName == "region")
                {
                    ParseStateChildren_2_1(node, null);
                }
            }
        }

        void ParseStateChildren_2_1(XmlNode region, BasicState parent)
        {
            // Id of the top-level initial pseudostate, if any. Its outgoing transition is filtered
            // out below, because it only marks the start state.
            string startId = null;
            // parse all subvertex nodes
            XmlNodeList subvertecies = region.SelectNodes("./subvertex", nsm);
            foreach (XmlNode subnode in subvertecies)
            {
                // Subvertices without an xmi:type attribute are skipped.
                if (subnode.Attributes["xmi:type"] != null)
                {


                    // determine node type
                    String nodeType = subnode.Attributes["xmi:type"].Value;

                    // determine state type
                    if (nodeType == "uml:State")
                    {
                        // ParseState_2_1 has already added the nested states under the returned
                        // state, before that state itself is attached to its parent here.
                        BasicState state = ParseState_2_1(subnode);
                        chart.AddState(state, parent);
                    }

                    if (nodeType == "uml:FinalState")
                    {
                        BasicState state = new BasicState(dbFactory);
                        state.StateType = StateType.FINAL;
                        state.Id = subnode.Attributes["xmi:id"].Value;
                        chart.AddState(state, parent);
                    }

                    if (nodeType == "uml:Pseudostate")
                    {
                        BasicState state = new BasicState(dbFactory);
                        state.Id = subnode.Attributes["xmi:id"].Value;
                        // "deepHistory" and "shallowHistory" map to history states. Every other
                        // kind, or a missing kind, such as a choice or junction, is treated as
                        // INITIAL.
                        if (subnode.Attributes["kind"] != null)
                        {
                            String states = subnode.Attributes["kind"].Value;
                            if (states == "deepHistory")
                                state.StateType = StateType.DEEP_HISTORY;
                            else if (states == "shallowHistory")
                                state.StateType = StateType.SHALLOW_HISTORY;
                            else state.StateType = StateType.INITIAL;
                        }
                        else state.StateType = StateType.INITIAL;
                        // A top-level initial pseudostate is not added as a state. For example,
                        // pseudostate "p1" with outgoing "t1", where t1 targets "s1", sets startId
                        // to "p1" and initialId to "s1". The outgoing reference and its transition
                        // must exist, or the Value reads fail. Nested initial pseudostates are
                        // added as ordinary INITIAL states.
                        if (state.StateType == StateType.INITIAL && parent == null)
                        {
                            startId = state.Id;
                            XmlNode OutgoingTransitionNode = subnode.SelectSingleNode("./outgoing/@xmi:idref", nsm);
                            string OutgoingTransitionId = OutgoingTransitionNode.Value;
                            // This searches the whole document for the transition with that
                            // xmi:id, not only the current region.
                            XmlNode TargetNode = doc.SelectSingleNode("//transition[@xmi:id='" + OutgoingTransitionId + "']/@target", nsm);
                            initialId = TargetNode.Value;
                            continue;
                        }
                        chart.AddState(state, parent);
                    }
                }
            }
            // parse all state transitions
            XmlNodeList transitionNodes = region.SelectNodes("./transition", nsm);
            foreach (XmlNode node in transitionNodes)
            {
                TempTransition t = ParseTransition_2_1(node);
                // When the region has no top-level initial pseudostate, startId is null and every
                // transition is kept.
                if (startId != t.StartStateId)
                    transitions.Add(t);
            }
        }

        /// <summary>
        /// The source and target attributes are required, and every child node must carry xmi:type.
        /// If several children have the same type, the last one overwrites the earlier ones, so of
        /// two triggers only the second name is kept.
        /// </summary>
        TempTransition ParseTransition_2_1(XmlNode transition)
        {
            TempTransition temp = new TempTransition();
            temp.t = new Transition(dbFactory);

            temp.StartStateId = transition.Attributes["source"].Value;
            temp.TargetStateIds = transition.Attributes["target"].Value;
            for (XmlNode node = transition.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.Attributes["xmi:type"].Value == "uml:Trigger")
                    temp.t.EventString = node.Attributes["name"].Value;
                else if (node.Attributes["xmi:type"].Value == "uml:Activity")
                    temp.t.TransitionAction = dbFactory.createActionFromScript(node.Attributes["name"].Value);
                else if (node.Attributes["xmi:type"].Value == "uml:Constraint")
                {
                    // A guard contributes a condition only through a LiteralString child. Other
                    // constraint forms leave the transition without a condition.
                    XmlNode literalString = node.SelectSingleNode("./*[@xmi:type='uml:LiteralString']", nsm);
                    if (literalString != null)
                        temp.t.Condition = dbFactory.createCondition(literalString.Attributes["value"].Value);
                }
            }
            return temp;
        }


        BasicState ParseState_2_1(XmlNode state)
        {
            // subregions?
            XmlNodeList regions = state.SelectNodes("./region", nsm);

            // create state by contained children
            BasicState retval = new BasicState(dbFactory);

            retval.Id = state.Attributes["xmi:id"].Value;
            // Zero or one region gives an ordinary state. Two or more, say r1 and r2, give a
            // PARALLEL state with two synthetic children named after the region ids, each holding
            // its region's subvertices.
            if (regions.Count <= 1)
            {
                retval.StateType = StateType.DEFAULT;
                foreach (XmlNode regionNode in regions)
                {
                    ParseStateChildren_2_1(regionNode, retval);
                }
            }
            else
            {
                retval.StateType = StateType.PARALLEL;
                foreach (XmlNode regionNode in regions)
                {
                    BasicState parallelState = new BasicState(dbFactory);
                    parallelState.Id = regionNode.Attributes["xmi:id"].Value;
                    ParseStateChildren_2_1(regionNode, parallelState);
                    chart.AddState(parallelState, retval);
                }
            }

            // The entry and exit scripts are taken from the name attribute of the entry or exit
            // element.
            for (XmlNode node = state.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.LocalName == "entry")
                    retval.OnEntryAction = dbFactory.createActionFromScript(node.Attributes["name"].Value);
                else if (node.LocalName == "exit")
                    retval.OnExitAction = dbFactory.createActionFromScript(node.Attributes["name"].Value);
            }

            return retval;
        }

        protected virtual void ParseStateChart_1_2(XmlNode stateChartNode)
        {
            for (XmlNode node = stateChartNode.FirstChild; node != null; node = node.NextSibling)
            {
                // Transitions are only recorded and linked after parsing, so it does not matter
                // whether the transitions section comes before or after the top section.
                if (node.LocalName == "StateMachine.top")
                    ParseStateChildren_1_2(node, null);
                else if( node.LocalName == "StateMachine.transitions")
                    ParseTransitions_1_2(node);
            }
        }

        private void ParseTransitions_1_2(XmlNode transitionsNode)
        {
            for (XmlNode node = transitionsNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.LocalName == "Transition")
                {
                    TempTransition t = ParseTransition_1_2(node);
                    transitions.Add(t);
                }
            }
        }

        private void ParseStateChildren_1_2(XmlNode parentNode, BasicState parent)
        {
            for (XmlNode node = parentNode.FirstChild; node != null; node = node.NextSibling)
            {
                // A composite state is added before its content is parsed, so its children can be
                // attached to it. The recursive call also walks the CompositeState.subvertex
                // wrapper, which forwards the same parent.
                if (node.LocalName == "CompositeState")
                {
                    BasicState defaultState = ParseState_1_2(node);
                    chart.AddState(defaultState, parent);
                    ParseStateChildren_1_2(node, defaultState);
                }
                else if (node.LocalName == "SimpleState")
                {
                    BasicState defaultState = ParseState_1_2(node);
                    chart.AddState(defaultState, parent);
                }
                else if (node.LocalName == "FinalState")
                {
                    BasicState finalState = ParseState_1_2(node);
                    finalState.StateType = StateType.FINAL;
                    chart.AddState(finalState, parent);
                }
                else if (node.LocalName == "Pseudostate")
                {
                    // Every Pseudostate needs a kind attribute. Kinds other than initial,
                    // deepHistory and shallowHistory are not added to the chart.
                    if (node.Attributes["kind"].Value == "initial")
                    {
                        BasicState initialState = ParseState_1_2(node);
                        initialState.StateType = StateType.INITIAL;
                        chart.AddState(initialState, parent);
                    }
                    else if (node.Attributes["kind"].Value == "deepHistory")
                    {
                        BasicState deepState = ParseState_1_2(node);
                        deepState.StateType = StateType.DEEP_HISTORY;
                        chart.AddState(deepState, parent);
                    }
                    else if (node.Attributes["kind"].Value == "shallowHistory")
                    {
                        BasicState deepState = ParseState_1_2(node);
                        deepState.StateType = StateType.SHALLOW_HISTORY;
                        chart.AddState(deepState, parent);
                    }
                }
                else if (node.LocalName == "CompositeState.subvertex")
                    ParseStateChildren_1_2(node, parent);
            }
        }

        protected virtual BasicState ParseState_1_2(XmlNode stateNode)
        {
            BasicState state = new BasicState(dbFactory);
            state.Id = stateNode.Attributes["xmi.id"].Value;
            // Composite states must carry isConcurrent. "true" makes the state PARALLEL, and any
            // other value leaves the type BasicState starts with.
            if (stateNode.LocalName == "CompositeState" && stateNode.Attributes["isConcurrent"].Value == "true")
                state.StateType = StateType.PARALLEL;
            for (XmlNode node = stateNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.LocalName == "State.entry")
                {
                    // find UML:Action
                    XmlNode scriptNode = node.SelectSingleNode("descendant::*/UML:Action.script", nsm);
                    // The query only matches an Action.script whose parent is a descendant, so the
                    // script sits at least two levels below State.entry. Only the first match is
                    // used.
                    if(scriptNode != null)
                        state.OnEntryAction = ParseAction_1_2(scriptNode);
                }
                else if (node.LocalName == "State.exit")
                {
                    // find UML:Action
                    XmlNode scriptNode = node.SelectSingleNode("descendant::*/UML:Action.script", nsm);
                    if (scriptNode != null)
                        state.OnExitAction = ParseAction_1_2(scriptNode);
                }
            }
            return state;
        }

        /// <summary>
        /// Parses a transition from a XmlNode.
        /// </summary>
        /// <param name="transitionNode">The XmlNode containing the transition.</param>
        /// <returns>The corresponding transition.</returns>
        protected virtual TempTransition ParseTransition_1_2(XmlNode transitionNode)
        {
            TempTransition temp = new TempTransition();
            temp.t = new Transition(dbFactory);
            // parse inner nodes
            for (XmlNode node = transitionNode.FirstChild; node != null; node = node.NextSibling)
            {
                // Only the first child of the source and target elements is read, so each 1.2
                // transition has exactly one target id.
                if (node.LocalName == "Transition.source")
                {
                    XmlNode childNode = node.FirstChild;
                    if (childNode != null)
                    {
                        string sourceId = childNode.Attributes["xmi.idref"].Value;
                        temp.StartStateId = sourceId;
                    }
                }
                if (node.LocalName == "Transition.target")
                {
                    XmlNode childNode = node.FirstChild;
                    if (childNode != null)
                    {
                        string targetId = childNode.Attributes["xmi.idref"].Value;
                        temp.TargetStateIds = targetId;
                    }
                }
            }
            // parse condition
            XmlNode exprNode = transitionNode.SelectSingleNode("descendant::UML:Transition.guard/UML:Guard/UML:Guard.expression/UML:BooleanExpression", nsm);
            if (exprNode != null)
                temp.t.Condition = dbFactory.createCondition(exprNode.Attributes["body"].Value);
            // parse trigger
            XmlNode tName = transitionNode.SelectSingleNode("descendant::UML:Transition.trigger", nsm);
            if (tName != null)
            {
                // The trigger holds only a reference. The event name is read from the element
                // anywhere in the document whose xmi.id matches it, and that element must exist.
                string triggerId = tName.FirstChild.Attributes["xmi.idref"].Value;
                // find element of Id
                tName = doc.SelectSingleNode("descendant::*[@xmi.id='" + triggerId + "']", nsm);
                temp.t.EventString = tName.Attributes["name"].Value;
            }
            // parse action
            XmlNode actionNode = transitionNode.SelectSingleNode("descendant::UML:Transition.effect", nsm);
            if (actionNode != null)
            {
                XmlNode scriptNode = actionNode.SelectSingleNode("descendant::*/UML:Action.script", nsm);
                if (scriptNode != null)
                    temp.t.TransitionAction = ParseAction_1_2(scriptNode);
            }
            return temp;
        }

        protected virtual IAction ParseAction_1_2(XmlNode scriptNode)
        {
            XmlNode node = scriptNode.FirstChild;
            string scriptText = "";
            // The bodies of all ActionExpression children are joined with no separator, so "a=1;"
            // and "b=2;" become "a=1;b=2;". With no such child, an empty script goes to the
            // factory.
            for (; node != null; node = node.NextSibling)
            {
                if (node.LocalName == "ActionExpression")
                {
                    scriptText += node.Attributes["body"].Value;
                }
            }
            return dbFactory.createActionFromScript(scriptText);
        }

        #endregion
    }
}
