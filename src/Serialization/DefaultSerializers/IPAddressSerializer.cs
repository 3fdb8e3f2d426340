/*
 * Converts IPAddress values for the binary and object-text formats. The binary form writes the
 * address bytes as a byte array through the serializer, and the text form writes the usual address
 * string. Reading reverses each form. Writing accepts any IPAddress-derived type, but reading
 * matches only IPAddress itself.
 */
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Net;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    internal class IPAddressSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            // IPAddress.Loopback, Any and the like are instances of a subclass.
            return typeof(IPAddress).IsAssignableFrom(type);
        }

        public void Write(BinarySerializer s, BinaryWriter dest, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var ip = (IPAddress)obj;
            // GetAddressBytes yields 4 bytes for IPv4 and 16 for IPv6. The constructor in Read
            // accepts either length, so both families round-trip.
            s.Write(dest, ip.GetAddressBytes(), member: member);
        }
        public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var ip = (IPAddress)obj;
            s.Write(dest, ip.ToString(), member: member);
        }

        public bool CanRead(Type type)
        {
            // This is an exact match, so a request for a subclass of IPAddress is not read here,
            // even though CanWrite accepts one.
            return type == typeof(IPAddress);
        }

        public object Read(BinarySerializer s, BinaryReader source, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var bytes = s.Read<byte[]>(source, member: member);
            return new IPAddress(bytes);
        }
        public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var str = s.Read<string>(source, member: member);
            // IPAddress.Parse throws FormatException on text that is not a valid IPv4 or IPv6
            // address.
            return IPAddress.Parse(str);
        }
    }
}
