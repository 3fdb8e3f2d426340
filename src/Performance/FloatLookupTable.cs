using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ixmeno.Performance
{
    /// <summary>
    /// Uses a conventional lookup table to map float values across a range in
    /// a typically non-linear way.
    /// 
    /// Useful of you have a somewhat expensive function that you want to run
    /// every frame or in a tight loop. You can use this to trim off an add/log/etc
    /// and instead replace it with a trivial array lookup.
    /// 
    /// An example is applying an ease-in/ease-out curve to a color interpolation
    /// by using a lookup table to store the actual color interpolation, then just
    /// using linear interpolation to gradate the color.
    /// </summary>
    public class FloatLookupTable
    {
        readonly float[] _table;

        float _minT;
        /// <summary>
        /// Stored as a range, so setting MinT moves MaxT by the same amount. Set MinT before MaxT,
        /// as the constructor does.
        /// </summary>
        float _tRange;

        public float MinT
        {
            get => _minT;
            set => _minT = value;
        }
        public float MaxT
        {
            get => MinT + _tRange;
            set => _tRange = value - MinT;
        }

        public int TableSize => _table.Length;

        public float this[int index]
        {
            get => _table[index];
            set => _table[index] = value;
        }

        public FloatLookupTable(float minT, float maxT, int tableSize)
        {
            if (tableSize < 1)
            {
                throw new System.ArgumentOutOfRangeException(nameof(tableSize));
            }

            MinT = minT;
            MaxT = maxT;
            _table = new float[tableSize];
        }

        /// <summary>
        /// mapFunc receives the normalized position from 0 to 1, not t. Example: tableSize 5 gives
        /// the inputs 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        public FloatLookupTable(float minT, float maxT, int tableSize, Func<float, float> mapFunc)
            : this(minT, maxT, tableSize)
        {
            if (mapFunc is null)
            {
                throw new ArgumentNullException(nameof(mapFunc));
            }

            for (int i = 0; i < tableSize; i++)
            {
                var s = Mathx.InverseLerp(0, tableSize - 1, i);
                _table[i] = mapFunc(s);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float Lookup(float t)
        {
            // Picks the nearest entry, clamped to the ends. Example: MinT 0, MaxT 10, 11 entries
            // and t 3.4 give 3.4 + 0.5, which truncates to index 3.
            var s = (t - _minT) / _tRange;

            int maxIndex = _table.Length - 1;
            int index = (int)(s * maxIndex + 0.5f);
            return _table[Mathx.Clamp(index, 0, maxIndex)];
        }

        public float LookupLerp(float t)
        {
            var s = (t - _minT) / _tRange;

            int maxIndex = _table.Length - 1;

            var exactIndex = s * maxIndex;

            if (exactIndex <= 0) return _table[0];
            else if (exactIndex >= maxIndex) return _table[maxIndex];

            // Example as above: exactIndex 3.4 gives lo 3, hi 4 and weight 0.4. On a whole index,
            // lo equals hi.
            int lo = (int)Mathx.Floor(exactIndex);
            int hi = (int)Mathx.Ceiling(exactIndex);
            float deltaLoHi = exactIndex - lo;
            return Mathx.Lerp(_table[lo], _table[hi], deltaLoHi);
        }
    }
}
