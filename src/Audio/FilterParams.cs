/*
 * Describes an audio filter as a value made of a filter type, a cut-off frequency and a Q factor,
 * with attributes that drive editor sliders and reflective serialization. Static helpers build
 * each mode; the pass-only modes set the Q factor to zero. Two instances are equal when all three
 * fields match, and the hash code and the equality operators follow that same rule.
 */
using System;
using Ixmeno.Developer.Editing;
using Ixmeno.Serialization;

namespace Ixmeno.Audio
{
    /// <summary>
    /// Represents a unique filter mode.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public struct FilterParams : IEquatable<FilterParams>
    {
        /// <summary>
        /// Gets the filter type.
        /// </summary>
        [Serialize]
        public FilterType FilterType;

        /// <summary>
        /// Gets the cut-off frequency.
        /// </summary>
        [Ranged(min: 0, max: 7350, HasSlider = true, SliderInterval = 1)]
        [Serialize]
        public int Frequency;

        /// <summary>
        /// Gets the quality factor. Only optionally used.
        /// </summary>
        [Ranged(min: 0, max: 100, HasSlider = true)]
        [Serialize(Optional = true)]
        public float QFactor;

        /// <summary>
        /// Creates an instance of the <see cref="FilterParams"/>.
        /// </summary>
        /// <param name="filterType">The <see cref="FilterType"/> mode.</param>
        /// <param name="frequency">The cut-off frequency to use.</param>
        /// <param name="qFactor">The Q factor.</param>
        public FilterParams(FilterType filterType, int frequency, float qFactor)
        {
            FilterType = filterType;
            Frequency = frequency;
            QFactor = qFactor;
        }

        /// <summary>
        /// Plain low-pass needs no Q factor, so zero is stored.
        /// </summary>
        public static FilterParams LowPass(int frequency) => new FilterParams(FilterType.LowPass, frequency, 0);
        public static FilterParams LowPassAmplify(int frequency, float qFactor) => new FilterParams(FilterType.LowPassAmplify, frequency, qFactor);

        public static FilterParams HighPass(int frequency) => new FilterParams(FilterType.HighPass, frequency, 0);
        public static FilterParams HighPassAmplify(int frequency, float qFactor) => new FilterParams(FilterType.HighPassAmplify, frequency, qFactor);

        public static FilterParams BandPassAmplify(int frequency, float qFactor) => new FilterParams(FilterType.BandPassAmplify, frequency, qFactor);

        public static FilterParams Notch(int frequency, float qFactor) => new FilterParams(FilterType.Notch, frequency, qFactor);

        #region Equality

        /// <summary>
        /// float.Equals treats NaN as equal to NaN, unlike the == operator, so two filters whose
        /// QFactor is NaN still compare equal here and in the operators below.
        /// </summary>
        public readonly bool Equals(FilterParams other) =>
            FilterType == other.FilterType &&
            Frequency.Equals(other.Frequency) &&
            QFactor.Equals(other.QFactor);

        public override readonly bool Equals(object obj) => obj is FilterParams fp && Equals(fp);

        public override readonly int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing, whatever
            // checked setting the build uses.
            unchecked
            {
                var hashCode = (int) FilterType;
                // Multiplying by 397 before XOR spreads each field's bits, so swapping the
                // frequency and Q values tends to give a different hash.
                hashCode = (hashCode * 397) ^ Frequency.GetHashCode();
                hashCode = (hashCode * 397) ^ QFactor.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(FilterParams fp1, FilterParams fp2) => fp1.Equals(fp2);
        public static bool operator !=(FilterParams fp1, FilterParams fp2) => !fp1.Equals(fp2);

        #endregion
    }
}
