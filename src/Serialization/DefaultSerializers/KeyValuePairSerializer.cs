/*
 * Serializes any closed KeyValuePair<K,V> through the generic writer as two child paths. The paths
 * are named Key and Value unless the member carries KeyValuePairNamesAttribute. Write gets both
 * parts by reflection and writes each with its declared generic argument type. Read reads them in
 * the same order and builds the pair by invoking its two-argument constructor. The writing member
 * and the reading member need the same attribute settings, or the path names will not match.
 */
using Ixmeno.Serialization.Generic;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class KeyValuePairSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            // Open forms such as KeyValuePair<,> itself are rejected because they have no concrete
            // key and value types to write.
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var names = member?.GetCustomAttribute<KeyValuePairNamesAttribute>();
            // The fallback also applies when the attribute exists but one of its names was set to
            // null.
            string key = names?.Key ?? "Key";
            string value = names?.Value ?? "Value";
            // The declared type arguments are passed instead of the runtime types. For example, in
            // a KeyValuePair<string, object> the value is handed over as object.
            var keyType = type.GetGenericArguments()[0];
            var valueType = type.GetGenericArguments()[1];
            var keyValue = type.GetProperty("Key").GetValue(obj);
            var valueValue = type.GetProperty("Value").GetValue(obj);
            // The sub-operation counts two steps, one for each part, and ends when Write returns.
            using var track = progressTracker?.BeginSubOperation(2);
            writer.WriteToPath(key, keyValue, keyType, progressTracker: progressTracker, member: member);
            writer.WriteToPath(value, valueValue, valueType, progressTracker: progressTracker, member: member);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
        }
        public object Read(GenericSerialReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var names = member?.GetCustomAttribute<KeyValuePairNamesAttribute>();
            string key = names?.Key ?? "Key";
            string value = names?.Value ?? "Value";
            var keyType = type.GetGenericArguments()[0];
            var valueType = type.GetGenericArguments()[1];
            object keyValue;
            object valueValue;
            // Same two-step progress scope as Write, closed before the pair is built.
            using (progressTracker?.BeginSubOperation(2))
            {
                keyValue = reader.ReadFromPath(key, keyType, progressTracker: progressTracker, member: member);
                valueValue = reader.ReadFromPath(value, valueType, progressTracker: progressTracker, member: member);
            }
            // The constructor is looked up by the exact generic argument types, for example
            // (string, int) for KeyValuePair<string, int>.
            var ctor = type.GetConstructor(new Type[] { keyType, valueType });
            if (ctor == null)
            {
                throw new Exception("Unable to find constructor for KeyValuePair.");
            }
            var val = ctor.Invoke(new object[] { keyValue, valueValue });
            return val;
        }
    }
}
