/*
 * Runs in-game dialog with a character as well as standalone choice prompts, and reports through
 * ActiveChanged when either one starts or ends. StartDialog picks a character and topic group,
 * StartSubDialog loads that group's active topics and waits for input, and SelectOption plays the
 * chosen topic's sequence through the context's SequencePlayer before either exiting or offering
 * the refreshed topics again. Choices are collected with AddChoice and offered by QueryChoice, and
 * selecting one sends the choice name to the receiving logic. A non-null character marks dialog
 * mode and queryChoice marks choice mode, and StartDialog and QueryChoice each refuse to start
 * while the other mode is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
	public class DialogSystem : GameComponent
	{
		/// <summary>
		/// Decides what Options yields and how SelectOption interprets an index; None makes
		/// SelectOption throw.
		/// </summary>
		public enum DialogOptionType
		{
			None, Dialog, Choices
		}

		public EventUtil<DialogSystemActiveChanged> ActiveChanged = new EventUtil<DialogSystemActiveChanged>();
		public delegate void DialogSystemActiveChanged(object sender, DialogSystemActiveChangedEventArgs e);

		#region active state
		/// <summary>
		/// Only SetActive changes this, so listeners are notified only on real transitions.
		/// </summary>
		private bool _active = false;
		public bool IsActive {
			get {
				return _active;
			}
		}

		void SetActive (bool active)
		{
			if (_active != active) {
				// only set is it changed
				// so code checking for the Active flag in callback cant cause infinite loops
				_active = active;
				RaiseActiveChanged (active);
			}
		}

		void RaiseActiveChanged(bool active)
		{
			ActiveChanged.Invoke (new object[] { this, new DialogSystemActiveChangedEventArgs (this, active) });
		}
		#endregion

		#region exposed info
		public Character ActiveDialogCharater {
			get { return character; }
		}

		public Topic CurrentTopic {
			get { return currentTopic; }
		}

		public Topic PreviousTopic {
			get { return previousTopic; }
		}

		public DialogOptionType OptionType { get; private set; }
		/// <summary>
		/// Set when input is awaited and cleared when an option is selected.
		/// </summary>
		public bool HasPendingOptions { get; private set;}

		/// <summary>
		/// In dialog mode this yields the current title of each topic, logging an error for a topic
		/// without a title and skipping it; in choice mode it yields the choice texts in dictionary
		/// order; with OptionType None it yields nothing.
		/// </summary>
		public IEnumerable<TextAsset> Options {
			get { 
				if (OptionType == DialogOptionType.Dialog) {
					// foreach is already implemented for array
					// performance doesnt matter here
					foreach(Topic t in topics) {
						if (t.GetCurrentTitle () == null) {
							GameCoreLogger.LogError ("Topic '" + t.Id + "' has no title");
							continue;
						}
						yield return t.GetCurrentTitle ();
					}
					yield break;
				}
				if (OptionType == DialogOptionType.Choices) {
					foreach (var t in choices) {
						yield return t.Value;
					}
					yield break;
				}
			}
		}

		/// <summary>
		/// An active character takes precedence, so the topic count is returned in dialog mode even
		/// if choices exist.
		/// </summary>
		public int OptionsCount {
			get {
				if (character != null) {
					return topics.Length;
				}
				if (queryChoice) {
					return choices.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// Out-of-range indices are ignored; the pending flag is cleared before dispatching,
		/// because choosing a topic can set it again by starting a new sub-dialog.
		/// </summary>
		public void SelectOption (int index)
		{
			if (index < 0 || index >= OptionsCount) {
				return;
			}

			HasPendingOptions = false;
			if (OptionType == DialogOptionType.Choices) {
				ChooseChoice (index);
			} else if (OptionType == DialogOptionType.Dialog) {
				ChooseTopic (index);
			} else {
				throw new Exception ("Selected Dialog Option but no Option Type is set");
			}
		}
		#endregion

		private Character character;
		private Topic[] topics;
		private Topic currentTopic;
		private Topic previousTopic;

		private string activeDialogGroup;

		/// <summary>
		/// Maps each choice name, which is sent to the receiver when picked, to the text that is
		/// shown.
		/// </summary>
		private Dictionary<string, TextAsset> choices;

		private AssetLogic choiceReceiver;
		private bool queryChoice;

		public DialogSystem (GameContext context)
			: base(context)
		{
			choices = new Dictionary<string, TextAsset> ();

			// Listens to the sequence player so the topic list is offered again once a topic's
			// sequence stops blocking.
			context.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
		}

		public override void Destroy ()
		{
			base.Destroy ();
			// Listeners are dropped here because this component registers them for its whole
			// lifetime.
			ActiveChanged.Clear ();
		}

		void OnSequencePlayerBlockingChanged (object sender, SequencePlayerBlockingChangedEventArgs e)
		{
			// Only matters during a character dialog; choice prompts are not re-offered here.
			if (!e.Blocking && character != null) {
				SetExpectingChoice (DialogOptionType.Dialog);
			}
		}

		/// <summary>
		/// Marking the system active here means renderers see the pending options even if the
		/// active flag was already set.
		/// </summary>
		void SetExpectingChoice (DialogOptionType type)
		{
			OptionType = type;
			HasPendingOptions = true;
			// for renderers - they are active then for absolutly sure:
			SetActive (true);
		}

		public void SetActiveGroup (string group)
		{
			activeDialogGroup = group;
		}

		/// <summary>
		/// Ends choice mode and hides the dialog, but does not touch a running character dialog.
		/// </summary>
		public void ClearChoices ()
		{
			choices.Clear ();
			choiceReceiver = null;
			queryChoice = false;
			SetActive (false);
		}

		/// <summary>
		/// Adding a name that already exists replaces its text instead of adding a second entry.
		/// </summary>
		public void AddChoice (string name, TextAsset text)
		{
			if (choices.ContainsKey (name)) {
				choices [name] = text;
			} else {
				choices.Add (name, text);
			}
		}

		/// <summary>
		/// Ignored while a character dialog runs, while another choice query is pending, or without
		/// a receiver.
		/// </summary>
		public void QueryChoice (AssetLogic receiver)
		{
			// a character is the active dialog or a choice prader is running
			if (character != null || queryChoice || receiver == null) {
				return;
			}

			choiceReceiver = receiver;
			queryChoice = true;

			SetExpectingChoice (DialogOptionType.Choices);

			// Each shown choice text is reported to the logger as used.
			foreach (var t in choices.Values) {
				if (t != null) {
					Logger.Instance.LogAssetUsed (t, t.Content);
				}
			}
		}

		//DIALOG SYSTEM
		public bool HasTopics (Character c, string group)
		{
			return c.HasTopics (group);
		}

		/// <summary>
		/// A null character, a group without topics or a pending choice query leaves the current
		/// state unchanged; an empty group falls back to the character state's DefaultDialogGroup.
		/// </summary>
		public void StartDialog (Character c, string targetGroup = null)
		{
			if (c == null) {
				return;
			}
			// choices need to tell the dialogsystem which topics to show
			// default is to use the default Group
			if (string.IsNullOrEmpty (targetGroup)) {
				targetGroup = (c.CurrentState as CharacterState).DefaultDialogGroup;
			}
			if (!c.HasTopics(targetGroup)) {
				return;
			}
			if (queryChoice) {
				return;
			}
			// set character
			character = c;
			// Topic history is reset so PreviousTopic does not carry over from an earlier
			// conversation.
			currentTopic = null;
			previousTopic = null;
			StartSubDialog (targetGroup);
		}

		/// <summary>
		/// Rebuilds the topic list for the group and either waits for a choice or ends the dialog
		/// when nothing can be shown.
		/// </summary>
		private void StartSubDialog(string group)
		{
			//set activeDialogGroup
			activeDialogGroup = group;
            RefreshTopics();

            foreach (var t in topics)
            {
                if (t.GetCurrentTitle() != null)
                {
                    Logger.Instance.LogAssetUsed(t.GetCurrentTitle(), t.GetCurrentTitle().Content);
                }
            }

			// autoexit if there wont be shown any available topic
			if (topics.Length == 1 && topics [0].ExitTopic) {
				// A group whose only topic is an exit topic plays that topic's sequence and closes
				// the dialog without offering a choice.
				PlayTopicSequence(topics[0]);
                ExitDialog();
				return;
			}
			// With no active topics the dialog closes immediately.
			if (topics.Length == 0) {
                ExitDialog();
				return;
			}

			//wait so sequence can finish - getting callback
			SetExpectingChoice (DialogOptionType.Dialog);
		}

		/// <summary>
		/// Picks the first topic that is both an exit topic and active, if a dialog is running;
		/// otherwise nothing happens.
		/// </summary>
		public void AutoChooseExit()
		{
			if (character != null) {
				for (int i=0; i<topics.Length; i++) {
					var t = topics [i];
					if (t.ExitTopic && t.Active) {
						// automatic choose first exit topic
                        ChooseTopic(i);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Sends character.DialogExit to the character's logic before dropping the character; the
		/// topic list is kept until the next dialog replaces it.
		/// </summary>
		public void ExitDialog ()
		{
            if (character == null) {
				return;
            }
			character.GetLogic().Send("character.DialogExit", null);
			character = null;
			// also for renderes
			SetActive (false);
		}

		/// <summary>
		/// Resets both dialog and choice mode in one step without sending DialogExit to the
		/// character.
		/// </summary>
		public void ExitAll ()
		{
			character = null;
			topics = null;
			queryChoice = false;
			choiceReceiver = null;
			choices.Clear ();
			// for renderers
			SetActive (false);
		}

		/// <summary>
		/// Current and previous topic are updated even when the topic has no sequence.
		/// </summary>
		private void PlayTopicSequence (Topic t)
		{
			previousTopic = CurrentTopic;
			currentTopic = t;

			var seq = t.GetCurrentSequence();
			if (seq == null) {
				return;
			}

            // The topic's logic becomes the caller, so the sequence runs in the topic's context;
            // it is enqueued without being played here.
            seq.Caller = t.Logic;

            Context.SequencePlayer.EnqueueSequence(seq, -1, false);

			// SpokenCount is read as a float and incremented, so it counts how often the topic was
			// played.
			float count = (float)t.Logic.GetProperty ("SpokenCount");

			t.Logic.SetProperty ("SpokenCount", count + 1f);
		}

		/// <summary>
		/// Plays the chosen topic, marks it chosen, then ends the dialog for an exit topic or
		/// reloads the same group's topics for the next choice.
		/// </summary>
		private void ChooseTopic (int index)
		{
			GameCoreLogger.Log ("[DIALOG] ChooseTopic: " + index);
			if (topics == null) {
				return;
			}
			if (index < 0 || index >= topics.Length) {
				return;
			}
			if (topics [index] == null) {
				return;
			}

            // The null and length checks are repeated after playing the sequence, so a topic list
            // that was replaced or cleared in the meantime is not indexed.
            PlayTopicSequence(topics[index]);

            // topic selection has to be made only if topics are included currently
            if (topics != null && topics.Length > index)
            {
                topics[index].Choosen();
            }

			if (topics != null) {
				if (CurrentTopic != null && CurrentTopic.ExitTopic) {
					ExitDialog ();
				} else {
					StartSubDialog (activeDialogGroup);
				}
				
			}
		}

		/// <summary>
		/// The index counts entries in the dictionary's enumeration order, the same walk that
		/// Options uses, and the matching name is sent to the receiver; for index 2 the third key
		/// is sent.
		/// </summary>
		private void ChooseChoice (int index)
		{
			if (index < 0 || index >= choices.Count) {
				return;
			}
			foreach (string name in choices.Keys) {
				if (index == 0) {
					choiceReceiver.Send (name, null);
					break;
				}
				index--;
			}
		}

		/// <summary>
		/// Has no effect outside a character dialog.
		/// </summary>
		public void RefreshTopics ()
		{
			if (character != null) {
				topics = character.GetActiveTopics (activeDialogGroup).ToArray ();
			}
		}

		/// <summary>
		/// Only hides the dialog; the character, topics and choices stay as they are.
		/// </summary>
		public void Stop ()
		{
			// for renderers
			SetActive (false);
		}
	}
}
