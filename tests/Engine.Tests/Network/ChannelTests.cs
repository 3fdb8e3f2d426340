/*
 * Runs two or three loopback peers over real connections to check channel routing. The tests cover
 * splitting one connection's messages by object ID with aliases, dropping messages for unopened
 * objects, and multicasting and reflecting between clients. Each test pumps the peers until the
 * expected messages arrive and shuts them down in a finally block, even when an assertion fails.
 */
using Ixmeno.Network;
using Xunit;
using static Ixmeno.Tests.Network.Loopback;

namespace Ixmeno.Tests.Network;

public class ChannelTests
{
	[Fact]
	public async Task ObjectIDSplitterRoutesMessagesByObjectWithSixteenBitAliases()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		try
		{
			var (atA, atB) = await Connect(a, b, endPointB);
			using var splitA = new ChannelObjectIDSplitter(atA, AliasSize.Bits16);
			using var splitB = new ChannelObjectIDSplitter(atB, AliasSize.Bits16);
			// Each channel opened at A gets its own ID, and B opens channels with the same IDs to
			// receive them.
			var first = splitA.OpenChannel(a.UniqueID);
			var second = splitA.OpenChannel(a.UniqueID);
			var firstAtB = splitB.OpenChannel(first.UniqueID);
			var secondAtB = splitB.OpenChannel(second.UniqueID);

			foreach (byte i in new byte[] { 1, 2 })
				using (var data = Data(i))
					first.SendMessage(data, TransmitMode.Unreliable);
			using (var data = Data(3))
				second.SendMessage(data, TransmitMode.Unreliable);
			await PumpUntil(() => firstAtB.QueuedMessageCount == 2 && secondAtB.QueuedMessageCount == 1, [a, b]);

			//the first message to an object carries its alias definition, which goes reliably
			foreach (var (content, mode) in new[] { ((byte)1, TransmitMode.Reliable), ((byte)2, TransmitMode.Unreliable) })
			{
				using var m = firstAtB.DequeueMessage();
				Assert.Equal([content], Bytes(m.Data));
				Assert.Equal(mode, m.Mode);
			}
			Assert.Equal([3], Dequeue(secondAtB));
			// Every message went to an object channel; none was left on the shared connection.
			Assert.Equal(0, atB.QueuedMessageCount);
			splitA.Close(); // then disposed by its using
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task AMessageForAnUnopenedObjectThrowsOnceAndTheMessagesBehindItStillArrive()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		try
		{
			var (atA, atB) = await Connect(a, b, endPointB);
			using var splitA = new ChannelObjectIDSplitter(atA);
			using var splitB = new ChannelObjectIDSplitter(atB);
			// The name says where it fails: B never opens this ID, so its message has no
			// destination there.
			var unopenedAtB = splitA.OpenChannel(a.UniqueID);
			var opened = splitA.OpenChannel(a.UniqueID);
			var openedAtB = splitB.OpenChannel(opened.UniqueID);
			using (var data = Data(1))
			{
				unopenedAtB.SendMessage(data);
				opened.SendMessage(data);
			}
			int thrown = 0;
			// Only A is pumped by the helper. B is received by hand so the routing error can be
			// counted.
			await PumpUntil(() =>
			{
				try
				{
					b.ReceiveMessages();
				}
				catch (RoutingException<NetObjectID>)
				{
					thrown++;
				}
				b.SendMessages();
				return openedAtB.QueuedMessageCount == 1;
			}, [a]);
			// Further pumping shows the error is not raised again.
			await PumpFor(0.1, a, b);
			Assert.Equal(1, thrown);
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task MulticasterWithoutListenersQueuesTheMessagesOfItsConnections()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		try
		{
			var (atA, _) = await Connect(a, b, endPointB);
			var channel = b.Channel;
			using (var data = Data(1))
				atA.SendMessage(data);
			await PumpUntil(() => channel.QueuedMessageCount == 1, [a, b]);
			Assert.Equal([1], Dequeue(channel));
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task MulticasterWithAReflectorPassesEachClientsMessagesToTheOthers()
	{
		var server = Create(out var endPoint);
		var a = Create(out _);
		var b = Create(out _);
		try
		{
			var (aAtA, aAtServer) = await Connect(a, server, endPoint, b);
			var (bAtB, bAtServer) = await Connect(b, server, endPoint, a);
			// With receiveLocally, the server forwards each client's message to the others and
			// also queues it itself.
			var reflector = new ChannelReflector(server.Channel, receiveLocally: true);

			using (var data = Data(1))
				aAtA.SendMessage(data);
			await PumpUntil(() => bAtB.QueuedMessageCount == 1 && reflector.QueuedMessageCount == 1, [server, a, b]);
			using (var m = bAtB.DequeueMessage())
			{
				Assert.Equal([1], Bytes(m.Data));
				// B sees the server as the sender, since the message was forwarded.
				Assert.Equal(server.UniqueID, m.SenderID);
			}
			using (var m = reflector.DequeueMessage())
			{
				Assert.Equal([1], Bytes(m.Data));
				Assert.Same(aAtServer, m.SourceChannel);
			}

			using (var data = Data(2))
				reflector.SendMessage(data);
			await PumpUntil(() => aAtA.QueuedMessageCount == 1 && bAtB.QueuedMessageCount == 1, [server, a, b]);
			Assert.Equal([2], Dequeue(aAtA));
			Assert.Equal([2], Dequeue(bAtB));

			bAtB.Close();
			await PumpUntil(() => !bAtServer.IsOpen, [server, a, b]);
			// Closing B's end drops its connection at the server, leaving only A's.
			Assert.Equal([aAtServer], server.Channel.Connections);
		}
		finally
		{
			Shutdown(server, a, b);
		}
	}
}
