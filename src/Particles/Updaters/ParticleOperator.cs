/*
 * Combines two per-particle data streams element by element with one chosen arithmetic operation
 * and writes the result into a third stream, for a batch of particles starting at startIndex.
 * UpdateParticles picks a typed routine from DataType. Each routine fetches raw pointers to the
 * AIn, BIn and ResultOut streams, offset to the batch start, and then switches on Operator. The Dt
 * operators scale B by the frame delta. They use one scalar when UniformDT has a value and read
 * per-particle deltas from dt otherwise. The float and two-component paths view memory as Vector4
 * to handle four floats per step and finish any leftover elements singly.
 */
using System;
using Ixmeno.Developer.Editing;
using Ixmeno.Random;
using Ixmeno.Serialization;

using Vector2 = Ixmeno.Geometry.Vector2;
using NVector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Ixmeno.Particles.Updaters;

[ReflectiveSerialization( Explicit = true )]
[ReflectiveEditing( Explicit = true )]
[SerialDerivedType( TypeName = "Operator" )]
public partial class ParticleOperator : BaseParticleDataUpdater
{
	/// <summary>
	/// Which type of data to operate.
	/// </summary>
	[Serialize( Optional = true )]
	[Editable( Name = "Type" )]
	public ParticleDataType DataType { get; set; }

	/// <summary>
	/// First input.
	/// </summary>
	[Serialize( Optional = true )]
	[Editable( Name = "A (In)" )]
	public ParticleDataID AIn { get; set; } = ParticleDataID.Allocate( "a" );

	/// <summary>
	/// Second input.
	/// </summary>
	[Serialize( Optional = true )]
	[Editable( Name = "B (In)" )]
	public ParticleDataID BIn { get; set; } = ParticleDataID.Allocate( "b" );

	/// <summary>
	/// Output.
	/// </summary>
	[Serialize( Optional = true )]
	[Editable( Name = "Result (Out)" )]
	public ParticleDataID ResultOut { get; set; } = ParticleDataID.Allocate( "a" );

	/// <summary>
	/// Operator to compute between dataA and dataB.
	/// </summary>
	[Serialize( Optional = true )]
	[Editable]
	public Operator Operator { get; set; } = Operator.AddDt;

