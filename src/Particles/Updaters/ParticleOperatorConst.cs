/*
 * Applies one arithmetic operation between a per-particle attribute and a single constant to a
 * batch of particles, and writes the result to an output attribute that may be the input itself.
 * UpdateParticles picks a handler from the constant's data type. Each handler fetches the raw
 * input and output buffers, offsets them by startIndex, and switches on Operator to run one loop
 * over count particles. The Dt operators scale the constant by the frame step, using one
 * precomputed product when the step is uniform and per-particle steps otherwise. The float and
 * Vector2 handlers reinterpret their buffers as Vector4 blocks so one operation covers several
 * particles, then finish any leftover particles one at a time.
 */
#nullable enable

using System;
using System.Numerics;
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Gui.Quick;
using Ixmeno.Numerics;
using Ixmeno.Random;
using Ixmeno.Serialization;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Ixmeno.Particles.Updaters;

/// <summary>
/// Takes a particle attribute and either adds, subtracts, multiplies,
/// divides, raises, takes the modulus, min, or maxes it with a constant value,
/// then outputs the result to a second attribute (which may also be
/// the input attribute).
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
[SerialDerivedType(TypeName = "OperatorConst")]
public partial class ParticleOperatorConst : BaseParticleDataUpdater, IEditable
{
    /// <summary>
    /// The input A attribute.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable(Name = "A (In)")]
    public ParticleDataID AIn { get; set; } = ParticleDataID.Allocate("a");

    /// <summary>
    /// The right hand of the operation.
    /// </summary>
    [Serialize(Alias = "", Optional = true)]
    public FlexValue Value { get; set; }

    /// <summary>
    /// The output attribute.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable(Name = "Result (Out)")]
    public ParticleDataID ResultOut { get; set; } = ParticleDataID.Allocate("a");

    /// <summary>
    /// The operator.
    /// </summary>
    [Serialize(Optional = true)]
    [Editable]
    public Operator Operator { get; set; } = Operator.AddDt;

