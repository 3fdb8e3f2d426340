/*
 * Pools FastRand generators through ObjectPool with no deinitializer. Each Alloc overload
 * therefore sets the state itself before returning: Reseed with a given seed, Reseed with a seed
 * from CryptoRand, or SetState with two words.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Random;
namespace Ixmeno.Pooling;

public class TempFastRand : FastRand, IDisposable
{
    /// <summary>
    /// The seed given here never reaches a caller, because every Alloc overload reseeds or sets the
    /// state.
    /// </summary>
    private TempFastRand() : base(0)
    {
    }

    public static TempFastRand Alloc(ulong seed)
    {
        var tempFastRand = ObjectPool<TempFastRand>.Alloc();
        tempFastRand.Reseed(seed);

        return tempFastRand;
    }

    public static TempFastRand Alloc()
    {
        return Alloc(CryptoRand.Instance.UInt64());
    }

    public static TempFastRand Alloc(ulong a, ulong b)
    {
        var tempFastRand = ObjectPool<TempFastRand>.Alloc();
        tempFastRand.SetState(a, b);

        return tempFastRand;
    }

    public void Dispose()
    {
        ObjectPool<TempFastRand>.Recycle(this);
    }

    static TempFastRand()
    {
        ObjectPool<TempFastRand>.Allocator = () => new TempFastRand();
    }
}
