/*
 * Runs the particle operator whose second input is one constant vector, on integer vector
 * attributes. Each DoIntVectorN takes the A and result arrays from the batch start and copies the
 * configured constant's components into a small stack buffer. It passes all three as flat int
 * pointers to DoIntComponents. There the attribute is walked as count × components ints, and the
 * constant is reused for every particle by indexing it with i % components.
 */
using Ixmeno.Geometry;

namespace Ixmeno.Particles.Updaters;

public partial class ParticleOperatorConst
{
    private unsafe void DoIntVector2(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        var aInPtr = (int*)((IntVector2*)state.GetParticleData(AIn, ParticleDataType.IntVector2) + startIndex);
        var resultOutPtr = (int*)((IntVector2*)state.GetParticleData(ResultOut, ParticleDataType.IntVector2) + startIndex);
        IntVector2 v = Value.IntVector2Value;
        // The stack buffer lives only until this method returns. That is enough because
        // DoIntComponents uses it synchronously and keeps no pointer to it.
        int* value = stackalloc int[] { v.X, v.Y };
        DoIntComponents(aInPtr, value, resultOutPtr, 2, dt, count);
    }

    private unsafe void DoIntVector3(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        var aInPtr = (int*)((IntVector3*)state.GetParticleData(AIn, ParticleDataType.IntVector3) + startIndex);
        var resultOutPtr = (int*)((IntVector3*)state.GetParticleData(ResultOut, ParticleDataType.IntVector3) + startIndex);
        IntVector3 v = Value.IntVector3Value;
        int* value = stackalloc int[] { v.X, v.Y, v.Z };
        DoIntComponents(aInPtr, value, resultOutPtr, 3, dt, count);
    }

    private unsafe void DoIntVector4(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count)
    {
        var aInPtr = (int*)((IntVector4*)state.GetParticleData(AIn, ParticleDataType.IntVector4) + startIndex);
        var resultOutPtr = (int*)((IntVector4*)state.GetParticleData(ResultOut, ParticleDataType.IntVector4) + startIndex);
        IntVector4 v = Value.IntVector4Value;
        int* value = stackalloc int[] { v.X, v.Y, v.Z, v.W };
        DoIntComponents(aInPtr, value, resultOutPtr, 4, dt, count);
    }

    /// <summary>
    /// The operators of DoInt applied to each component: component k of the attribute is paired
    /// with component k % components of the constant, and uses the dt of particle k / components.
    /// </summary>
    private unsafe void DoIntComponents(int* aInPtr, int* value, int* resultOutPtr, int components, in ParticleDeltaTime dt, int count)
    {
        // Each of the count particles contributes components ints: for example, 4 IntVector2
        // particles give n = 8.
        int n = count * components;

        switch (Operator)
        {
            case Operator.Add:
                for (var i = 0; i < n; ++i)
                {
                    // With components = 3, i = 4 is particle 1's Y and pairs with value[1], the
                    // constant's Y.
                    resultOutPtr[i] = aInPtr[i] + value[i % components];
                }
                return;

            case Operator.AddDt:
                // A single dt for the batch skips the per-particle lookup; otherwise particle i /
                // components supplies it. The constant is scaled in float and truncated before
                // adding, so value 3 with dt 0.5 adds (int)1.5 = 1.
                if (dt.UniformDT is float dtF)
                {
                    for (var i = 0; i < n; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + (int)((float)value[i % components] * dtF);
                    }
                }
                else
                {
                    for (var i = 0; i < n; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] + (int)((float)value[i % components] * dt[i / components]);
                    }
                }
                return;

            case Operator.Subtract:
                for (var i = 0; i < n; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] - value[i % components];
                }
                return;

            case Operator.SubtractDt:
                if (dt.UniformDT is float dtF2)
                {
                    for (var i = 0; i < n; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - (int)((float)value[i % components] * dtF2);
                    }
                }
                else
                {
                    for (var i = 0; i < n; ++i)
                    {
                        resultOutPtr[i] = aInPtr[i] - (int)((float)value[i % components] * dt[i / components]);
                    }
                }
                return;

            case Operator.InvSubtract:
                for (var i = 0; i < n; ++i)
                {
                    // Order reversed: the constant minus the attribute.
                    resultOutPtr[i] = value[i % components] - aInPtr[i];
                }
                return;

            case Operator.Multiply:
                for (var i = 0; i < n; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] * value[i % components];
                }
                return;

            case Operator.MultiplyPowDt:
                if (dt.UniformDT is float dtF3)
                {
                    for (var i = 0; i < n; ++i)
                    {
                        // For A = 8, constant 4 and dt 0.5, this gives (int)(8 × 2) = 16. A
                        // fractional product is truncated toward zero.
                        resultOutPtr[i] = (int)((float)aInPtr[i] * Mathx.Pow((float)value[i % components], dtF3));
                    }
                }
                else
                {
                    for (var i = 0; i < n; ++i)
                    {
                        resultOutPtr[i] = (int)((float)aInPtr[i] * Mathx.Pow((float)value[i % components], dt[i / components]));
                    }
                }
                return;

            case Operator.Divide:
                for (var i = 0; i < n; ++i)
                {
                    // Integer division, so a zero component in the constant throws
                    // DivideByZeroException at the first int paired with it.
                    resultOutPtr[i] = aInPtr[i] / value[i % components];
                }
                return;

            case Operator.InvDivide:
                for (var i = 0; i < n; ++i)
                {
                    // Here the attribute is the divisor, so any particle with a zero component
                    // throws DivideByZeroException. InvModulus below has the same condition.
                    resultOutPtr[i] = value[i % components] / aInPtr[i];
                }
                return;

            case Operator.Modulus:
                for (var i = 0; i < n; ++i)
                {
                    resultOutPtr[i] = aInPtr[i] % value[i % components];
                }
                return;

            case Operator.InvModulus:
                for (var i = 0; i < n; ++i)
                {
                    resultOutPtr[i] = value[i % components] % aInPtr[i];
                }
                return;

            case Operator.Min:
                for (var i = 0; i < n; ++i)
                {
                    resultOutPtr[i] = Mathx.Min(aInPtr[i], value[i % components]);
                }
                return;

            case Operator.Max:
                for (var i = 0; i < n; ++i)
                {
                    resultOutPtr[i] = Mathx.Max(aInPtr[i], value[i % components]);
                }
                return;

            // Any operator value without a case above throws ArgumentOutOfRangeException.
            default: throw new ArgumentOutOfRangeException();
        }
    }
}