	/// <summary>
	/// Handles the particles from startIndex up to startIndex + count. It dispatches on DataType
	/// only, and each typed routine then dispatches on Operator, so an unhandled value of either
	/// throws ArgumentOutOfRangeException and writes no output.
	/// </summary>
	protected override void UpdateParticles(
		ParticleSystemState state,
		in ParticleDeltaTime dt,
		int startIndex,
		int count,
		Rand rand )
	{
		switch ( DataType )
		{
			// Angle shares the float path, so angles are combined as plain scalars with no
			// wrapping of the result.
			case ParticleDataType.Float:
			case ParticleDataType.Angle:
				DoFloat( state, dt, startIndex, count );
				break;

			case ParticleDataType.Vector2:
				DoVector2( state, dt, startIndex, count );
				break;

			case ParticleDataType.Vector3:
				DoVector3( state, dt, startIndex, count );
				break;

			// Color shares the four-component path, and that routine requests all three streams as
			// ParticleDataType.Vector4 even when DataType is Color.
			case ParticleDataType.Vector4:
			case ParticleDataType.Color:
				DoVector4Color( state, dt, startIndex, count );
				break;

			case ParticleDataType.Int:
				DoInt( state, dt, startIndex, count );
				break;

			case ParticleDataType.IntVector2:
				DoIntVector2( state, dt, startIndex, count );
				break;

			case ParticleDataType.IntVector3:
				DoIntVector3( state, dt, startIndex, count );
				break;

			case ParticleDataType.IntVector4:
				DoIntVector4( state, dt, startIndex, count );
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// The pointers are offset by startIndex, so index 0 below is the batch's first particle. Each
	/// output element depends only on input elements at the same index, so the result stream may be
	/// one of the inputs without corrupting later elements.
	/// </summary>
	private unsafe void DoFloat( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		var a = (float*) state.GetParticleData( AIn, ParticleDataType.Float ) + startIndex;
		var b = (float*) state.GetParticleData( BIn, ParticleDataType.Float ) + startIndex;
		var c = (float*) state.GetParticleData( ResultOut, ParticleDataType.Float ) + startIndex;
		// These are the same memory viewed as Vector4, so each step of the chunked loops covers
		// four consecutive particles.
		var av = (Vector4*) a;
		var bv = (Vector4*) b;
		var cv = (Vector4*) c;
		// This is the number of whole four-float chunks. For count 10 it is 2, which covers
		// elements 0 to 7, and the tail loops then handle elements 8 and 9 one at a time.
		int vectorCount = count / 4;

		switch ( Operator )
		{
			case Operator.Add:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = av[i] + bv[i];
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = a[i] + b[i];
				break;

			case Operator.AddDt:
				// With a uniform delta, one scalar scales every chunk and the tail.
				if ( dt.UniformDT is { } dtu )
				{
					for ( int i = 0; i < vectorCount; i++ )
						cv[i] = av[i] + bv[i] * dtu;
					for ( int i = vectorCount * 4; i < count; i++ )
						c[i] = a[i] + b[i] * dtu;
				}
				else
				{
					// GetVector4 receives i * 4, the index of the chunk's first particle, so its
					// lanes line up with the four elements that cv[i] covers.
					for ( int i = 0; i < vectorCount; i++ )
						cv[i] = av[i] + bv[i] * dt.GetVector4( i * 4 );
					for ( int i = vectorCount * 4; i < count; i++ )
						c[i] = a[i] + b[i] * dt[i];
				}

				break;

			case Operator.Subtract:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = av[i] - bv[i];
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = a[i] - b[i];
				break;

			case Operator.SubtractDt:
				if ( dt.UniformDT is { } dtu2 )
				{
					for ( int i = 0; i < vectorCount; i++ )
						cv[i] = av[i] - bv[i] * dtu2;
					for ( int i = vectorCount * 4; i < count; i++ )
						c[i] = a[i] - b[i] * dtu2;
				}
				else
				{
					for ( int i = 0; i < vectorCount; i++ )
						cv[i] = av[i] - bv[i] * dt.GetVector4( i * 4 );
					for ( int i = vectorCount * 4; i < count; i++ )
						c[i] = a[i] - b[i] * dt[i];
				}

				break;

			case Operator.InvSubtract:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = bv[i] - av[i];
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = b[i] - a[i];
				break;

			case Operator.Multiply:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = av[i] * bv[i];
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = a[i] * b[i];
				break;

			// Pow has no Vector4 form here, so every element goes through the scalar loop. The
			// result is a times b raised to the delta. Two steps with delta 1 therefore give the
			// same value as one step with delta 2, namely a * b * b.
			case Operator.MultiplyPowDt:
				if ( dt.UniformDT is { } dtu3 )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] * Mathx.Pow( b[i], dtu3 );
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] * Mathx.Pow( b[i], dt[i] );
				}

				break;

			// Float division by zero gives infinity or NaN instead of throwing, and the same holds
			// for InvDivide.
			case Operator.Divide:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = av[i] / bv[i];
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = a[i] / b[i];
				break;

			case Operator.InvDivide:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = bv[i] / av[i];
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = b[i] / a[i];
				break;

			// Float remainder keeps the sign of the dividend, and a zero divisor gives NaN. This
			// operator has no chunked loop.
			case Operator.Modulus:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] % b[i];
				break;

