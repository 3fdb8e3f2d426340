namespace Ixmeno.Scene2D.Networking;

using System.IO;
using Ixmeno.Network;

/// <summary>
/// Keeps a state of its node in step across the network, over its object's channel of the root's
/// NetworkSplitter. The owner sends its current state with a timestamp every send interval; the
/// other peers buffer the states, follow them a little behind the newest one, and reconcile their
/// own state toward that target on each update. Subclasses call UpdateState from Update.
/// </summary>
/// <typeparam name="TState">The networked state. Its default value must be the zero of every
/// field, because differences between states are built with LerpStates.</typeparam>
public abstract class SceneStateNetworker<TState> : SceneComponent
{
    private const float SEND_INTERVAL = 1 / 20f;
    /// <summary>
    /// How far behind the owner's estimated time the followed state lies, so that a state has
    /// usually arrived on both sides of it.
    /// </summary>
    private const float INTERPOLATION_DELAY = 0.1f;
    /// <summary>
    /// How far past the newest state the last two states are extrapolated before the target stops.
    /// </summary>
    private const float MAX_EXTRAPOLATION = 0.25f;
    /// <summary>
    /// Buffered states older than this behind the newest are dropped.
    /// </summary>
    private const float BUFFER_DURATION = 1f;

    private readonly MessengerID _ownerID;
    private int? _objectIndex;
    private SplitChannel<NetObjectID>? _channel;

    /// <summary>
    /// Local time, summed from the dt given to UpdateState. The owner stamps its states with it.
    /// </summary>
    private float _time;
    private float _sinceSend = SEND_INTERVAL;

    /// <summary>
    /// Received states in ascending owner time, and the local time the newest arrived at.
    /// </summary>
    private readonly List<(float Time, TState State)> _received = new();
    private float _newestReceivedAt;

    private bool _hasTarget;
    private TState _prevTarget = default!;

    /// <param name="ownerID">The ID of the messenger that controls this object.</param>
    /// <param name="objectIndex">The object's index among its owner's objects, or null to take the
    /// next free one of the splitter when the channel opens.</param>
    protected SceneStateNetworker(MessengerID ownerID, int? objectIndex)
    {
        _ownerID = ownerID;
        _objectIndex = objectIndex;
    }

    protected abstract TState GetCurrentState();

    protected abstract void SetCurrentState(TState state);

    protected abstract void WriteStateTo(TState state, BinaryWriter writer);

    protected abstract TState ReadStateFrom(BinaryReader reader);

    protected abstract TState LerpStates(TState fromState, TState toState, float t);

    protected abstract TState ReconcileStateTowards(TState fromState, TState toState, TState delta);

    /// <summary>
    /// Opens the channel once the root has a splitter, takes in what arrived on it, and then sends
    /// (owner) or follows (others). Does nothing while the scene is not networked.
    /// </summary>
    protected void UpdateState(float dt)
    {
        if (_channel == null)
        {
            ChannelObjectIDSplitter? splitter = RootNode.NetworkSplitter;
            if (splitter == null)
                return;

            _objectIndex ??= splitter.GetAvailableObjectIndex(_ownerID);
            _channel = splitter.OpenChannel(_ownerID, _objectIndex.Value);
        }

        _time += dt;
        bool isOwner = _ownerID == RootNode.LocalMessengerID;

        while (_channel.QueuedMessageCount > 0)
        {
            Message message = _channel.DequeueMessage();
            try
            {
                if (!isOwner)
                    Receive(message.Data.GetReader());
            }
            finally
            {
                message.Release();
            }
        }

        if (isOwner)
        {
            _sinceSend += dt;
            if (_sinceSend >= SEND_INTERVAL)
            {
                _sinceSend = 0;
                Send();
            }
        }
        else
            Follow();
    }

    protected override void OnComponentDeactivated()
    {
        if (_channel != null)
        {
            if (_channel.IsOpen)
            {
                while (_channel.QueuedMessageCount > 0)
                    _channel.DequeueMessage().Release();
                _channel.Close();
            }
            _channel = null;
        }

        _received.Clear();
        _hasTarget = false;
    }

    private void Send()
    {
        using MessageData data = MessageData.Alloc(0);
        BinaryWriter writer = data.GetWriter();
        writer.Write(_time);
        WriteStateTo(GetCurrentState(), writer);
        _channel!.SendMessage(data, TransmitMode.Unreliable);
    }

    private void Receive(BinaryReader reader)
    {
        float time = reader.ReadSingle();
        TState state = ReadStateFrom(reader);

        // A state no newer than the newest one arrived late and is dropped.
        if (_received.Count > 0 && time <= _received[^1].Time)
            return;

        _received.Add((time, state));
        _newestReceivedAt = _time;

        while (_received.Count > 2 && _received[1].Time < time - BUFFER_DURATION)
            _received.RemoveAt(0);
    }

    /// <summary>
    /// The first target is taken as it is; after that the state moves with the target's motion
    /// since the last update and never past the target.
    /// </summary>
    private void Follow()
    {
        if (_received.Count == 0)
            return;

        // The owner's time is estimated from the newest state and the time since it arrived.
        (float newestTime, _) = _received[^1];
        float targetTime = newestTime + (_time - _newestReceivedAt) - INTERPOLATION_DELAY;
        TState target = GetStateAt(Math.Min(targetTime, newestTime + MAX_EXTRAPOLATION));

        if (_hasTarget)
            SetCurrentState(ReconcileStateTowards(GetCurrentState(), target, Difference(_prevTarget, target)));
        else
            SetCurrentState(target);

        _prevTarget = target;
        _hasTarget = true;
    }

    /// <summary>
    /// Lerps between the two received states around time, extrapolates the last two past the
    /// newest one, and holds the oldest before it.
    /// </summary>
    private TState GetStateAt(float time)
    {
        int i = _received.Count - 1;
        if (i == 0)
            return _received[0].State;

        while (i > 1 && _received[i - 1].Time > time)
            i--;

        (float fromTime, TState fromState) = _received[i - 1];
        (float toTime, TState toState) = _received[i];
        return LerpStates(fromState, toState, Math.Max(0, (time - fromTime) / (toTime - fromTime)));
    }

    /// <summary>
    /// The per-field change from a to b. LerpStates is affine in each field and the default state
    /// is zero, so going half way from zero to b and then -1 of the way from there to a gives
    /// 2 * (b / 2) - a = b - a.
    /// </summary>
    private TState Difference(TState a, TState b) => LerpStates(LerpStates(default!, b, 0.5f), a, -1);
}
