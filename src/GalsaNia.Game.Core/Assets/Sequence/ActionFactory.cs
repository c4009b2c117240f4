/*
 * Maps action type names to SeqAction subclasses, and builds and serializes sequence actions. Init
 * scans the executing assembly and creates one instance of each SeqAction subclass to read its
 * Type name. Every other public or internal method throws until Init has run. BuildActionByName
 * and GetTypes use that map, while FromXml and ToXml use their own fixed name lists and do not
 * consult it. XML goes through a type attribute, an optional id attribute and the action's own
 * FromXml or ToXml.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.StateChart.Engine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence
{
    public class ActionFactory
    {
        /// <summary>
        /// Keys are the strings each action's Type property returns, not class names.
        /// </summary>
        private Dictionary<string, Type> actions;

        private bool initialized;

        /// <summary>
        /// Handed to the ScriptAction and ConditionAction constructors by createActionInstance.
        /// </summary>
        private IDataBindingFactory factory;

        private ActionFactory()
        {
            this.actions = new Dictionary<string, Type>();
            this.initialized = false;
        }

        public void Init(IDataBindingFactory factory)
        {
            // Clearing first lets Init run again without Add throwing on names already present.
            // The factory must be stored before the scan, because the scan itself creates
            // ScriptAction and ConditionAction instances with it.
            this.actions.Clear();
            this.factory = factory;

            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (Type t in types)
            {
                if (t.IsSubclassOf(typeof(SeqAction)))
                {
                    // A type that cannot be instantiated, such as an abstract class or one whose
                    // constructor throws, gives null here and is left out.
                    String typeName = GetTypeNameByType(t);
                    if (typeName != null)
                    {
                        // Add throws if two classes report the same Type name, which aborts Init
                        // with initialized still false.
                        actions.Add(typeName, t);
                    }
                }
            }
            this.initialized = true;
        }

        private void CheckInitialization()
        {
            if (!initialized)
            {
                throw new Exception("ActionFactory is not yet initialized.");
            }
        }

        public string[] GetTypes()
        {
            CheckInitialization();
            String[] names = new String[actions.Count];
            actions.Keys.CopyTo(names, 0);
            return names;
        }

        public SeqAction BuildActionByName(String name)
        {
            CheckInitialization();
            if (actions.ContainsKey(name))
            {
                // Each call creates a new instance, and an unknown name yields null rather than an
                // exception.
                return createActionInstance(actions[name]);
            }
            return null;
        }

        private SeqAction createActionInstance(Type type)
        {
            SeqAction action = null;
            // These two are built through a constructor taking the binding factory. Every other
            // action type needs a parameterless constructor.
            if (type == typeof(ScriptAction) || type == typeof(ConditionAction))
            {
                action = Activator.CreateInstance(type, factory) as SeqAction;
            }
            else
            {
                action = Activator.CreateInstance(type) as SeqAction;
            }
            return action;
        }

        internal SeqAction FromXml(XmlNode anode, IDataBindingFactory factory)
        {
            CheckInitialization();

            // A node without a type attribute, or with a type not listed below, yields null.
            if (anode.Attributes["type"] == null)
            {
                return null;
            }

            String type = anode.Attributes["type"].Value;

            SeqAction action = null;

            if (type == "SpeachAction")
            {
                action = new SpeachAction();
            }
            else if (type == "OnScreenTextAction")
            {
                action = new OnScreenTextAction();
            }
            else if (type == "MoveToInteractionTargetAction")
            {
                action = new MoveToInteractionTargetAction(); 
            }
            else if (type == "MoveToPositionAction")
            {
                action = new MoveToPositionAction();
            }
            else if (type == "MoveAndPlayAction")
            {
                action = new MoveAndPlayAction();
            }
            else if (type == "AutoInteractionAction")
            {
                action = new AutoInteractionAction();
            }
            else if (type == "ScriptAction")
            {
                // ScriptAction and ConditionAction get the factory passed to this method, not the
                // one given to Init.
                action = new ScriptAction();
                (action as ScriptAction).SetBinding(factory);
            }
            else if (type == "StubAction")
            {
                action = new StubAction();
            }
            else if (type == "ConditionAction")
            {
                action = new ConditionAction();
                (action as ConditionAction).SetBinding(factory);
            }
            else if (type == "WaitAction")
            {
                action = new WaitAction();
            }
            else if (type == "PlaySoundAction")
            {
                // The XML name PlaySoundAction maps to the SoundAction class, and ToXml writes the
                // same name back.
                action = new SoundAction();
            }
            else if (type == "ShotAction")
            {
                action = new ShotAction();
            }
            else
            {
                return null;
            }

            // The id is set before the action reads its own attributes.
            if (anode.Attributes["id"] != null)
            {
                action.Id = anode.Attributes["id"].Value;
            }

            action.FromXml(anode);
            return action;
        }

        internal void ToXml(XmlElement anode, SeqAction a)
        {
            CheckInitialization();

            String type = "";
            // The first matching is-test wins, so a class deriving from another listed class must
            // be tested before its base. An action matching none is written with an empty type.
            if (a is OnScreenTextAction)
            {
                type = "OnScreenTextAction";
            }
            else if (a is SpeachAction)
            {
                type = "SpeachAction";
            }
            else if (a is MoveToInteractionTargetAction)
            {
                type = "MoveToInteractionTargetAction";
            }
            else if (a is MoveAndPlayAction)
            {
                type = "MoveAndPlayAction";
            }
            else if (a is MoveToPositionAction)
            {
                type = "MoveToPositionAction";
            }
            else if (a is AutoInteractionAction)
            {
                type = "AutoInteractionAction";
            }
            else if (a is ScriptAction)
            {
                type = "ScriptAction";
            }
            else if (a is StubAction)
            {
                type = "StubAction";
            }
            else if (a is ConditionAction)
            {
                type = "ConditionAction";
            }
            else if (a is WaitAction)
            {
                type = "WaitAction";
            }
            else if (a is SoundAction)
            {
                type = "PlaySoundAction";
            }
            else if (a is ShotAction)
            {
                type = "ShotAction";
            }

            // A null Id writes no id attribute, and FromXml leaves Id untouched when the attribute
            // is absent.
            if (a.Id != null)
            {
                anode.SetAttribute("id", a.Id);
            }

            anode.SetAttribute("type", type);

            a.ToXml(anode);
        }

        private String GetTypeNameByType(Type t)
        {
            try
            {
                // Type is an instance property, so a throwaway instance is built only to read it.
                SeqAction tmp = createActionInstance(t);
                return tmp.Type;
            }
            catch (Exception)
            {
                return null;
            }            
        }

    }
    
    public class ActionEventArgs : EventArgs
    {
        public  ActionEventArgs() 
         {

         }
     }


}
