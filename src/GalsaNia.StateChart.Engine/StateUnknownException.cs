/*
 * Reports a state id that could not be resolved when an instance is started from saved ids. It
 * carries the interpreter, the unresolved id and the instance being started.
 */
using System;

namespace GalsaNia.StateChart.Engine
{
    public class StateUnknownException : Exception
    {
        public StateChartInterpreter StateChartInterpreter
        {
            get { return interpreter; }
            set { interpreter = value; }
        }

        public InstanceId InstanceId
        {
            get { return instance; }
            set { instance = value; }
        }

        public string StateId
        {
            get { return stateid; }
            set { stateid = value; }
        }

        /// <summary>
        /// No message is passed to the base Exception, so the details are available only through
        /// these properties.
        /// </summary>
        public StateUnknownException(StateChartInterpreter interpreter, string stateid, InstanceId instance)
        {
            this.stateid = stateid;
            this.instance = instance;
            this.interpreter = interpreter;
        }

        private string stateid;
        private InstanceId instance;
        private StateChartInterpreter interpreter;
    }
}
