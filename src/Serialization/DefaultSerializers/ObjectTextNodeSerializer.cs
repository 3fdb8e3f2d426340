/*
 * Lets object-text nodes be used as serialized members. Writing replaces the target node in its
 * parent with the defining text of the given node. Reading returns the source node itself instead
 * of building a new value.
 */
using Ixmeno.ObjectText;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class ObjectTextNodeSerializer : IObjectTextSerializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return typeof(IOTNode).IsAssignableFrom(type);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // The target node must have a parent, because the replacement is made in the parent's
            // local child list.
            node.Parent.LocalChildren.Replace(node, ((IOTNode)obj).GetDefiningText());
        }

        public bool CanRead(Type type)
        {
            return typeof(IOTNode).IsAssignableFrom(type);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // The caller receives the node from the parsed tree itself, not a copy.
            return node;
        }
    }
}