    /// <inheritdoc />
    protected override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Rand rand)
    {
        // The handler is chosen from Value's type, not from the attributes. Each handler requests
        // the AIn and ResultOut buffers as that same type, so both attributes are expected to hold
        // the constant's type. Types that share a layout share a handler: Angle goes through the
        // float path and Color through the Vector4 path.
        switch (Value.Type)
        {
            case ParticleDataType.Float:
            case ParticleDataType.Angle:
                DoFloat(state, dt, startIndex, count);
                return;

            case ParticleDataType.Vector2:
                DoVector2(state, dt, startIndex, count);
                return;

            case ParticleDataType.Vector3:
                DoVector3(state, dt, startIndex, count);
                return;

            case ParticleDataType.Vector4:
            case ParticleDataType.Color:
                DoVector4Color(state, dt, startIndex, count);
                return;

            case ParticleDataType.Int:
                DoInt(state, dt, startIndex, count);
                return;

            case ParticleDataType.IntVector2:
                DoIntVector2(state, dt, startIndex, count);
                return;

            case ParticleDataType.IntVector3:
                DoIntVector3(state, dt, startIndex, count);
                return;

            case ParticleDataType.IntVector4:
                DoIntVector4(state, dt, startIndex, count);
                return;

            // Any data type without a handler here throws, and the batch is left unchanged.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Float handler: processes four particles per Vector4 operation, then handles the remaining
    /// zero to three particles as plain floats.
    /// </summary>
    private unsafe void DoFloat(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        // The offset is applied in float units before the cast, so aInPtr[0] covers particles
        // startIndex to startIndex + 3, and every index below is relative to the batch.
        var aInPtr = (Vector4*)((float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex);
        var resultOutPtr = (Vector4*)((float*)state.GetParticleData(ResultOut, ParticleDataType.Float) + startIndex);

        // The constant is copied into all four lanes so one Vector4 operation applies it to four
        // particles at once.
        var value4 = new Vector4(Value.FloatValue, Value.FloatValue, Value.FloatValue, Value.FloatValue);
        // The remainder, count % 4, is handled by the scalar loops that start at count4 * 4. For
        // example, count 10 gives count4 2: the block loop covers particles 0 to 7 and the tail
        // loop covers 8 and 9.
        var count4 = count / 4; // count in Vector4

        // Every loop reads the input element before writing the output element with the same
        // index, so pointing ResultOut at the same attribute as AIn updates it in place without
        // disturbing later elements.
        switch (Operator)
        {
            case Operator.Add:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] + value4;
                }
                // The tail loop indexes single floats from where the block loop stopped, and does
                // nothing when count is a multiple of four.
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] + Value.FloatValue;
                }
                return;

            // AddDt adds Value per unit of step, so the total change depends on the elapsed steps
            // rather than on how many updates run.
            case Operator.AddDt:
                // When the whole batch has one step, the product Value * dt is computed once, in
                // both vector and scalar form, outside the loops. For example, Value 3 and dt 0.5
                // add 1.5 to every particle.
                if (dt.UniformDT is float dtF)
                {
                    var adj = value4 * dtF;
                    for (var i = 0; i < count4; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + adj;
                    }
                    var adj2 = Value.FloatValue * dtF;
                    for (var i = count4 * 4; i < count; ++i)
                    {
                        ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] + adj2;
                    }
                }
                else
                {
                    for (var i = 0; i < count4; ++i)
                    {
                        // With per-particle steps, the argument i * 4 is the batch offset of the
                        // first particle in aInPtr[i], so the four step values line up lane by
                        // lane with the four floats being updated.
                        var dt4 = dt.GetVector4(i * 4);
                        resultOutPtr[i] = aInPtr[i] + value4 * dt4;
                    }
                    // dt is indexed from zero for the batch, the same way as the offset data
                    // pointers, not by startIndex.
                    for (var i = count4 * 4; i < count; ++i)
                    {
                        ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] + Value.FloatValue * dt[i];
                    }
                }
                return;

            case Operator.Subtract:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] - value4;
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] - Value.FloatValue;
                }
                return;

            // SubtractDt mirrors AddDt with subtraction and has the same split between uniform and
            // per-particle steps.
            case Operator.SubtractDt:
                if (dt.UniformDT is float dtF2)
                {
                    var adj = value4 * dtF2;
                    for (var i = 0; i < count4; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - adj;
                    }
                    var adj2 = Value.FloatValue * dtF2;
                    for (var i = count4 * 4; i < count; ++i)
                    {
                        ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] - adj2;
                    }
                }
                else
                {
                    for (var i = 0; i < count4; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - value4 * dt.GetVector4(i * 4);
                    }
                    for (var i = count4 * 4; i < count; ++i)
                    {
                        ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] - Value.FloatValue * dt[i];
                    }
                }
                return;

            // InvSubtract puts the constant on the left, so the result is Value - a. For example,
            // Value 1 and a 0.25 give 0.75.
            case Operator.InvSubtract:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = value4 - aInPtr[i];
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = Value.FloatValue - ((float*)aInPtr)[i];
                }
                return;

            case Operator.Multiply:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] * value4;
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] * Value.FloatValue;
                }
                return;

            // MultiplyPowDt multiplies by Value raised to the step, which compounds consistently
            // across steps. Two steps of 0.5 with Value 0.25 give 0.5 * 0.5 = 0.25, the same
            // factor as one step of 1. This case has no Vector4 block path, and each particle is
            // processed as a scalar.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT is float dtF3)
                {
                    for (var i = 0; i < count; ++i)
                    {
                        ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] * Mathx.Pow(Value.FloatValue, dtF3);
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] * Mathx.Pow(Value.FloatValue, dt[i]);
                    }
                }
                return;

            // Division by a zero constant follows float rules and gives an infinity or NaN instead
            // of throwing.
            case Operator.Divide:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] / value4;
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] / Value.FloatValue;
                }
                return;

            // InvDivide computes Value / a, and a zero particle value likewise gives an infinity
            // or NaN rather than an exception.
            case Operator.InvDivide:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = value4 / aInPtr[i];
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = Value.FloatValue / ((float*)aInPtr)[i];
                }
                return;

            // Float remainder takes the sign of the dividend, so -5.5 % 2 is -1.5, not 0.5. A zero
            // Value gives NaN. This case has no block path, and every particle is handled as a
            // scalar.
            case Operator.Modulus:
                for (var i = 0; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = ((float*)aInPtr)[i] % Value.FloatValue;
                }
                return;

            // InvModulus computes Value % a. The result takes the sign of Value, and a zero
            // particle value gives NaN.
            case Operator.InvModulus:
                for (var i = 0; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = Value.FloatValue % ((float*)aInPtr)[i];
                }
                return;

            // Vector4.Min compares lane by lane, so each particle is capped at Value on its own.
            // The Max case below raises each particle to at least Value.
            case Operator.Min:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = Vector4.Min(aInPtr[i], value4);
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = Mathx.Min(((float*)aInPtr)[i], Value.FloatValue);
                }
                return;

            case Operator.Max:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = Vector4.Max(aInPtr[i], value4);
                }
                for (var i = count4 * 4; i < count; ++i)
                {
                    ((float*)resultOutPtr)[i] = Mathx.Max(((float*)aInPtr)[i], Value.FloatValue);
                }
                return;

            // Any operator without a case here throws ArgumentOutOfRangeException.
            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Vector2 handler: packs two particles into each Vector4 operation. When count is odd, the
    /// final particle is handled separately.
    /// </summary>
    private unsafe void DoVector2(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        // The offset is applied in Vector2 units before the cast, so each Vector4 element holds
        // two consecutive particles laid out as X0 Y0 X1 Y1.
        var aInPtr = (Vector4*)((Vector2*)state.GetParticleData(AIn, ParticleDataType.Vector2) + startIndex);
        var resultOutPtr = (Vector4*)((Vector2*)state.GetParticleData(ResultOut, ParticleDataType.Vector2) + startIndex);

        // The constant is laid out twice to match that packing, so lanes X and Y pair with the
        // first particle and lanes Z and W with the second.
        var value4 = new Vector4(Value.Vector2Value.X, Value.Vector2Value.Y, Value.Vector2Value.X, Value.Vector2Value.Y);
        // value2 serves the single leftover particle and the cases that cannot use the packed
        // form.
        var value2 = (Vector2)Value.Vector2Value;
        // This is the number of particle pairs. For example, count 5 gives count4 2: the pair loop
        // covers particles 0 to 3 and the tail handles particle 4.
        var count4 = count / 2; // count in Vector4 or Vector2

        switch (Operator)
        {
            case Operator.Add:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] + value4;
                }
                // At most one particle is left over, only when count is odd, and it is always the
                // last one, at count - 1.
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] + value2;
                }
                return;

            case Operator.AddDt:
                if (dt.UniformDT is float dtF)
                {
                    var adj = value4 * dtF;
                    for (var i = 0; i < count4; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + adj;
                    }
                    if (count4 * 2 < count)
                    {
                        var i = count - 1;
                        ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] + value2 * dtF;
                    }
                }
                else
                {
                    // With differing steps, the two particles in a pair need different factors, so
                    // this branch drops the packed form and handles each particle as a Vector2
                    // with its own step.
                    for (var i = 0; i < count; ++i)
                    {
                        ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] + value2 * dt[i];
                    }
                }
                return;

            case Operator.Subtract:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] - value4;
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] - value2;
                }
                return;

            case Operator.SubtractDt:
                if (dt.UniformDT is float dtF2)
                {
                    var adj = value4 * dtF2;
                    for (var i = 0; i < count4; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - adj;
                    }
                    if (count4 * 2 < count)
                    {
                        var i = count - 1;
                        ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] - value2 * dtF2;
                    }
                }
                else
                {
                    // As in AddDt, per-particle steps bypass the packed pairs and use one Vector2
                    // per particle.
                    for (var i = 0; i < count; ++i)
                    {
                        ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] - value2 * dt[i];
                    }
                }
                return;

            case Operator.InvSubtract:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = value4 - aInPtr[i];
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = value2 - ((Vector2*)aInPtr)[i];
                }
                return;

            case Operator.Multiply:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] * value4;
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] * value2;
                }
                return;

            // Pow is applied per component with the same step for X and Y, so each axis compounds
            // on its own. For example, Value (0.5, 1) with dt 2 scales X by 0.25 and leaves Y
            // unchanged.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT is float dtF3)
                {
                    for (var i = 0; i < count; ++i)
                    {
                        ((Vector2*)resultOutPtr)[i].X = ((Vector2*)aInPtr)[i].X * Mathx.Pow(value2.X, dtF3);
                        ((Vector2*)resultOutPtr)[i].Y = ((Vector2*)aInPtr)[i].Y * Mathx.Pow(value2.Y, dtF3);
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        // The step is read once per particle and shared by both components.
                        var cdt = dt[i];
                        ((Vector2*)resultOutPtr)[i].X = ((Vector2*)aInPtr)[i].X * Mathx.Pow(value2.X, cdt);
                        ((Vector2*)resultOutPtr)[i].Y = ((Vector2*)aInPtr)[i].Y * Mathx.Pow(value2.Y, cdt);
                    }
                }
                return;

            case Operator.Divide:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] / value4;
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = ((Vector2*)aInPtr)[i] / value2;
                }
                return;

            case Operator.InvDivide:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = value4 / aInPtr[i];
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = value2 / ((Vector2*)aInPtr)[i];
                }
                return;

            // Remainder is taken per component, and each result takes the sign of the particle's
            // component.
            case Operator.Modulus:
                for (var i = 0; i < count; ++i)
                {
                    ((Vector2*)resultOutPtr)[i].X = ((Vector2*)aInPtr)[i].X % value2.X;
                    ((Vector2*)resultOutPtr)[i].Y = ((Vector2*)aInPtr)[i].Y % value2.Y;
                }
                return;

            // InvModulus computes Value % a per component, and a zero component in the particle
            // gives NaN for that component.
            case Operator.InvModulus:
                for (var i = 0; i < count; ++i)
                {
                    ((Vector2*)resultOutPtr)[i].X = value2.X % ((Vector2*)aInPtr)[i].X;
                    ((Vector2*)resultOutPtr)[i].Y = value2.Y % ((Vector2*)aInPtr)[i].Y;
                }
                return;

            // The packed comparison is lane by lane, so the paired particles and their components
            // are capped independently.
            case Operator.Min:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = Vector4.Min(aInPtr[i], value4);
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = Vector2.Min(((Vector2*)aInPtr)[i], value2);
                }
                return;

            case Operator.Max:
                for (var i = 0; i < count4; ++i)
                {
                    resultOutPtr[i] = Vector4.Max(aInPtr[i], value4);
                }
                if (count4 * 2 < count)
                {
                    var i = count - 1;
                    ((Vector2*)resultOutPtr)[i] = Vector2.Max(((Vector2*)aInPtr)[i], value2);
                }
                return;

            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Vector3 handler: applies the operation one particle per iteration, with no block packing and
    /// no tail loop.
    /// </summary>
    private unsafe void DoVector3(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        // The offset is applied in Vector3 units, so index 0 is the particle at startIndex.
        var aInPtr = ((Vector3*)state.GetParticleData(AIn, ParticleDataType.Vector3)) + startIndex;
        var resultOutPtr = ((Vector3*)state.GetParticleData(ResultOut, ParticleDataType.Vector3)) + startIndex;

        // The operators below work on the constant directly; the Pow and modulus cases still
        // read Value.Vector3Value per component.
        var value = Value.Vector3Value;

        switch (Operator)
        {
            case Operator.Add:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] + value;
                }
                return;

            // When the step is uniform, the scaled constant is computed once for the batch.
            case Operator.AddDt:
                if (dt.UniformDT is float dtF)
                {
                    var adj = value * dtF;
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + adj;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        // dt[i] scales the whole constant, so all three components move by the
                        // same fraction of Value.
                        resultOutPtr[i] = aInPtr[i] + value * dt[i];
                    }
                }
                return;

            case Operator.Subtract:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] - value;
                }
                return;

            case Operator.SubtractDt:
                if (dt.UniformDT is float dtF2)
                {
                    var adj = value * dtF2;
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - adj;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - value * dt[i];
                    }
                }
                return;

            case Operator.InvSubtract:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = value - aInPtr[i];
                }
                return;

            case Operator.Multiply:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] * value;
                }
                return;

            // Each component has its own base from Value but shares the particle's step.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT is float dtF3)
                {
                    for (var i = 0; i < count; ++i)
                    {
                        // The particle is changed in a local copy and written back as one Vector3.
                        var a = aInPtr[i];
                        a.X *= Mathx.Pow(Value.Vector3Value.X, dtF3);
                        a.Y *= Mathx.Pow(Value.Vector3Value.Y, dtF3);
                        a.Z *= Mathx.Pow(Value.Vector3Value.Z, dtF3);
                        resultOutPtr[i] = a;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aInPtr[i];
                        var cdt = dt[i];
                        a.X *= Mathx.Pow(Value.Vector3Value.X, cdt);
                        a.Y *= Mathx.Pow(Value.Vector3Value.Y, cdt);
                        a.Z *= Mathx.Pow(Value.Vector3Value.Z, cdt);
                        resultOutPtr[i] = a;
                    }
                }
                return;

            case Operator.Divide:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] / value;
                }
                return;

            case Operator.InvDivide:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = value / aInPtr[i];
                }
                return;

            case Operator.Modulus:
                for (var i = 0; i < count; ++i)
                {
                    var a = aInPtr[i];
                    a.X %= Value.Vector3Value.X;
                    a.Y %= Value.Vector3Value.Y;
                    a.Z %= Value.Vector3Value.Z;
                    resultOutPtr[i] = a;
                }
                return;

            // Each component is assigned only once, so a.X on the right-hand side still holds the
            // particle's original value when its remainder is taken.
            case Operator.InvModulus:
                for (var i = 0; i < count; ++i)
                {
                    var a = aInPtr[i];
                    a.X = Value.Vector3Value.X % a.X;
                    a.Y = Value.Vector3Value.Y % a.Y;
                    a.Z = Value.Vector3Value.Z % a.Z;
                    resultOutPtr[i] = a;
                }
                return;

            case Operator.Min:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Vector3.Min(aInPtr[i], value);
                }
                return;

            case Operator.Max:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Vector3.Max(aInPtr[i], value);
                }
                return;

            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Vector4 and Color handler: applies the operation to all four components of each particle,
    /// one particle per iteration.
    /// </summary>
    private unsafe void DoVector4Color(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        // Both the Vector4 and Color cases reach this method, and both request the buffers as
        // ParticleDataType.Vector4.
        var aInPtr = ((Vector4*)state.GetParticleData(AIn, ParticleDataType.Vector4)) + startIndex;
        var resultOutPtr = ((Vector4*)state.GetParticleData(ResultOut, ParticleDataType.Vector4)) + startIndex;

        var value = Value.Vector4Value;

        switch (Operator)
        {
            case Operator.Add:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] + value;
                }
                return;

            // The uniform and per-particle step split works as in the Vector3 handler, with the
            // fourth component scaled as well.
            case Operator.AddDt:
                if (dt.UniformDT is float dtF)
                {
                    var adj = value * dtF;
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + adj;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + value * dt[i];
                    }
                }
                return;

            case Operator.Subtract:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] - value;
                }
                return;

            case Operator.SubtractDt:
                if (dt.UniformDT is float dtF2)
                {
                    var adj = value * dtF2;
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - adj;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - value * dt[i];
                    }
                }
                return;

            case Operator.InvSubtract:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = value - aInPtr[i];
                }
                return;

            case Operator.Multiply:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] * value;
                }
                return;

            // W is included in the Pow scaling, so all four components compound with the step.
            case Operator.MultiplyPowDt:
                if (dt.UniformDT is float dtF3)
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aInPtr[i];
                        a.X *= Mathx.Pow(Value.Vector4Value.X, dtF3);
                        a.Y *= Mathx.Pow(Value.Vector4Value.Y, dtF3);
                        a.Z *= Mathx.Pow(Value.Vector4Value.Z, dtF3);
                        a.W *= Mathx.Pow(Value.Vector4Value.W, dtF3);
                        resultOutPtr[i] = a;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aInPtr[i];
                        var cdt = dt[i];
                        a.X *= Mathx.Pow(Value.Vector4Value.X, cdt);
                        a.Y *= Mathx.Pow(Value.Vector4Value.Y, cdt);
                        a.Z *= Mathx.Pow(Value.Vector4Value.Z, cdt);
                        a.W *= Mathx.Pow(Value.Vector4Value.W, cdt);
                        resultOutPtr[i] = a;
                    }
                }
                return;

            case Operator.Divide:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] / value;
                }
                return;

            case Operator.InvDivide:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = value / aInPtr[i];
                }
                return;

            case Operator.Modulus:
                for (var i = 0; i < count; ++i)
                {
                    var a = aInPtr[i];
                    a.X %= Value.Vector4Value.X;
                    a.Y %= Value.Vector4Value.Y;
                    a.Z %= Value.Vector4Value.Z;
                    a.W %= Value.Vector4Value.W;
                    resultOutPtr[i] = a;
                }
                return;

            // Each component of the local copy is replaced once, using the particle's original
            // component as the divisor.
            case Operator.InvModulus:
                for (var i = 0; i < count; ++i)
                {
                    var a = aInPtr[i];
                    a.X = Value.Vector4Value.X % a.X;
                    a.Y = Value.Vector4Value.Y % a.Y;
                    a.Z = Value.Vector4Value.Z % a.Z;
                    a.W = Value.Vector4Value.W % a.W;
                    resultOutPtr[i] = a;
                }
                return;

            case Operator.Min:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Vector4.Min(aInPtr[i], value);
                }
                return;

            case Operator.Max:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Vector4.Max(aInPtr[i], value);
                }
                return;

            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Int handler: works one particle per iteration. The Dt and Pow cases compute in float and
    /// truncate the result back to int.
    /// </summary>
    private unsafe void DoInt(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        var aInPtr = ((int*)state.GetParticleData(AIn, ParticleDataType.Int)) + startIndex;
        var resultOutPtr = ((int*)state.GetParticleData(ResultOut, ParticleDataType.Int)) + startIndex;

        switch (Operator)
        {
            case Operator.Add:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] + Value.IntValue;
                }
                return;

            case Operator.AddDt:
                if (dt.UniformDT is float dtF)
                {
                    // The scaled step is truncated toward zero after the multiply, so small steps
                    // can add nothing. For example, Value 3 and dt 0.016 give 0.048, which becomes
                    // 0; with dt 0.5 the result is 1.
                    var adj = (int)((float)Value.IntValue * dtF);
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + adj;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        // Truncation happens per particle, so the same Value can add different
                        // whole amounts to particles with different steps.
                        resultOutPtr[i] = aInPtr[i] + (int)((float)Value.IntValue * dt[i]);
                    }
                }
                return;

            case Operator.Subtract:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] - Value.IntValue;
                }
                return;

            case Operator.SubtractDt:
                if (dt.UniformDT is float dtF2)
                {
                    var adj = (int)((float)Value.IntValue * dtF2);
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - adj;
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - (int)((float)Value.IntValue * dt[i]);
                    }
                }
                return;

            case Operator.InvSubtract:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Value.IntValue - aInPtr[i];
                }
                return;

            case Operator.Multiply:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] * Value.IntValue;
                }
                return;

            case Operator.MultiplyPowDt:
                if (dt.UniformDT is float dtF3)
                {
                    for (var i = 0; i < count; ++i)
                    {
                        // The product is computed in float and truncated to int. For example, a 7,
                        // Value 2 and dt 0.5 give 7 * 1.414, about 9.9, which is stored as 9.
                        resultOutPtr[i] = (int)((float)aInPtr[i] * Mathx.Pow((float)Value.IntValue, dtF3));
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        resultOutPtr[i] = (int)((float)aInPtr[i] * Mathx.Pow((float)Value.IntValue, dt[i]));
                    }
                }
                return;

            // Integer division truncates toward zero, so 7 / 2 is 3. A zero Value throws
            // DivideByZeroException as soon as the batch has a particle.
            case Operator.Divide:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] / Value.IntValue;
                }
                return;

            case Operator.InvDivide:
                for (var i = 0; i < count; ++i)
                {
                    // A particle value of zero throws DivideByZeroException here, and processing
                    // stops at that particle.
                    resultOutPtr[i] = Value.IntValue / aInPtr[i];
                }
                return;

            case Operator.Modulus:
                for (var i = 0; i < count; ++i)
                {
                    // Integer remainder takes the sign of the dividend, so -7 % 3 is -1. A zero
                    // Value throws DivideByZeroException.
                    resultOutPtr[i] = aInPtr[i] % Value.IntValue;
                }
                return;

            case Operator.InvModulus:
                for (var i = 0; i < count; ++i)
                {
                    // A zero particle value throws DivideByZeroException.
                    resultOutPtr[i] = Value.IntValue % aInPtr[i];
                }
                return;

            case Operator.Min:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Mathx.Min(aInPtr[i], Value.IntValue);
                }
                return;

            case Operator.Max:
                for (var i = 0; i < count; ++i)
                {
                    resultOutPtr[i] = Mathx.Max(aInPtr[i], Value.IntValue);
                }
                return;

            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The form factor is resolved from the runtime type and this instance rather than from a
    /// declared type.
    /// </summary>
    EditorFormFactor? IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo? member, string curPath, EditorFlags flags)
        => ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);

    /// <summary>
    /// Value has no Editable attribute, unlike AIn, ResultOut and Operator, so it gets its own
    /// FlexValue editor here before the rest of the object is drawn.
    /// </summary>
    object? IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo? member, string curPath, EditorFlags flags)
    {
        // The constant's editor is given its own path nested under curPath, and the value it
        // returns is stored back into Value on the next line.
        var flexParam = (FlexValue)ef.OnEditorGui(gui, typeof(FlexValue), null, Value, curPath + "/Value", flags, false, false)!;
        Value = flexParam;
        // The rest of the object is drawn with the same member, path and flags.
        ef.OnEditorGui(gui, GetType(), member, this, curPath, flags);
        // Returns this instance as the edited object, because its properties were changed in
        // place.
        return this;
    }
}
