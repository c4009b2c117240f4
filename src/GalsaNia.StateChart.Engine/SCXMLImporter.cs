using System;
using System.Xml;
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Loads the statechart saved in the SCXML format, as proposed by the W3C.  For details see: http://www.w3.org/TR/2008/WD-scxml-20080516/.
    /// </summary>
    /// <remarks>This is an XML-based format for describing SCs.
    /// Does not currently support &lt;invoke&gt; tags.</remarks>
    public class SCXMLImporter : IStateChartImporter, IStateChartExporter
    {
        #region Private Variables
        
        /// <summary>
        /// chart and doc hold per-call state. Each import or export sets them, and several paths
        /// reset them to null, so one instance must not run two calls at once.
        /// </summary>
        StateChartTemplate chart;
        XmlDocument doc;
        List<TempTransition> transitions;
        IDataBindingFactory dbFactory;

        #endregion
        #region Private Methods

        /// <summary>
        /// Recursively searches all states for a state by name.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>The state or null.</returns>
        private BasicState GetStateByName(List<BasicState> states, string name)
        {
            // Returns the first match across the given roots in list order, so with duplicate ids
            // the earlier subtree wins.
            foreach (BasicState state in states)
            {
                BasicState tmp = state.GetStateByName(name);
                if (tmp != null)
                    return tmp;
            }
            return null;
        }

        #endregion

        #region IStateChartImporter Members

        public void SetBindingFactory(IDataBindingFactory dbFactory)
        {
            this.dbFactory = dbFactory;
        }

        /// <summary>
        /// Loads a substree of states and transitions by building an XMLNode into
        /// State and Transition objects and inserting them in the list of states.
        /// </summary>
        /// <param name="rootNode">XMLNode to parse.</param>
        /// <param name="states">List of states.</param>
        /// <returns>Success</returns>
        public bool SubtreeFromXml(XmlNode rootNode, List<BasicState> states)
        {
            // check for valid input (NOT doc != null)
            if (rootNode == null)
                return false;

            // first parse children recursively
            transitions = new List<TempTransition>();

            // Transitions are only collected while the states are parsed. Targets are resolved
            // after all states exist, because a target may be declared later in the document.
            for (XmlNode node = rootNode.FirstChild; node != null; node = node.NextSibling)
            {
                //case "initial":
                if (node.LocalName == "initial")
                {
                    BasicState initialState = ParseState(node);
                    initialState.StateType = StateType.INITIAL;
                    states.Add(initialState);
                }
                //case "state":
                if (node.LocalName == "state")
                {
                    BasicState defaultState = ParseState(node);
                    states.Add(defaultState);
                }
                //case "parallel":
                else if (node.LocalName == "parallel")
                {
                    BasicState parallelState = ParseState(node);
                    parallelState.StateType = StateType.PARALLEL;
                    states.Add(parallelState);
                }
                //case "final":
                else if (node.LocalName == "final")
                {
                    BasicState finalState = ParseState(node);
                    finalState.StateType = StateType.FINAL;
                    states.Add(finalState);
                }
            }

            // link transition targets
            foreach (TempTransition temp in transitions)
            {
                // target is a space-separated id list; e.g. "a b" links to both states. Ids not
                // found among the parsed states are dropped, and a transition with no resolved
                // target is not attached at all.
                string[] ids = temp.TargetStateIds.Split(' ');
                List<BasicState> targets = new List<BasicState>();
                foreach (string s in ids)
                {
                    BasicState tmp = GetStateByName(states, s);
                    if (tmp != null)
                        targets.Add(tmp);
                }
                temp.t.TargetStates = targets;

                // add transitions to StartState
                if (targets.Count > 0)
                {
                    // With a chart set, the chart registers the transition; otherwise it goes
                    // straight onto its start state's list.
                    if (chart != null)
                        chart.AddTransition(temp.t, temp.t.StartState);
                    else temp.t.StartState.Transitions.Add(temp.t);
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the StateChart by building an XMLNode into
        /// State and Transition objects and inserting them in the States List..
        /// </summary>
        /// <param name="node">XMLNode.</param>
        /// <param name="states">List of states.</param>
        /// <returns>Success</returns>
        public bool StateChartFromXml(XmlNode scxmlNode, StateChartTemplate sc)
        {
    // All states are parsed before any target is resolved by name. Unlike SubtreeFromXml, every
    // transition is added here, even one whose targets all failed to resolve. doc and chart are
    // cleared afterwards.
    chart = sc;
    doc = scxmlNode.OwnerDocument;

    XmlNode node = scxmlNode;

    transitions = new List<TempTransition>();
    ParseStateChart(node);

    // link transition targets
    foreach (TempTransition temp in transitions)
    {
        string[] ids = temp.TargetStateIds.Split(' ');
        List<BasicState> targets = new List<BasicState>();
        foreach (string s in ids)
        {
            BasicState tmp = chart.GetStateByName(s);
            if (tmp != null)
                targets.Add(tmp);
        }
        temp.t.TargetStates = targets;
        chart.AddTransition(temp.t, temp.t.StartState);
    }

    doc = null;
    chart = null;

    return true;
        }

        /// <summary>
        /// Loads the StateChart by building an XMLNode into
        /// State and Transition objects and inserting them in the States List.
        /// </summary>
        /// <param name="node">XMLNode.</param>
        /// <param name="states">List of states.</param>
        /// <returns>Success</returns>
        public bool ImportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // set chart id
            this.dbFactory = dbFactory;
            // The id is the file name between the last backslash and the last dot; e.g.
            // "C:\charts\door.scxml" and "door.scxml" both give "door". There must be a dot after
            // the last backslash, or the length goes negative and Substring throws.
            sc.StateChartRoot.Id = filename.Substring(filename.LastIndexOf('\\') + 1, filename.LastIndexOf('.') - filename.LastIndexOf('\\') - 1);

            doc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(filename);
            return StateChartFromXml(doc.DocumentElement, sc);
        }

        /// <summary>
        /// Loads the StateChart by building an XMLNode into
        /// State and Transition objects and inserting them in the States List.
        /// </summary>
        /// <param name="node">XMLNode.</param>
        /// <param name="states">List of states.</param>
        /// <returns>Success</returns>
        public bool ImportStateChartFromString(string id, string data, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // set chart id
            this.dbFactory = dbFactory;
            sc.StateChartRoot.Id = id;

            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(data);
            return StateChartFromXml(doc.DocumentElement, sc);
        }

        public bool ImportStateChartFromDoc(string id, XmlDocument doc, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // set chart id
            this.dbFactory = dbFactory;
            sc.StateChartRoot.Id = id;

            // The given document is used as is; it is not reloaded.
            this.doc = doc;

            return StateChartFromXml(doc.DocumentElement, sc);
        }

        public bool ImportStateChartFromNode(string id, XmlNode node, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // set chart id
            this.dbFactory = dbFactory;
            sc.StateChartRoot.Id = id;

            this.doc = node.OwnerDocument;

            return StateChartFromXml(node, sc);
        }

        /// <summary>
        /// Top-level elements other than initial, state, parallel and final are ignored. The
        /// initialstate attribute is looked up only after all top-level states are added, so it may
        /// name a state declared anywhere.
        /// </summary>
        protected virtual void ParseStateChart(XmlNode stateChartNode)
        {
            for (XmlNode node = stateChartNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.LocalName == "initial")
                {
                    BasicState initialState = ParseState(node);
                    initialState.StateType = StateType.INITIAL;
                    chart.AddSubtree(initialState, null);
                }
                else if (node.LocalName == "state")
                {
                    BasicState defaultState = ParseState(node);
                    chart.AddSubtree(defaultState, null);
                }
                else if (node.LocalName == "parallel")
                {
                    BasicState parallelState = ParseState(node);
                    parallelState.StateType = StateType.PARALLEL;
                    chart.AddSubtree(parallelState, null);
                }
                else if (node.LocalName == "final")
                {
                    BasicState finalState = ParseState(node);
                    finalState.StateType = StateType.FINAL;
                    chart.AddSubtree(finalState, null);
                }
            }

            // set initial state
            if (stateChartNode.Attributes["initialstate"] != null)
                chart.StateChartRoot.InitialState = chart.GetStateByName(stateChartNode.Attributes["initialstate"].Value);
        }

        /// <summary>
        /// Parses a state from a XmlNode.
        /// </summary>
        /// <param name="stateNode">The XmlNode containing the state.</param>
        /// <returns>The corresponding State.</returns>
        protected virtual BasicState ParseState(XmlNode stateNode)
        {
            // A missing id becomes the empty string. With a chart present the id goes through
            // chart.GetValidId; without one (subtree import) it is kept unchanged.
            BasicState state = new BasicState(dbFactory);
            string id = "";
            if (stateNode.Attributes["id"] != null)
                id = stateNode.Attributes["id"].Value;
            if (chart != null)
                state.Id = chart.GetValidId(id);
            else state.Id = id;
            // Children are handled in document order and substates are parsed recursively.
            // Transitions only get their start state here; the caller links their targets.
            for (XmlNode node = stateNode.FirstChild; node != null; node = node.NextSibling)
            {
                // transitions
                if (node.LocalName == "transition")
                {
                    TempTransition temp = ParseTransition(node);
                    temp.t.StartState = state;
                    transitions.Add(temp);
                }
                // sub states
                if (node.LocalName == "initial")
                {
                    BasicState initialState = ParseState(node);
                    initialState.StateType = StateType.INITIAL;
                    state.AddSubtree(initialState);
                }

                if (node.LocalName == "history")
                {
                    // The history type defaults to shallow; any value other than "deep" also gives
                    // shallow, matching what AddState writes.
                    BasicState historyState = ParseState(node);
                    if (node.Attributes["type"] == null)
                        historyState.StateType = StateType.SHALLOW_HISTORY;
                    else historyState.StateType = (node.Attributes["type"].Value == "deep" ? StateType.DEEP_HISTORY : StateType.SHALLOW_HISTORY);
                    state.AddSubtree(historyState);
                }

                if (node.LocalName == "state")
                {
                    BasicState subState = ParseState(node);
                    state.AddSubtree(subState);
                }

                if (node.LocalName == "parallel")
                {
                    BasicState subState = ParseState(node);
                    subState.StateType = StateType.PARALLEL;
                    state.AddSubtree(subState);
                }

                if (node.LocalName == "final")
                {
                    BasicState subState = ParseState(node);
                    subState.StateType = StateType.FINAL;
                    state.AddSubtree(subState);
                }

                // onentry
                if (node.LocalName == "onentry")
                {
                    // If several onentry or onexit elements appear, the last one wins. One without
                    // <script> children sets the action to null.
                    IAction action = ParseAction(node);
                    state.OnEntryAction = action;
                }
                // onexit
                if (node.LocalName == "onexit")
                {
                    IAction action = ParseAction(node);
                    state.OnExitAction = action;
                }
                // properties
                if (node.LocalName == "properties")
                {
                    StateProperties properties = ParseProperties(node);
                    state.Properties = properties;
                }
            }
            return state;
        }


        /// <summary>
        /// Parses a transition from a XmlNode.
        /// </summary>
        /// <param name="transitionNode">The XmlNode containing the transition.</param>
        /// <returns>The corresponding transition.</returns>
        protected virtual TempTransition ParseTransition(XmlNode transitionNode)
        {
            TempTransition temp = new TempTransition();
            temp.t = new Transition(dbFactory);
            
            // The transition id defaults to "transition" when the attribute is absent.
            string id = "transition";
            if (transitionNode.Attributes["id"] != null)
                id = transitionNode.Attributes["id"].Value;
            if (chart != null)
                temp.t.Id = chart.GetValidId(id);
            else temp.t.Id = id;
            // A transition element must carry a target attribute.
            temp.TargetStateIds = transitionNode.Attributes["target"].Value;
            if (transitionNode.Attributes["event"] != null)
                temp.t.EventString = transitionNode.Attributes["event"].Value;
            if (transitionNode.Attributes["cond"] != null)
                temp.t.Condition = ParseCondition(transitionNode.Attributes["cond"].Value);
            // <script> children of the transition element itself become its action.
            temp.t.TransitionAction = ParseAction(transitionNode);

            return temp;
        }

        /// <summary>
        /// Parses the condition from a string.
        /// </summary>
        /// <param name="conditionString">The condition content.</param>
        /// <returns>The corresponding condition.</returns>
        protected virtual ICondition ParseCondition(string conditionString)
        {
            return dbFactory.createCondition(conditionString);
        }

        /// <summary>
        /// Parses the action from an XmlNode.
        /// </summary>
        /// <param name="actionsParentNode">XmlNode containing the action content.</param>
        /// <returns>The corresponding action.</returns>
        protected virtual IAction ParseAction(XmlNode actionsParentNode)
        {
            return dbFactory.createActionFromXml(actionsParentNode);
        }
        
        /// <summary>
        /// Parses the properties from an XmlNode.
        /// </summary>
        /// <param name="node">The XmlNode containing the action content.</param>
        /// <returns>The StateProperties.</returns>
        /// <remarks>Caution! Parameter may never be Null!</remarks>
        protected virtual StateProperties ParseProperties(XmlNode node)
        {
            StateProperties stateprop = new StateProperties();
            stateprop.ParseFromXml(node);
            return stateprop;
        }
        #endregion
        #region IStateChartExporter Members

        /// <summary>
        /// Saves a settings of states and transitions by building an XMLNode into
        /// State and Transition objects and inserting them in the list of states.
        /// NOTE: This differs from ExportStateChart in that it does not attempt to save
        /// the graphics values!  This trims size and consumption to only what is really
        /// needed.
        /// </summary>
        /// <param name="node">XML Node to store info into.</param>
        /// <param name="states">List of states for the chart.</param>
        /// <returns>Success.</returns>
        public bool SubtreeToXml(List<BasicState> states, XmlNode node)
        {
            // doc is taken from the target node, so node must belong to a document. chart is not
            // set on this path.
            this.doc = node.OwnerDocument;
            foreach (var state in states)
            {
                AddState(state, node);
            }
            return true;
        }

        /// <summary>
        /// Saves the StateChart by building an XMLNode into
        /// State and Transition objects and inserting them in the States List.
        /// NOTE: This differs from ExportStateChart in that it does not attempt to save
        /// the graphics values!  This trims size and consumption to only what is really
        /// needed.
        /// </summary>
        /// <param name="node">XMLNode.</param>
        /// <param name="states">List of states.</param>
        /// <returns>Success</returns>
        public bool StateChartToXml(XmlNode node, StateChartTemplate sc)
        {
            chart = sc;
            doc = node.OwnerDocument;

            // node must be an XmlElement so that attributes can be set on it.
            XmlElement stateChartElement = node as XmlElement;
            if (chart.StateChartRoot.InitialState != null)
                stateChartElement.SetAttribute("initialstate", chart.StateChartRoot.InitialState.Id);

            foreach (BasicState state in chart.StateChartRoot.States)
            {
                AddState(state, stateChartElement);
            }
            return true;
        }

        public bool ExportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // set chart id
            this.dbFactory = dbFactory;
    chart = sc;
    doc = new XmlDocument();
    // The root is filled while still detached and is appended to the document afterwards;
    // CreateElement only needs doc as the owner.
    XmlElement root = doc.CreateElement("scxml");
    StateChartToXml(root, sc);

    doc.AppendChild(root);
    doc.Save(filename);
    
    doc = null;
    chart = null;

    return true;
        }

        public bool ExportStataChartToXml(out XmlDocument result, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
    this.dbFactory = dbFactory;
    chart = sc;
    doc = new XmlDocument();
    XmlElement root = doc.CreateElement("scxml");
    StateChartToXml(root, sc);

    doc.AppendChild(root);
    result = doc;

    doc = null;
    chart = null;

    return true;
        }

        protected virtual void AddState(BasicState state, XmlNode parentnode)
        {
            // Both history kinds map to <history>, and only deep writes type="deep", since the
            // importer reads a missing type as shallow. Unknown types are written as <state>.
            XmlElement stateNode = null;
            switch (state.StateType)
            {
                case StateType.DEEP_HISTORY:
                    stateNode = doc.CreateElement("history");
                    stateNode.SetAttribute("type", "deep");
                    break;
                case StateType.DEFAULT:
                    stateNode = doc.CreateElement("state");
                    break;
                case StateType.FINAL:
                    stateNode = doc.CreateElement("final");
                    break;
                case StateType.INITIAL:
                    stateNode = doc.CreateElement("initial");
                    break;
                case StateType.PARALLEL:
                    stateNode = doc.CreateElement("parallel");
                    break;
                case StateType.SHALLOW_HISTORY:
                    stateNode = doc.CreateElement("history");
                    break;
                default:
                    stateNode = doc.CreateElement("state");
                    break;
            }
            // Children are written as substates, transitions, onentry, onexit, then properties.
            // The element is attached to its parent last, after its subtree is complete.
            stateNode.SetAttribute("id", state.Id);

            // save substates
            foreach ( BasicState childState in state.SubStates)
                AddState(childState, stateNode);
            // save transitions
            foreach (Transition transition in state.Transitions)
                AddTransition(transition, stateNode);
            // save onentry
            if (state.OnEntryAction != null)
            {
                XmlElement entryNode = doc.CreateElement("onentry");
                AddAction(state.OnEntryAction, entryNode);        
                stateNode.AppendChild(entryNode);
            }
            // save onexit
            if (state.OnExitAction != null)
            {
                    XmlElement exitNode = doc.CreateElement("onexit");
                    AddAction(state.OnExitAction, exitNode);    
                    stateNode.AppendChild(exitNode);
            }
            // save properties
            if (state.Properties != null)
            {
                XmlElement propertiesNode = doc.CreateElement("properties");
                AddProperties(state.Properties, propertiesNode);
                stateNode.AppendChild(propertiesNode);
            }

            parentnode.AppendChild(stateNode);
        }
        protected virtual void AddTransition(Transition transition, XmlNode parentNode)
        {
            // The target is read back by the importer as a space-separated id list. The event
            // attribute is left out when EventString is null or empty, so reimporting leaves it
            // unset.
            XmlElement transitionNode = doc.CreateElement("transition");
            transitionNode.SetAttribute("id", transition.Id);
            transitionNode.SetAttribute("target", transition.GetTargetStateIdString());
            
            // save condition
            if (transition.Condition != null)
                AddCondition(transition.Condition, transitionNode);
            // save event
            if ( transition.EventString != null && transition.EventString != "")
                transitionNode.SetAttribute("event", transition.EventString);

            // save action
            if (transition.TransitionAction != null)
                AddAction(transition.TransitionAction, transitionNode);
            
            parentNode.AppendChild(transitionNode);
        }

        protected virtual void AddCondition(ICondition condition, XmlElement parentNode)
        { 
                // save condition
            string conditionString = condition.ExportToString();
            parentNode.SetAttribute("cond", conditionString);
        }
        protected virtual void AddAction(IAction action, XmlNode parentNode)
        {
            // The action writes its own child elements (e.g. <script> for ScriptAction), which the
            // importer then reads back as action content.
            action.ExportToXml(parentNode);
        }

        protected virtual void AddProperties(StateProperties properties, XmlElement propertiesNode)
        {          
            properties.ExportToXml(propertiesNode);
        }
        #endregion
    }
}
