using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;



namespace Ixmeno.Serialization
{
	namespace DefaultSerializers
	{
		#region UInt32 Serializer
		/// <summary>Serializes UInt32s</summary>
		[DefaultSerializer]
		public class UInt32Serializer :
			Binary.IBinarySerializer,     Base.IBaseSerializer  <Binary.BinarySerializer,   BinaryWriter>,
			ObjectBits.IObjectBitsSerializer, Base.IBaseSerializer  <ObjectBits.ObjectBitsSerializer,   OBNode>,
			ObjectText.IObjectTextSerializer, Base.IBaseSerializer  <ObjectText.ObjectTextSerializer,   IOTNode>,
			Binary.IBinaryDeserializer,     Base.IBaseDeserializer<Binary.BinarySerializer,   BinaryReader>,
			ObjectBits.IObjectBitsDeserializer, Base.IBaseDeserializer<ObjectBits.ObjectBitsSerializer,   OBNode>,
			ObjectText.IObjectTextDeserializer, Base.IBaseDeserializer<ObjectText.ObjectTextSerializer,   IOTNode>
		{
			/// <summary>Checks if this serializer can serialize an object with type <paramref name="type" /></summary>
			public bool CanWrite(System.Type type) => (type == typeof(UInt32));

			/// <summary>Serializes an object using a <see cref="Binary.BinarySerializer" /></summary>
			/// <param name="s">The <see cref="Binary.BinarySerializer" /> that is doing the serialization work</param>
			/// <param name="writer">The <see cref="BinaryWriter" /> that the object will be serialized to</param>
			/// <param name="obj">The object that is being serialized</param>
			/// <param name="type">The formal type of this object - this object is polymorphic</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of serializing</param>
			/// <param name="member">The member that the object came from (can be null)</param>
			public void Write(Binary.BinarySerializer s, BinaryWriter writer, object obj, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => writer.Write((UInt32) obj);
			/// <summary>Serializes an object using a <see cref="ObjectBits.ObjectBitsSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectBits.ObjectBitsSerializer" /> that is doing the serialization work</param>
			/// <param name="node">The <see cref="OBNode" /> that the object will be serialized to</param>
			/// <param name="obj">The object that is being serialized</param>
			/// <param name="type">The formal type of this object - this object is polymorphic</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of serializing</param>
			/// <param name="member">The member that the object came from (can be null)</param>
			public void Write(ObjectBits.ObjectBitsSerializer s, OBNode node, object obj, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) { using BinaryWriter writer = node.GetDataWriter(); writer.Write((UInt32) obj); }
			/// <summary>Serializes an object using a <see cref="ObjectText.ObjectTextSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectText.ObjectTextSerializer" /> that is doing the serialization work</param>
			/// <param name="node">The <see cref="IOTNode" /> that the object will be serialized to</param>
			/// <param name="obj">The object that is being serialized</param>
			/// <param name="type">The formal type of this object - this object is polymorphic</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of serializing</param>
			/// <param name="member">The member that the object came from (can be null)</param>
			public void Write(ObjectText.ObjectTextSerializer s, IOTNode node, object obj, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => OTFieldNode.Replace(node, ((UInt32) obj).ToString(CultureInfo.InvariantCulture));

			/// <summary>Checks if this serializer can deserialize an object to a type <paramref name="type" /></summary>
			public bool CanRead(System.Type type) => (type == typeof(UInt32));

			/// <summary>Deserializes an object using a <see cref="Binary.BinarySerializer" /></summary>
			/// <param name="s">The <see cref="Binary.BinarySerializer" /> that is doing the deserializing work</param>
			/// <param name="reader">The <see cref="BinaryReader" /> that the object will be deserialized from</param>
			/// <param name="type">The formal expected type of the object (The actual type may be something else within type constraints)</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of deserializing</param>
			/// <param name="member">The member that the object will go into (can be null)</param>
			public object Read(Binary.BinarySerializer s, BinaryReader reader, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => reader.ReadUInt32();
			/// <summary>Deserializes an object using a <see cref="ObjectBits.ObjectBitsSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectBits.ObjectBitsSerializer" /> that is doing the deserializing work</param>
			/// <param name="node">The <see cref="OBNode" /> that the object will be deserialized from</param>
			/// <param name="type">The formal expected type of the object (The actual type may be something else within type constraints)</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of deserializing</param>
			/// <param name="member">The member that the object will go into (can be null)</param>
			public object Read(ObjectBits.ObjectBitsSerializer s, OBNode node, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => node.GetDataReader().ReadUInt32();
			/// <summary>Deserializes an object using a <see cref="ObjectText.ObjectTextSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectText.ObjectTextSerializer" /> that is doing the deserializing work</param>
			/// <param name="node">The <see cref="IOTNode" /> that the object will be deserialized from</param>
			/// <param name="type">The formal expected type of the object (The actual type may be something else within type constraints)</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of deserializing</param>
			/// <param name="member">The member that the object will go into (can be null)</param>
			public object Read(ObjectText.ObjectTextSerializer s, IOTNode node, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => (node is OTFieldNode field) ? UInt32.TryParse(field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out UInt32 result) ? result : ObjectText.ExpressionEvaluator.Evaluate<UInt32>(field) : throw new DeserializeException($"Cannot read uint from non-Field node at path \"{node.PathWithFile}\".");
		}
		#endregion

		#region UInt64 Serializer
		/// <summary>Serializes UInt64s</summary>
		[DefaultSerializer]
		public class UInt64Serializer :
			Binary.IBinarySerializer,     Base.IBaseSerializer  <Binary.BinarySerializer,   BinaryWriter>,
			ObjectBits.IObjectBitsSerializer, Base.IBaseSerializer  <ObjectBits.ObjectBitsSerializer,   OBNode>,
			ObjectText.IObjectTextSerializer, Base.IBaseSerializer  <ObjectText.ObjectTextSerializer,   IOTNode>,
			Binary.IBinaryDeserializer,     Base.IBaseDeserializer<Binary.BinarySerializer,   BinaryReader>,
			ObjectBits.IObjectBitsDeserializer, Base.IBaseDeserializer<ObjectBits.ObjectBitsSerializer,   OBNode>,
			ObjectText.IObjectTextDeserializer, Base.IBaseDeserializer<ObjectText.ObjectTextSerializer,   IOTNode>
		{
			/// <summary>Checks if this serializer can serialize an object with type <paramref name="type" /></summary>
			public bool CanWrite(System.Type type) => (type == typeof(UInt64));

			/// <summary>Serializes an object using a <see cref="Binary.BinarySerializer" /></summary>
			/// <param name="s">The <see cref="Binary.BinarySerializer" /> that is doing the serialization work</param>
			/// <param name="writer">The <see cref="BinaryWriter" /> that the object will be serialized to</param>
			/// <param name="obj">The object that is being serialized</param>
			/// <param name="type">The formal type of this object - this object is polymorphic</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of serializing</param>
			/// <param name="member">The member that the object came from (can be null)</param>
			public void Write(Binary.BinarySerializer s, BinaryWriter writer, object obj, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => writer.Write((UInt64) obj);
			/// <summary>Serializes an object using a <see cref="ObjectBits.ObjectBitsSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectBits.ObjectBitsSerializer" /> that is doing the serialization work</param>
			/// <param name="node">The <see cref="OBNode" /> that the object will be serialized to</param>
			/// <param name="obj">The object that is being serialized</param>
			/// <param name="type">The formal type of this object - this object is polymorphic</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of serializing</param>
			/// <param name="member">The member that the object came from (can be null)</param>
			public void Write(ObjectBits.ObjectBitsSerializer s, OBNode node, object obj, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) { using BinaryWriter writer = node.GetDataWriter(); writer.Write((UInt64) obj); }
			/// <summary>Serializes an object using a <see cref="ObjectText.ObjectTextSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectText.ObjectTextSerializer" /> that is doing the serialization work</param>
			/// <param name="node">The <see cref="IOTNode" /> that the object will be serialized to</param>
			/// <param name="obj">The object that is being serialized</param>
			/// <param name="type">The formal type of this object - this object is polymorphic</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of serializing</param>
			/// <param name="member">The member that the object came from (can be null)</param>
			public void Write(ObjectText.ObjectTextSerializer s, IOTNode node, object obj, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => OTFieldNode.Replace(node, ((UInt64) obj).ToString(CultureInfo.InvariantCulture));

			/// <summary>Checks if this serializer can deserialize an object to a type <paramref name="type" /></summary>
			public bool CanRead(System.Type type) => (type == typeof(UInt64));

			/// <summary>Deserializes an object using a <see cref="Binary.BinarySerializer" /></summary>
			/// <param name="s">The <see cref="Binary.BinarySerializer" /> that is doing the deserializing work</param>
			/// <param name="reader">The <see cref="BinaryReader" /> that the object will be deserialized from</param>
			/// <param name="type">The formal expected type of the object (The actual type may be something else within type constraints)</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of deserializing</param>
			/// <param name="member">The member that the object will go into (can be null)</param>
			public object Read(Binary.BinarySerializer s, BinaryReader reader, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => reader.ReadUInt64();
			/// <summary>Deserializes an object using a <see cref="ObjectBits.ObjectBitsSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectBits.ObjectBitsSerializer" /> that is doing the deserializing work</param>
			/// <param name="node">The <see cref="OBNode" /> that the object will be deserialized from</param>
			/// <param name="type">The formal expected type of the object (The actual type may be something else within type constraints)</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of deserializing</param>
			/// <param name="member">The member that the object will go into (can be null)</param>
			public object Read(ObjectBits.ObjectBitsSerializer s, OBNode node, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => node.GetDataReader().ReadUInt64();
			/// <summary>Deserializes an object using a <see cref="ObjectText.ObjectTextSerializer" /></summary>
			/// <param name="s">The <see cref="ObjectText.ObjectTextSerializer" /> that is doing the deserializing work</param>
			/// <param name="node">The <see cref="IOTNode" /> that the object will be deserialized from</param>
			/// <param name="type">The formal expected type of the object (The actual type may be something else within type constraints)</param>
			/// <param name="progressTracker">A <see cref="ProgressTracker" /> that tracks the progress of deserializing</param>
			/// <param name="member">The member that the object will go into (can be null)</param>
			public object Read(ObjectText.ObjectTextSerializer s, IOTNode node, System.Type type, ProgressTracker? progressTracker, MemberInfo? member) => (node is OTFieldNode field) ? UInt64.TryParse(field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out UInt64 result) ? result : ObjectText.ExpressionEvaluator.Evaluate<UInt64>(field) : throw new DeserializeException($"Cannot read ulong from non-Field node at path \"{node.PathWithFile}\".");
		}
		#endregion
	}

	namespace Base
	{
		/// <summary>Attribute that marks a constructor as able to be used by a <see cref="IBaseDeserializer{TSerializer, TSource}" />.</summary>
		[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
		public abstract class BaseConstructorAttribute : Attribute
		{
			/// <summary>Creates a <see cref="BaseConstructorAttribute" />.</summary>
			protected BaseConstructorAttribute() { }
		}

		/// <summary>
		/// Adds path-based entry points on top of BaseSerializer. Each method checks its arguments
		/// for null first, then resolves the path with MakeDestAtPath or GetSourceAtPath, and then
		/// passes the resolved destination or source to the matching Write, ReflectiveWrite, Read,
		/// ReadContent or ReflectiveRead overload. The meaning of a path is left to the derived
		/// serializer. BinarySerializer ignores it and uses the stream as is, so a path there never
		/// selects a different location.
		/// </summary>
		public abstract class BasePathSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute> : BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
			where TSerializer : BasePathSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
			where TIBaseSerializable : class, IBaseSerializable        <TSerializer, TDest>
			where TIBaseSerializer : class, IBaseSerializer         <TSerializer, TDest>
			where TIBaseDeserializer : class, IBaseDeserializer       <TSerializer, TSource>
			where TIBaseContentDeserializable : class, IBaseContentDeserializable<TSerializer, TSource>
			where TIBaseContentDeserializer : class, IBaseContentDeserializer <TSerializer, TSource>
			where TConstructorAttribute : BaseConstructorAttribute
		{
			/// <summary>Creates a path serializer, optionally registering the default serializers.</summary>
			protected BasePathSerializer(bool registerDefaults) : base(registerDefaults) { }

			/// <summary>Creates a path serializer whose serializers and deserializers will be copied from <paramref name="baseSerializer" />.</summary>
			protected BasePathSerializer(TSerializer baseSerializer) : base(baseSerializer) { }

			/// <summary>Serializes an object to <paramref name="dest" /> at path <paramref name="path" /> using <see cref="BasePathSerializer{TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute}" />.</summary>
			public void WriteToPath(TDest dest, string path, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// This overload derives the formal type from obj.GetType(), so a null obj cannot
				// be handled here. Callers that need to write null must use the overload that
				// takes an explicit type.
				if (obj == null)
					throw new ArgumentNullException(nameof(obj));
				// The runtime type becomes the formal type. A derived instance is therefore
				// written under its own type, not under any declared base type.
				WriteToPath(dest, path, obj, obj.GetType(), flags, progressTracker, member);
			}
			/// <summary>Serializes an object to <paramref name="dest" /> at path <paramref name="path" /> using <see cref="BasePathSerializer{TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute}" />.</summary>
			/// <exception cref="ArgumentNullException"><paramref name="dest" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="MissingMemberException">Type <paramref name="type" /> is not serializable and no serializer exists for it.</exception>
			public void WriteToPath(TDest dest, string path, object? obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// The destination is checked before path resolution, since MakeDestAtPath receives
				// it by reference and returns what is written into.
				if (dest == null)
					throw new ArgumentNullException(nameof(dest));
				// A null path is rejected here, before any derived serializer tries to resolve it.
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// MakeDestAtPath takes dest by reference and returns the destination to write
				// into. The write goes to the returned value, not to the local dest, which the
				// call may have replaced. The null checks run first, so MakeDestAtPath is never
				// given a null destination or path. Here obj may be null; what is written for null
				// is decided by Write together with type.
				Write(MakeDestAtPath(ref dest, path), obj, type, flags, progressTracker, member);
			}

			/// <summary>Serializes an object to <paramref name="dest" /> at path <paramref name="path" /> using <see cref="BasePathSerializer{TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute}" />.</summary>
			public void ReflectiveWriteToPath(TDest dest, string path, object obj, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// All three arguments are required for a reflective write. Unlike Write, a null
				// obj is rejected rather than written.
				if (dest == null)
					throw new ArgumentNullException(nameof(dest));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				if (obj == null)
					throw new ArgumentNullException(nameof(obj));
				// ReflectiveWrite is given the resolved destination and takes the object's type
				// from obj itself.
				ReflectiveWrite(MakeDestAtPath(ref dest, path), obj, progressTracker, member);
			}
			/// <summary>Serializes an object to <paramref name="dest" /> at path <paramref name="path" /> using <see cref="BasePathSerializer{TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute}" />.</summary>
			public void ReflectiveWriteToPath(TDest dest, string path, object obj, Type type, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// The same three null checks apply as in the overload without a type. A null obj
				// is rejected even though type is given.
				if (dest == null)
					throw new ArgumentNullException(nameof(dest));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				if (obj == null)
					throw new ArgumentNullException(nameof(obj));
				// The explicit type is passed on to ReflectiveWrite, so members are written for
				// that type rather than for obj's runtime type.
				ReflectiveWrite(MakeDestAtPath(ref dest, path), obj, type, progressTracker, member);
			}

			/// <summary>Deserializes an object of type <paramref name="type" /> from <paramref name="source" /> at path <paramref name="path" />.</summary>
			/// <exception cref="ArgumentNullException"><paramref name="source" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="MissingMemberException">Type <paramref name="type" /> is not deserializable and no deserializer exists for it.</exception>
			public object? ReadFromPath(TSource source, string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// Both checks run before the path lookup, so GetSourceAtPath never receives null.
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// GetSourceAtPath resolves the path before Read runs. Any failure to find the path
				// comes from the derived serializer's GetSourceAtPath, not from Read.
				return Read(GetSourceAtPath(source, path), type, flags, progressTracker, member);
			}

			/// <summary>Deserializes an object of type <paramref name="type" /> from <paramref name="source" /> at path <paramref name="path" />, or returns <paramref name="defaultValue" /> if the path does not exist.</summary>
			/// <exception cref="ArgumentNullException"><paramref name="source" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="MissingMemberException">Type <paramref name="type" /> is not deserializable and no deserializer exists for it.</exception>
			public object? ReadOptionalFromPath(TSource source, string path, Type type, object? defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// Both checks run before SourceHasPath, so a null source or path throws instead of
				// returning defaultValue.
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// The path is checked before anything is read. A missing path returns defaultValue
				// without resolving the source or calling a deserializer, so no exception is
				// raised for the absence. With BinarySerializer, SourceHasPath is always true, so
				// this always reads from the stream and never returns defaultValue.
				return SourceHasPath(source, path) ? Read(GetSourceAtPath(source, path), type, flags, progressTracker, member) : defaultValue;
			}
			/// <summary>Deserializes an object of type <typeparamref name="T" /> from <paramref name="source" /> at path <paramref name="path" />.</summary>
			public T? ReadFromPath<T>(TSource source, string path, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null) => (T?) ReadFromPath(source, path, typeof(T), flags, progressTracker, member);
			/// <summary>Deserializes an object of type <typeparamref name="T" /> from <paramref name="source" /> at path <paramref name="path" />, or returns <paramref name="defaultValue" /> if the path does not exist.</summary>
			public T? ReadOptionalFromPath<T>(TSource source, string path, T? defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null) => SourceHasPath(source, path) ? (T?) ReadFromPath(source, path, typeof(T), flags, progressTracker, member) : defaultValue;

			/// <summary>Deserializes an object into <paramref name="target" /> from <paramref name="source" /> at path <paramref name="path" />. The <paramref name="target" />'s type determines the expected type of the object, so it must not be <see langword="null" />.</summary>
			/// <exception cref="ArgumentNullException"><paramref name="source" />, <paramref name="target" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="MissingMemberException">Type of <paramref name="target" /> is not deserializable and no deserializer exists for it.</exception>
			public void ReadContentFromPath(TSource source, string path, object target, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// All three null checks run before the path is resolved, so no source lookup is
				// attempted for an invalid call.
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (target == null)
					throw new ArgumentNullException(nameof(target));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// The target must be non-null because its runtime type sets the expected type of
				// the content read into it.
				ReadContent(GetSourceAtPath(source, path), target, flags, progressTracker, member);
			}
			/// <summary>Deserializes an object into <paramref name="target" />. Depending on the serializer, this may be be more efficient than just deserializing an object of a certain type, as the serializer can be specialized for a specific type. <paramref name="type" /> determines the expected type of the object.</summary>
			/// <exception cref="ArgumentNullException"><paramref name="source" />, <paramref name="target" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="MissingMemberException">Type <paramref name="type" /> is not deserializable and no deserializer exists for it.</exception>
			public void ReadContentFromPath(TSource source, string path, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// The target is checked even though type is given, because ReadContent fills an
				// existing object.
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (target == null)
					throw new ArgumentNullException(nameof(target));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// Here type sets the expected type, not target's runtime type, so the two may
				// differ within the type constraints that ReadContent accepts.
				ReadContent(GetSourceAtPath(source, path), target, type, flags, progressTracker, member);
			}

			/// <summary>Reflectively deserializes an object into <paramref name="target" /> from <paramref name="source" /> at path <paramref name="path" />.</summary>
			/// <param name="source">The source to deserialize <paramref name="target" /> from.</param>
			/// <param name="target">The object to deserialize. This object's type determines the expected type of the object.</param>
			/// <param name="forceNoOption">Whether <paramref name="target" /> should be deserialized ignoring all options it has. Usually, this should be <see langword="false" />.</param>
			/// <exception cref="T:System.ArgumentNullException">
			/// <paramref name="source" />, <paramref name="target" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="T:System.MissingMemberException">No deserializer of the type of <paramref name="target" /> exists.</exception>
			public void ReflectiveReadFromPath(TSource source, string path, object target, bool forceNoOption = false, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// The checks run before GetSourceAtPath, so a null target fails before any stream
				// or node is touched.
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (target == null)
					throw new ArgumentNullException(nameof(target));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// The target is filled in place, and its runtime type picks the deserializer. When
				// forceNoOption is true, the target's own options are ignored.
				ReflectiveRead(GetSourceAtPath(source, path), target, forceNoOption, progressTracker, member);
			}
			/// <summary>Reflectively deserializes an object into <paramref name="target" /> from <paramref name="source" /> at path <paramref name="path" />.</summary>
			/// <param name="source">The source to deserialize <paramref name="target" /> from.</param>
			/// <param name="target">The object to deserialize.</param>
			/// <param name="type">The expected type of <paramref name="target" />.</param>
			/// <param name="forceNoOption">Whether <paramref name="target" /> should be deserialized ignoring all options it has. Usually, this should be <see langword="false" />.</param>
			/// <exception cref="T:System.ArgumentNullException">
			/// <paramref name="source" />, <paramref name="target" /> or <paramref name="path" /> is <see langword="null" />.</exception>
			/// <exception cref="T:System.MissingMemberException">No deserializer of the type <paramref name="type" /> exists.</exception>
			public void ReflectiveReadFromPath(TSource source, string path, object target, Type type, bool forceNoOption = false, ProgressTracker? progressTracker = null, MemberInfo? member = null)
			{
				// These are the same checks as in the overload without a type. The target is still
				// required because it is filled in place.
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (target == null)
					throw new ArgumentNullException(nameof(target));
				if (path == null)
					throw new ArgumentNullException(nameof(path));
				// The explicit type picks the deserializer, rather than the target's runtime type.
				ReflectiveRead(GetSourceAtPath(source, path), target, type, forceNoOption, progressTracker, member);
			}
		}
	}


	namespace Binary
	{
		/// <summary>Marks a constructor as being suitable to be used in a <see cref="BinarySerializer" />. Multiple constructors marked with this attribute will be checked in order.</summary>
		[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
		public class BinaryConstructorAttribute : Base.BaseConstructorAttribute { }

		/// <summary>Contains methods to save and load objects to/from portable binary streams.</summary>
		public class BinarySerializer : Base.BaseSerializer<BinarySerializer, BinaryReader, BinaryWriter, BinaryWriter, IBinarySerializable, IBinarySerializer, IBinaryDeserializer, IBinaryContentDeserializable, IBinaryContentDeserializer, BinaryConstructorAttribute>
		{
			/// <summary>Creates a <see cref="BinarySerializer" />. If <paramref name="registerDefaults" /> is <see langword="true" />, the default serializers are registered as well.</summary>
			public BinarySerializer(bool registerDefaults = true) : base(registerDefaults) { }

			/// <summary>Creates a <see cref="BinarySerializer" />, whose serializers and deserializers will be copied from <paramref name="baseSerializer" />.</summary>
			public BinarySerializer(BinarySerializer baseSerializer) : base(baseSerializer) { }

			/// <inheritdoc />
			protected override string GetSourceName(BinaryReader source) => $"POSITION: {source.BaseStream.Position}";
			/// <inheritdoc />
			protected override string GetDestName(BinaryWriter dest) => $"POSITION: {dest.BaseStream.Position}";
			/// <inheritdoc />
			protected override bool SourceHasPath(BinaryReader source, string path) => true;
			/// <inheritdoc />
			protected override bool SourceHasPaths(BinaryReader source, List<string> paths) => true;
			/// <inheritdoc />
			protected override void LogSourceInfo(BinaryReader source) { }
			/// <inheritdoc />
			protected override BinaryReader GetSourceAtPath(BinaryReader source, string path) => source;
			/// <inheritdoc />
			protected override BinaryReader GetSourceAtPaths(BinaryReader source, List<string> paths) => source;
			/// <inheritdoc />
			protected override BinaryWriter MakeDestAtPath(ref BinaryWriter dest, string path) => dest;
			/// <inheritdoc />
			protected override bool SourceIsNull(BinaryReader source) => false;
			/// <inheritdoc />
			protected override bool TryPutNullToDest(ref BinaryWriter dest) => false;
			/// <inheritdoc />
			protected override object GetSourceTrackingKey(BinaryReader source, out bool keyIsLockable)
			{
				// The key is never lockable here, because a binary key is only a stream position
				// or a stored number, with no shared object behind it.
				keyIsLockable = false;
				// The one-byte marker comes first. It is false when GetDestTrackingKey wrote it
				// and true when PutTrackingKeyToDest wrote it. Reading it unconditionally keeps
				// the reader aligned with the writer: if the flag is skipped or read twice, every
				// later field is read from the wrong offset.
				bool useTrackingKey = source.ReadBoolean();
				// When the flag is true, the next eight bytes are the key that
				// PutTrackingKeyToDest stored. When it is false, no key bytes follow. The key is
				// then the stream position just after the flag, so the reader yields the same
				// number the writer returned. For example, a flag written at position 100 gives
				// key 101 on both sides, as long as both streams start at the same offset.
				if (useTrackingKey)
					return source.ReadInt64();
				else
					return source.BaseStream.Position;
			}
			/// <inheritdoc />
			protected override object GetDestTrackingKey(BinaryWriter dest)
			{
				// The marker is written before the position is read, so the returned key is the
				// position after the one-byte flag. This matches the position GetSourceTrackingKey
				// sees after ReadBoolean. Swapping these two lines would make writer and reader
				// keys differ by one.
				dest.Write(false);
				// The position is boxed as a long. This keeps the key's type the same as the keys
				// read back from a source, which are also long positions or Int64 values.
				return dest.BaseStream.Position;
			}
			/// <inheritdoc />
			/// <remarks>This method writes a marker that indicates the tracking key was used, followed by the tracking key.</remarks>
			protected override void PutTrackingKeyToDest(ref BinaryWriter dest, object trackingKey)
			{
				// The true marker tells GetSourceTrackingKey that an explicit eight-byte key
				// follows, instead of taking the stream position as the key.
				dest.Write(true);
				// The unboxing cast succeeds only when trackingKey is a boxed long, such as a key
				// from GetDestTrackingKey or GetSourceTrackingKey. A boxed int or any other type
				// throws InvalidCastException. The key is always written as exactly eight bytes,
				// which ReadInt64 consumes on the way back.
				dest.Write((long) trackingKey);
			}
			/// <inheritdoc />
			protected override object GetGenericSourceKey(BinaryReader source) => source.BaseStream.Position;
			/// <inheritdoc />
			protected override object GetGenericDestKey(BinaryWriter dest) => dest.BaseStream.Position;

			/// <inheritdoc />
			protected override BinaryWriter GetSymlinkForDest(BinaryWriter dest) => dest;
			/// <inheritdoc />
			protected override BinaryWriter GetDestFromSymlink(BinaryWriter symlink) => symlink;
			/// <inheritdoc />
			protected override BinaryReader DereferenceSource(BinaryReader source) => source;

			/// <inheritdoc />
			protected override IObjectSaver CreateObjectSaverForSource(BinaryReader source) => null;
			/// <inheritdoc />
			protected override IObjectSaver CreateObjectSaverForDest(BinaryWriter dest) => null;

			/// <inheritdoc />
			protected override BinarySerializer CreateNewSerializer(bool registerDefaults) => new BinarySerializer(registerDefaults);
			/// <inheritdoc />
			protected override BinarySerializer CreateNewSerializer(BinarySerializer baseSerializer) => new BinarySerializer(baseSerializer);
		}
	}
}
