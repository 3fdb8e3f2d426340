using System.Globalization;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Timing;

/// <summary>
/// A span or point of time, in seconds. It converts implicitly to and from float and double, so
/// plain numbers can be used wherever a Time is expected.
/// </summary>
public readonly struct Time : IBinarySerializable, IObjectBitsSerializable, IObjectTextSerializable,
    IEquatable<Time>, IComparable, IComparable<Time>, IFormattable, IAdditionOperators<Time, Time, Time>
{
    public static readonly Time Zero = new(0);

    public static readonly Time MinValue = new(double.MinValue);

    public static readonly Time MaxValue = new(double.MaxValue);

    public static readonly Time NaN = new(double.NaN);

    /// <summary>
    /// The only stored state, written as a plain number of seconds by every format.
    /// </summary>
    readonly double _seconds;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Time(double seconds)
    {
        _seconds = seconds;
    }

    /// <summary>
    /// Deserialization constructor. A field is read as seconds; text that is not a plain number
    /// goes to the expression evaluator.
    /// </summary>
    [ObjectTextConstructor]
    private Time(IOTNode node)
    {
        if (node is OTFieldNode field)
        {
            if (!double.TryParse(field.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _seconds))
                _seconds = ExpressionEvaluator.Evaluate<double>(field);
        }
        else
        {
            throw new DeserializeException($"Cannot read Time from non-Field node at path \"{node.PathWithFile}\".");
        }
    }

    /// <summary>
    /// Deserialization constructor. Reads the single 8-byte double both writers emit.
    /// </summary>
    [BinaryConstructor][ObjectBitsConstructor]
    private Time(BinaryReader reader)
    {
        _seconds = reader.ReadDouble();
    }

    public static Time FromSeconds(double seconds) => new(seconds);

    public static bool IsNaN(Time time) => double.IsNaN(time._seconds);

    public override bool Equals(object? obj) => obj is Time t && Equals(t);

    /// <summary>
    /// Unlike ==, NaN equals NaN here, so NaN can be a dictionary key.
    /// </summary>
    public bool Equals(Time other) => _seconds.Equals(other._seconds);

    int IComparable.CompareTo(object? obj) => CompareTo((Time)obj!);

    /// <summary>
    /// NaN sorts before every other value, as double does.
    /// </summary>
    public int CompareTo(Time other) => _seconds.CompareTo(other._seconds);

    public override int GetHashCode() => _seconds.GetHashCode();

    public override string ToString() => _seconds.ToString();

    public string ToString(string? format, IFormatProvider? provider) => _seconds.ToString(format, provider);

    void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        writer.Write(_seconds);
    }

    void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        using var ob = node.GetDataWriter();
        ob.Write(_seconds);
    }

    void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        if (s == null)
            throw new ArgumentNullException(nameof(s));

        // Written as a plain double field, which the IOTNode constructor reads back.
        s.Write(node, _seconds, member: member);
    }

    public static implicit operator Time(float seconds) => new(seconds);

    public static implicit operator Time(double seconds) => new(seconds);

    public static implicit operator float(Time time) => (float)time._seconds;

    public static implicit operator double(Time time) => time._seconds;

    public static explicit operator Time(TimeSpan timeSpan) => new(timeSpan.TotalSeconds);

    public static Time operator +(Time a, Time b) => new(a._seconds + b._seconds);

    public static Time operator -(Time a, Time b) => new(a._seconds - b._seconds);

    public static Time operator /(Time a, Time b) => new(a._seconds / b._seconds);

    public static bool operator ==(Time a, Time b) => a._seconds == b._seconds;

    public static bool operator !=(Time a, Time b) => a._seconds != b._seconds;

    public static bool operator <(Time a, Time b) => a._seconds < b._seconds;

    public static bool operator >(Time a, Time b) => a._seconds > b._seconds;

    public static bool operator <=(Time a, Time b) => a._seconds <= b._seconds;

    public static bool operator >=(Time a, Time b) => a._seconds >= b._seconds;
}
