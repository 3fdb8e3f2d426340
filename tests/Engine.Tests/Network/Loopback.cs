using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Ixmeno.Network;
using Xunit;

namespace Ixmeno.Tests.Network;

/// <summary>
/// Messengers on 127.0.0.1 at ports the system picks, and a bounded pump. The pump awaits between frames, so the
/// sockets' receive loops get thread-pool threads while tests run in parallel.
/// </summary>
static class Loopback
{
	public const int AppID = 4711;

	public static NetworkMessenger Create(out IPEndPoint endPoint, Func<IVirtualSocket, IVirtualSocket>? wrap = null)
	{
		var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		endPoint = (IPEndPoint)client.Client.LocalEndPoint!;
		IVirtualSocket socket = new NonVirtualSocket(client, null, true);
		return new NetworkMessenger(AppID, wrap?.Invoke(socket) ?? socket);
	}

	public static int FreePort()
	{
		using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
		return ((IPEndPoint)client.Client.LocalEndPoint!).Port;
	}

	/// <summary>
	/// Pumps the messengers until <paramref name="done"/> holds; fails after <paramref name="seconds"/>.
	/// </summary>
	public static async Task PumpUntil(Func<bool> done, NetworkMessenger[] messengers, double seconds = 10)
	{
		var watch = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out pumping the messengers.");
			await Pump(messengers);
		}
	}

	/// <summary>
	/// Pumps the messengers until <paramref name="task"/> completes; returns its result.
	/// </summary>
	public static async Task<T> Await<T>(Task<T> task, params NetworkMessenger[] messengers)
	{
		await PumpUntil(() => task.IsCompleted, messengers);
		return await task;
	}

	public static async Task PumpFor(double seconds, params NetworkMessenger[] messengers)
	{
		var watch = Stopwatch.StartNew();
		while (watch.Elapsed.TotalSeconds < seconds)
			await Pump(messengers);
	}

	static Task Pump(NetworkMessenger[] messengers)
	{
		foreach (var m in messengers)
			m.ReceiveMessages();
		foreach (var m in messengers)
			m.SendMessages();
		return Task.Delay(1);
	}

	/// <summary>
	/// Connects <paramref name="a"/> to <paramref name="b"/>, which accepts; returns both ends.
	/// </summary>
	public static async Task<(RemoteConnection AtA, RemoteConnection AtB)> Connect(NetworkMessenger a, NetworkMessenger b,
		IPEndPoint endPointB, params NetworkMessenger[] others)
	{
		EventHandler<ConnectionRequestedEventArgs> accept = (_, e) => e.Accept();
		b.ConnectionRequested += accept;
		var result = await Await(a.ConnectTo(endPointB), [a, b, .. others]);
		b.ConnectionRequested -= accept;
		Assert.Equal(ConnectionResultType.Accepted, result.Type);
		return (result.Connection!, b.RemoteConnections[a.UniqueID]);
	}

	public static MessageData Data(params byte[] bytes)
	{
		var data = MessageData.Alloc(0);
		data.GetWriter().Write(bytes);
		return data;
	}

	public static byte[] Bytes(MessageData data) => data.GetStream().ToArray();

	/// <summary>
	/// Dequeues the next message of <paramref name="channel"/>, returns its bytes and releases it.
	/// </summary>
	public static byte[] Dequeue(IChannel channel)
	{
		using var message = channel.DequeueMessage();
		return Bytes(message.Data);
	}

	public static void Shutdown(params NetworkMessenger[] messengers)
	{
		foreach (var m in messengers)
			if (m.IsNetworkingInitialized)
				m.ShutdownNetworking(true).Wait();
	}
}
