/*
 * Runs the operator that combines a per-particle float A with each component of an integer vector
 * B. Each DoIntVectorN reads A as one float per particle, and B and the result as flat ints, all
 * from the batch start. DoIntComponents then walks count × components ints, mapping each back to
 * its particle's A. Because float and int are mixed, every operator except Min and Max computes in
 * float before truncating to int.
 */
using Ixmeno.Geometry;

namespace Ixmeno.Particles.Updaters;

public partial class ParticleScalarOperator
{
    unsafe void DoIntVector2(ParticleSystemState state,
                             in ParticleDeltaTime dt, int startIndex, int count)
    {
        // A stays one float per particle; B and the result are read as packed ints.
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (int*)((IntVector2*)state.GetParticleData(BIn, ParticleDataType.IntVector2) + startIndex);
        var results = (int*)((IntVector2*)state.GetParticleData(ResultOut, ParticleDataType.IntVector2) + startIndex);
        DoIntComponents(a, b, results, 2, dt, count);
    }

    unsafe void DoIntVector3(ParticleSystemState state,
                             in ParticleDeltaTime dt, int startIndex, int count)
    {
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (int*)((IntVector3*)state.GetParticleData(BIn, ParticleDataType.IntVector3) + startIndex);
        var results = (int*)((IntVector3*)state.GetParticleData(ResultOut, ParticleDataType.IntVector3) + startIndex);
        DoIntComponents(a, b, results, 3, dt, count);
    }

    unsafe void DoIntVector4(ParticleSystemState state,
                             in ParticleDeltaTime dt, int startIndex, int count)
    {
        var a = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
        var b = (int*)((IntVector4*)state.GetParticleData(BIn, ParticleDataType.IntVector4) + startIndex);
        var results = (int*)((IntVector4*)state.GetParticleData(ResultOut, ParticleDataType.IntVector4) + startIndex);
        DoIntComponents(a, b, results, 4, dt, count);
    }

    /// <summary>
    /// The operators of DoInt applied to each component of B. Component k belongs to particle
    /// k / components, whose A and dt it uses; each result is computed in float and truncated,
    /// except Min and Max, which truncate A first.
    /// </summary>
    unsafe void DoIntComponents(float* a, int* b, int* results, int components,
                                in ParticleDeltaTime dt, int count)
    {
        // For example, 5 IntVector4 particles give n = 20, and i = 9 belongs to particle 2.
        int n = count * components;

        switch (Operator)
        {
            case Operator.Add:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(a[i / components] + b[i]);
                break;

            case Operator.AddDt:
                // A shared dt is read once. Otherwise each int uses the dt of its own particle,
                // the same index as its A.
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < n; ++i)
                        results[i] = (int)(a[i / components] + b[i] * delta);
                }
                else
                {
                    for (int i = 0; i < n; ++i)
                        results[i] = (int)(a[i / components] + b[i] * dt[i / components]);
                }
                break;

            case Operator.Subtract:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(a[i / components] - b[i]);
                break;

            case Operator.SubtractDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < n; ++i)
                        results[i] = (int)(a[i / components] - b[i] * delta);
                }
                else
                {
                    for (int i = 0; i < n; ++i)
                        results[i] = (int)(a[i / components] - b[i] * dt[i / components]);
                }
                break;

            case Operator.InvSubtract:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(b[i] - a[i / components]);
                break;

            case Operator.Multiply:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(a[i / components] * b[i]);
                break;

            case Operator.MultiplyPowDt:
                if (dt.UniformDT.HasValue)
                {
                    float delta = dt.UniformDT.Value;
                    for (int i = 0; i < n; ++i)
                        results[i] = (int)(a[i / components] * Mathx.Pow((float)b[i], delta));
                }
                else
                {
                    for (int i = 0; i < n; ++i)
                        results[i] = (int)(a[i / components] * Mathx.Pow((float)b[i], dt[i / components]));
                }
                break;

            case Operator.Divide:
                // This is float division, so a zero in B does not throw as the integer operators
                // do. The quotient is cast straight to int.
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(a[i / components] / b[i]);
                break;

            case Operator.InvDivide:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(b[i] / a[i / components]);
                break;

            case Operator.Modulus:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(a[i / components] % b[i]);
                // Float remainder: a = 7.5, b = 2 gives 1.5, stored as 1.
                break;

            case Operator.InvModulus:
                for (int i = 0; i < n; ++i)
                    results[i] = (int)(b[i] % a[i / components]);
                break;

            case Operator.Min:
                // A is truncated toward zero before the integer comparison, so a = 2.9 against b =
                // 3 gives 2.
                for (int i = 0; i < n; ++i)
                    results[i] = Mathx.Min((int)a[i / components], b[i]);
                break;

            case Operator.Max:
                for (int i = 0; i < n; ++i)
                    results[i] = Mathx.Max((int)a[i / components], b[i]);
                break;

            default:
                // Any operator value without a case above throws ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException();
        }
    }
}
