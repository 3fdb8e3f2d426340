/*
 * Applies one binary arithmetic operator to each particle in a slice, reading operand channels A
 * and B and writing a result channel. UpdateParticles picks a typed routine from DataType, and
 * that type sets the element type of B and of the result. Every routine shown here reads A as a
 * Float channel and, in the vector routines, copies it into every component. Each routine gets raw
 * pointers from the ParticleSystemState, offsets them by startIndex and loops over count elements,
 * so index i is relative to the slice start; the delta-time source is indexed with that same i.
 * The Dt operators use one hoisted delta when the step is uniform and per-particle deltas
 * otherwise, and DoFloat also works on four particles at once by viewing its float arrays as
 * Vector4.
 */
using System;
using System.Numerics;
using Ixmeno.Developer;
using Ixmeno.Developer.Editing;
using Ixmeno.Random;
using Ixmeno.Serialization;

namespace Ixmeno.Particles.Updaters;

[ReflectiveSerialization(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
[SerialDerivedType(TypeName = "ScalarOperator")]
public partial class ParticleScalarOperator : BaseParticleDataUpdater
{
    /// <summary>
    /// Operand A channel. Every routine shown reads it as a Float channel whatever DataType says.
    /// Its default name "a" is the same name ResultOut defaults to.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable(Name = "A (In, Float)")]
    public ParticleDataID AIn { get; set; } = ParticleDataID.Allocate("a");
    
    /// <summary>
    /// Operand B channel. Its element type follows DataType, so with DataType Vector3 it is fetched
    /// as a Vector3 channel.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable(Name = "B (In)")]
    public ParticleDataID BIn { get; set; } = ParticleDataID.Allocate("b");

    /// <summary>
    /// Channel the result is written to, fetched with the same type as B. At each index A and B are
    /// read before the result at that index is written, so pointing this at an input channel of the
    /// same type gives an element-wise in-place update.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable(Name = "Result (Out)")]
    public ParticleDataID ResultOut { get; set; } = ParticleDataID.Allocate("a");

    /// <summary>
    /// Selects the routine UpdateParticles runs and the element type used for B and the result.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable(Name = "Type")]
    public ParticleDataType DataType { get; set; }

    /// <summary>
    /// Operation applied to each particle; defaults to AddDt. The Inv variants swap the operands (B
    /// − A, B / A, B % A), and the Dt variants scale B by the particle's delta time.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable]
    public Operator Operator { get; set; } = Operator.AddDt;

    /// <summary>
    /// Processes the slice [startIndex, startIndex + count) and writes only into that slice of
    /// ResultOut.
    /// </summary>
    protected override void UpdateParticles(
        ParticleSystemState state,
        in ParticleDeltaTime dt,
        int startIndex,
        int count,
        Rand rand)
    {
        switch (DataType)
        {
            // Angle is read through the Float channel type, so it shares the float routine with
            // Float.
            case ParticleDataType.Float:
            case ParticleDataType.Angle:
                DoFloat(state, dt, startIndex, count);
                break;
            
            case ParticleDataType.Vector2:
                DoVector2(state, dt, startIndex, count);
                break;
            
            case ParticleDataType.Vector3:
                DoVector3(state, dt, startIndex, count);
                break;
            
            // Color reuses the Vector4 routine, which fetches B and the result with the Vector4
            // channel type.
            case ParticleDataType.Vector4:
            case ParticleDataType.Color:
                DoVector4Color(state, dt, startIndex, count);
                break;

            // Int results are computed in float from a float A and an int B, then truncated.
            case ParticleDataType.Int:
                DoInt(state, dt, startIndex, count);
                break;
            
            case ParticleDataType.IntVector2:
                DoIntVector2(state, dt, startIndex, count);
                break;
            
            case ParticleDataType.IntVector3:
                DoIntVector3(state, dt, startIndex, count);
                break;
            
            case ParticleDataType.IntVector4:
                DoIntVector4(state, dt, startIndex, count);
                break;
            
            // Any DataType value not listed above throws, with no parameter name.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// All three channels are Float here. Add, subtract, multiply, divide, min and max first run in
    /// four-particle Vector4 blocks and then finish with a scalar tail loop.
    /// </summary>
    unsafe void DoFloat(ParticleSystemState state,
                        in ParticleDeltaTime dt, int startIndex, int count)
    {
        // startIndex is added while the pointer is still float*, so it counts particles. Only then
        // is the pointer cast to Vector4*, so a[i] covers floats 4i..4i+3 of the slice.
        var a = (Vector4*)((float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex);
        var b = (Vector4*)((float*)state.GetParticleData(BIn, ParticleDataType.Float) + startIndex);
        var results = (Vector4*)((float*)state.GetParticleData(ResultOut, ParticleDataType.Float) + startIndex);

        // Number of whole four-particle blocks. For example, count = 10 gives groups = 2: the
        // block loops cover slice floats 0–7 and the tail loops cover 8–9. When count is below 4,
        // only the tail runs.
        int groups = count / 4;

        // Every branch writes each of the count result slots exactly once.
        switch (Operator)
        {
            case Operator.Add:
                for (int i = 0; i < groups; ++i)
                    results[i] = a[i] + b[i];
                // The tail casts the same pointers back to float*, so i here is a particle index
                // and not a block index.
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = ((float*)a)[i] + ((float*)b)[i];
                break;
            
            // Computes A + B·dt. For example, a = 2, b = 3 and dt = 0.5 give 2 + 1.5 = 3.5.
            case Operator.AddDt:
                // With a uniform step the single delta is hoisted and multiplied as a scalar;
                // otherwise every particle uses its own delta.
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < groups; ++i)
                        results[i] = a[i] + b[i] * delta;
                    for (int i = groups*4; i < count; ++i)
                        ((float*)results)[i] = ((float*)a)[i] + ((float*)b)[i] * delta;
                }
                else
                {
                    // GetVector4(i*4) supplies the four deltas for block i, starting at the same
                    // particle offset the block covers, so its lanes line up with a[i] and b[i].
                    for (int i = 0; i < groups; ++i)
                        results[i] = a[i] + b[i] * dt.GetVector4(i*4);
                    for (int i = groups*4; i < count; ++i)
                        ((float*)results)[i] = ((float*)a)[i] + ((float*)b)[i] * dt[i];
                }
                break;
            
            case Operator.Subtract:
                for (int i = 0; i < groups; ++i)
                    results[i] = a[i] - b[i];
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = ((float*)a)[i] - ((float*)b)[i];
                break;
            
            // Computes A − B·dt with the same uniform and per-particle split as AddDt.
            case Operator.SubtractDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < groups; ++i)
                        results[i] = a[i] - b[i] * delta;
                    for (int i = groups*4; i < count; ++i)
                        ((float*)results)[i] = ((float*)a)[i] - ((float*)b)[i] * delta;
                }
                else
                {
                    for (int i = 0; i < groups; ++i)
                        results[i] = a[i] - b[i] * dt.GetVector4(i*4);
                    for (int i = groups*4; i < count; ++i)
                        ((float*)results)[i] = ((float*)a)[i] - ((float*)b)[i] * dt[i];
                }
                break;
            
            // Operands are swapped: B − A.
            case Operator.InvSubtract:
                for (int i = 0; i < groups; ++i)
                    results[i] = b[i] - a[i];
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = ((float*)b)[i] - ((float*)a)[i];
                break;
            
            case Operator.Multiply:
                for (int i = 0; i < groups; ++i)
                    results[i] = a[i] * b[i];
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = ((float*)a)[i] * ((float*)b)[i];
                break;
            
            // Computes A·B^dt. Because B^dt1·B^dt2 = B^(dt1+dt2), two smaller steps give the same
            // factor as one large step: b = 0.5 over dt = 2 gives 0.25, the same as two steps of
            // dt = 1. This case has no block loop, so Mathx.Pow runs on each particle over the
            // whole count.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        ((float*)results)[i] = ((float*)a)[i] * Mathx.Pow(((float*)b)[i], delta);
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        ((float*)results)[i] = ((float*)a)[i] * Mathx.Pow(((float*)b)[i], dt[i]);
                }
                break;
            
            // Float division follows IEEE rules in both the block and tail paths, so a zero B
            // gives infinity or NaN and does not throw.
            case Operator.Divide:
                for (int i = 0; i < groups; ++i)
                    results[i] = a[i] / b[i];
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = ((float*)a)[i] / ((float*)b)[i];
                break;
            
            case Operator.InvDivide:
                for (int i = 0; i < groups; ++i)
                    results[i] = b[i] / a[i];
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = ((float*)b)[i] / ((float*)a)[i];
                break;
            
            // System.Numerics.Vector4 has no % operator, so both modulus cases run per float over
            // the whole slice. C# float % keeps the sign of the dividend: -7 % 3 = -1.
            case Operator.Modulus:
                for (int i = 0; i < count; ++i)
                    ((float*)results)[i] = ((float*)a)[i] % ((float*)b)[i];
                break;
            
            case Operator.InvModulus:
                for (int i = 0; i < count; ++i)
                    ((float*)results)[i] = ((float*)b)[i] % ((float*)a)[i];
                break;
            
            // Vector4.Min and Max compare lane by lane, which matches the scalar Mathx.Min and Max
            // used in the tail.
            case Operator.Min:
                for (int i = 0; i < groups; ++i)
                    results[i] = Vector4.Min(a[i], b[i]);
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = Mathx.Min(((float*)a)[i], ((float*)b)[i]);
                break;
            
            case Operator.Max:
                for (int i = 0; i < groups; ++i)
                    results[i] = Vector4.Max(a[i], b[i]);
                for (int i = groups*4; i < count; ++i)
                    ((float*)results)[i] = Mathx.Max(((float*)a)[i], ((float*)b)[i]);
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Here A is a Float channel while B and the result are Vector2 channels, and every operator
    /// runs one particle at a time with no blocking. new Vector2(a[i]) puts A into both components,
    /// so Add gives (a + b.X, a + b.Y).
    /// </summary>
    unsafe void DoVector2(ParticleSystemState state,
                          in ParticleDeltaTime dt, int startIndex, int count)
    {
        // A is fetched as Float regardless of DataType; only B and the result use the vector type.
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (Vector2*)state.GetParticleData(BIn, ParticleDataType.Vector2) + startIndex;
        var results = (Vector2*)state.GetParticleData(ResultOut, ParticleDataType.Vector2) + startIndex;

        switch (Operator)
        {
            case Operator.Add:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector2(a[i]) + b[i];
                break;
            
            // Same formula as the float case, applied per component: (a + b.X·dt, a + b.Y·dt).
            case Operator.AddDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector2(a[i]) + b[i] * delta;
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector2(a[i]) + b[i] * dt[i];
                }
                break;
            
            case Operator.Subtract:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector2(a[i]) - b[i];
                break;
            
            case Operator.SubtractDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector2(a[i]) - b[i] * delta;
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector2(a[i]) - b[i] * dt[i];
                }
                break;
            
            // B minus the broadcast A, so each component becomes b − a.
            case Operator.InvSubtract:
                for (int i = 0; i < count; ++i)
                    results[i] = b[i] - new Vector2(a[i]);
                break;
            
            // A float times a vector scales each component directly, so no broadcast is needed.
            case Operator.Multiply:
                for (int i = 0; i < count; ++i)
                    results[i] = a[i] * b[i];
                break;
            
            // Pow is applied to each component of B separately and the result is then scaled by A.
            // For example, a = 2, b = (4, 9) and dt = 0.5 give 2·(2, 3) = (4, 6).
            case Operator.MultiplyPowDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                    {
                        var arg = b[i];
                        results[i] = a[i] * new Vector2(
                            Mathx.Pow(arg.X, delta),
                            Mathx.Pow(arg.Y, delta)
                        );
                    }
                }
                else
                {
                    // The per-particle delta is read once and used for both components.
                    for (int i = 0; i < count; ++i)
                    {
                        var arg = b[i];
                        float delta = dt[i];
                        results[i] = a[i] * new Vector2(
                            Mathx.Pow(arg.X, delta),
                            Mathx.Pow(arg.Y, delta)
                        );
                    }
                }
                break;
            
            // A is broadcast and then divided component-wise: a = 6 and b = (2, 3) give (3, 2).
            case Operator.Divide:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector2(a[i]) / b[i];
                break;
            
            // Each component of B is divided by the scalar A.
            case Operator.InvDivide:
                for (int i = 0; i < count; ++i)
                    results[i] = b[i] / a[i];
                break;
            
            // Vector2 has no % operator, so each component is built separately as a % b.X and a %
            // b.Y.
            case Operator.Modulus:
                for (int i = 0; i < count; ++i)
                {
                    var arg = a[i];
                    var arg2 = b[i];
                    results[i] = new(arg % arg2.X, arg % arg2.Y);
                }
                break;
            
            // Swapped operands: b.X % a and b.Y % a.
            case Operator.InvModulus:
                for (int i = 0; i < count; ++i)
                {
                    var arg = a[i];
                    var arg2 = b[i];
                    results[i] = new(arg2.X % arg, arg2.Y % arg);
                }
                break;
            
            // Min against the broadcast A caps each component of B at a: a = 1 and b = (0.5, 3)
            // give (0.5, 1).
            case Operator.Min:
                for (int i = 0; i < count; ++i)
                    results[i] = Vector2.Min(new(a[i]), b[i]);
                break;
            
            // Max against the broadcast A raises each component of B to at least a.
            case Operator.Max:
                for (int i = 0; i < count; ++i)
                    results[i] = Vector2.Max(new(a[i]), b[i]);
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Works the same way as DoVector2 with a Z component added. A stays a Float channel copied
    /// into X, Y and Z, while B and the result are Vector3 channels.
    /// </summary>
    unsafe void DoVector3(ParticleSystemState state,
                          in ParticleDeltaTime dt, int startIndex, int count)
    {
        // A is fetched as Float and only B and the result use Vector3, so A holds one float per
        // particle.
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (Vector3*)state.GetParticleData(BIn, ParticleDataType.Vector3) + startIndex;
        var results = (Vector3*)state.GetParticleData(ResultOut, ParticleDataType.Vector3) + startIndex;

        switch (Operator)
        {
            case Operator.Add:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector3(a[i]) + b[i];
                break;
            
            // Each component gets a + b·dt, using either the hoisted uniform delta or the
            // particle's own delta.
            case Operator.AddDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector3(a[i]) + b[i] * delta;
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector3(a[i]) + b[i] * dt[i];
                }
                break;
            
            case Operator.Subtract:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector3(a[i]) - b[i];
                break;
            
            case Operator.SubtractDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector3(a[i]) - b[i] * delta;
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector3(a[i]) - b[i] * dt[i];
                }
                break;
            
            case Operator.InvSubtract:
                for (int i = 0; i < count; ++i)
                    results[i] = b[i] - new Vector3(a[i]);
                break;
            
            case Operator.Multiply:
                for (int i = 0; i < count; ++i)
                    results[i] = a[i] * b[i];
                break;
            
            // Three Mathx.Pow calls per particle, one for each component of B, all with the same
            // delta; the vector of powers is then scaled by A.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                    {
                        var arg = b[i];
                        results[i] = a[i] * new Vector3(
                            Mathx.Pow(arg.X, delta),
                            Mathx.Pow(arg.Y, delta),
                            Mathx.Pow(arg.Z, delta)
                        );
                    }
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                    {
                        var arg = b[i];
                        // Per-particle delta, read once for all three components.
                        float delta = dt[i];
                        results[i] = a[i] * new Vector3(
                            Mathx.Pow(arg.X, delta),
                            Mathx.Pow(arg.Y, delta),
                            Mathx.Pow(arg.Z, delta)
                        );
                    }
                }
                break;
            
            // A is broadcast and then divided component-wise by B.
            case Operator.Divide:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector3(a[i]) / b[i];
                break;
            
            case Operator.InvDivide:
                for (int i = 0; i < count; ++i)
                    results[i] = b[i] / a[i];
                break;
            
            // a % b.X, a % b.Y and a % b.Z, with each remainder taking the sign of a.
            case Operator.Modulus:
                for (int i = 0; i < count; ++i)
                {
                    var arg = a[i];
                    var arg2 = b[i];
                    results[i] = new(arg % arg2.X, arg % arg2.Y, arg % arg2.Z);
                }
                break;
            
            // Swapped: each component of B modulo a, so each remainder takes the sign of that
            // component.
            case Operator.InvModulus:
                for (int i = 0; i < count; ++i)
                {
                    var arg = a[i];
                    var arg2 = b[i];
                    results[i] = new(arg2.X % arg, arg2.Y % arg, arg2.Z % arg);
                }
                break;
            
            case Operator.Min:
                for (int i = 0; i < count; ++i)
                    results[i] = Vector3.Min(new(a[i]), b[i]);
                break;
            
            case Operator.Max:
                for (int i = 0; i < count; ++i)
                    results[i] = Vector3.Max(new(a[i]), b[i]);
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same per-particle scheme with four components. GetParticleData is given the Vector4 channel
    /// type for B and the result even when DataType is Color.
    /// </summary>
    unsafe void DoVector4Color(ParticleSystemState state,
                               in ParticleDeltaTime dt, int startIndex, int count)
    {
        // A is still a single Float channel, broadcast to all four components where a vector is
        // needed.
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (Vector4*)state.GetParticleData(BIn, ParticleDataType.Vector4) + startIndex;
        var results = (Vector4*)state.GetParticleData(ResultOut, ParticleDataType.Vector4) + startIndex;

        switch (Operator)
        {
            case Operator.Add:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector4(a[i]) + b[i];
                break;
            
            // Each of the four components gets a + b·dt.
            case Operator.AddDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector4(a[i]) + b[i] * delta;
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector4(a[i]) + b[i] * dt[i];
                }
                break;
            
            case Operator.Subtract:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector4(a[i]) - b[i];
                break;
            
            case Operator.SubtractDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector4(a[i]) - b[i] * delta;
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = new Vector4(a[i]) - b[i] * dt[i];
                }
                break;
            
            case Operator.InvSubtract:
                for (int i = 0; i < count; ++i)
                    results[i] = b[i] - new Vector4(a[i]);
                break;
            
            case Operator.Multiply:
                for (int i = 0; i < count; ++i)
                    results[i] = a[i] * b[i];
                break;
            
            // Four Mathx.Pow calls per particle; W is raised to dt like the other components.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                    {
                        var arg = b[i];
                        results[i] = a[i] * new Vector4(
                            Mathx.Pow(arg.X, delta),
                            Mathx.Pow(arg.Y, delta),
                            Mathx.Pow(arg.Z, delta),
                            Mathx.Pow(arg.W, delta)
                        );
                    }
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                    {
                        var arg = b[i];
                        float delta = dt[i];
                        results[i] = a[i] * new Vector4(
                            Mathx.Pow(arg.X, delta),
                            Mathx.Pow(arg.Y, delta),
                            Mathx.Pow(arg.Z, delta),
                            Mathx.Pow(arg.W, delta)
                        );
                    }
                }
                break;
            
            // A is broadcast and divided by each component of B, so a zero component gives
            // infinity or NaN in that lane only.
            case Operator.Divide:
                for (int i = 0; i < count; ++i)
                    results[i] = new Vector4(a[i]) / b[i];
                break;
            
            case Operator.InvDivide:
                for (int i = 0; i < count; ++i)
                    results[i] = b[i] / a[i];
                break;
            
            // Built component by component because Vector4 has no % operator.
            case Operator.Modulus:
                for (int i = 0; i < count; ++i)
                {
                    var arg = a[i];
                    var arg2 = b[i];
                    results[i] = new(arg % arg2.X, arg % arg2.Y, arg % arg2.Z, arg % arg2.W);
                }
                break;
            
            case Operator.InvModulus:
                for (int i = 0; i < count; ++i)
                {
                    var arg = a[i];
                    var arg2 = b[i];
                    results[i] = new(arg2.X % arg, arg2.Y % arg, arg2.Z % arg, arg2.W % arg);
                }
                break;
            
            // Min against the broadcast A caps every component, W included, at a.
            case Operator.Min:
                for (int i = 0; i < count; ++i)
                    results[i] = Vector4.Min(new(a[i]), b[i]);
                break;
            
            case Operator.Max:
                for (int i = 0; i < count; ++i)
                    results[i] = Vector4.Max(new(a[i]), b[i]);
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// A is a Float channel while B and the result are Int channels. Each expression is evaluated
    /// in float, since B converts implicitly, and then cast to int, which truncates toward zero: a
    /// = 2.7 and b = 1 give 3.7, stored as 3; a = -2.7 and b = 1 give -1.7, stored as -1.
    /// </summary>
    unsafe void DoInt(ParticleSystemState state,
                      in ParticleDeltaTime dt, int startIndex, int count)
    {
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (int*)state.GetParticleData(BIn, ParticleDataType.Int) + startIndex;
        var results = (int*)state.GetParticleData(ResultOut, ParticleDataType.Int) + startIndex;

        switch (Operator)
        {
            case Operator.Add:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(a[i] + b[i]);
                break;
            
            // Truncation runs after the delta scaling: a = 1.5, b = 10 and dt = 0.016 give 1.66,
            // stored as 1.
            case Operator.AddDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = (int)(a[i] + b[i] * delta);
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = (int)(a[i] + b[i] * dt[i]);
                }
                break;
            
            case Operator.Subtract:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(a[i] - b[i]);
                break;
            
            case Operator.SubtractDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = (int)(a[i] - b[i] * delta);
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = (int)(a[i] - b[i] * dt[i]);
                }
                break;
            
            // B minus A in float, then truncated: b = 5 and a = 1.2 give 3.8, stored as 3.
            case Operator.InvSubtract:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(b[i] - a[i]);
                break;
            
            case Operator.Multiply:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(a[i] * b[i]);
                break;
            
            // B is cast to float for Mathx.Pow: a = 3, b = 2 and dt = 1.5 give about 3·2.83 =
            // 8.49, stored as 8.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < count; ++i)
                        results[i] = (int)(a[i] * Mathx.Pow((float)b[i], delta));
                }
                else
                {
                    for (int i = 0; i < count; ++i)
                        results[i] = (int)(a[i] * Mathx.Pow((float)b[i], dt[i]));
                }
                break;
            
            // This is float division, not integer division: a = 7 and b = 2 give 3.5, stored as 3.
            case Operator.Divide:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(a[i] / b[i]);
                break;
            
            // B divided by a float A: b = 7 and a = 2.5 give 2.8, stored as 2.
            case Operator.InvDivide:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(b[i] / a[i]);
                break;
            
            // Float remainder, then truncation: a = 7.5 and b = 2 give 1.5, stored as 1.
            case Operator.Modulus:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(a[i] % b[i]);
                break;
            
            // b % a in float: b = 7 and a = 2.5 give 2, stored as 2.
            case Operator.InvModulus:
                for (int i = 0; i < count; ++i)
                    results[i] = (int)(b[i] % a[i]);
                break;
            
            // Unlike the other int cases, A is truncated before the comparison: a = 2.9 and b = 3
            // give min(2, 3) = 2.
            case Operator.Min:
                for (int i = 0; i < count; ++i)
                    results[i] = Mathx.Min((int)a[i], b[i]);
                break;
            
            case Operator.Max:
                for (int i = 0; i < count; ++i)
                    results[i] = Mathx.Max((int)a[i], b[i]);
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
