/*
 * Adapts System.Random to Rand, building every integer width from 32-bit draws.
 */
using System;

namespace Ixmeno.Random
{
    public class SystemRand : Rand
    {
        readonly System.Random _random;

        public SystemRand(System.Random random)
        {
            if (random == null)
                throw new ArgumentNullException(nameof(random));
            _random = random;
        }

        /// <summary>
        /// The narrowing casts keep only the low bits of the 32-bit draw.
        /// </summary>
        public override SByte Int8() => (SByte)Int32();
        public override Byte UInt8() => (Byte)Int32();
        public override Int16 Int16() => (Int16)Int32();
        public override UInt16 UInt16() => (UInt16)Int32();
        public override Int32 Int32() => (Int32)UInt32();
        /// <summary>
        /// Next(0x10000) yields 0 to 65535, so two draws fill the high and low 16 bits of a full
        /// 32-bit value.
        /// </summary>
        public override UInt32 UInt32() => ((UInt32)_random.Next(0x10000) << 16) | (UInt32)_random.Next(0x10000);
        /// <summary>
        /// The first UInt32 call becomes the high half, since C# evaluates operands left to right.
        /// </summary>
        public override Int64 Int64() => ((Int64)UInt32() << 32) | UInt32();
        public override UInt64 UInt64() => ((UInt64)UInt32() << 32) | UInt32();
        public override Double Double() => _random.NextDouble();
        /// <summary>
        /// Returns one of 2^24 evenly spaced values in [0, 1), matching float precision.
        /// </summary>
        public override Single Single() => _random.Next(0x1000000) / (Single)0x1000000;
        public override Boolean Boolean() => Int32() < 0;
    }
}
