/*
 * Tests NetworkMessenger between loopback messengers from Loopback.Create, which the Loopback
 * helpers pump by calling ReceiveMessages and SendMessages. Covers connecting with request and
 * reply data, messages larger than a packet, remote close, denial, the broadcaster, pings and
 * statistics, shutdown with a pending request, and sending after slow frames. Every test shuts its
 * messengers down in finally, so sockets are closed even when an assertion fails.
 */
using System.Net;
using System.Net.Sockets;
using Ixmeno.Network;
using Ixmeno.Timing;
using Xunit;
using static Ixmeno.Tests.Network.Loopback;

namespace Ixmeno.Tests.Network;

public class NetworkMessengerTests
{
	[Fact]
	public async Task PeersConnectExchangeMessagesLargerThanAPacketAndSeeTheCloseRemotely()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		try
		{
			byte[]? requestBytes = null;
			// Records the request's bytes and accepts with a reply of [7], which ConnectTo's
			// result carries back to a.
			b.ConnectionRequested += (_, e) =>
			{
				requestBytes = Bytes(e.Message.Data);
				using var reply = Data(7);
				e.Accept(reply);
			};
			ConnectionResult result;
			using (var request = Data(1, 2, 3))
				result = await Await(a.ConnectTo(endPointB, request), a, b);
			Assert.Equal(ConnectionResultType.Accepted, result.Type);
			Assert.Equal([7], Bytes(result.Message!.Data));
			Assert.Equal([1, 2, 3], requestBytes);
			var atA = result.Connection!;
			var atB = b.RemoteConnections[a.UniqueID];

			// 8000 random bytes, more than one packet, so the reliable message has to be split and
			// rebuilt on arrival.
			var big = new byte[8000];
			new System.Random(1).NextBytes(big);
			using (var data = Data(big))
				atA.SendMessage(data, TransmitMode.Reliable, 3);
			using (var data = Data(9))
				atA.SendMessage(data, TransmitMode.Unreliable, 3);
			// Both messages go on stream 3; they are dequeued in the order they were sent.
			await PumpUntil(() => atB.QueuedMessageCount == 2, [a, b]);
			using (var m = atB.DequeueMessage())
			{
				Assert.Equal(big, Bytes(m.Data));
				Assert.Equal((TransmitMode.Reliable, (byte)3, a.UniqueID), (m.Mode, m.StreamIndex, m.SenderID!.Value));
			}
			using (var m = atB.DequeueMessage())
			{
				Assert.Equal([9], Bytes(m.Data));
				Assert.Equal(TransmitMode.Unreliable, m.Mode);
			}

			ConnectionClosedEventArgs<RemoteConnection>? closed = null;
			byte[]? closeBytes = null;
			b.RemoteConnectionClosed += (_, e) => (closed, closeBytes) = (e, Bytes(e.Message!.Data));
			using (var bye = Data(5))
				atA.Close(bye);
			// Close takes effect locally at once, before any pumping.
			Assert.False(atA.IsOpen);
			await PumpUntil(() => closed is not null, [a, b]);
			Assert.Equal((DisconnectionCause.DeliberateRemote, atB), (closed!.Cause, closed.Connection));
			Assert.Equal([5], closeBytes);
			Assert.Equal(0, b.ConnectionCount);
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task ARequestNobodyAcceptsIsDenied()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		try
		{
			// b has no ConnectionRequested handler, so nobody accepts and neither side keeps a
			// connection.
			Assert.Equal(ConnectionResultType.Denied, (await Await(a.ConnectTo(endPointB), a, b)).Type);
			Assert.Equal(0, a.ConnectionCount + b.ConnectionCount);
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task BroadcasterSendsDirectAndBroadcastMessagesWithThePortConstructor()
	{
		var broadcastAddress = NetworkMessenger.BroadcastAddress;
		// The static address is pointed at the loopback broadcast address so that broadcasts stay
		// on this machine; finally restores it.
		NetworkMessenger.BroadcastAddress = IPAddress.Parse("127.255.255.255");
		int broadcastPort = FreePort();
		// a and b share the broadcast port from FreePort, and c has none; a reaches c directly
		// through c's IPV4Port.
		var a = new NetworkMessenger(AppID, 0, broadcastPort, throwOnBindError: false);
		var b = new NetworkMessenger(AppID, 0, broadcastPort, throwOnBindError: false);
		var c = new NetworkMessenger(AppID, throwOnBindError: false);
		try
		{
			b.Broadcaster!.EnableReceiving = true;
			c.Broadcaster!.EnableReceiving = true;
			using (var data = Data(1))
				a.Broadcaster!.SendDirectMessage(new IPEndPoint(IPAddress.Loopback, c.IPV4Port), data);
			using (var data = Data(2))
				a.Broadcaster!.BroadcastMessage(data);
			await PumpUntil(() => b.Broadcaster.QueuedMessageCount > 0 && c.Broadcaster.QueuedMessageCount > 0, [a, b, c]);
			using (var m = c.Broadcaster.DequeueMessage())
			{
				Assert.Equal([1], Bytes(m.Data));
				Assert.Equal((a.IPV4Port, TransmitMode.UnreliableUnordered), (((IPEndPoint)m.SenderEP!).Port, m.Mode));
			}
			Assert.Equal([2], Dequeue(b.Broadcaster));
		}
		finally
		{
			Shutdown(a, b, c);
			NetworkMessenger.BroadcastAddress = broadcastAddress;
		}
	}

	[Fact]
	public async Task PingsMeasureTheRoundTripAndConnectionsKeepStatistics()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		try
		{
			Assert.InRange((double)(await Await(a.Ping(endPointB), a, b))!.Value, 0, 5);

			var (atA, _) = await Connect(a, b, endPointB);
			// Latency is NaN until the connection has measured a round trip.
			await PumpUntil(() => !Time.IsNaN(atA.Latency), [a, b]);
			Assert.InRange((double)atA.Latency, 0, 5);
			Assert.True(atA.TotalBytesSent > 0 && atA.TotalBytesReceived > 0);
			Assert.Contains(b.UniqueID.ToString(), a.GetDebugText());
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task ShutdownClosesConnectionsAndCancelsPendingRequests()
	{
		var a = Create(out _);
		var b = Create(out var endPointB);
		// Never answers, so the request to it stays pending until shutdown cancels it.
		using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		try
		{
			await Connect(a, b, endPointB);
			var pending = a.ConnectTo((IPEndPoint)silent.Client.LocalEndPoint!);
			DisconnectionCause? localCause = null, remoteCause = null;
			a.RemoteConnectionClosed += (_, e) => localCause = e.Cause;
			b.RemoteConnectionClosed += (_, e) => remoteCause = e.Cause;

			// An immediate shutdown has already completed when it returns.
			Assert.True(a.ShutdownNetworking(immediate: true).IsCompleted);
			Assert.Equal(NetworkMessengerState.NotInitialized, a.State);
			Assert.Equal(ConnectionResultType.Canceled, (await Await(pending)).Type);
			Assert.Equal(DisconnectionCause.DeliberateLocal, localCause);
			// Only b is pumped, since a is no longer running.
			await PumpUntil(() => remoteCause is not null, [b]);
			Assert.Equal(DisconnectionCause.DeliberateRemote, remoteCause);
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public async Task UnlimitedSendRateStillSendsAfterSlowFrames()
	{
		var a = Create(out var endPointA);
		try
		{
			// Two 600 ms gaps between SendMessages calls act as slow frames; the send that follows
			// must still add to TotalBytesSent.
			await Task.Delay(600);
			a.SendMessages();
			await Task.Delay(600);
			a.SendMessages();
			long sent = a.TotalBytesSent;
			a.SendEmptyMessage(endPointA);
			Assert.True(a.TotalBytesSent > sent);
		}
		finally
		{
			Shutdown(a);
		}
	}
}
