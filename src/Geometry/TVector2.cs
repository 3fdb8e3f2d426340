using System;
using System.Collections.Generic;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Geometry;

/// <summary>
/// An arbitrary 2D vector.
/// </summary>
/// <typeparam name="T">The type of data used for the components.</typeparam>
[ReflectiveSerialization( Explicit = true ), ReflectivePortableHashing( Explicit = true )]
public struct TVector2<T> : IObjectTextSerializable, IObjectTextContentDeserializable, IEquatable<TVector2<T>>
{
    // The component order X, Y is relied on by the positional list format, Deconstruct
    // and the hash, as in TVector4.
    [Serialize( InheritMember = true ), PortableHash]
    public T X;

    [Serialize( InheritMember = true ), PortableHash]
    public T Y;

    /// <summary>
    /// Creates a new <see cref="TVector2{T}" />.
    /// </summary>
    public TVector2( T X, T Y )
    {
        this.X = X;
        this.Y = Y;
    }

    #region Serialization/Deserialization

    // A list node is written by position, any other node through the reflective writer.
    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo( ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member )
    {
        if ( node is OTListNode list )
        {
            s.WriteToPath( list, "0", X, member: member );
            s.WriteToPath( list, "1", Y, member: member );
        }
        else
        {
            s.ReflectiveWrite( node, this, member: member );
        }
    }

    // Groups are read by component name, lists by position.
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom( ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member )
    {
        if ( source is OTGroupNode group )
        {
            X = s.Read<T>( group["X"], member: member );
            Y = s.Read<T>( group["Y"], member: member );
        }
        else if ( source is OTListNode list )
        {
            X = s.Read<T>( list[0], member: member );
            Y = s.Read<T>( list[1], member: member );
        }
        else
        {
            throw new Serialization.DeserializeException( $"Unable to deserialize a TVector2 from ObjectText node at path \"{source.PathWithFile}\"." );
        }
    }

    #endregion

    #region Comparison and Hashing

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    public readonly override string ToString()
    {
        return $"TVector2 {{ X = {X}, Y = {Y} }}";
    }

    public static bool operator !=( TVector2<T> left, TVector2<T> right )
    {
        return !( left == right );
    }

    public static bool operator ==( TVector2<T> left, TVector2<T> right )
    {
        return left.Equals( right );
    }

    // Uses the same comparer as Equals, so equal vectors hash equally.
    public readonly override int GetHashCode()
    {
        return ( EqualityComparer<T>.Default.GetHashCode( this.X ) ) * -1521134295 + EqualityComparer<T>.Default.GetHashCode( this.Y );
    }

    public readonly override bool Equals( object? obj )
    {
        return obj is TVector2<T> other && Equals( other );
    }

    public readonly bool Equals( TVector2<T> other )
    {
        return EqualityComparer<T>.Default.Equals( X, other.X ) && EqualityComparer<T>.Default.Equals( Y, other.Y );
    }

    #endregion
}
