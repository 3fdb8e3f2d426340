namespace Ixmeno.Scene2D.Networking;

using System.IO;
using Ixmeno.Geometry;
using Ixmeno.Network;

/// <summary>
/// Computes a network synchronization state for a <see cref="SceneNode"/> transform.
/// </summary>
/// <remarks>
/// <see cref="SceneTransformNetworker"/> synchronizes <see cref="SceneNode.Location"/>,
/// <see cref="SceneNode.Rotation"/>, and <see cref="SceneNode.Scale"/>, as selected by the
/// <see cref="TransformPersistFlags"/> it was created with.
/// </remarks>
public class SceneTransformNetworker : SceneStateNetworker<TransformState>
{
    /// <summary>
    /// Only the flagged fields are written, read, applied, lerped and reconciled. The stream has no
    /// field markers, so both ends must use the same flags.
    /// </summary>
    private readonly TransformPersistFlags _persistFlags;

    /// <summary>
    /// Gets or sets the update bucket of this networker.
    /// </summary>
    /// <value>The update bucket of this networker.</value>
    public new int UpdateBucket
    {
        // Re-exposes the base bucket publicly. Reads and writes go straight through to the base
        // value.
        get => base.UpdateBucket;
        set => base.UpdateBucket = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SceneTransformNetworker"/> class.
    /// </summary>
    /// <param name="ownerID">The ID of the client that controls or "owns" this networker.</param>
    /// <param name="objectIndex">A number identifying the networked object, or null.</param>
    /// <param name="persistFlags">Specifies which TransformState fields to serialize and synchronize across the network.</param>
    public SceneTransformNetworker(MessengerID ownerID, int? objectIndex, TransformPersistFlags persistFlags = TransformPersistFlags.Default)
        : base(ownerID, objectIndex)
    {
        _persistFlags = persistFlags;
    }

    /// <summary>
    /// Used internally by the SceneRoot to invoke updates for SceneComponents that are involved in the Update loop.
    /// </summary>
    /// <param name="root">The SceneRoot this component belongs to.</param>
    protected override void Update(SceneRoot root)
    {
        // The clock's delta time is narrowed to float for the state update.
        UpdateState((float)root.Clock.DeltaTime);
    }

    /// <summary>
    /// When overridden in a derived class, gets the current TransformState of this
    /// SceneStateNetworker.
    /// </summary>
    /// <returns>The current state of this SceneStateNetworker.</returns>
    protected override TransformState GetCurrentState()
    {
        return new TransformState(Node);
    }

    /// <summary>
    /// When overridden in a derived class, sets the current TransformState of this
    /// SceneStateNetworker.
    /// </summary>
    /// <param name="state">The new state to use.</param>
    protected override void SetCurrentState(TransformState state)
    {
        // Unflagged fields are never applied, so the node keeps its local values for them. This
        // matters because ReadStateFrom fills unflagged fields with zeros, including a zero Scale.
        if ((_persistFlags & TransformPersistFlags.Location) != 0)
            Node.Location = state.Location;
        if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
            Node.Rotation = (Direction)state.Rotation;
        if ((_persistFlags & TransformPersistFlags.Scale) != 0)
            Node.Scale = state.Scale;
    }

    /// <summary>
    /// When overridden in a derived class, serializes a TransformState into a
    /// BinaryWriter stream.
    /// </summary>
    /// <param name="state">The TransformState to serialize.</param>
    /// <param name="writer">The BinaryWriter to serialize the state into.</param>
    protected override void WriteStateTo(TransformState state, BinaryWriter writer)
    {
        // The write order is Location, Rotation, Scale. It must stay identical to the read order
        // in ReadStateFrom.
        if ((_persistFlags & TransformPersistFlags.Location) != 0)
            writer.Write(state.Location);

        // Rotation goes over the wire as a 16-bit Direction, so at most 65536 distinct rotations
        // survive the trip.
        if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
            writer.Write(((Direction)state.Rotation).ToUInt16());

        if ((_persistFlags & TransformPersistFlags.Scale) != 0)
            writer.Write(state.Scale);
    }

    /// <summary>
    /// When overridden in a derived class, deserializes a TransformState from a
    /// BinaryReader stream.
    /// </summary>
    /// <param name="reader">The BinaryReader to read from.</param>
    /// <returns>The deserialized state.</returns>
    protected override TransformState ReadStateFrom(BinaryReader reader)
    {
        var ret = new TransformState();

        // An unflagged field consumes no bytes and is set to zero. SetCurrentState ignores these
        // zeros.
        if ((_persistFlags & TransformPersistFlags.Location) != 0)
            ret.Location = reader.ReadVector2();
        else ret.Location = Vector2.Zero;

        // This mirrors WriteStateTo, turning the 16-bit value back into a Direction before storing
        // it as an Angle.
        if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
            ret.Rotation = (Angle)Direction.FromUInt16(reader.ReadUInt16());
        else ret.Rotation = Angle.Zero;

        if ((_persistFlags & TransformPersistFlags.Scale) != 0)
            ret.Scale = reader.ReadVector2();
        else ret.Scale = Vector2.Zero;

        return ret;
    }

    /// <summary>
    /// When overridden in a derived class, returns a new TransformState state that
    /// is linearly interpolated between two other states.
    /// </summary>
    /// <param name="fromState">The extrapolated from state to lerp from.</param>
    /// <param name="toState">The extrapolated to state to lerp towards.</param>
    /// <param name="t">A number between 0 and 1 that specifies the amount to lerp between the states.</param>
    /// <returns>A lerped state between fromState and toState.</returns>
    protected override TransformState LerpStates(TransformState fromState, TransformState toState, float t)
    {
        // Unflagged fields pass through from fromState unchanged.
        if ((_persistFlags & TransformPersistFlags.Location) != 0)
            fromState.Location = Vector2.Lerp(fromState.Location, toState.Location, t);
        // Rotation is interpolated as a Direction with Direction.Lerp, not as a plain Angle lerp.
        if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
            fromState.Rotation = (Angle)Direction.Lerp((Direction)fromState.Rotation, (Direction)toState.Rotation, t);
        if ((_persistFlags & TransformPersistFlags.Scale) != 0)
            fromState.Scale = Vector2.Lerp(fromState.Scale, toState.Scale, t);

        // TransformState is a struct, so fromState is a local copy and the caller's value is
        // untouched.
        return fromState;
    }

    /// <summary>
    /// When overridden in a derived class, reconciles the fromState toward the
    /// toState, using delta as the amount of reconcilliation that must be performed.
    /// </summary>
    /// <param name="fromState">The state to reconcile from.</param>
    /// <param name="toState">The state to reconcile towards.</param>
    /// <param name="delta">The amount of reconciliation to apply to each field.</param>
    /// <returns>The reconciled state.</returns>
    protected override TransformState ReconcileStateTowards(TransformState fromState, TransformState toState, TransformState delta)
    {
        // Each axis reconciles independently, using its own component of delta as the step amount.
        if ((_persistFlags & TransformPersistFlags.Location) != 0)
        {
            fromState.Location.X = Mathx.ReconcileToward(fromState.Location.X, toState.Location.X, delta.Location.X);
            fromState.Location.Y = Mathx.ReconcileToward(fromState.Location.Y, toState.Location.Y, delta.Location.Y);
        }
        if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
        {
            // The rotation step amount is delta.Rotation converted to float, applied in Direction
            // space.
            fromState.Rotation = (Angle)((Direction)fromState.Rotation).ReconcileToward((Direction)toState.Rotation, (float)delta.Rotation);
        }
        if ((_persistFlags & TransformPersistFlags.Scale) != 0)
        {
            fromState.Scale.X = Mathx.ReconcileToward(fromState.Scale.X, toState.Scale.X, delta.Scale.X);
            fromState.Scale.Y = Mathx.ReconcileToward(fromState.Scale.Y, toState.Scale.Y, delta.Scale.Y);
        }

        return fromState;
    }
}
