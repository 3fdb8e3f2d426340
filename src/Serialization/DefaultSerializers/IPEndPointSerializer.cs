/*
 * Writes an IPEndPoint through the generic writer as two child paths, Address and Port, and reads
 * it back from the same two paths. The address goes through whichever serializer the generic layer
 * selects for IPAddress, and the port goes through the one for int. Reading needs both paths to be
 * present.
 */
using Ixmeno.Serialization.Generic;
using System;
using System.Net;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    internal class IPEndPointSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(IPEndPoint);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var ep = (IPEndPoint)obj;
            writer.WriteToPath("Address", ep.Address, member: member);
            writer.WriteToPath("Port", ep.Port, member: member);
        }

        public bool CanRead(Type type)
        {
            return type == typeof(IPEndPoint);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            var address = reader.ReadFromPath<IPAddress>("Address", member: member);
            var port = reader.ReadFromPath<int>("Port", member: member);
            // The IPEndPoint constructor throws ArgumentOutOfRangeException when the port is
            // outside 0 to 65535. This can happen if the text was edited by hand.
            return new IPEndPoint(address, port);
        }
    }
}
