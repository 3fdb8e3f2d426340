/*
 * Defines a fixed set of named Rect anchor values, and serializes any Rect equal to one of them as
 * that field's name instead of its numbers. The serializer finds names by reflecting over the
 * public static fields of AnchorPresets, so any field added there can be written and read by its
 * name. A Rect that matches no preset on write, and any node that is not a field node on read,
 * goes through the general serializer with custom serializers skipped.
 */
using System;
using Ixmeno.Geometry;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.ObjectText;
using System.Reflection;

namespace Ixmeno.Gui {
	public static class AnchorPresets {
		public static readonly Rect TopLeft = new(0,0,0,0);
		public static readonly Rect TopCenter = new(.5f, 0, 0, 0);
		public static readonly Rect TopRight = new(1, 0, 0, 0);
		
		public static readonly Rect LeftCenter = new(0, .5f, 0, 0);
		public static readonly Rect Center = new(.5f, .5f, 0, 0);
		public static readonly Rect RightCenter = new(1, .5f, 0, 0);
		
		public static readonly Rect BottomLeft = new(0, 1, 0, 0);
		public static readonly Rect BottomCenter = new(.5f, 1, 0, 0);
		public static readonly Rect BottomRight = new(1, 1, 0, 0);
		
		
		public static readonly Rect LeftStretch = new(0, 0, 0, 1);
		public static readonly Rect RightStretch = new(1, 0, 0, 1);
		public static readonly Rect TopStretch = new(0, 0, 1, 0);
		public static readonly Rect BottomStretch = new(0, 1, 1, 0);
		
		public static readonly Rect Fill = new(0, 0, 1, 1);



		[DefaultSerializer]
		public class Serializer : IObjectTextSerializer, IObjectTextDeserializer {
			public bool CanWrite(Type type) {
				return type == typeof(Rect);
			}

			public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
				Rect val = (Rect)obj;

				// Each preset value differs from the others, so at most one field matches. For
				// example, a Rect equal to (.5f, .5f, 0, 0) is written as "Center".
				foreach(FieldInfo field in typeof(AnchorPresets).GetFields(BindingFlags.Static | BindingFlags.Public)) {
					Rect fieldVal = (Rect)field.GetValue(null);
					if(val.Equals(fieldVal)) {
						s.Write(dest, field.Name, WriteFlags.None, null, member);
						return;
					}
				}
				
				// A Rect with no preset match is written through the general serializer with no
				// member context, skipping this serializer, which would take it again.
				s.Write(dest, obj, WriteFlags.SkipCustomSerializer, null, null);
			}

			public bool CanRead(Type type) {
				return type == typeof(Rect);
			}
			public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker, MemberInfo member) {
				// A field node is read as a preset name. The field lookup is case-sensitive, and
				// an unknown name throws a DeserializeException instead of returning null.
				if(source is OTFieldNode node) {
					string val = s.Read<string>(node, ReadFlags.None, null, member);
					return
						typeof(AnchorPresets).GetField(val, BindingFlags.Static | BindingFlags.Public)?.GetValue(null)
						?? throw new DeserializeException($"Cannot parse anchor preset named '{val}'.");
				}
				else
					return s.Read<Rect>(source, ReadFlags.SkipCustomDeserializer, null, null);
			}
		}
	}
}
