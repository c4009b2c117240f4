/*
 * Wraps another IDataBinding and forwards every call to it, adding error handling around script
 * execution, condition evaluation and action execution. An exception there is logged to the Unity
 * log as a warning plus the exception, and the call returns null, false or nothing instead of
 * throwing. SetProject only records the project name, and stops the wrapped binding first when a
 * name was already set.
 */
using GalsaNia.StateChart.Engine;
using UnityEngine;
using System;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game
{
	class UnityDataBinding : IDataBinding
	{
        /// <summary>
        /// Only compared with null by SetProject; the name is never passed to the wrapped binding.
        /// </summary>
        private string projectName;

		private IDataBinding _impl = null;

        /// <summary>
        /// Initializes a new instance of the UnityDataBinding class.
        /// </summary>
        /// <param name="impl">Binding to one of the implemented data bindings.</param>
		public UnityDataBinding(IDataBinding impl) {
			_impl = impl;
		}

		public void FromXml(XmlNode databinding)
		{
		}

		public void ToXml(XmlElement databinding) {
		}

        public  void SetProject(string projectName) 
        {
            // Switching projects stops the current binding; starting it again is left to the
            // caller through Start.
            if (this.projectName != null)
            {
                Stop();
            }
            this.projectName = projectName;
		}

        public bool Start()
        {
            return _impl.Start();       
        }

        public void Stop()
        {
            _impl.Stop();
        }

        public object[] ExecuteScript(string script, object eventdata,InstanceId instanceId)
        {
            try
            {
				return _impl.ExecuteScript (script, eventdata, instanceId);
            } catch(Exception e) {
                Debug.LogWarning("Unable to exeucte Script '" + script + "'");
                Debug.LogException(e);
                // Null stands for a failed script, so callers must accept a null result.
                return null;
            }
        }
        
        public bool EvaluateCondition(ICondition condition, object _eventdata, InstanceId instanceId)
        {
            try
            {
			    return _impl.EvaluateCondition(condition, _eventdata, instanceId);
            }
            catch (Exception e)
            {
			    Debug.LogWarning ("Unable to evaluate Condition '" + condition.GetIdentifierString () + "': " + condition.ExportToString());
                Debug.LogException(e);
                // A condition that throws evaluates as false.
                return false;
            }
        }

        public void ExecuteAction(IAction action, object _eventdata, InstanceId instanceId)
        {
            try
            {
			    _impl.ExecuteAction(action, _eventdata, instanceId);
            }
            catch (Exception e)
            {
			    Debug.LogWarning ("Unable to exeucte Action '" + action.GetIdentifierString () + "': " + action.ExportToString());
                // A failed action is only logged, and the caller continues as if it had run.
                Debug.LogException(e);
            }
        }

		public void StartInstance(InstanceId instanceId) {
			_impl.StartInstance (instanceId);
		}

		public void StopInstance(InstanceId instanceId) {
			_impl.StopInstance (instanceId);
		}

        /// <summary>
        /// Getter and setter both pass straight through, so the preprocessor lives on the wrapped
        /// binding.
        /// </summary>
        public IScriptPreprocessor Preprocessor
        {
            get
            {
                return _impl.Preprocessor;
            }
            set
            {
				_impl.Preprocessor = value;
            }
        }

        public void SetStateProperties(StateProperties properties)
        {
			_impl.SetStateProperties(properties);
        }

		public void RemoveStateProperties() {
			_impl.RemoveStateProperties ();
		}

        public void RegisterBindingErrorEvent(DataBindingErrorHandler handler)
        {
			_impl.RegisterBindingErrorEvent(handler);
        }
	}
}
