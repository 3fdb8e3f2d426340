/*
 * Writes values declared as object by recording the runtime type under Type and then the value
 * under Value, so the reader knows what type to rebuild. Null is recorded as the NullType marker,
 * with no Value path at all. Read reads Type first and then reads Value as that type.
 */
using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Generic;
using Ixmeno.Serialization.ObjectBits;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public partial class ObjectSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(object);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            if (obj != null)
            {
                writer.WriteToPath("Type", obj.GetType(), member: member);
                // Because Type was written first, the reader can resolve the concrete type before
                // it reads this value.
                writer.WriteToPath("Value", obj, progressTracker: progressTracker, member: member);
            }
            else
            {
                writer.WriteToPath("Type", typeof(NullType), member: member);
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(object);
        }

        public object? Read(GenericSerialReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var valType = reader.ReadFromPath<Type>("Type", member: member);
            // When the marker is NullType, null is returned without touching the Value path, which
            // Write never created for null.
            if (valType != typeof(NullType))
            {
                var val = reader.ReadFromPath("Value", valType, progressTracker: progressTracker, member: member);
                return val;
            }
            return null;
        }
    }
}
