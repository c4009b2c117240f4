/*
 * Builds sequence actions by type name and reads and writes them as XML. Initialize must run
 * first. It scans the executing assembly for SeqAction subclasses in the Actions namespace that
 * carry an ActionType attribute, and maps each attribute's name to its class. FromXml creates an
 * action from the "type" attribute, then sets its id and lets it read its own data. ToXml writes
 * type and id before the action's own data. Every created action that implements IScriptableAction
 * gets the binding factory given to Initialize.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Sequence
{
    public class BaseActionFactory
    {
        private IDataBindingFactory bindingFactory;

        public virtual void Initialize(IDataBindingFactory bindingFactory)
        {
            this.bindingFactory = bindingFactory;

            // Until this runs, knownBaseActions is null and every lookup method throws.
            knownBaseActions = GetActionsByNamespace(Assembly.GetExecutingAssembly(), "GalsaNia.Game.Core.Assets.Sequence.Actions");
        }

        public virtual String[] GetKnownTypes()
        {
            List<string> l = new List<string>(knownBaseActions.Keys);
            return l.ToArray();
        }

        public String GetCategoryByAction(String action)
        {
            if (knownBaseActions.ContainsKey(action))
            {
                ActionCategoryAttribute[] attributes = knownBaseActions[action].GetCustomAttributes(typeof(ActionCategoryAttribute), true) as ActionCategoryAttribute[];

                // Only the first category attribute counts. An unknown action, or one without the
                // attribute, yields null.
                if (attributes.Length > 0)
                {
                    return attributes[0].Category;
                }
            }

            return null;
        }

        public virtual SeqAction FromXml(XmlElement xml)
        {
            SeqAction result = BuildActionByTypeName(xml.GetAttribute("type"));
            // An unknown or empty type yields null, and the element is not read further.
            if (result != null)
            {
                result.Id = xml.GetAttribute("id");
                result.FromXml(xml);
            }

            return result;
        }

        public virtual void ToXml(SeqAction action, XmlElement xml)
        {
            string actionName = GetTypeNameByAction(action);
            // Actions without an ActionType attribute are skipped and leave the element untouched.
            if (!String.IsNullOrEmpty(actionName))
            {
                xml.SetAttribute("type", actionName);
                xml.SetAttribute("id", action.Id);
                action.ToXml(xml);
            }
        }

        public virtual Type GetTypeByTypeName(string type)
        {
            if (knownBaseActions.ContainsKey(type))
            {
                return knownBaseActions[type];
            }

            return null;
        }

        public virtual SeqAction BuildActionByTypeName(string type)
        {
            if (!String.IsNullOrEmpty(type))
            {
                if (knownBaseActions.ContainsKey(type))
                {
                    return BuildActionByType(knownBaseActions[type]);
                }
            }

            return null;
        }

        protected SeqAction BuildActionByType(Type type)
        {
            SeqAction a = Activator.CreateInstance(type) as SeqAction;
            // Registered types are SeqAction subclasses, so the cast succeeds. A missing
            // parameterless constructor makes CreateInstance throw instead.
            if (a != null && a is IScriptableAction)
            {
                (a as IScriptableAction).SetBinding(this.bindingFactory);
            }
            return a;
        }

        protected string GetTypeNameByAction(SeqAction action)
        {
            ActionTypeAttribute[] attributes = action.GetType().GetCustomAttributes(typeof(ActionTypeAttribute), true) as ActionTypeAttribute[];

            if (attributes == null || attributes.Length == 0)
            {
                return null;
            }

            return attributes[0].Type;
        }

        protected Dictionary<string, Type> GetActionsByNamespace(Assembly assembly, string value)
        {
            Dictionary<string, Type> list = new Dictionary<string, Type>();

            ActionTypeAttribute[] attributes;
            foreach (Type t in assembly.GetTypes())
            {
                // The namespace must match exactly, so classes in sub-namespaces are not
                // registered.
                if (t.Namespace != value)
                    continue;

                if (!t.IsSubclassOf(typeof(SeqAction)))
                    continue;

                attributes = t.GetCustomAttributes(typeof(ActionTypeAttribute), true) as ActionTypeAttribute[];
 

                if (attributes == null || attributes.Length == 0) continue;

                foreach (ActionTypeAttribute a in attributes)
                {
                    // When two classes claim the same type name, the first one GetTypes returns
                    // wins, and GetTypes has no fixed order.
                    if (!list.ContainsKey(a.Type))
                    {
                        list.Add(a.Type, t);
                    }
                }
            }
            return list;
        }

        Dictionary<String, Type> knownBaseActions;
    }

}
