/*
 * Handles Nullable<T> for the binary, ObjectBits and object-text formats by passing the value to
 * the serializer for the underlying T. Only the binary form adds framing of its own: a boolean
 * flag that says whether a value follows, so null is written as a single false. The ObjectBits and
 * text forms pass the value, including null, straight to the serializer with T as the type. Each
 * Read must mirror its Write for the same format.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.Generic;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class NullableSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // A boxed Nullable<T> is either null or a boxed T, so a null check is the whole
            // HasValue test. For example, int? 5 writes true and then the int 5.
            var hasValue = obj != null;
            writer.Write(hasValue);
            if (hasValue)
            {
                // The fallback to the type itself applies only to a type that is not Nullable<T>,
                // which CanWrite already excludes.
                s.Write(writer, obj, Nullable.GetUnderlyingType(type) ?? type, progressTracker: progressTracker, member: member);
            }
        }
        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            s.Write(node, obj, Nullable.GetUnderlyingType(type) ?? type, progressTracker: progressTracker, member: member);
        }
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            s.Write(node, obj, Nullable.GetUnderlyingType(type) ?? type, progressTracker: progressTracker, member: member);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public object? Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // The flag must be read before the value, matching the order Write used. The
            // underlying value is read only when the flag is true.
            var hasValue = reader.ReadBoolean();
            if (hasValue)
            {
                return s.Read(reader, Nullable.GetUnderlyingType(type) ?? type, progressTracker: progressTracker, member: member);
            }
            else
            {
                return null;
            }
        }
        public object? Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return s.Read(node, Nullable.GetUnderlyingType(type) ?? type, progressTracker: progressTracker, member: member);
        }
        public object? Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // Unlike the other two reads, this one passes no progress tracker to the inner read.
            return s.Read(node, Nullable.GetUnderlyingType(type) ?? type, member: member);
        }
    }
}
