/*
 * Serializes TimeSpan values. The generic formats store the tick count as a long. ObjectText
 * stores the invariant constant ("c") text form and hands it to the ObjectText serializer as an
 * ordinary string, which Read parses back.
 */
using System;
using System.Globalization;
using System.Reflection;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Generic;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Serialization.DefaultSerializers;

[DefaultSerializer]
public class TimeSpanSerializer : IGenericSerializer,
                                  IObjectTextSerializer,
                                  IGenericDeserializer, IObjectTextDeserializer
{
    /// <inheritdoc />
    public bool CanWrite(Type type)
    {
        return type == typeof(TimeSpan);
    }

    /// <inheritdoc />
    public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        var value = (TimeSpan) obj;
        // Ticks are 100-nanosecond units, so the round trip through new TimeSpan(long) in Read is
        // exact; e.g. 1.5 seconds is written as 15000000.
        writer.Write(value.Ticks, member: member);
    }

    /// <inheritdoc />
    public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        var value = (TimeSpan) obj;
        // The "c" format does not depend on culture: 1 day, 2 hours, 3 minutes and 4.5 seconds
        // becomes "1.02:03:04.5000000", which TimeSpan.Parse with the invariant culture reads
        // back.
        var text = value.ToString("c", CultureInfo.InvariantCulture);
        s.Write(dest, text, member: member);
    }

    /// <inheritdoc />
    public bool CanRead(Type type)
    {
        return type == typeof(TimeSpan);
    }

    /// <inheritdoc />
    public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
    {
        return new TimeSpan(reader.Read<long>(member: member));
    }

    /// <inheritdoc />
    public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        var text = s.Read<string>(source, member: member);
        return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
    }
}
