/*
 * Sends sequence progress over a network provider: each sequence with a non-empty id is announced
 * when it starts and when it is done. For as long as it runs, each of its actions' activate and
 * deactivate events is forwarded as a message. A nested logger per sequence holds the event
 * subscriptions and is kept in a dictionary keyed by sequence id from SequenceStarted until
 * SequenceDone removes it.
 */
using System;
using System.Collections.Generic;

using GalsaNia.Network;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Network.Messages;

namespace GalsaNia.UnityPlugins.Game.Network
{
	public class NetworkSequencePlayerLogger : ISequencePlayerLogger
	{
		/// <summary>
		/// Subscribes to every action of one sequence and turns each activation and deactivation
		/// into a message carrying both the sequence id and the action id.
		/// </summary>
		private class RemoteSequenceLogger
		{
			private INetworkProvider _provider;
			private ActionSequence _sequence;

			public RemoteSequenceLogger(INetworkProvider provider, ActionSequence sequence)
			{
				_provider = provider;
				_sequence = sequence;
			}

			internal void Register()
			{
				SeqAction[] actions = _sequence.GetActions();
				for (int i = 0; i < actions.Length; i++)
				{
					SeqAction action = actions[i];
					action.ActionActivated += OnActionActivated;
					action.ActionDeactivated += OnActionDeactivated;
				}
			}

			/// <summary>
			/// This reads GetActions again, so it detaches the same handlers only if the sequence
			/// returns the same actions it returned at Register.
			/// </summary>
			internal void Unregister()
			{
				SeqAction[] actions = _sequence.GetActions();
				for (int i = 0; i < actions.Length; i++)
				{
					SeqAction action = actions[i];
					action.ActionActivated -= OnActionActivated;
					action.ActionDeactivated -= OnActionDeactivated;
				}
			}

			private void OnActionActivated(SeqAction action)
			{
				_provider.Send(new ActionActivatedMessage(_sequence.Id, action.Id));
			}

			private void OnActionDeactivated(SeqAction action)
			{
				_provider.Send(new ActionDeactivatedMessage(_sequence.Id, action.Id));
			}
		}

		private INetworkProvider _provider;
		/// <summary>
		/// Keyed by sequence id, with at most one logger per id.
		/// </summary>
		private Dictionary<string, RemoteSequenceLogger> _sequenceLoggers;

		public NetworkSequencePlayerLogger(INetworkProvider provider)
		{
			_provider = provider;
			_sequenceLoggers = new Dictionary<string, RemoteSequenceLogger>();
		}

		public void SequenceStarted(ActionSequence seq, int channel)
		{
			// Sequences with a null or empty id are neither announced nor tracked.
			if (String.IsNullOrEmpty(seq.Id))
				return;

			if (_provider != null)
			{
				_provider.Send(new SequenceStartedMessage(seq.Id));

				// Starting an id that is already tracked sends another start message but does not
				// subscribe a second time, so each action event still yields one message.
				if (!_sequenceLoggers.ContainsKey(seq.Id))
				{
					var sls = new RemoteSequenceLogger(_provider, seq);
					sls.Register();
					_sequenceLoggers.Add(seq.Id, sls);
				}
			}
		}

		public void SequenceDone(ActionSequence seq, int channel)
		{
			if (String.IsNullOrEmpty(seq.Id))
				return;

			if (_provider != null)
			{
				_provider.Send(new SequenceDoneMessage(seq.Id));

				// The done message is sent even for an id that was never tracked.
				if (_sequenceLoggers.ContainsKey(seq.Id))
				{
					var sls = _sequenceLoggers[seq.Id];
					sls.Unregister();
					_sequenceLoggers.Remove(seq.Id);
				}
			}
		}
	}
}
