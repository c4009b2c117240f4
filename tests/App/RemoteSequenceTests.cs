using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using GalsaNia.UnityPlugins.Game.Network;
using Xunit;

namespace Tests.App
{
	/// <summary>The remote sequence editor's part, played by the project's own MessageQueue as a client.</summary>
	[Collection("App")]
	public class RemoteSequenceTests
	{
		readonly GameApp app;

		public RemoteSequenceTests(GameApp app) { this.app = app; }

		/// <summary>
		/// Messages are kept in seen, so one that came before it was waited for still matches.
		/// Other types wait there for later calls. Frames go on while waiting so the app can
		/// answer, and thirty seconds of real time end the wait.
		/// </summary>
		T Next<T>(MessageQueue client, List<ProtoMessage> seen, Func<T, bool> match) where T : ProtoMessage
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (true) {
				while (client.HasNewMessages()) seen.Add(client.Receive());
				T found = (T)seen.Find(m => m is T && match((T)m));
				if (found != null) return found;
				Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out waiting for " + typeof(T).Name);
				app.Frames(1);
			}
		}

		[Fact]
		public void AClientPlaysASequenceOfTheChapterAndGetsAnswers()
		{
			app.NewGame();
			NetworkProvider provider = UnityEngine.Object.FindObjectOfType<NetworkProvider>();
			// the prefab's port is the program's; several test runs may go at once, so this one listens on a free port
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			// The provider is off while its port changes and listens on the new one once it is on
			// again.
			provider.enabled = false;
			provider.Port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			provider.enabled = true;
			MessageQueue client = new MessageQueue { IP = IPAddress.Parse(provider.Address), Port = provider.Port };
			List<ProtoMessage> seen = new List<ProtoMessage>();
			try {
				client.Connect();
				app.Until(() => client.IsConnected && provider.IsConnected, "the connection");

				client.Send(new PlaySequenceCommand("sequences_e01c01_hello"));
				Next<SequenceStartedMessage>(client, seen, m => m.SequenceId == "sequences_e01c01_hello");
				Next<ActionActivatedMessage>(client, seen, m => m.SequenceId == "sequences_e01c01_hello" && m.ActionId == "a1");
				Next<SequenceDoneMessage>(client, seen, m => m.SequenceId == "sequences_e01c01_hello");

				// a sequence the chapter lacks plays nothing; the request after it is still answered
				client.Send(new PlaySequenceCommand("sequences_e01c01_none"));
				client.Send(new GetLocationsRequest());
				Assert.Equal(new[] { "positions_e01c01_door", "positions_e01c01_table" }, Next<GetLocationsResponse>(client, seen, m => true).Locations);
				// This is checked only after the later request was answered.
				Assert.DoesNotContain(seen, m => m is SequenceStartedMessage && ((SequenceStartedMessage)m).SequenceId == "sequences_e01c01_none");
			} finally {
				// The client is reset even when an assert fails, so no connection outlives the
				// test.
				client.Reset();
			}
		}
	}
}
