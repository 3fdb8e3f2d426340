/*
 * Tests the emulator socket, which wraps another socket and loses, delays, duplicates or corrupts
 * packets. The first test sends reliable and unreliable messages between two loopback messengers
 * with an emulator on each end. The other two wrap RecordingSocket, which refuses packets until
 * told to accept and keeps copies of what it takes. They check that a refused packet is retried
 * and that corruption works on a copy.
 */
using System.Diagnostics;
using System.Net;
using Ixmeno.Network;
using Ixmeno.Timing;
using Xunit;
using static Ixmeno.Tests.Network.Loopback;

namespace Ixmeno.Tests.Network;

public class BadNetworkEmulatorTests
{
	[Fact]
	public async Task ReliableMessagesSurviveABadNetworkOnceInOrderAndIntactAndUnreliableLossIsCounted()
	{
		// a garbles what it sends and b garbles what it receives, so each packet from a passes two
		// faulty links.
		var a = Create(out _, s => new BadNetworkEmulatorVirtualSocket(s)
		{
			SentPacketLoss = 0.2f,
			SentPacketDelay = new Range<Time>(Time.Zero, (Time)0.02),
			SentPacketDuplication = 0.3f,
			SentPacketCorruption = 0.2f,
		});
		var b = Create(out var endPointB, s => new BadNetworkEmulatorVirtualSocket(s)
		{
			ReceivedPacketLoss = 0.2f,
			ReceivedPacketDelay = new Range<Time>(Time.Zero, (Time)0.02),
			ReceivedPacketDuplication = 0.3f,
			ReceivedPacketCorruption = 0.2f,
		});
		// A short resend cap lets lost reliable packets come back quickly enough for the 30-second
		// pump bound.
		a.ResendDelayMax = b.ResendDelayMax = (Time)0.1;
		try
		{
			var (atA, atB) = await Connect(a, b, endPointB);
			var big = new byte[8000];
			new System.Random(2).NextBytes(big);
			for (byte i = 0; i < 10; i++)
				using (var data = Data(i == 5 ? big : [i]))
					atA.SendMessage(data);
			await PumpUntil(() => atB.QueuedMessageCount == 10, [a, b], 30);
			// Keeps pumping after all ten have arrived, so a duplicate or a late resend would show
			// up as an extra queued message.
			await PumpFor(0.2, a, b);
			Assert.Equal(10, atB.QueuedMessageCount);
			for (byte i = 0; i < 10; i++)
				Assert.Equal(i == 5 ? big : [i], Dequeue(atB));

			//unreliable messages are lost at about the rate the links lose packets, and counted so
			for (int i = 0; i < 50; i++)
			{
				using (var data = Data(1))
					atA.SendMessage(data, TransmitMode.Unreliable, 1);
				await PumpFor(0.002, a, b);
			}
			await PumpFor(0.1, a, b);
			// With 0.2 loss on each link about 0.8 × 0.8 = 0.64 of the 50, some 32, get through;
			// the asserted ranges are wide so that random runs still pass.
			Assert.InRange(atB.AverageUnreliableMessageLossRate, 0.05f, 0.95f);
			Assert.InRange(atB.QueuedMessageCount, 3, 47);
		}
		finally
		{
			Shutdown(a, b);
		}
	}

	[Fact]
	public void APacketTheSocketRefusesIsKeptAndSentLater()
	{
		var inner = new RecordingSocket();
		var emulator = new BadNetworkEmulatorVirtualSocket(inner);
		try
		{
			var data = Data(1, 2, 3);
			Assert.True(emulator.SendPacket(data, new IPEndPoint(IPAddress.Loopback, 0)));
			// SendPacket returned true although the inner socket refused. The data is not
			// destroyed after the caller's release, so the emulator holds its own reference for
			// the later send.
			data.Release();
			Assert.False(data.IsDestroyed);
			inner.Accepting = true;
			var watch = Stopwatch.StartNew();
			// Polls for up to 5 s for the emulator's retry.
			while (inner.Sent.IsEmpty)
			{
				Assert.True(watch.Elapsed.TotalSeconds < 5, "The refused packet was not sent again.");
				Thread.Sleep(1);
			}
			Assert.Equal([1, 2, 3], inner.Sent.Single());
		}
		finally
		{
			emulator.Close();
		}
	}

	[Fact]
	public void CorruptionChangesABytePerPacketAndLeavesTheCallersDataAlone()
	{
		var inner = new RecordingSocket { Accepting = true };
		var emulator = new BadNetworkEmulatorVirtualSocket(inner) { SentPacketCorruption = 1 };
		try
		{
			using var data = Data(1, 2, 3, 4);
			for (int i = 0; i < 20; i++)
				emulator.SendPacket(data, new IPEndPoint(IPAddress.Loopback, 0));
			// After 20 corrupted sends the caller's bytes are unchanged, so corruption works on a
			// copy.
			Assert.Equal([1, 2, 3, 4], Bytes(data));
			Assert.InRange(inner.Sent.Count(bytes => !bytes.SequenceEqual(Bytes(data))), 15, 20);
		}
		finally
		{
			emulator.Close();
		}
	}

	/// <summary>
	/// Refuses every packet until <see cref="Accepting"/> is set, then keeps copies of them.
	/// </summary>
	class RecordingSocket : IVirtualSocket
	{
		/// <summary>
		/// Volatile because the test thread sets it while SendPacket may be called from the
		/// emulator's own thread.
		/// </summary>
		public volatile bool Accepting;
		public readonly System.Collections.Concurrent.ConcurrentQueue<byte[]> Sent = new();

		public event PacketReceiveHandler? PacketReceivedAsync { add { } remove { } }

		public int MaxPacketSize => 1200;

		public EndPoint? BroadcastEndPoint => null;

		public bool SendPacket(MessageData data, EndPoint destination)
		{
			if (!Accepting)
				return false;
			Sent.Enqueue(Bytes(data));
			return true;
		}

		public void Close()
		{
		}
	}
}
