using System;
using System.Xml;
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// DEFAULT is zero, so a StateType that was never assigned reads as DEFAULT.
    /// </summary>
    public enum StateType
    {
        /*! A default state. */
        DEFAULT = 0,
        /*! A state where all children are always active at the same time. */
        PARALLEL,
        /*! A final state. */
        FINAL,
        /*! A deep history state.  */
        DEEP_HISTORY,
        /*! A shallow history state.  */
        SHALLOW_HISTORY,
        /*! An initial state. */
        INITIAL,
    };

    /// <summary>
    /// Holds a transition whose endpoints are still ids. The importer collects these while parsing
    /// and links them only after every state has been added, so a transition may name a state that
    /// appears later in the file.
    /// </summary>
    public struct TempTransition
    {
        /// <summary>
        /// Transition is a reference type, so every copy of this struct shares one Transition
        /// object. Setting targets through a copy changes the object the chart receives.
        /// </summary>
        public Transition t;
        public string StartStateId;
        /// <summary>
        /// One or more state ids separated by single spaces, for example "s1 s2" for two targets.
        /// </summary>
        public string TargetStateIds;
    };

    /// <summary>
    /// A struct for properties as parameter object for callers.
    /// </summary>
    public struct Parameter
    {
        public string Name;
        public string Expression;
    }

    /// <summary>
    /// Serves as the Interface for the scripting languages and to the binding to data models.  New programming languages should implement the specified interface.
    /// </summary>
    public interface IDataBinding
    {
        bool EvaluateCondition(ICondition condition, object eventdata, InstanceId instanceId);
        void ExecuteAction(IAction action, object eventdata, InstanceId instanceId);
        object[] ExecuteScript(string script, Object eventdata, InstanceId instanceId);

        void FromXml(XmlNode databinding);
        void ToXml(XmlElement databinding);

        IScriptPreprocessor Preprocessor { get; set; }

        bool Start();
        void Stop();

        void StartInstance(InstanceId instanceId);
        void StopInstance(InstanceId instanceId);

        void SetStateProperties(StateProperties properties);
        void RemoveStateProperties();

        /// <summary>
        /// Registers a handler for raising dUIM or databinding Error events.
        /// </summary>
        /// <param name="handler">DataBindingErrorHandle or null to reset.</param>
        void RegisterBindingErrorEvent(DataBindingErrorHandler handler);
    }

    /// <summary>
    /// Serves as the Interface for importing of different statecharts.
    /// </summary>
    public interface IStateChartImporter
    {
        /// <summary>
        /// Loads the StateChart by building an XMLNode into
        /// State and Transition objects and inserting them in the States List.
        /// </summary>
        /// <returns>Success</returns>
        bool ImportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory);
    }

    /// <summary>
    /// Serves as the Interface for exporting of different statecharts.
    /// </summary>
    public interface IStateChartExporter
    {
        /// <summary>
        /// Saves the StateChart by building an XMLNode into
        /// State and Transition objects and inserting them in the States List.
        /// </summary>
        /// <returns>Success</returns>
        bool ExportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory);
    }

    /// <summary>
    /// Serves as the Interface for the creation of actions and conditions from file or xml data.
    /// </summary>
    public interface IDataBindingFactory
    {
        /// <summary>
        /// XMIImporter passes guard and script text exactly as read from the XMI attributes.
        /// </summary>
        ICondition createCondition(string condition);
        IAction createActionFromScript(string script);
        IAction createActionFromXml(XmlNode parentNode);
    }

    /// <summary>
    /// Serves as the interface between the State Chart representation
    /// of actions and the data binding/scripting language.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Save the action to the statechart XML file.
        /// </summary>
        void ExportToXml(XmlNode parentNode);

        /// <summary>
        /// Returns the script contents as string.
        /// </summary>
        string ExportToString();

        string GetIdentifierString();
        void Update(string newScript);
    }

    /// <summary>
    /// Serves as the interface between the State Chart representation
    /// of conditions and the data binding/scripting language.
    /// </summary>
    public interface ICondition
    {
    	string ExportToString();
        string GetIdentifierString();
        void Update(string newCondition);
    }

    /// <summary>
    /// Can preprocess scripts and replace tokens in script languages.
    /// </summary>
    public interface IScriptPreprocessor
    {
        /// <summary>
        /// The script preprocessor substitutes context tokens in conditions and script.
        /// </summary>
        /// <param name="script">the code where the token will be replaced.</param>
        /// <param name="callerId">the id of the state for scope information.</param>
        /// <returns>the altered code.</returns>
        string Process(string script, string callerId);
    }

    public delegate void DataBindingErrorHandler(object sender, DataBindingErrorEventArgs e);

}
