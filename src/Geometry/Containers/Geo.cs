/*
 * Pairs an object with a position and a layer from 0 to 31. The layer is range-checked on every
 * write, takes part in equality and hashing, and is tested against a 32-bit mask by
 * MatchesLayerMask.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry.Containers
{
    [ReflectiveSerialization(Explicit = true, InvokeDefaultConstructor = false)]
    public struct Geo<TObj, TPos> : IEquatable<Geo<TObj, TPos>>
    {
        /// <summary>
        /// Backing store for Layer. The constructor and the setter both keep it within 0..31, so
        /// the shift in MatchesLayerMask stays inside 32 bits.
        /// </summary>
        int _layer;

        [Serialize(InheritMember = true)]
        public TObj Object { get; set; }

        [Serialize(InheritMember = true)]
        public TPos Position { get; set; }

        [Serialize(Optional = true, InheritMember = true)]
        public int Layer {
            readonly get {
                return _layer;
            }
            set {
                if (value < 0 || value > 31) {
                    throw new ArgumentOutOfRangeException(nameof(value), "The specified layer must be between 0 and 31, inclusive.");
                }
                _layer = value;
            }
        }

        /// <summary>
        /// A layer outside 0..31 throws before any member is assigned.
        /// </summary>
        public Geo(TObj obj, TPos pos, int layer = 0) 
        {
            if (layer < 0 || layer > 31) {
                throw new ArgumentOutOfRangeException(nameof(layer), "The specified layer must be between 0 and 31, inclusive.");
            }
            this.Object = obj;
            this.Position = pos;
            this._layer = layer;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly void Deconstruct(out TObj obj, out TPos pos) {
            obj = Object;
            pos = Position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly void Deconstruct(out TObj obj, out TPos pos, out int layer) {
            obj = Object;
            pos = Position;
            layer = Layer;
        }

        /// <summary>
        /// Equal only when layer, object and position all match, with object and position compared
        /// by their types' default equality comparers.
        /// </summary>
        public bool Equals(Geo<TObj, TPos> other)
        {
            return _layer == other._layer && EqualityComparer<TObj>.Default.Equals(Object, other.Object) && EqualityComparer<TPos>.Default.Equals(Position, other.Position);
        }

        public override bool Equals(object? obj)
        {
            return obj is Geo<TObj, TPos> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_layer, Object, Position);
        }

        public override readonly string ToString() {
            return $"{{Object={Object}, Position={Position}}}";
        }

        /// <summary>
        /// Tests this layer's bit: layer 3 gives 1 &lt;&lt; 3 = 8, so mask 0b1010 matches and
        /// 0b0101 does not. For layer 31 the shift is negative and widens with the upper bits set,
        /// but only bit 31 can overlap the widened mask.
        /// </summary>
        public readonly bool MatchesLayerMask(uint layerMask) {
            return ((((long)(1 << _layer)) & (long)layerMask) != 0);
        }
    }

}
