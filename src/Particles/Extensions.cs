using Ixmeno.Geometry;
using Ixmeno.Graphics;
using System;

namespace Ixmeno.Particles
{
    /// <summary>
    /// Contains extension methods for particle datatypes, as contained in <see cref="ParticleDataType"/>.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Gets the total number of bytes a given particle data type uses in memory.
        /// </summary>
        /// <param name="type">The particle data type.</param>
        /// <returns>The number of bytes.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="type"/> was invalid.</exception>
        public static unsafe int SizeInBytes(this ParticleDataType type)
        {
            // sizeof on the engine's structs needs an unsafe context. The results include any
            // struct padding.
            switch (type)
            {
                case ParticleDataType.Float: return (sizeof(float));
                case ParticleDataType.Angle: return (sizeof(Angle));
                case ParticleDataType.Vector2: return (sizeof(Vector2));
                case ParticleDataType.Vector3: return (sizeof(Vector3));
                case ParticleDataType.Vector4: return (sizeof(Vector4));
                case ParticleDataType.Color: return (sizeof(Color));

                case ParticleDataType.Int: return (sizeof(int));
                case ParticleDataType.IntVector2: return (sizeof(IntVector2));
                case ParticleDataType.IntVector3: return (sizeof(IntVector3));
                case ParticleDataType.IntVector4: return (sizeof(IntVector4));

                // Unknown enum values throw rather than returning 0, so no size is ever silently
                // zero.
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
