/*
 * Produces random values from the platform's cryptographic generator through the Rand interface,
 * as one shared instance. Each integer method takes a temporary byte buffer of exactly the size of
 * the type and releases it when the method ends. It fills the buffer through FillBytes, and the
 * three-argument override is the method that calls RandomNumberGenerator.Fill. BitConverter then
 * reads the bytes as the result type.
 */
using System;
using System.Security.Cryptography;
using Ixmeno.Pooling;

namespace Ixmeno.Random;

public class CryptoRand : Rand
{
    /// <summary>
    /// Only instance of the class, because the constructor is private.
    /// </summary>
    public static readonly CryptoRand Instance = new CryptoRand();

    private CryptoRand() { }

    public override sbyte Int8()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(1, out var buffer);
        
        FillBytes(buffer);
        return (sbyte)buffer[0];
    }

    public override byte UInt8()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(1, out var buffer);

        FillBytes(buffer);
        return buffer[0];
    }

    public override short Int16()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(2, out var buffer);

        FillBytes(buffer);
        // BitConverter reads the bytes in the machine's byte order, and the bytes are uniformly
        // random, so that order does not change the distribution of the result.
        return BitConverter.ToInt16(buffer, 0);
    }

    public override ushort UInt16()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(2, out var buffer);

        FillBytes(buffer);
        return BitConverter.ToUInt16(buffer, 0);
    }

    public override int Int32()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(4, out var buffer);

        FillBytes(buffer);
        return BitConverter.ToInt32(buffer, 0);
    }

    public override uint UInt32()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(4, out var buffer);

        FillBytes(buffer);
        return BitConverter.ToUInt32(buffer, 0);
    }

    public override long Int64()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(8, out var buffer);

        FillBytes(buffer);
        return BitConverter.ToInt64(buffer, 0);
    }

    public override ulong UInt64()
    {
        using TempArray<byte> _ = TempArray<byte>.AllocExact(8, out var buffer);

        FillBytes(buffer);
        return BitConverter.ToUInt64(buffer, 0);
    }

    public override bool Boolean()
    {
        // Byte values 0 to 127 give true and 128 to 255 give false, so each outcome has 128 of the
        // 256 values.
        return UInt8() < 128;
    }

    public override void FillBytes(byte[] buf, int index, int count)
    {
        // Only the count bytes starting at index are written, and the Span constructor throws if
        // that range does not fit in buf.
        RandomNumberGenerator.Fill(new Span<byte>(buf, index, count));
    }
}