			case Operator.InvModulus:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] % a[i];
				break;

			// Vector4.Min and Vector4.Max compare lane by lane, which matches the scalar tail.
			case Operator.Min:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = Vector4.Min( av[i], bv[i] );
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = Mathx.Min( a[i], b[i] );
				break;

			case Operator.Max:
				for ( int i = 0; i < vectorCount; i++ )
					cv[i] = Vector4.Max( av[i], bv[i] );
				for ( int i = vectorCount * 4; i < count; i++ )
					c[i] = Mathx.Max( a[i], b[i] );
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private unsafe void DoVector2( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		// The startIndex offset is applied in units of the engine's Vector2, and the pointer is
		// then reinterpreted as System.Numerics Vector2 so that its operators can be used below.
		// Both types are treated as two packed floats.
		var a = (NVector2*) ( (Vector2*) state.GetParticleData( AIn, ParticleDataType.Vector2 ) + startIndex );
		var b = (NVector2*) ( (Vector2*) state.GetParticleData( BIn, ParticleDataType.Vector2 ) + startIndex );
		var c = (NVector2*) ( (Vector2*) state.GetParticleData( ResultOut, ParticleDataType.Vector2 ) + startIndex );
		// Each Vector4 spans two consecutive Vector2 particles, and the float views span every
		// component of every particle.
		var av = (Vector4*) a;
		var bv = (Vector4*) b;
		var cv = (Vector4*) c;
		var af = (float*) a;
		var bf = (float*) b;
		var cf = (float*) c;
		// For count 5, pairCount is 2, which covers particles 0 to 3, and last is 4, which the
		// odd-count checks handle alone. With count 0, last is -1, but pairCount * 2 < count is
		// false, so that index is never touched.
		int pairCount = count / 2;
		int last = count - 1;

		switch ( Operator )
		{
			case Operator.Add:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = av[i] + bv[i];
				if ( pairCount * 2 < count )
					c[last] = a[last] + b[last];
				break;

			case Operator.AddDt:
				if ( dt.UniformDT is { } dtu0 )
				{
					for ( int i = 0; i < pairCount; i++ )
						cv[i] = av[i] + bv[i] * dtu0;
					if ( pairCount * 2 < count )
						c[last] = a[last] + b[last] * dtu0;
				}
				else
				{
					// Per-particle deltas can differ between the two particles that share a
					// Vector4, so this path steps one Vector2 at a time.
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + b[i] * dt[i];
				}

				break;

			case Operator.Subtract:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = av[i] - bv[i];
				if ( pairCount * 2 < count )
					c[last] = a[last] - b[last];
				break;

			case Operator.SubtractDt:
				if ( dt.UniformDT is { } dtu )
				{
					for ( int i = 0; i < pairCount; i++ )
						cv[i] = av[i] - bv[i] * dtu;
					if ( pairCount * 2 < count )
						c[last] = a[last] - b[last] * dtu;
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - b[i] * dt[i];
				}

				break;

			case Operator.InvSubtract:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = bv[i] - av[i];
				if ( pairCount * 2 < count )
					c[last] = b[last] - a[last];
				break;

			case Operator.Multiply:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = av[i] * bv[i];
				if ( pairCount * 2 < count )
					c[last] = a[last] * b[last];
				break;

			// These loops run over count * 2 floats. In the non-uniform branch, dt[i / 2] maps a
			// float index to its particle; for example, float 5 is the Y of particle 2.
			case Operator.MultiplyPowDt:
				if ( dt.UniformDT is { } dt2 )
				{
					for ( int i = 0; i < count * 2; i++ )
						cf[i] = af[i] * Mathx.Pow( bf[i], dt2 );
				}
				else
				{
					for ( int i = 0; i < count * 2; i++ )
						cf[i] = af[i] * Mathx.Pow( bf[i], dt[i / 2] );
				}

				break;

			case Operator.Divide:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = av[i] / bv[i];
				if ( pairCount * 2 < count )
					c[last] = a[last] / b[last];
				break;

			case Operator.InvDivide:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = bv[i] / av[i];
				if ( pairCount * 2 < count )
					c[last] = b[last] / a[last];
				break;

			case Operator.Modulus:
				// The remainder is applied per float across both components of every particle,
				// with no Vector4 chunking.
				for ( int i = 0; i < count * 2; i++ )
					cf[i] = af[i] % bf[i];
				break;

			case Operator.InvModulus:
				for ( int i = 0; i < count * 2; i++ )
					cf[i] = bf[i] % af[i];
				break;

			// The chunked lanes and the single trailing NVector2 both compare component by
			// component, so odd and even counts give the same results.
			case Operator.Min:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = Vector4.Min( av[i], bv[i] );
				if ( pairCount * 2 < count )
					c[last] = NVector2.Min( a[last], b[last] );
				break;

			case Operator.Max:
				for ( int i = 0; i < pairCount; i++ )
					cv[i] = Vector4.Max( av[i], bv[i] );
				if ( pairCount * 2 < count )
					c[last] = NVector2.Max( a[last], b[last] );
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// No chunking is done here, so each particle is processed in one step through the
	/// System.Numerics Vector3 operators.
	/// </summary>
	private unsafe void DoVector3( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		var a = (Vector3*) state.GetParticleData( AIn, ParticleDataType.Vector3 ) + startIndex;
		var b = (Vector3*) state.GetParticleData( BIn, ParticleDataType.Vector3 ) + startIndex;
		var c = (Vector3*) state.GetParticleData( ResultOut, ParticleDataType.Vector3 ) + startIndex;

		switch ( Operator )
		{
			case Operator.Add:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] + b[i];
				break;

			// Each particle's whole B vector is scaled by one delta, either the uniform one or
			// that particle's own.
			case Operator.AddDt:
				if ( dt.UniformDT is { } dtu0 )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + b[i] * dtu0;
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + b[i] * dt[i];
				}

				break;

			case Operator.Subtract:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] - b[i];
				break;

			case Operator.SubtractDt:
				if ( dt.UniformDT is { } dtu )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - b[i] * dtu;
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - b[i] * dt[i];
				}

				break;

			case Operator.InvSubtract:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] - a[i];
				break;

			case Operator.Multiply:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] * b[i];
				break;

			// Pow is applied per component on a copy of A, with the same delta for X, Y and Z of a
			// particle, and the finished copy is then stored to the output.
			case Operator.MultiplyPowDt:
				if ( dt.UniformDT is { } dt2 )
				{
					for ( int i = 0; i < count; i++ )
					{
						var ao = a[i];
						var bo = b[i];
						ao.X *= Mathx.Pow( bo.X, dt2 );
						ao.Y *= Mathx.Pow( bo.Y, dt2 );
						ao.Z *= Mathx.Pow( bo.Z, dt2 );
						c[i] = ao;
					}
				}
				else
				{
					for ( int i = 0; i < count; i++ )
					{
						var ao = a[i];
						var bo = b[i];
						float dt3 = dt[i];
						ao.X *= Mathx.Pow( bo.X, dt3 );
						ao.Y *= Mathx.Pow( bo.Y, dt3 );
						ao.Z *= Mathx.Pow( bo.Z, dt3 );
						c[i] = ao;
					}
				}

				break;

			case Operator.Divide:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] / b[i];
				break;

			case Operator.InvDivide:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] / a[i];
				break;

			// Vector3 offers no remainder operator, so each component is reduced separately on a
			// copy, and the copy is written back whole. A zero component in B gives NaN in that
			// component.
			case Operator.Modulus:
				for ( int i = 0; i < count; i++ )
				{
					var ao = a[i];
					var bo = b[i];
					ao.X %= bo.X;
					ao.Y %= bo.Y;
					ao.Z %= bo.Z;
					c[i] = ao;
				}

				break;

			// The operands are reversed here: each component of B is reduced by the matching
			// component of A.
			case Operator.InvModulus:
				for ( int i = 0; i < count; i++ )
				{
					var ao = a[i];
					var bo = b[i];
					ao.X = bo.X % ao.X;
					ao.Y = bo.Y % ao.Y;
					ao.Z = bo.Z % ao.Z;
					c[i] = ao;
				}

				break;

			case Operator.Min:
				for ( int i = 0; i < count; i++ )
					c[i] = Vector3.Min( a[i], b[i] );
				break;

			case Operator.Max:
				for ( int i = 0; i < count; i++ )
					c[i] = Vector3.Max( a[i], b[i] );
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// This routine mirrors the Vector3 routine but over four components, W included, for both
	/// Vector4 and Color data.
	/// </summary>
	private unsafe void DoVector4Color( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		var a = (Vector4*) state.GetParticleData( AIn, ParticleDataType.Vector4 ) + startIndex;
		var b = (Vector4*) state.GetParticleData( BIn, ParticleDataType.Vector4 ) + startIndex;
		var c = (Vector4*) state.GetParticleData( ResultOut, ParticleDataType.Vector4 ) + startIndex;

		switch ( Operator )
		{
			case Operator.Add:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] + b[i];
				break;

			case Operator.AddDt:
				if ( dt.UniformDT is { } dtu0 )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + b[i] * dtu0;
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + b[i] * dt[i];
				}

				break;

			case Operator.Subtract:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] - b[i];
				break;

			case Operator.SubtractDt:
				if ( dt.UniformDT is { } dtu )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - b[i] * dtu;
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - b[i] * dt[i];
				}

				break;

			case Operator.InvSubtract:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] - a[i];
				break;

			case Operator.Multiply:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] * b[i];
				break;

			// This works like the Vector3 case, with the delta also applied as an exponent on W.
			case Operator.MultiplyPowDt:
				if ( dt.UniformDT is { } dt2 )
				{
					for ( int i = 0; i < count; i++ )
					{
						var ao = a[i];
						var bo = b[i];
						ao.X *= Mathx.Pow( bo.X, dt2 );
						ao.Y *= Mathx.Pow( bo.Y, dt2 );
						ao.Z *= Mathx.Pow( bo.Z, dt2 );
						ao.W *= Mathx.Pow( bo.W, dt2 );
						c[i] = ao;
					}
				}
				else
				{
					for ( int i = 0; i < count; i++ )
					{
						var ao = a[i];
						var bo = b[i];
						float dt3 = dt[i];
						ao.X *= Mathx.Pow( bo.X, dt3 );
						ao.Y *= Mathx.Pow( bo.Y, dt3 );
						ao.Z *= Mathx.Pow( bo.Z, dt3 );
						ao.W *= Mathx.Pow( bo.W, dt3 );
						c[i] = ao;
					}
				}

				break;

			case Operator.Divide:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] / b[i];
				break;

			case Operator.InvDivide:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] / a[i];
				break;

			case Operator.Modulus:
				for ( int i = 0; i < count; i++ )
				{
					var ao = a[i];
					var bo = b[i];
					ao.X %= bo.X;
					ao.Y %= bo.Y;
					ao.Z %= bo.Z;
					ao.W %= bo.W;
					c[i] = ao;
				}

				break;

			case Operator.InvModulus:
				for ( int i = 0; i < count; i++ )
				{
					var ao = a[i];
					var bo = b[i];
					ao.X = bo.X % ao.X;
					ao.Y = bo.Y % ao.Y;
					ao.Z = bo.Z % ao.Z;
					ao.W = bo.W % ao.W;
					c[i] = ao;
				}

				break;

			case Operator.Min:
				for ( int i = 0; i < count; i++ )
					c[i] = Vector4.Min( a[i], b[i] );
				break;

			case Operator.Max:
				for ( int i = 0; i < count; i++ )
					c[i] = Vector4.Max( a[i], b[i] );
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Integer streams use the same operator set. Operators that involve the delta compute in float
	/// and truncate the result back to int.
	/// </summary>
	private unsafe void DoInt( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		int* a = (int*) state.GetParticleData( AIn, ParticleDataType.Int ) + startIndex;
		int* b = (int*) state.GetParticleData( BIn, ParticleDataType.Int ) + startIndex;
		int* c = (int*) state.GetParticleData( ResultOut, ParticleDataType.Int ) + startIndex;

		switch ( Operator )
		{
			case Operator.Add:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] + b[i];
				break;

			// B times the delta is a float product that is truncated toward zero before it is
			// added. A small rate can therefore add nothing at all: with b = 3 and a delta of
			// 0.25, the product is 0.75, and 0 is added each step.
			case Operator.AddDt:
				if ( dt.UniformDT is { } dtu0 )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + (int) ( b[i] * dtu0 );
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] + (int) ( b[i] * dt[i] );
				}

				break;

			case Operator.Subtract:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] - b[i];
				break;

			case Operator.SubtractDt:
				if ( dt.UniformDT is { } dtu )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - (int) ( b[i] * dtu );
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = a[i] - (int) ( b[i] * dt[i] );
				}

				break;

			case Operator.InvSubtract:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] - a[i];
				break;

			case Operator.Multiply:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] * b[i];
				break;

			// B is converted to float for Pow, and the whole product is truncated back to int.
			// With a = 10, b = 4 and a delta of 0.5, the result is 10 * 2 = 20.
			case Operator.MultiplyPowDt:
				if ( dt.UniformDT is { } dt2 )
				{
					for ( int i = 0; i < count; i++ )
						c[i] = (int) ( a[i] * Mathx.Pow( (float) b[i], dt2 ) );
				}
				else
				{
					for ( int i = 0; i < count; i++ )
						c[i] = (int) ( a[i] * Mathx.Pow( (float) b[i], dt[i] ) );
				}

				break;

			// Integer division truncates toward zero. A zero divisor throws DivideByZeroException,
			// here and in the InvDivide, Modulus and InvModulus cases below.
			case Operator.Divide:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] / b[i];
				break;

			case Operator.InvDivide:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] / a[i];
				break;

			// The integer remainder keeps the sign of the dividend. For example, -7 % 3 gives -1.
			case Operator.Modulus:
				for ( int i = 0; i < count; i++ )
					c[i] = a[i] % b[i];
				break;

			case Operator.InvModulus:
				for ( int i = 0; i < count; i++ )
					c[i] = b[i] % a[i];
				break;

			case Operator.Min:
				for ( int i = 0; i < count; i++ )
					c[i] = Mathx.Min( a[i], b[i] );
				break;

			case Operator.Max:
				for ( int i = 0; i < count; i++ )
					c[i] = Mathx.Max( a[i], b[i] );
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}
}
