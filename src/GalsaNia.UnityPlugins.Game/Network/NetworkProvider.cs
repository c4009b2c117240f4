using System.Collections.Generic;
using System.Net;

using UnityEngine;

using GalsaNia.Network;
using GalsaNia.Network.Messages;

namespace GalsaNia.UnityPlugins.Game.Network
{
	/// <summary>
	/// The game's end of the link to the remote sequence editor: while enabled, listens on the address and port set on
	/// it (its prefab holds the setting), hands each message that arrives to its handlers in the frame loop and sends the
	/// game's messages while an editor is connected.
	/// </summary>
	public class NetworkProvider : MonoBehaviour, INetworkProvider
	{
		public string Address;
		public int Port;

		private MessageQueue _queue;
		private List<IMessageDispatcher> _dispatchers = new List<IMessageDispatcher>();
		private bool _listening;

		public bool IsConnected
		{
			get { return _queue != null && _queue.IsConnected; }
		}

		public void OnEnable()
		{
			// IPAddress.Parse throws FormatException unless Address is an IP literal.
			_queue = new MessageQueue { IP = IPAddress.Parse(Address), Port = Port, Logger = msg => Debug.Log("[Network] " + msg) };
			Listen();
		}

		public void OnDisable()
		{
			_listening = false;
			_queue.Reset();
		}

		private void Listen()
		{
			_queue.Listen();
			// Stays false if the listen did not make the queue a server, so Update never retries
			// it.
			_listening = _queue.IsServer;
		}

		public void Update()
		{
			// the editor has gone: wait for the next one (a listen that fails is not repeated)
			if (_listening && !_queue.IsServer)
				Listen();

			while (_queue.HasNewMessages())
			{
				ProtoMessage msg = _queue.Receive();
				// Every dispatcher sees every message, in registration order.
				for (int i = 0; i < _dispatchers.Count; i++)
					_dispatchers[i].Dispatch(msg);
			}
		}

		public void RegisterMessage<T>(MessageHandler<T> handler) where T : ProtoMessage
		{
			_dispatchers.Add(new MessageDispatcher<T>(handler));
		}

		public void Send(ProtoMessage response)
		{
			// Messages sent while no editor is connected are dropped.
			if (IsConnected)
				_queue.Send(response);
		}
	}
}
