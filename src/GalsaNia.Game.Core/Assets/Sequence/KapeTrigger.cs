/*
 * Links one input action of a sequence to a list of output actions and hands those outputs to the
 * owning sequence once, when its condition is met. The trigger type sets the condition. Start,
 * done, success and failure events of the input action are subscribed to through Register; a
 * Delayed trigger counts time in Update, and an Event trigger waits for a matching name in
 * EventSent. Each path ends in Activate, which sets Done and passes the outputs to the owner's
 * Prepare, and Reset clears Done and the timer so the trigger can fire again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.Game.Core.Assets.Sequence
{
    public class KapeTrigger
    {
        /// <summary>
        /// Resolves action ids into actions and receives the outputs when the trigger fires.
        /// </summary>
        private ActionSequence owner;

        public string InputId
        {
            get { return inputAction.Id; }
        }

        private TriggerType type;
        private SeqAction inputAction;
        private List<SeqAction> outputActions;

        /// <summary>
        /// Seconds counted by Update for Delayed triggers; Reset sets it back to zero.
        /// </summary>
        private float timeElapsed = 0;

        /// <summary>
        /// Yields the output ids in list order, or nothing while no output list exists.
        /// </summary>
        public IEnumerable<string> Outputs
        {
            get
            {
                if (outputActions != null)
                {
                    foreach (var action in outputActions)
                        yield return action.Id;
                }
            }
        }
        /// <summary>
        /// The live list, not a copy; it stays null until AddOutput or FromXml creates it.
        /// </summary>
        public List<SeqAction> OutputActions
        {
            get { return outputActions; }
        }

        public TriggerType Type
        {
            get { return type; }
        }

        #region Typed parameters

        /// <summary>
        /// In seconds, compared against timeElapsed in Update; also read and written for Event
        /// triggers.
        /// </summary>
        public float Delay { get; set; }
        public string Event { get; set; }
        
		#endregion

        /// <summary>
        /// Once set, Activate does nothing until Reset; it is also set when the input action is
        /// deactivated.
        /// </summary>
        public bool Done { get; private set; }

        public KapeTrigger(ActionSequence owner)
        {
            this.owner = owner;
        }

        public void Destroy()
        {
            Unregister(inputAction, type);
        }

        /// <summary>
        /// Lets the trigger fire again by clearing Done and restarting the delay count from zero.
        /// </summary>
        public void Reset()
        {
            Done = false;
            timeElapsed = 0;
        }

        /// <summary>
        /// The subscriptions move with the input: the old action loses this trigger's handlers for
        /// the current type, and then the new action, looked up by id in the owner, gains them.
        /// </summary>
        public void SetInput(string actionId)
        {
            if (inputAction != null)
            {
                Unregister(inputAction, Type);
            }

            inputAction = owner.GetActionById(actionId);

            Register(inputAction, Type);
        }

        /// <summary>
        /// The list is created on first use, and the id is resolved through the owner at once, so
        /// the action is looked up when it is added, not when the trigger fires.
        /// </summary>
        public void AddOutput(string actionId)
        {
            if (outputActions == null)
            {
                outputActions = new List<SeqAction>(1);
            }
            outputActions.Add(owner.GetActionById(actionId));
        }

        /// <summary>
        /// Removes the first list entry equal to the action the id resolves to; nothing happens
        /// when the list is null or holds no such entry.
        /// </summary>
        public void RemoveOutput(string actionId)
        {
            if (outputActions != null)
            {
                outputActions.Remove(owner.GetActionById(actionId));
            }
        }

        /// <summary>
        /// Removes the old type's handlers only when that type was not None, then adds the new
        /// type's handlers if an input exists. Calling SetType before SetInput just stores the
        /// type, and the later SetInput subscribes with it.
        /// </summary>
        public void SetType(TriggerType type)
        {
            if (this.type != TriggerType.None && inputAction != null)
            {
                Unregister(inputAction, this.type);
            }

            this.type = type;

            if (inputAction != null)
            {
                Register(inputAction, this.type);
            }
        }

        /// <summary>
        /// Order matters: the input is set while the type is still the old one, the outputs are
        /// rebuilt into a fresh list, and SetType then moves the subscriptions to the type read
        /// from the node.
        /// </summary>
        public void FromXml(XmlElement node)
        {
            SetInput(node.SelectSingleNode("input").Attributes["actionid"].Value);

            XmlNodeList listeners = node.SelectNodes("output");

            // Replaces any earlier outputs instead of adding to them.
            outputActions = new List<SeqAction>(listeners.Count);

            foreach (XmlElement listener in listeners)
                AddOutput(listener.Attributes["listenerid"].Value);

            var triggerType = node.Attributes["type"].Value;

            switch (triggerType)
            {
                case "OnStart":
                    SetType(TriggerType.OnStart);
                    break;
                case "OnDone":
                    SetType(TriggerType.OnDone);
                    break;
                case "OnSuccess":
                    SetType(TriggerType.OnSuccess);
                    break;
                case "OnFailed":
                    SetType(TriggerType.OnFailed);
                    break;
                // Delayed needs a delay attribute in seconds; an Event trigger also reads a delay,
                // as well as the event name.
                case "Delayed":
                    SetType(TriggerType.Delayed);
                    Delay = float.Parse(node.Attributes["delay"].Value, CultureInfo.InvariantCulture);
                    break;
                case "Event":
                    SetType(TriggerType.Event);
                    Event = node.Attributes["event"].Value;
                    Delay = float.Parse(node.Attributes["delay"].Value, CultureInfo.InvariantCulture);
                    break;
                // An unknown type name leaves the current type unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Appends one trigger element that holds the type attribute, an input child and one output
        /// child per output id.
        /// </summary>
        public void ToXml(XmlElement node)
        {
            XmlElement element = node.OwnerDocument.CreateElement("trigger");

            switch (Type)
            {
                case TriggerType.OnStart:
                    element.SetAttribute("type", "OnStart");
                    break;
                case TriggerType.OnDone:
                    element.SetAttribute("type", "OnDone");
                    break;
                case TriggerType.OnSuccess:
                    element.SetAttribute("type", "OnSuccess");
                    break;
                case TriggerType.OnFailed:
                    element.SetAttribute("type", "OnFailed");
                    break;
                case TriggerType.Event:
                    element.SetAttribute("type", "Event");
                    element.SetAttribute("event", Event);
                    element.SetAttribute("delay", Delay.ToString(CultureInfo.InvariantCulture));
                    break;
                // Every type not listed above, None included, is written as Delayed together with
                // its delay.
                default:
                    element.SetAttribute("type", "Delayed");
                    element.SetAttribute("delay", Delay.ToString(CultureInfo.InvariantCulture));
                    break;
            }

            XmlElement input = node.OwnerDocument.CreateElement("input");
            input.SetAttribute("actionid", InputId);
            element.AppendChild(input);

            var outputs = Outputs;
            foreach (var output in outputs)
            {
                XmlElement outputElement = node.OwnerDocument.CreateElement("output");
                outputElement.SetAttribute("listenerid", output);
                element.AppendChild(outputElement);
            }

            node.AppendChild(element);
        }

        /// <summary>
        /// Each registration also hooks the input's deactivation, which closes a non-delayed
        /// trigger. None, Delayed and Event add nothing else, because they fire from Update or
        /// EventSent.
        /// </summary>
        private void Register(SeqAction action, TriggerType type)
        {
            inputAction.ActionDeactivated += OnInputActionDeactivated;

            switch (type)
            {
                case TriggerType.OnStart:
                    RegisterActionStarted(action);
                    break;
                case TriggerType.OnDone:
                    RegisterActionDone(action);
                    break;
                case TriggerType.OnSuccess:
                    RegisterActionSuccess(action);
                    break;
                case TriggerType.OnFailed:
                    RegisterActionFailed(action);
                    break;
                default:
                    break;
            }
        }
        private void Unregister(SeqAction action, TriggerType type)
        {
            inputAction.ActionDeactivated -= OnInputActionDeactivated;

            switch (type)
            {
                case TriggerType.OnStart:
                    UnregisterActionStarted(action);
                    break;
                case TriggerType.OnDone:
                    UnregisterActionDone(action);
                    break;
                case TriggerType.OnSuccess:
                    UnregisterActionSuccess(action);
                    break;
                case TriggerType.OnFailed:
                    UnregisterActionFailed(action);
                    break;
                default:
                    break;
            }
        }

        private void OnTriggered(SeqAction sender)
        {
            Activate();
        }

        /// <summary>
        /// Converts milliseconds to seconds and fires once the total reaches Delay. For example,
        /// with Delay 1, four calls of 250 ms add up to 1.0 and fire on the fourth call. Other
        /// types ignore time.
        /// </summary>
        public void Update(int milliseconds)
        {
            if (type == TriggerType.Delayed)
            {
                timeElapsed += (milliseconds / 1000f);
                if (timeElapsed >= Delay)
                {
                    Activate();
                }
            }
        }

        /// <summary>
        /// Fires only for an Event trigger whose event name equals evt exactly; the stored delay is
        /// not waited for here.
        /// </summary>
        public void EventSent(string evt)
        {
            if (type == TriggerType.Event && Event == evt)
            {
                Activate();
            }
        }

        /// <summary>
        /// The Done guard lets any firing path hand the outputs to the owner at most once between
        /// resets.
        /// </summary>
        private void Activate()
        {
            if (!Done)
            {
                Done = true;
                owner.Prepare(outputActions);
            }
        }

        private void Cancel()
        {
            if (!Done)
            {
                Done = true;
            }
        }

        #region ActionEvents

        /// <summary>
        /// Each register and unregister helper checks the action's kind and throws for one that
        /// lacks the event. OnStart needs a TimeAction, OnDone a TimeAction or InstantAction, and
        /// OnSuccess and OnFailed a BranchedAction.
        /// </summary>
        private void RegisterActionStarted(SeqAction action)
        {
            if (action is TimeAction)
                (action as TimeAction).ActionStarted += OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionStarted' Event");
        }

        private void UnregisterActionStarted(SeqAction action)
        {
            if (action is TimeAction)
                (action as TimeAction).ActionStarted -= OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionStarted' Event");
        }

        private void RegisterActionDone(SeqAction action)
        {
            if (action is TimeAction)
                (action as TimeAction).ActionDone += OnTriggered;
            else if (action is InstantAction)
                (action as InstantAction).ActionDone += OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionStarted' Event");
        }

        private void UnregisterActionDone(SeqAction action)
        {
            if (action is TimeAction)
                (action as TimeAction).ActionDone -= OnTriggered;
            else if (action is InstantAction)
                (action as InstantAction).ActionDone -= OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionStarted' Event");
        }

        private void RegisterActionSuccess(SeqAction action)
        {
            if (action is BranchedAction)
                (action as BranchedAction).ActionSuccess += OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionSuccess' Event");
        }

        private void UnregisterActionSuccess(SeqAction action)
        {
            if (action is BranchedAction)
                (action as BranchedAction).ActionSuccess -= OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionSuccess' Event");
        }

        private void RegisterActionFailed(SeqAction action)
        {
            if (action is BranchedAction)
                (action as BranchedAction).ActionFailed += OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionFailed' Event");
        }

        private void UnregisterActionFailed(SeqAction action)
        {
            if (action is BranchedAction)
                (action as BranchedAction).ActionFailed -= OnTriggered;
            else
                throw new Exception("Invalid Actiontype for 'ActionFailed' Event");
        }

        /// <summary>
        /// A Delayed trigger keeps counting after its input is deactivated; any other type is
        /// marked done so it can no longer fire.
        /// </summary>
        private void OnInputActionDeactivated(SeqAction action)
        {
            if (type != TriggerType.Delayed)
            {
                Done = true;
            }
        }

        #endregion

        /// <summary>
        /// Invalid without an input or without any non-null output; as a side effect, null outputs
        /// are removed from the list.
        /// </summary>
        internal bool IsValid()
        {
            if (inputAction == null)
                return false;

            outputActions.RemoveAll((action) => action == null);
            if (outputActions.Count == 0)
                return false;

            return true;
        }
    }
}
