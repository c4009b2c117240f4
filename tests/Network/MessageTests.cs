/*
 * These tests check ProtoMessage subtypes, including nested sub-messages, through protobuf-net
 * length-prefixed serialization. They also send a command between a listening and a connecting
 * MessageQueue on the loopback address. On the receiving side, a list of typed dispatchers handles
 * the message.
 */
using System.IO;
using System.Net;
using System.Threading;
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using Xunit;

namespace Tests.Network
{
	public class MessageTests
	{
		/// <summary>
		/// Serializes as the base ProtoMessage and reads back as the base type. IsType then checks
		/// that the concrete subtype came through the stream.
		/// </summary>
		static T RoundTrip<T>(ProtoMessage msg) where T : ProtoMessage
		{
			MemoryStream stream = new MemoryStream();
			ProtoBuf.Serializer.SerializeWithLengthPrefix<ProtoMessage>(stream, msg, ProtoBuf.PrefixStyle.Base128);
			stream.Position = 0;
			return Assert.IsType<T>(ProtoBuf.Serializer.DeserializeWithLengthPrefix<ProtoMessage>(stream, ProtoBuf.PrefixStyle.Base128));
		}

		[Fact]
		public void CommandAndResponseWithSubMessagesRoundTrip()
		{
			Assert.Equal("sequences_intro", RoundTrip<PlaySequenceCommand>(new PlaySequenceCommand("sequences_intro")).SequenceId);

			AnimationDetails walk = new AnimationDetails { Name = "walk", Length = 1.5f, IsLocal = true,
				Events = new[] { new AnimationEventInfo { Time = 0.5f, Event = "step" } } };
			GetAnimationsResponse back = RoundTrip<GetAnimationsResponse>(new GetAnimationsResponse("characters_hero", new[] { walk }));
			Assert.Equal("characters_hero", back.AssetId);
			Assert.Equal("walk", back.Animations[0].Name);
			Assert.Equal(1.5f, back.Animations[0].Length);
			Assert.True(back.Animations[0].IsLocal);
			Assert.Equal("step", back.Animations[0].Events[0].Event);
		}

		[Fact]
		public void QueueCarriesAMessageOverLoopbackToItsDispatcher()
		{
			// The port is spread over 20000..39999 by process id. For example, process 45123 gets
			// 25123.
			int port = 20000 + (System.Diagnostics.Process.GetCurrentProcess().Id % 20000);
			MessageQueue server = new MessageQueue { IP = IPAddress.Loopback, Port = port, NewMessageSignal = new AutoResetEvent(false) };
			MessageQueue client = new MessageQueue { IP = IPAddress.Loopback, Port = port };
			try {
				server.Listen();
				client.Connect();
				// Waits up to 100 × 20 ms for both sides to report a connection before sending.
				for (int i = 0; i < 100 && !(client.IsConnected && server.IsConnected); i++) Thread.Sleep(20);
				client.Send(new PlaySequenceCommand("sequences_intro"));
				// The server sets NewMessageSignal when a message arrives; the wait gives up after
				// 5 s.
				Assert.True(server.NewMessageSignal.WaitOne(5000));

				string played = null;
				IMessageDispatcher[] dispatchers = {
					new MessageDispatcher<StopSequenceCommand>(m => Assert.Fail("wrong handler")),
					new MessageDispatcher<PlaySequenceCommand>(m => played = m.SequenceId)
				};
				Assert.True(server.HasNewMessages());
				ProtoMessage msg = server.Receive();
				// Every dispatcher is offered the message, so the StopSequenceCommand handler must
				// ignore a PlaySequenceCommand.
				foreach (IMessageDispatcher d in dispatchers) d.Dispatch(msg);
				Assert.Equal("sequences_intro", played);
			} finally {
				// Both queues are reset even when an assertion fails.
				client.Reset();
				server.Reset();
			}
		}
	}
}
