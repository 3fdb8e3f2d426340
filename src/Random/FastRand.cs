/*
 * Keeps a generator state of two 64-bit words that are serialized under the aliases A and B. A
 * advances by xorshifts of 17, 31 and 8 bits. B advances by multiplying its low 32 bits by a
 * constant and adding its high 32 bits as the carry. Each output is A XOR B. Clone and the
 * two-word constructor copy this state exactly, so a copy repeats the same sequence.
 */
namespace Ixmeno.Random;

using System;
using Ixmeno.Serialization;

/// <summary>
/// A fast pseudo-random number generator combining xorshift and multiply-with-carry steps.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class FastRand : Rand, ICloneable<FastRand>
{
		[Serialize(Alias = "A")]
    private ulong _a;
		[Serialize(Alias = "B")]
    private ulong _b;

    /// <summary>
    /// Initializes a new instance of the <see cref="FastRand"/> class, using a
    /// seed taken from <see cref="CryptoRand"/>.
    /// </summary>
    public FastRand() { Reseed(); }
    public FastRand(ulong seed) { Reseed(seed); }
    /// <summary>
    /// Takes the state as given without mixing, so it pairs with GetState to resume a sequence.
    /// </summary>
    public FastRand(ulong a, ulong b) { _a = a; _b = b; }

    #region Public Methods

    public virtual void GetState(out ulong a, out ulong b) { a = _a; b = _b; }
    public virtual void SetState(ulong a, ulong b) { _a = a; _b = b; }

    object ICloneable.Clone() => Clone();
    /// <summary>
    /// Reads the state through the virtual GetState, but the result is always a plain FastRand.
    /// </summary>
    public FastRand Clone()
    {
        GetState(out ulong a, out ulong b);
        return new FastRand(a, b);
    }

    public virtual void Reseed(ulong seed)
    {
        // B must start nonzero, because a zero B stays zero under the multiply-with-carry step (0
        // times k plus 0).
        _b = 1;

        // XOR with a fixed constant keeps A nonzero for seed 0, and a zero A would stay zero under
        // the xorshifts.
        _a = 4101842887655102017UL ^ seed;
        _a ^= _a >> 17;
        // With B = 1 this gives 4294957665 × 1 + 0 = 4294957665, because the low half is 1 and the
        // carry half is 0.
        _b = unchecked(4294957665UL * (_b & 0xffffffff) + (_b >> 32));
        _a ^= _a << 31;
        _a ^= _a >> 8;
        _b = _a ^ _b;
        _a ^= _a >> 17;

        _b = unchecked(4294957665UL * (_b & 0xffffffff) + (_b >> 32));
        _a ^= _a << 31;
        _a ^= _a >> 8;
        // After the same shift and multiply steps that UInt64 uses, B is folded into A so the
        // seed's effect reaches both words.
        _a ^= _b;
    }

    public void Reseed()
    {
        Reseed(CryptoRand.Instance.UInt64());
    }

    public override ulong UInt64()
    {
        _a ^= _a >> 17;
        _b = unchecked(4294957665UL * (_b & 0xffffffff) + (_b >> 32));
        _a ^= _a << 31;
        _a ^= _a >> 8;
        return _a ^ _b;
    }

    #endregion
}
