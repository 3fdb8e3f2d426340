/*
 * Runs the two-input particle operator on integer vector attributes. Each DoIntVectorN looks up
 * the A, B and result arrays for the chosen slots and moves to the first particle of the batch. It
 * then hands them as flat int pointers, with their component count, to DoIntComponents, which
 * walks count × components ints in one loop per operator. Because the vectors are packed, an
 * IntVectorN array reads as consecutive ints, so one routine serves sizes 2, 3 and 4.
 */
using Ixmeno.Geometry;

namespace Ixmeno.Particles.Updaters;

public partial class ParticleOperator
{
	/// <summary>
	/// Handles count particles from startIndex. If the result slot is the same array as A or B,
	/// each int is still read before it is written at the same index.
	/// </summary>
	private unsafe void DoIntVector2( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		// The vector pointer is advanced by startIndex first, then read as packed ints.
		var a = (int*) ( (IntVector2*) state.GetParticleData( AIn, ParticleDataType.IntVector2 ) + startIndex );
		var b = (int*) ( (IntVector2*) state.GetParticleData( BIn, ParticleDataType.IntVector2 ) + startIndex );
		var c = (int*) ( (IntVector2*) state.GetParticleData( ResultOut, ParticleDataType.IntVector2 ) + startIndex );
		DoIntComponents( a, b, c, 2, dt, count );
	}

	private unsafe void DoIntVector3( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		var a = (int*) ( (IntVector3*) state.GetParticleData( AIn, ParticleDataType.IntVector3 ) + startIndex );
		var b = (int*) ( (IntVector3*) state.GetParticleData( BIn, ParticleDataType.IntVector3 ) + startIndex );
		var c = (int*) ( (IntVector3*) state.GetParticleData( ResultOut, ParticleDataType.IntVector3 ) + startIndex );
		DoIntComponents( a, b, c, 3, dt, count );
	}

	private unsafe void DoIntVector4( ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count )
	{
		var a = (int*) ( (IntVector4*) state.GetParticleData( AIn, ParticleDataType.IntVector4 ) + startIndex );
		var b = (int*) ( (IntVector4*) state.GetParticleData( BIn, ParticleDataType.IntVector4 ) + startIndex );
		var c = (int*) ( (IntVector4*) state.GetParticleData( ResultOut, ParticleDataType.IntVector4 ) + startIndex );
		DoIntComponents( a, b, c, 4, dt, count );
	}

	/// <summary>
	/// The integer operators of DoInt applied to each of the component ints of count particles.
	/// Component k belongs to particle k / components, whose dt the Dt operators use.
	/// </summary>
	private unsafe void DoIntComponents( int* a, int* b, int* c, int components, in ParticleDeltaTime dt, int count )
	{
		// Total ints to process: for example, 10 IntVector3 particles give 30.
		int n = count * components;

		switch ( Operator )
		{
			case Operator.Add:
				for ( int i = 0; i < n; i++ )
					c[i] = a[i] + b[i];
				break;

			case Operator.AddDt:
				// With one dt for the whole batch, the scale is read once. Otherwise component i
				// takes the dt of particle i / components, so with 3 components, i = 7 uses
				// particle 2. The product is computed in float and truncated toward zero, so a =
				// 10, b = 5, dt = 0.5 gives 10 + 2 = 12.
				if ( dt.UniformDT is { } dtu0 )
				{
					for ( int i = 0; i < n; i++ )
						c[i] = a[i] + (int) ( b[i] * dtu0 );
				}
				else
				{
					for ( int i = 0; i < n; i++ )
						c[i] = a[i] + (int) ( b[i] * dt[i / components] );
				}

				break;

			case Operator.Subtract:
				for ( int i = 0; i < n; i++ )
					c[i] = a[i] - b[i];
				break;

			case Operator.SubtractDt:
				if ( dt.UniformDT is { } dtu )
				{
					for ( int i = 0; i < n; i++ )
						c[i] = a[i] - (int) ( b[i] * dtu );
				}
				else
				{
					for ( int i = 0; i < n; i++ )
						c[i] = a[i] - (int) ( b[i] * dt[i / components] );
				}

				break;

			case Operator.InvSubtract:
				for ( int i = 0; i < n; i++ )
					c[i] = b[i] - a[i];
				break;

			case Operator.Multiply:
				for ( int i = 0; i < n; i++ )
					c[i] = a[i] * b[i];
				break;

			case Operator.MultiplyPowDt:
				// Scales A by B raised to dt in float, then truncates: a = 4, b = 2, dt = 0.5
				// gives (int)(4 × 1.414…) = 5.
				if ( dt.UniformDT is { } dt2 )
				{
					for ( int i = 0; i < n; i++ )
						c[i] = (int) ( a[i] * Mathx.Pow( (float) b[i], dt2 ) );
				}
				else
				{
					for ( int i = 0; i < n; i++ )
						c[i] = (int) ( a[i] * Mathx.Pow( (float) b[i], dt[i / components] ) );
				}

				break;

			case Operator.Divide:
				// Integer division truncates toward zero, and a zero in B throws
				// DivideByZeroException. The modulus cases below behave the same way with a zero
				// divisor.
				for ( int i = 0; i < n; i++ )
					c[i] = a[i] / b[i];
				break;

			case Operator.InvDivide:
				for ( int i = 0; i < n; i++ )
					c[i] = b[i] / a[i];
				break;

			case Operator.Modulus:
				for ( int i = 0; i < n; i++ )
					c[i] = a[i] % b[i];
				break;

			case Operator.InvModulus:
				for ( int i = 0; i < n; i++ )
					c[i] = b[i] % a[i];
				break;

			case Operator.Min:
				for ( int i = 0; i < n; i++ )
					c[i] = Mathx.Min( a[i], b[i] );
				break;

			case Operator.Max:
				for ( int i = 0; i < n; i++ )
					c[i] = Mathx.Max( a[i], b[i] );
				break;

			default:
				// Any operator value without a case above throws ArgumentOutOfRangeException.
				throw new ArgumentOutOfRangeException();
		}
	}
}
