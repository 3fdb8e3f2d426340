/*
 * Implements the shared engine for a family of serializers that write objects into a TDest and
 * rebuild them from a TSource, while derived classes supply the format through the abstract path,
 * null, tracking-key and naming members. For each type it builds and caches an ordered list of
 * strategies, then tries them in turn until one accepts. Reading first creates the object and then
 * fills its content, so a tracked object is registered before its members are read. Generic reader
 * and writer wrappers let format-neutral code call back into this engine. Child serializers built
 * on a base search the base's custom serializers too and drop their caches when the base registers
 * new ones.
 */
using Ixmeno.Events;
using Ixmeno.Logging;
using Ixmeno.Pooling;
using Ixmeno.Serialization.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace Ixmeno.Serialization.Base;

/// <summary>
/// TSerializer is the concrete serializer itself, so nested helpers can call its members without
/// casts. The six interface parameters are the format-specific serializer, deserializer and
/// content-deserializer contracts, and TConstructorAttribute marks constructors or static factory
/// methods that take format-specific arguments.
/// </summary>
public abstract class BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
	where TSerializer : BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable,	TIBaseContentDeserializer, TConstructorAttribute>
	where TIBaseSerializable : class, IBaseSerializable<TSerializer, TDest>
	where TIBaseSerializer : class, IBaseSerializer<TSerializer, TDest>
	where TIBaseDeserializer : class, IBaseDeserializer<TSerializer, TSource>
	where TIBaseContentDeserializable : class, IBaseContentDeserializable<TSerializer, TSource>
	where TIBaseContentDeserializer : class, IBaseContentDeserializer<TSerializer, TSource>
	where TConstructorAttribute : BaseConstructorAttribute
{
	// Format of objects and "Serializer." for caching
	private class SerializationInfo
	{
		/// <summary>
		/// True when the type carries a TrackMultipleReferencesAttribute that applies to this
		/// serializer, so repeated references to one instance are written once and then pointed to
		/// by a tracking key.
		/// </summary>
		public readonly bool TrackMultipleReferences;
		/// <summary>
		/// When set, a null value is not written as a null marker. It goes through the normal
		/// serialization methods instead.
		/// </summary>
		public readonly bool DisableNullSerialization;
		/// <summary>
		/// Field that, if present, receives an IObjectSaver built from the destination before the
		/// object's serialization methods run.
		/// </summary>
		public readonly FieldInfo? ObjectSaverField;
		/// <summary>
		/// Tried in array order by Write, and the first method whose TrySerialize returns true ends
		/// the search, so the order filled in by the constructor is the priority order.
		/// </summary>
		public readonly SerializationMethod[] SerializationMethods;
		/// <summary>
		/// Builds the priority list for one type. At most one custom serializer is taken from this
		/// serializer or the nearest base that has one, followed by the polymorphic wrapper, the
		/// DeserializeAs redirect, one self-serializing interface and reflection.
		/// </summary>
		public SerializationInfo(Type type, TSerializer serializer)
		{
			TrackMultipleReferences = GetAttribute<TrackMultipleReferencesAttribute>(type) != null;
			DisableNullSerialization = GetAttribute<DisableNullSerializationAttribute>(type) != null;
			ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);

			// Get all serialization methods, in order.
			List<SerializationMethod> serMethods = new();

			// Walks from this serializer up its _base chain. At each level a specific serializer
			// wins over a generic one, and the first level with any match stops the walk. For
			// example, a child with no serializer for the type falls through to its base's
			// registered serializer.
			TSerializer? current = serializer;
			do
			{
				if (SpecificSerializerSerializationMethod.TryCreate(current, type, out SerializationMethod? sm))
				{
					serMethods.Add(sm);
					break;
				}
				if (GenericSerializerSerializationMethod.TryCreate(current, type, out sm))
				{
					serMethods.Add(sm);
					break;
				}

				// No custom object saver found, check if the base serializer has one
				current = current._base;
			}
			while (current is not null);

			// Placed after custom serializers, so a registered serializer for a SerialBaseType
			// type takes precedence over writing the type-name and value wrapper.
			if (DerivedTypeSerializationMethod.TryCreate(type, out SerializationMethod? sm2))
			{
				serMethods.Add(sm2);
			}
			if (DeserializeAsSerializationMethod.TryCreate(type, out SerializationMethod? sm3))
			{
				serMethods.Add(sm3);
			}
			// The else means a type implementing both the format-specific and the generic
			// serializable interface gets only the format-specific method.
			if (SpecificSelfSerializationMethod.TryCreate(type, out SerializationMethod? sm4))
			{
				serMethods.Add(sm4);
			}
			else if (GenericSelfSerializationMethod.TryCreate(type, out SerializationMethod? sm5))
			{
				serMethods.Add(sm5);
			}
			// Added last as the fallback. It is only present when reflection finds members to
			// write or the type is marked ReflectiveSerialization.
			if (ReflectionSerializationMethod.TryCreate(serializer, type, out SerializationMethod? sm6))
			{
				serMethods.Add(sm6);
			}

			SerializationMethods = serMethods.ToArray();
		}
	}

	/// <summary>
	/// Lists the fields and properties written by reflection for one type. Members are collected
	/// from the type, each base type and each interface.
	/// </summary>
	private class SerializationReflectionInfo
	{
		public readonly bool CanReflectiveWrite;
		public readonly FieldSerializationInfo[] ReflectiveSerialFields;
		public readonly PropertySerializationInfo[] ReflectiveSerialProperties;
		public SerializationReflectionInfo(Type type)
		{
			// Get all the types that make up "type"
			var allTypes = GetAllTypes(type);
			// Get the reflection options
			ReflectiveSerializationAttribute? rsa = type.GetCustomAttribute<ReflectiveSerializationAttribute>();
			// In explicit mode only members carrying a SerializeAttribute for this serializer are
			// written, and public members without one are ignored.
			bool isExplicit = rsa?.Explicit ?? false;

			// Find all fields
			List<FieldSerializationInfo> fields = new();
			// GetFields uses DeclaredOnly flags, so each field is reported once by the type that
			// declares it. Private fields of base classes are therefore found as well, because
			// every base type is queried separately.
			foreach (FieldInfo field in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
			{
				SerializeAttribute? attr = GetAttribute<SerializeAttribute>(field);
				// An attribute with Write false excludes the member even if it is public, and a
				// member with Write true is included even if it is private.
				if (attr is not null)
				{
					if (attr.Write)
					{
						fields.Add (new FieldSerializationInfo(type, field, attr));
					}
				}
				else if (!isExplicit && field.IsPublic)
				{
					// Unattributed public fields are included by default. Unattributed non-public
					// ones are skipped.
					fields.Add(new FieldSerializationInfo(type, field, null));
				}
			}
			ReflectiveSerialFields = fields.ToArray();

			// Find all properties
			List<PropertySerializationInfo> properties = new();
			foreach (PropertyInfo prop in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
			{
				if (prop.GetIndexParameters().Length == 0) // This means this is not an "indexer" property.
				{
					SerializeAttribute? attr = GetAttribute<SerializeAttribute>(prop);
					if (attr is not null)
					{
						if (attr.Write)
						{
							properties.Add(new PropertySerializationInfo(type, prop, attr));
						}
					}
					else if (!isExplicit && prop.CanRead && prop.CanWrite && prop.GetMethod!.IsPublic && prop.SetMethod!.IsPublic)
					{
						// An unattributed property qualifies only with both a public getter and a
						// public setter. Get-only and init-less public properties are not written
						// unless attributed.
						properties.Add(new PropertySerializationInfo(type, prop, null));
					}
				}
			}
			ReflectiveSerialProperties = properties.ToArray();

			// The attribute alone makes this true. A type marked [ReflectiveSerialization] with no
			// members writes an empty object instead of failing.
			CanReflectiveWrite = (rsa != null || ReflectiveSerialFields.Length != 0 || ReflectiveSerialProperties.Length != 0);
		}
	}

	/// <summary>
	/// Precomputed per-field data for writing, including a compiled getter delegate so each write
	/// avoids FieldInfo.GetValue.
	/// </summary>
	private class FieldSerializationInfo
	{
		public readonly MemberInfo Member;
		/// <summary>
		/// When true, the nested write receives the member passed to the enclosing call instead of
		/// this field's own FieldInfo.
		/// </summary>
		public readonly bool InheritMember;
		public readonly Type FieldType;
		public readonly Func<object, object> GetValue;
		public readonly WriteFlags WriteFlags;
		public readonly string Alias;
		/// <summary>
		/// Share of the enclosing progress sub-operation given to this field; defaults to 1 when
		/// there is no attribute.
		/// </summary>
		public readonly float Weight;
		/// <summary>
		/// Only one of these two is normally non-null. The cached instance is tested against both
		/// interfaces, and Write uses the specific one first.
		/// </summary>
		public readonly TIBaseSerializer? OverrideSpecificSerializer;
		public readonly IGenericSerializer? OverrideGenericSerializer;
		/// <summary>
		/// Alias falls back to the field name, so an unattributed field named Speed is written
		/// under the path Speed.
		/// </summary>
		public FieldSerializationInfo(Type ownerType, FieldInfo fi, SerializeAttribute? attr)
		{
			Member = fi;
			InheritMember = attr?.InheritMember ?? false;
			FieldType = fi.FieldType;
			GetValue = MakeGetValueFunc(ownerType, fi);
			WriteFlags = attr?.WriteFlags ?? WriteFlags.None;
			Alias = attr?.Alias ?? fi.Name;
			Weight = attr?.ProgressWeight ?? 1f;
			// SerializerCache.Get resolves the attribute's serializer type to an instance. With no
			// attribute or no override type, both overrides stay null and Write uses the normal
			// method list.
			object? ser = attr?.OverrideSerializer != null ? SerializerCache.Get(attr.OverrideSerializer) : null;
			OverrideSpecificSerializer = ser as TIBaseSerializer;
			OverrideGenericSerializer = ser as IGenericSerializer;
		}
	}

	/// <summary>
	/// Same role as FieldSerializationInfo, for non-indexer properties.
	/// </summary>
	private class PropertySerializationInfo
	{
		public readonly MemberInfo Member;
		public readonly bool InheritMember;
		public readonly Type PropertyType;
		/// <summary>
		/// Null when the property has no getter, and ReflectiveWrite then skips the property.
		/// </summary>
		public readonly Func<object, object>? GetValue;
		public readonly WriteFlags WriteFlags;
		public readonly string Alias;
		public readonly float Weight;
		public readonly TIBaseSerializer? OverrideSpecificSerializer;
		public readonly IGenericSerializer? OverrideGenericSerializer;
		public PropertySerializationInfo(Type ownerType, PropertyInfo pi, SerializeAttribute? attr)
		{
			Member = pi;
			InheritMember = attr?.InheritMember ?? false;
			PropertyType = pi.PropertyType;
			GetValue = MakeGetValueFunc(ownerType, pi);
			WriteFlags = attr?.WriteFlags ?? WriteFlags.None;
			Alias = attr?.Alias ?? pi.Name;
			Weight = attr?.ProgressWeight ?? 1f;
			object? ser = attr?.OverrideSerializer is not null ? SerializerCache.Get(attr.OverrideSerializer) : null;
			OverrideSpecificSerializer = ser as TIBaseSerializer;
			OverrideGenericSerializer = ser as IGenericSerializer;
		}
	}

	/// <summary>
	/// Per-type plan for reading: how to construct the object, how to fill its content, and the
	/// tracking and object-saver options.
	/// </summary>
	private class DeserializationInfo
	{
		/// <summary>
		/// Parameterless constructor of any visibility, used by Read when no deserialization method
		/// produced the object. It stays null if the type has none or its ReflectiveSerialization
		/// attribute turns InvokeDefaultConstructor off.
		/// </summary>
		public readonly ConstructorInfo? DefaultConstructor;
		public readonly bool TrackMultipleReferences;
		public readonly bool DisableNullSerialization;
		public readonly FieldInfo? ObjectSaverField;
		public readonly DeserializationMethod[] DeserializationMethods;
		public readonly ContentDeserializationMethod[] ContentDeserializationMethods;
		public DeserializationInfo(Type type, TSerializer serializer)
		{
			TrackMultipleReferences = GetAttribute<TrackMultipleReferencesAttribute>(type) != null;
			DisableNullSerialization = GetAttribute<DisableNullSerializationAttribute>(type) != null;
			ObjectSaverField = ObjectSaverAttribute.GetObjectSaverField(type);
			ReflectiveSerializationAttribute? rsa = type.GetCustomAttribute<ReflectiveSerializationAttribute>();
			// When no attribute is present the constructor is still looked up. Only an attribute
			// with InvokeDefaultConstructor false skips it, leaving Read to create an
			// uninitialized object.
			if (rsa is null || rsa.InvokeDefaultConstructor)
			{
				DefaultConstructor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
			}

			// Get all deserialization methods, in order.
			List<DeserializationMethod> deserMethods = new();

			// Same base-chain search as for writing. The first serializer level with a specific or
			// generic deserializer for the type supplies the only custom entry.
			TSerializer? current = serializer;
			do
			{
				if (SpecificDeserializerDeserializationMethod.TryCreate(current, type, out DeserializationMethod? dm))
				{
					deserMethods.Add(dm);
					break;
				}
				if (GenericDeserializerDeserializationMethod.TryCreate(current, type, out dm))
				{
					deserMethods.Add(dm);
					break;
				}

				// No custom object saver found, check if the base serializer has one
				current = current._base;
			}
			while (current is not null);

			if (DerivedTypeDeserializationMethod.TryCreate(type, out DeserializationMethod? dm2))
			{
				deserMethods.Add(dm2);
			}
			if (DeserializeAsDeserializationMethod.TryCreate(type, out DeserializationMethod? dm3))
			{
				deserMethods.Add(dm3);
			}
			// An instance constructor or static method marked with TConstructorAttribute wins over
			// one marked GenericConstructorAttribute. Only one of them is added.
			if (SpecificConstructorDeserializationMethod.TryCreate(serializer, type, out DeserializationMethod? dm4))
			{
				deserMethods.Add(dm4);
			}
			else if (GenericConstructorDeserializationMethod.TryCreate(type, out DeserializationMethod? dm5))
			{
				deserMethods.Add(dm5);
			}

			DeserializationMethods = deserMethods.ToArray();

			// Get all content deserialization methods, in order.
			List<ContentDeserializationMethod> contDeserMethods = new();

			// A second independent walk of the base chain for content deserializers, which fill an
			// existing object rather than create one.
			current = serializer;
			do
			{
				if (SpecificDeserializerContentDeserializationMethod.TryCreate(current, type, out ContentDeserializationMethod? cdm))
				{
					contDeserMethods.Add(cdm);
					break;
				}
				if (GenericDeserializerContentDeserializationMethod.TryCreate(current, type, out cdm))
				{
					contDeserMethods.Add(cdm);
					break;
				}

				// No custom object saver found, check if the base serializer has one
				current = current._base;
			}
			while (current is not null);

			// A type implementing both content-deserializable interfaces gets only the
			// format-specific one.
			if (SpecificSelfContentDeserializationMethod.TryCreate(type, out ContentDeserializationMethod? cdm2))
			{
				contDeserMethods.Add(cdm2);
			}
			else if (GenericSelfContentDeserializationMethod.TryCreate(type, out ContentDeserializationMethod? cdm3))
			{
				contDeserMethods.Add(cdm3);
			}
			// Reflection is the last content method. It fills fields and properties chosen by
			// DeserializationReflectionInfo.
			if (ReflectionContentDeserializationMethod.TryCreate(serializer, type, out ContentDeserializationMethod? cdm5))
			{
				contDeserMethods.Add(cdm5);
			}

			ContentDeserializationMethods = contDeserMethods.ToArray();
		}
	}

	/// <summary>
	/// Lists the fields and properties read by reflection for one type, with the same inclusion
	/// rules as writing but keyed on the attribute's Read switch.
	/// </summary>
	private class DeserializationReflectionInfo
	{
		public readonly bool CanReflectiveRead;
		public readonly FieldDeserializationInfo[] ReflectiveSerialFields;
		public readonly PropertyDeserializationInfo[] ReflectiveSerialProperties;
		public DeserializationReflectionInfo(Type type)
		{
			// Get all the types that make up "type"
			var allTypes = GetAllTypes(type);
			// Get the reflection options
			ReflectiveSerializationAttribute? rsa = type.GetCustomAttribute<ReflectiveSerializationAttribute>();
			bool isExplicit = rsa?.Explicit ?? false;

			// Find all fields
			List<FieldDeserializationInfo> fields = new();
			foreach (FieldInfo field in allTypes.SelectMany(t => t.GetFields(BINDING_FLAGS)))
			{
				SerializeAttribute? attr = GetAttribute<SerializeAttribute>(field);
				// GetAttribute already keeps only attributes that apply to this serializer, so
				// this second AppliesToSerializer test always passes when attr is not null.
				if (attr is not null && attr.AppliesToSerializer(typeof(TSerializer)))
				{
					if (attr.Read)
					{
						fields.Add(new FieldDeserializationInfo(type, field, attr));
					}
				}
				else if (!isExplicit && field.IsPublic)
				{
					fields.Add(new FieldDeserializationInfo(type, field, null));
				}
			}
			ReflectiveSerialFields = fields.ToArray();

			// Find all properties
			List<PropertyDeserializationInfo> properties = new();
			foreach (PropertyInfo prop in allTypes.SelectMany(t => t.GetProperties(BINDING_FLAGS)))
			{
				if (prop.GetIndexParameters().Length == 0) // This means this is not an "indexer" property.
				{
					SerializeAttribute? attr = GetAttribute<SerializeAttribute>(prop);
					if (attr is not null && attr.AppliesToSerializer(typeof(TSerializer)))
					{
						if (attr.Read)
						{
							properties.Add(new PropertyDeserializationInfo(type, prop, attr));
						}
					}
					else if (!isExplicit && prop.CanRead && prop.CanWrite && prop.GetMethod!.IsPublic && prop.SetMethod!.IsPublic)
					{
						properties.Add(new PropertyDeserializationInfo(type, prop, null));
					}
				}
			}
			ReflectiveSerialProperties = properties.ToArray();

			// As on the writing side, the ReflectiveSerialization attribute alone enables
			// reflective reading, which then fills nothing for a type with no matching members.
			CanReflectiveRead = (rsa != null || ReflectiveSerialFields.Length != 0 || ReflectiveSerialProperties.Length != 0);
		}
	}

	/// <summary>
	/// Per-field data for reading, with compiled getter and setter delegates and the alias list to
	/// look up in the source.
	/// </summary>
	private class FieldDeserializationInfo
	{
		public readonly MemberInfo Member;
		public readonly bool InheritMember;
		public readonly Type FieldType;
		/// <summary>
		/// Needed because a value-type field read for content only is a boxed copy, which must be
		/// stored back after filling.
		/// </summary>
		public readonly bool IsValueType;
		public readonly Func<object, object>? GetValue;
		public readonly Action<object, object> SetValue;
		public readonly ReadFlags ReadFlags;
		/// <summary>
		/// First entry is the main alias (or the field name), followed by any alternate aliases.
		/// SourceHasPaths and GetSourceAtPaths receive the whole list, and error messages use entry
		/// 0.
		/// </summary>
		public readonly List<string> Aliases;
		/// <summary>
		/// Defaults to true, so a missing source path for an unattributed field leaves the field
		/// unchanged instead of failing.
		/// </summary>
		public readonly bool Optional;
		public readonly bool ReadContentOnly;
		/// <summary>
		/// Assigned when the path is missing and the member is optional. A null DefaultValue means
		/// the field keeps whatever the constructor left.
		/// </summary>
		public readonly object? DefaultValue;
		public readonly float Weight;
		/// <summary>
		/// The deserializer overrides replace construction of the member's value. The
		/// content-deserializer overrides are used for ReadContentOnly members and when a Read call
		/// fills content.
		/// </summary>
		public readonly TIBaseDeserializer? OverrideSpecificDeserializer;
		public readonly IGenericDeserializer? OverrideGenericDeserializer;
		public readonly TIBaseContentDeserializer? OverrideSpecificContentDeserializer;
		public readonly IGenericContentDeserializer? OverrideGenericContentDeserializer;
		public FieldDeserializationInfo(Type ownerType, FieldInfo fi, SerializeAttribute? attr)
		{
			Member = fi;
			InheritMember = attr?.InheritMember ?? false;
			FieldType = fi.FieldType;
			IsValueType = FieldType.IsValueType;
			GetValue = MakeGetValueFunc(ownerType, fi);
			SetValue = MakeSetValueAction(ownerType, fi);
			ReadFlags = attr?.ReadFlags ?? ReadFlags.None;
			Aliases = GetAliasList(attr?.Alias, fi.Name, attr?.AlternateAliases);
			Optional = attr?.Optional ?? true;
			ReadContentOnly = attr?.ReadContentOnly ?? false;
			DefaultValue = attr?.DefaultValue;
			Weight = attr?.ProgressWeight ?? 1f;
			object? ser = attr?.OverrideDeserializer is not null ? SerializerCache.Get(attr.OverrideDeserializer) : null;
			OverrideSpecificDeserializer = ser as TIBaseDeserializer;
			OverrideGenericDeserializer = ser as IGenericDeserializer;
			object? conser = attr?.OverrideContentDeserializer is not null ? SerializerCache.Get(attr.OverrideContentDeserializer) : null;
			OverrideSpecificContentDeserializer = conser as TIBaseContentDeserializer;
			OverrideGenericContentDeserializer = conser as IGenericContentDeserializer;
		}
	}

	/// <summary>
	/// Same role as FieldDeserializationInfo for non-indexer properties. Getter and setter may be
	/// null when the accessor is missing.
	/// </summary>
	private class PropertyDeserializationInfo
	{
		public readonly MemberInfo Member;
		public readonly bool InheritMember;
		public readonly Type PropertyType;
		public readonly bool IsValueType;
		public readonly Func<object, object>? GetValue;
		/// <summary>
		/// Null for a property without a setter. ReflectiveRead then only reads such a property in
		/// content-only mode, and otherwise skips it.
		/// </summary>
		public readonly Action<object, object>? SetValue;
		public readonly ReadFlags ReadFlags;
		public readonly List<string> Aliases;
		public readonly bool Optional;
		public readonly bool ReadContentOnly;
		public readonly object? DefaultValue;
		public readonly float Weight;
		public readonly TIBaseDeserializer? OverrideSpecificDeserializer;
		public readonly IGenericDeserializer? OverrideGenericDeserializer;
		public readonly TIBaseContentDeserializer? OverrideSpecificContentDeserializer;
		public readonly IGenericContentDeserializer? OverrideGenericContentDeserializer;
		public PropertyDeserializationInfo(Type ownerType, PropertyInfo pi, SerializeAttribute? attr)
		{
			Member = pi;
			InheritMember = attr?.InheritMember ?? false;
			PropertyType = pi.PropertyType;
			IsValueType = PropertyType.IsValueType;
			GetValue = MakeGetValueFunc(ownerType, pi);
			SetValue = MakeSetValueAction(ownerType, pi);
			ReadFlags = attr?.ReadFlags ?? ReadFlags.None;
			Aliases = GetAliasList(attr?.Alias, pi.Name, attr?.AlternateAliases);
			Optional = attr?.Optional ?? true;
			ReadContentOnly = attr?.ReadContentOnly ?? false;
			DefaultValue = attr?.DefaultValue;
			Weight = attr?.ProgressWeight ?? 1f;
			object? ser = attr?.OverrideDeserializer != null ? SerializerCache.Get(attr.OverrideDeserializer) : null;
			OverrideSpecificDeserializer = ser as TIBaseDeserializer;
			OverrideGenericDeserializer = ser as IGenericDeserializer;
			object? conser = attr?.OverrideContentDeserializer is not null ? SerializerCache.Get(attr.OverrideContentDeserializer) : null;
			OverrideSpecificContentDeserializer = conser as TIBaseContentDeserializer;
			OverrideGenericContentDeserializer = conser as IGenericContentDeserializer;
		}
	}

	// Format of Serializer._serializationMethods
	private abstract class SerializationMethod
	{
		/// <summary>
		/// Returns false to pass the object on to the next method in the list, for instance when a
		/// flag disables this kind of method. Returns true once it has written obj to dest.
		/// </summary>
		public abstract bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member);
	}

	/// <summary>
	/// Wraps a registered format-specific serializer chosen for the type when the SerializationInfo
	/// was built.
	/// </summary>
	private class SpecificSerializerSerializationMethod : SerializationMethod
	{
		private readonly TIBaseSerializer _serializer;
		private SpecificSerializerSerializationMethod(TIBaseSerializer serializer)
		{
			_serializer = serializer;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			if (s.GetSpecificSerializer(type) is TIBaseSerializer serializer)
			{
				sm = new SpecificSerializerSerializationMethod(serializer);
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// SkipCustomSerializer lets a custom serializer write the same type again through the
			// remaining methods without selecting itself.
			if ((flags & WriteFlags.SkipCustomSerializer) != 0)
			{
				return false;
			}
			// The serializer receives the concrete serializer instance so it can write nested
			// values through the same engine.
			_serializer.Write(s, dest, obj, type, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Wraps a registered format-neutral serializer, which sees the destination only through a
	/// GenericSerialWriter.
	/// </summary>
	private class GenericSerializerSerializationMethod : SerializationMethod
	{
		private readonly IGenericSerializer _serializer;
		private GenericSerializerSerializationMethod(IGenericSerializer serializer)
		{
			_serializer = serializer;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			if (s.GetGenericSerializer(type) is IGenericSerializer serializer)
			{
				sm = new GenericSerializerSerializationMethod(serializer);
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			if ((flags & WriteFlags.SkipCustomSerializer) != 0)
			{
				return false;
			}
			// A new writer wrapper is created for each call and bound to dest.
			_serializer.Write(s.CreateGenericSerialWriter(dest), obj, type, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Uses the object's own format-specific WriteTo method.
	/// </summary>
	private class SpecificSelfSerializationMethod : SerializationMethod
	{
		/// <summary>
		/// The method holds no state, so one shared instance serves every type that qualifies.
		/// </summary>
		private static readonly SpecificSelfSerializationMethod s_instance = new();
		private SpecificSelfSerializationMethod()
		{
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			// Assignability is checked against the declared type, so the method is chosen only
			// when the declared type itself implements the interface.
			if (typeof(TIBaseSerializable).IsAssignableFrom(type))
			{
				sm = s_instance;
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// SkipSelfSerializer lets an object's WriteTo call back into the serializer for its
			// own type without recursing into itself.
			if ((flags & WriteFlags.SkipSelfSerializer) != 0)
			{
				return false;
			}
			((TIBaseSerializable)obj!).WriteTo(s, dest, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Uses the object's own format-neutral WriteTo method through a generic writer.
	/// </summary>
	private class GenericSelfSerializationMethod : SerializationMethod
	{
		private static readonly GenericSelfSerializationMethod s_instance = new();
		private GenericSelfSerializationMethod()
		{
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			if (typeof(IGenericSerializable).IsAssignableFrom(type))
			{
				sm = s_instance;
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// A null object falls through to later methods instead of failing the cast.
			if ((flags & WriteFlags.SkipSelfSerializer) != 0 || obj is null)
			{
				return false;
			}
			((IGenericSerializable)obj).WriteTo(s.CreateGenericSerialWriter(dest), progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Redirects writing to the type named by DeserializeAsAttribute, so data is written in the
	/// shape that type reads back.
	/// </summary>
	private class DeserializeAsSerializationMethod : SerializationMethod
	{
		private readonly Type _deserializeAsType;
		private DeserializeAsSerializationMethod(Type deserializeAsType)
		{
			_deserializeAsType = deserializeAsType;
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			if (type.GetCustomAttribute<DeserializeAsAttribute>(false) is DeserializeAsAttribute daa)
			{
				sm = new DeserializeAsSerializationMethod(daa.Type);
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// Objects that are not instances of the redirect type, including null, are left to the
			// next method.
			if (_deserializeAsType.IsInstanceOfType(obj))
			{
				// Goes back through the public Write with the same flags, so the redirect type's
				// own method list is looked up and used.
				s.Write(dest, obj, _deserializeAsType, flags, progressTracker, member);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Writes a polymorphic value as a type-name entry plus a value entry, using names collected
	/// from the assemblies that can see the base type.
	/// </summary>
	private class DerivedTypeSerializationMethod : SerializationMethod
	{
		private readonly string _typeFieldName;
		private readonly string _valueFieldName;
		/// <summary>
		/// Reverse of the name map. Each concrete class maps to exactly one name because the map is
		/// built with oneNamePerClass.
		/// </summary>
		private readonly Dictionary<Type, string> _namesByType;
		private DerivedTypeSerializationMethod(Type type, SerialBaseTypeAttribute attr)
		{
			_typeFieldName = attr.TypeFieldName;
			_valueFieldName = attr.ValueFieldName;
			// With oneNamePerClass true, a class carrying several SerialDerivedType names
			// contributes only the first one returned by reflection, so writing always uses one
			// name while reading accepts them all.
			Dictionary<string, Type> namesToTypes = GetAllPolymorphicSubclasses(type, attr.Explicit, true);
			_namesByType = new(namesToTypes.Count);
			foreach ((string name, Type type2) in namesToTypes)
			{
				// Add cannot meet a repeated class here, since each class gave a single name.
				_namesByType.Add(type2, name);
			}
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			if (type.GetCustomAttribute<SerialBaseTypeAttribute>(false) is SerialBaseTypeAttribute sbta)
			{
				sm = new DerivedTypeSerializationMethod(type, sbta);
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// DisablePolymorphism is the flag this method sets on its own inner write. Checking it
			// stops the value entry from being wrapped again.
			if ((flags & WriteFlags.DisablePolymorphism) != 0 || obj is null)
			{
				return false;
			}
			Type objType = obj.GetType();
			// The runtime type must be an exact key. A subclass that was abstract, filtered out by
			// explicit mode or in an assembly not scanned is rejected even though it is
			// assignable.
			if (!_namesByType.TryGetValue(objType, out string? name))
			{
				throw new SerializeException($"Type of type '{objType}' is not a serializable subclass of '{type}'.");
			}
			// For example, a Circle stored in a Shape slot is written as the type field holding
			// Circle's name and the value field holding the Circle itself.
			GenericSerialWriter writer = s.CreateGenericSerialWriter(dest);
			writer.WriteToPath(_typeFieldName, name, WriteFlags.None, null, member);
			// The inner write skips object-saver assignment and reference tracking, so these steps
			// are not repeated for the same object on the inner write.
			writer.WriteToPath(_valueFieldName, obj, flags | WriteFlags.DisablePolymorphism | WriteFlags.DontSetObjectSaver | WriteFlags.DontTrackMultipleReferences, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Fallback that writes the members listed by SerializationReflectionInfo.
	/// </summary>
	private class ReflectionSerializationMethod : SerializationMethod
	{
		private readonly SerializationReflectionInfo _sri;
		private ReflectionSerializationMethod(SerializationReflectionInfo sri)
		{
			_sri = sri;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out SerializationMethod? sm)
		{
			// Uses this serializer's cached reflection info, which may be the instance shared from
			// the base serializer.
			SerializationReflectionInfo sri = s.GetSerializationReflectionInfo(type);
			if (sri.CanReflectiveWrite)
			{
				sm = new ReflectionSerializationMethod(sri);
				return true;
			}
			sm = null;
			return false;
		}
		public override bool TrySerialize(TSerializer s, TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// Null cannot be written member by member, so it is passed on, and Write then fails if
			// nothing else accepts it.
			if ((flags & WriteFlags.SkipReflectionSerializer) != 0 || obj is null)
			{
				return false;
			}
			s.ReflectiveWrite(dest, obj, _sri, progressTracker, member);
			return true;
		}
	}

	// Format of Serializer._deserializationMethods
	private abstract class DeserializationMethod
	{
		/// <summary>
		/// Returns false to let the next method try. When it returns true, obj is the finished
		/// result, possibly null, and Read skips both the default constructor and content
		/// deserialization.
		/// </summary>
		public abstract bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj);
	}

	/// <summary>
	/// Wraps a registered format-specific deserializer that builds the whole object from the
	/// source.
	/// </summary>
	private class SpecificDeserializerDeserializationMethod : DeserializationMethod
	{
		private readonly TIBaseDeserializer _deserializer;
		private SpecificDeserializerDeserializationMethod(TIBaseDeserializer deserializer)
		{
			_deserializer = deserializer;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out DeserializationMethod? dm)
		{
			if (s.GetSpecificDeserializer(type) is TIBaseDeserializer deserializer)
			{
				dm = new SpecificDeserializerDeserializationMethod(deserializer);
				return true;
			}
			dm = null;
			return false;
		}
		public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj)
		{
			if ((flags & ReadFlags.SkipCustomDeserializer) != 0)
			{
				obj = null;
				return false;
			}
			// The deserializer also receives the concrete serializer so it can read nested values
			// through this engine.
			obj = _deserializer.Read(s, source, type, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Wraps a registered format-neutral deserializer, given a GenericSerialReader over the source.
	/// </summary>
	private class GenericDeserializerDeserializationMethod : DeserializationMethod
	{
		private readonly IGenericDeserializer _deserializer;
		private GenericDeserializerDeserializationMethod(IGenericDeserializer deserializer)
		{
			_deserializer = deserializer;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out DeserializationMethod? dm)
		{
			if (s.GetGenericDeserializer(type) is IGenericDeserializer deserializer)
			{
				dm = new GenericDeserializerDeserializationMethod(deserializer);
				return true;
			}
			dm = null;
			return false;
		}
		public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj)
		{
			if ((flags & ReadFlags.SkipCustomDeserializer) != 0)
			{
				obj = null;
				return false;
			}
			// A new reader wrapper is created for each call.
			obj = _deserializer.Read(s.CreateGenericSerialReader(source), type, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Reads the type-name entry, maps it to a concrete subclass and reads the value entry as that
	/// subclass.
	/// </summary>
	private class DerivedTypeDeserializationMethod : DeserializationMethod
	{
		private readonly string _typeFieldName;
		private readonly string _valueFieldName;
		private readonly Dictionary<string, Type> _typesByName;
		private DerivedTypeDeserializationMethod(Type type, SerialBaseTypeAttribute attr)
		{
			_typeFieldName = attr.TypeFieldName;
			_valueFieldName = attr.ValueFieldName;
			// Built with oneNamePerClass false, so every SerialDerivedType name of a class is
			// accepted, as well as the class name for classes that have none.
			_typesByName = GetAllPolymorphicSubclasses(type, attr.Explicit, false);
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out DeserializationMethod? dm)
		{
			if (type.GetCustomAttribute<SerialBaseTypeAttribute>(false) is SerialBaseTypeAttribute sbta)
			{
				dm = new DerivedTypeDeserializationMethod(type, sbta);
				return true;
			}
			dm = null;
			return false;
		}
		public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj)
		{
			if ((flags & ReadFlags.DisablePolymorphism) != 0)
			{
				obj = null;
				return false;
			}
			// Reads the name through Read<string>, so the name entry goes through the serializer's
			// normal string handling.
			TSource typeSource = s.GetSourceAtPath(source, _typeFieldName);
			string typeName = s.Read<string>(typeSource);
			// An unknown name is an error rather than a fallback. The message includes the source
			// path of the type entry to locate the bad data.
			if (!_typesByName.TryGetValue(typeName, out Type? objType))
			{
				throw new DeserializeException($"Type name '{typeName}' at path '{s.GetSourceName(typeSource)}' is not a deserializable subclass of '{type}'.");
			}
			// Disabling polymorphism stops the value entry, whose concrete type may itself carry
			// SerialBaseType, from being treated as another wrapper. Tracking and object-saver
			// steps are left to the outer read.
			obj = s.Read(s.GetSourceAtPath(source, _valueFieldName), objType, flags | ReadFlags.DisablePolymorphism | ReadFlags.DontSetObjectSaver | ReadFlags.DontTrackMultipleReferences, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Reads the object as the type named by DeserializeAsAttribute and returns it as the requested
	/// type's result.
	/// </summary>
	private class DeserializeAsDeserializationMethod : DeserializationMethod
	{
		private readonly Type _deserializeAsType;
		private DeserializeAsDeserializationMethod(Type deserializeAsType)
		{
			_deserializeAsType = deserializeAsType;
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out DeserializationMethod? dm)
		{
			if (type.GetCustomAttribute<DeserializeAsAttribute>(false) is DeserializeAsAttribute daa)
			{
				dm = new DeserializeAsDeserializationMethod(daa.Type);
				return true;
			}
			dm = null;
			return false;
		}
		public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj)
		{
			// Always reports success, so methods after it in the list are never tried for this
			// type.
			obj = s.Read(source, _deserializeAsType, flags, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Creates the object by calling a constructor or static factory marked with
	/// TConstructorAttribute, passing arguments supplied by TryGetConstructorArgument.
	/// </summary>
	private class SpecificConstructorDeserializationMethod : DeserializationMethod
	{
		private readonly MethodBase _method;
		private readonly ParameterInfo[] _params;
		private SpecificConstructorDeserializationMethod(TSerializer s, MethodBase method)
		{
			_method = method;
			_params = _method.GetParameters();
			// Parameter types are checked once, when the method is built, so a bad signature fails
			// as soon as the type's deserialization info is created, not at each read.
			foreach (ParameterInfo param in _params)
			{
				Type paramType = param.ParameterType;
				if (!s.AllowsConstructorParameterType(paramType))
				{
					throw new DeserializeException($"Unrecognized parameter type '{paramType}' in deserialization constructor/method '{_method.Name}' of type '{_method.DeclaringType}'.");
				}
			}
		}
		/// <summary>
		/// The first matching instance constructor is taken. Static factories are considered only
		/// when no constructor is marked.
		/// </summary>
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out DeserializationMethod? dm)
		{
			// Instance constructor
			if (type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(TConstructorAttribute))) is ConstructorInfo ci)
			{
				// Constructors always produce the declaring type, so only static methods need the
				// return-type check below.
				dm = new SpecificConstructorDeserializationMethod(s, ci);
				return true;
			}
			// Static constructor method
			if (type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(TConstructorAttribute))) is MethodInfo mi)
			{
				// A factory declared on the type but returning a base type or object fails here,
				// at info-building time.
				if (!type.IsAssignableFrom(mi.ReturnType))
				{
					throw new DeserializeException($"Static constructor method '{mi.Name}' returns a '{mi.ReturnType}' which is not assignable to expected type '{type}'.");
				}
				dm = new SpecificConstructorDeserializationMethod(s, mi);
				return true;
			}
			dm = null;
			return false;
		}
		/// <summary>
		/// Fills one argument per parameter. The constructor checks done at creation mean every
		/// parameter type here should be one TryGetConstructorArgument can supply.
		/// </summary>
		public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj)
		{
			if ((flags & ReadFlags.SkipConstructorDeserializer) != 0)
			{
				obj = null;
				return false;
			}
			// The argument array has exactly one slot per parameter, because Invoke requires the
			// count to match.
			using (TempArray<object?>.AllocExact(_params.Length, out object?[] args))
			{
				for (int i = 0; i < _params.Length; ++i)
				{
					ParameterInfo param = _params[i];
					// Failing here means AllowsConstructorParameterType and
					// TryGetConstructorArgument disagree about a parameter type.
					if (!s.TryGetConstructorArgument(param.ParameterType, source, progressTracker, member, out args[i]))
					{
						throw new Exception("Internal error.");
					}
				}
				if (_method is ConstructorInfo ci)
				{
					try
					{
						// ConstructorInfo.Invoke wraps anything the constructor throws in
						// TargetInvocationException, so the filter looks at the inner exception.
						obj = ci.Invoke(args);
						return true;
					}
					catch (TargetInvocationException e) when (e.InnerException is DeserializeAsNullException)
					{
						// A constructor can make the read return null by throwing
						// DeserializeAsNullException. This is caught only for constructors, not
						// for static factories.
						obj = null;
						return true;
					}
				}
				else
				{
					// A static factory is invoked with a null target. Its return value may be null
					// and is returned as the result.
					obj = _method.Invoke(null, args);
					return true;
				}
			}
		}
	}

	/// <summary>
	/// Like SpecificConstructorDeserializationMethod, but for GenericConstructorAttribute, whose
	/// parameters can only be a GenericSerialReader, ProgressTracker or MemberInfo.
	/// </summary>
	private class GenericConstructorDeserializationMethod : DeserializationMethod
	{
		private readonly MethodBase _method;
		private readonly ParameterInfo[] _params;
		private GenericConstructorDeserializationMethod(MethodBase method)
		{
			_method = method;
			_params = _method.GetParameters();
			foreach (ParameterInfo param in _params)
			{
				Type paramType = param.ParameterType;
				// These three parameter types are fixed here rather than delegated to a virtual
				// method, unlike the format-specific variant.
				if (paramType != typeof(GenericSerialReader) &&
					paramType != typeof(ProgressTracker) &&
					paramType != typeof(MemberInfo))
				{
					throw new DeserializeException($"Unrecognized parameter type '{paramType}' in deserialization constructor '{_method.Name}' of type '{_method.DeclaringType}'.");
				}
			}
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out DeserializationMethod? dm)
		{
			// Instance constructor
			if (type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(ci2 => Attribute.IsDefined(ci2, typeof(GenericConstructorAttribute))) is ConstructorInfo ci)
			{
				dm = new GenericConstructorDeserializationMethod(ci);
				return true;
			}
			// Static constructor method
			if (type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).FirstOrDefault(mi2 => Attribute.IsDefined(mi2, typeof(GenericConstructorAttribute))) is MethodInfo mi)
			{
				if (!type.IsAssignableFrom(mi.ReturnType))
				{
					throw new DeserializeException($"Static constructor method '{mi.Name}' returns a '{mi.ReturnType}' which is not assignable to expected type '{type}'.");
				}
				dm = new GenericConstructorDeserializationMethod(mi);
				return true;
			}
			dm = null;
			return false;
		}
		public override bool TryDeserialize(TSerializer s, TSource source, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member, out object? obj)
		{
			if ((flags & ReadFlags.SkipConstructorDeserializer) != 0)
			{
				obj = null;
				return false;
			}
			using (TempArray<object?>.AllocExact(_params.Length, out object?[] args))
			{
				for (int i = 0; i < _params.Length; ++i)
				{
					ParameterInfo param = _params[i];
					// Each parameter is matched to its value by exact type, so a parameter of a
					// base or derived type of these would have been rejected at creation.
					if (param.ParameterType == typeof(GenericSerialReader))
					{
						args[i] = s.CreateGenericSerialReader(source);
					}
					else if (param.ParameterType == typeof(ProgressTracker))
					{
						args[i] = progressTracker;
					}
					else if (param.ParameterType == typeof(MemberInfo))
					{
						args[i] = member;
					}
					else
					{
						// Unreachable when the constructor's type check passed, because every
						// remaining type was rejected there.
						throw new Exception("Internal error.");
					}
				}
				if (_method is ConstructorInfo ci)
				{
					try
					{
						obj = ci.Invoke(args);
						return true;
					}
					catch (TargetInvocationException e) when (e.InnerException is DeserializeAsNullException)
					{
						obj = null;
						return true;
					}
				}
				else
				{
					obj = _method.Invoke(null, args);
					return true;
				}
			}
		}
	}

	// Format of Serializer._contentDeserializationMethods
	private abstract class ContentDeserializationMethod
	{
		/// <summary>
		/// Fills an existing object from the source. Returns false to pass the object on to the
		/// next content method.
		/// </summary>
		public abstract bool TryDeserializeContent(TSerializer s, TSource source, object? obj, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member);
	}

	/// <summary>
	/// Wraps a registered format-specific content deserializer.
	/// </summary>
	private class SpecificDeserializerContentDeserializationMethod : ContentDeserializationMethod
	{
		private readonly TIBaseContentDeserializer _deserializer;
		private SpecificDeserializerContentDeserializationMethod(TIBaseContentDeserializer deserializer)
		{
			_deserializer = deserializer;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out ContentDeserializationMethod? cdm)
		{
			if (s.GetSpecificContentDeserializer(type) is TIBaseContentDeserializer deserializer)
			{
				cdm = new SpecificDeserializerContentDeserializationMethod(deserializer);
				return true;
			}
			cdm = null;
			return false;
		}
		public override bool TryDeserializeContent(TSerializer s, TSource source, object? obj, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			if ((flags & ReadFlags.SkipCustomContentDeserializer) != 0)
			{
				return false;
			}
			// obj may be a freshly constructed or uninitialized instance when called from Read, or
			// the caller's target when called from ReadContent.
			_deserializer.ReadContent(s, source, obj, type, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Wraps a registered format-neutral content deserializer, given a GenericSerialReader.
	/// </summary>
	private class GenericDeserializerContentDeserializationMethod : ContentDeserializationMethod
	{
		private readonly IGenericContentDeserializer _deserializer;
		private GenericDeserializerContentDeserializationMethod(IGenericContentDeserializer deserializer)
		{
			_deserializer = deserializer;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out ContentDeserializationMethod? cdm)
		{
			if (s.GetGenericContentDeserializer(type) is IGenericContentDeserializer deserializer)
			{
				cdm = new GenericDeserializerContentDeserializationMethod(deserializer);
				return true;
			}
			cdm = null;
			return false;
		}
		public override bool TryDeserializeContent(TSerializer s, TSource source, object? obj, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			if ((flags & ReadFlags.SkipCustomContentDeserializer) != 0)
			{
				return false;
			}
			_deserializer.ReadContent(s.CreateGenericSerialReader(source), obj, type, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Uses the object's own format-specific ReadContentFrom method. This method holds no state and
	/// is shared.
	/// </summary>
	private class SpecificSelfContentDeserializationMethod : ContentDeserializationMethod
	{
		private static readonly SpecificSelfContentDeserializationMethod s_instance = new();
		private SpecificSelfContentDeserializationMethod()
		{
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out ContentDeserializationMethod? cdm)
		{
			if (typeof(TIBaseContentDeserializable).IsAssignableFrom(type))
			{
				cdm = s_instance;
				return true;
			}
			cdm = null;
			return false;
		}
		public override bool TryDeserializeContent(TSerializer s, TSource source, object? obj, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			// SkipSelfContentDeserializer lets an object's ReadContentFrom call back into the
			// engine for its own type without recursing into itself.
			if ((flags & ReadFlags.SkipSelfContentDeserializer) != 0)
			{
				return false;
			}
			((TIBaseContentDeserializable)obj!).ReadContentFrom(s, source, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Uses the object's own format-neutral ReadContentFrom method through a generic reader.
	/// </summary>
	private class GenericSelfContentDeserializationMethod : ContentDeserializationMethod
	{
		private static readonly GenericSelfContentDeserializationMethod s_instance = new();
		private GenericSelfContentDeserializationMethod()
		{
		}
		public static bool TryCreate(Type type, [NotNullWhen(true)] out ContentDeserializationMethod? cdm)
		{
			if (typeof(IGenericContentDeserializable).IsAssignableFrom(type))
			{
				cdm = s_instance;
				return true;
			}
			cdm = null;
			return false;
		}
		public override bool TryDeserializeContent(TSerializer s, TSource source, object? obj, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			if ((flags & ReadFlags.SkipSelfContentDeserializer) != 0)
			{
				return false;
			}
			((IGenericContentDeserializable)obj!).ReadContentFrom(s.CreateGenericSerialReader(source), progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// Fallback content method that fills members listed by DeserializationReflectionInfo.
	/// </summary>
	private class ReflectionContentDeserializationMethod : ContentDeserializationMethod
	{
		private readonly DeserializationReflectionInfo _dri;
		private ReflectionContentDeserializationMethod(DeserializationReflectionInfo dri)
		{
			_dri = dri;
		}
		public static bool TryCreate(TSerializer s, Type type, [NotNullWhen(true)] out ContentDeserializationMethod? cdm)
		{
			DeserializationReflectionInfo dri = s.GetDeserializationReflectionInfo(type);
			if (dri.CanReflectiveRead)
			{
				cdm = new ReflectionContentDeserializationMethod(dri);
				return true;
			}
			cdm = null;
			return false;
		}
		public override bool TryDeserializeContent(TSerializer s, TSource source, object? obj, Type type, ReadFlags flags, ProgressTracker? progressTracker, MemberInfo? member)
		{
			if ((flags & ReadFlags.SkipReflectionDeserializer) != 0)
			{
				return false;
			}
			// ForceNoOption treats every member as required, so a missing path throws even for
			// members marked optional.
			bool forceNoOption = (flags & ReadFlags.ForceNoOption) != 0;
			s.ReflectiveRead(source, obj!, _dri, forceNoOption, progressTracker, member);
			return true;
		}
	}

	/// <summary>
	/// GenericSerialWriter backed by this engine. It stores a symlink rather than the destination
	/// and resolves it for each call.
	/// </summary>
	private class GenericSerialWriterImpl : GenericSerialWriter
	{
		private readonly TSerializer _serializer;
		/// <summary>
		/// The destination is fetched from this symlink for every operation. What a symlink holds
		/// is left to the derived serializer.
		/// </summary>
		private readonly TDestSymlink _symlink;
		/// <summary>
		/// Computes the key from the destination the symlink currently resolves to.
		/// </summary>
		public override object? DestKey => _serializer.GetGenericDestKey(_serializer.GetDestFromSymlink(_symlink));
		public GenericSerialWriterImpl(TSerializer serializer, TDest dest)
		{
			_serializer = serializer;
			// The public constructor converts the destination to a symlink. The private one reuses
			// an existing symlink for writers created by GetWriterWithCustomSerializers.
			_symlink = serializer.GetSymlinkForDest(dest);
		}
		private GenericSerialWriterImpl(TSerializer serializer, TDestSymlink symlink)
		{
			_serializer = serializer;
			_symlink = symlink;
		}
		public override void Write(object? obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			var dest = _serializer.GetDestFromSymlink(_symlink);
			_serializer.Write(dest, obj, type, flags, progressTracker, member);
		}
		public override void WriteToPath(string path, object? obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			var dest = _serializer.GetDestFromSymlink(_symlink);
			// MakeDestAtPath takes the destination by ref, so the resolved local may change while
			// the child destination is created. The symlink itself is not replaced.
			TDest newDest = _serializer.MakeDestAtPath(ref dest, path);
			_serializer.Write(newDest, obj, type, flags, progressTracker, member);
		}
		public override void ReflectiveWrite(object? obj, Type type, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			var dest = _serializer.GetDestFromSymlink(_symlink);
			_serializer.ReflectiveWrite(dest, obj, type, progressTracker, member);
		}
		public override void ReflectiveWriteToPath(string path, object? obj, Type type, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			var dest = _serializer.GetDestFromSymlink(_symlink);
			TDest newDest = _serializer.MakeDestAtPath(ref dest, path);
			_serializer.ReflectiveWrite(newDest, obj, type, progressTracker, member);
		}
		public override GenericSerialWriter GetWriterAtPath(string relativePath)
		{
			var dest = _serializer.GetDestFromSymlink(_symlink);
			TDest newDest = _serializer.MakeDestAtPath(ref dest, relativePath);
			return new GenericSerialWriterImpl(_serializer, newDest);
		}
		/// <summary>
		/// Returns a writer that targets the same destination through a child serializer holding
		/// the extra serializers.
		/// </summary>
		public override GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers)
		{
			if (customSerializers is null)
			{
				throw new ArgumentNullException(nameof(customSerializers));
			}
			// The child uses this serializer as its base. Its own custom list is searched first,
			// so the added serializers win, and the base's registered serializers still serve
			// every other type.
			var newSer = _serializer.CreateNewSerializer(_serializer);
			foreach (IGenericSerializer s in customSerializers)
			{
				// All added serializers get order 0, so their relative position is decided by the
				// insertion logic in RegisterCustomSerializer.
				newSer.RegisterCustomSerializer(s, 0);
			}
			// Reuse the same symlink
			return new GenericSerialWriterImpl(newSer, _symlink);
		}
	}

	/// <summary>
	/// GenericSerialReader backed by this engine. It stores the source directly and derives sources
	/// for sub-paths through GetSourceAtPath.
	/// </summary>
	private class GenericSerialReaderImpl : GenericSerialReader
	{
		private readonly TSerializer _serializer;
		private readonly TSource _source;
		public override object? SourceKey => _serializer.GetGenericSourceKey(_source);
		public GenericSerialReaderImpl(TSerializer serializer, TSource source)
		{
			_serializer = serializer;
			_source = source;
		}
		public override bool HasValueAt(string path)
		{
			return _serializer.SourceHasPath(_source, path);
		}
		public override object? Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			return _serializer.Read(_source, type, flags, progressTracker, member);
		}
		public override object? ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			TSource newSource = _serializer.GetSourceAtPath(_source, path);
			return _serializer.Read(newSource, type, flags, progressTracker, member);
		}
		public override void ReadContent(object? target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			_serializer.ReadContent(_source, target, type, flags, progressTracker, member);
		}
		public override void ReadContentFromPath(string path, object? target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			TSource newSource = _serializer.GetSourceAtPath(_source, path);
			_serializer.ReadContent(newSource, target, type, flags, progressTracker, member);
		}
		public override void ReflectiveRead(object? target, Type type, bool forceNoOption = false, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			_serializer.ReflectiveRead(_source, target, type, forceNoOption, progressTracker, member);
		}
		public override void ReflectiveReadFromPath(string path, object? target, Type type, bool forceNoOption = false, ProgressTracker? progressTracker = null, MemberInfo? member = null)
		{
			TSource newSource = _serializer.GetSourceAtPath(_source, path);
			_serializer.ReflectiveRead(newSource, target, type, forceNoOption, progressTracker, member);
		}
		public override GenericSerialReader GetReaderAtPath(string relativePath)
		{
			TSource newSource = _serializer.GetSourceAtPath(_source, relativePath);
			return new GenericSerialReaderImpl(_serializer, newSource);
		}
		/// <summary>
		/// Returns a reader over the same source backed by a child serializer, so the extra
		/// deserializers apply only to reads made through it.
		/// </summary>
		public override GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
		{
			if (customDeserializers is null)
			{
				throw new ArgumentNullException(nameof(customDeserializers));
			}
			var newSer = _serializer.CreateNewSerializer(_serializer);
			foreach (IGenericDeserializer d in customDeserializers)
			{
				newSer.RegisterCustomDeserializer(d, 0);
			}
			// Reuse the same source
			return new GenericSerialReaderImpl(newSer, _source);
		}
		public override GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers)
		{
			if (customContentDeserializers is null)
			{
				throw new ArgumentNullException(nameof(customContentDeserializers));
			}
			var newSer = _serializer.CreateNewSerializer(_serializer);
			foreach (IGenericContentDeserializer cd in customContentDeserializers)
			{
				newSer.RegisterCustomContentDeserializer(cd, 0);
			}
			// Reuse the same source
			return new GenericSerialReaderImpl(newSer, _source);
		}
	}
	/// <summary>
	/// DeclaredOnly restricts each GetFields and GetProperties call to the members a type declares
	/// itself. GetAllTypes supplies every base type and interface, so each member is collected once
	/// from its declaring type.
	/// </summary>
	private const BindingFlags BINDING_FLAGS = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
	/// <summary>
	/// The concrete serializer as TSerializer, passed to every strategy and custom serializer. The
	/// cast in the constructors fails if a class declares a TSerializer other than itself.
	/// </summary>
	private readonly TSerializer _self;
	/// <summary>
	/// Optional parent serializer. Its custom serializers are searched after this one's, and its
	/// reflection info is reused.
	/// </summary>
	private readonly TSerializer? _base;
	/// <summary>
	/// Each custom list is kept sorted by insertion through BinarySearch. The lookup methods search
	/// these lists when a type's info is built.
	/// </summary>
	private readonly List<Ordered<TIBaseSerializer, int>> _customSpecificSerializers = new();
	private readonly List<Ordered<IGenericSerializer, int>> _customGenericSerializers = new();
	private readonly List<Ordered<TIBaseDeserializer, int>> _customSpecificDeserializers = new();
	private readonly List<Ordered<IGenericDeserializer, int>> _customGenericDeserializers = new();
	private readonly List<Ordered<TIBaseContentDeserializer, int>> _customSpecificContentDeserializers = new();
	private readonly List<Ordered<IGenericContentDeserializer, int>> _customGenericContentDeserializers = new();
	// In a threaded environment, this needs to be locked
	private readonly Dictionary<Type, SerializationInfo> _serializationInfos = new();
	/// <summary>
	/// Reflection info does not depend on registered serializers, so registration does not clear
	/// these two dictionaries.
	/// </summary>
	private readonly Dictionary<Type, SerializationReflectionInfo> _serializationReflectionInfos = new();
	private readonly Dictionary<Type, DeserializationInfo> _deserializationInfos = new();
	private readonly Dictionary<Type, DeserializationReflectionInfo> _deserializationReflectionInfos = new();
	// Several of the cached classes need to know when we've had a custom serialization/deserialization method registered.
	protected event EventHandler<EventArgs>? _customSerializerRegistered;
	/// <summary>
	/// Raised after each deserializer or content-deserializer registration. Child serializers
	/// subscribe and clear their deserialization info, which embeds lookups that reach this
	/// serializer.
	/// </summary>
	protected event EventHandler<EventArgs>? _customDeserializerRegistered;
	protected abstract void LogSourceInfo(TSource source);
	protected abstract string GetSourceName(TSource source);
	protected abstract string GetDestName(TDest dest);
	protected abstract bool SourceHasPath(TSource source, string path);
	protected abstract bool SourceHasPaths(TSource source, List<string> paths);
	protected abstract TSource GetSourceAtPath(TSource source, string path);
	protected abstract TSource GetSourceAtPaths(TSource source, List<string> paths);
	/// <summary>
	/// Returns the destination for a child path. Passing dest by ref lets an implementation update
	/// the parent, and ReflectiveWrite calls it with an empty path to make the parent exist.
	/// </summary>
	protected abstract TDest MakeDestAtPath(ref TDest dest, string path);
	protected abstract bool SourceIsNull(TSource source);
	protected abstract bool TryPutNullToDest(ref TDest dest);
	/// <summary>
	/// keyIsLockable tells Read whether to hold a Monitor lock on the returned key while the object
	/// is being deserialized.
	/// </summary>
	protected abstract object GetSourceTrackingKey(TSource source, out bool keyIsLockable);
	protected abstract object GetDestTrackingKey(TDest dest);
	protected abstract void PutTrackingKeyToDest(ref TDest dest, object trackingKey);
	protected abstract object? GetGenericSourceKey(TSource source);
	protected abstract object? GetGenericDestKey(TDest dest);
	protected abstract TDestSymlink GetSymlinkForDest(TDest dest);
	protected abstract TDest GetDestFromSymlink(TDestSymlink symlink);
	/// <summary>
	/// Called before reading contents and before tracking, so a source that refers to other data is
	/// resolved first.
	/// </summary>
	protected abstract TSource DereferenceSource(TSource source);
	protected abstract IObjectSaver? CreateObjectSaverForSource(TSource source);
	protected abstract IObjectSaver? CreateObjectSaverForDest(TDest dest);
	/// <summary>
	/// Creates an independent root serializer. The overload taking a serializer creates a child
	/// whose _base is that serializer.
	/// </summary>
	protected abstract TSerializer CreateNewSerializer(bool registerDefaults);
	protected abstract TSerializer CreateNewSerializer(TSerializer baseSerializer);
	/// <summary>
	/// Root constructor. With registerDefaults true it registers every default serializer of the
	/// six kinds at the order given by DefaultSerializerAttribute.
	/// </summary>
	protected BaseSerializer(bool registerDefaults) // Constructor for base serializer.
	{
		_self = (TSerializer)(object)this;
		if (registerDefaults)
		{
			// Each registration clears the info caches, which are empty at this point anyway.
			foreach ((TIBaseSerializer serializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<TIBaseSerializer>())
			{
				RegisterCustomSerializer(serializer, order);
			}
			foreach ((IGenericSerializer serializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<IGenericSerializer>())
			{
				RegisterCustomSerializer(serializer, order);
			}
			foreach ((TIBaseDeserializer deserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<TIBaseDeserializer>())
			{
				RegisterCustomDeserializer(deserializer, order);
			}
			foreach ((IGenericDeserializer deserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<IGenericDeserializer>())
			{
				RegisterCustomDeserializer(deserializer, order);
			}
			foreach ((TIBaseContentDeserializer deserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<TIBaseContentDeserializer>())
			{
				RegisterCustomContentDeserializer(deserializer, order);
			}
			foreach ((IGenericContentDeserializer deserializer, int order) in DefaultSerializerAttribute.GetDefaultSerializers<IGenericContentDeserializer>())
			{
				RegisterCustomContentDeserializer(deserializer, order);
			}
		}
	}
	/// <summary>
	/// Child constructor. A null baseSerializer gives a serializer with no base and no inherited
	/// lookups.
	/// </summary>
	protected BaseSerializer(TSerializer baseSerializer) //Constructor for derived serializers.
	{
		_self = (TSerializer)(object)this;
		if (baseSerializer != null)
		{
			// Add a listener to inherit the base classes' cache clearing behaviour
			_base = baseSerializer;
			// Subscribes by event name, so the names must match the protected event fields above.
			// Only the info caches are cleared, because the reflection caches hold nothing that
			// depends on registered serializers.
			WeakEventHandler.Subscribe<TSerializer, EventArgs>(_base, "_customSerializerRegistered", (a, b) => _serializationInfos.Clear(), true);
			WeakEventHandler.Subscribe<TSerializer, EventArgs>(_base, "_customDeserializerRegistered", (a, b) => _deserializationInfos.Clear(), true);
		}
	}
	/// <summary>
	/// Uses the object's runtime type, which is why null is rejected here. To write null, use the
	/// overload that takes a type.
	/// </summary>
	public void Write(TDest dest, object? obj, WriteFlags flags = WriteFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (dest is null)
		{
			throw new ArgumentNullException(nameof(dest));
		}
		if (obj is null)
		{
			throw new ArgumentNullException(nameof(obj));
		}
		Write(dest, obj, obj.GetType(), flags, progressTracker, member, 1f, null, null, null);
	}
	/// <summary>
	/// obj may be null here. Whether a null marker is written then depends on TryPutNullToDest and
	/// the type's DisableNullSerialization.
	/// </summary>
	public void Write(TDest dest, object? obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (dest is null)
		{
			throw new ArgumentNullException(nameof(dest));
		}
		if (type is null)
		{
			throw new ArgumentNullException(nameof(type));
		}
		Write(dest, obj, type, flags, progressTracker, member, 1f, null, null, null);
	}
	/// <summary>
	/// Bypasses the method list and always writes members by reflection, using the runtime type's
	/// reflection info.
	/// </summary>
	public void ReflectiveWrite(TDest dest, object? obj, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (dest is null)
		{
			throw new ArgumentNullException(nameof(dest));
		}
		if (obj is null)
		{
			throw new ArgumentNullException(nameof(obj));
		}
		ReflectiveWrite(dest, obj, GetSerializationReflectionInfo(obj.GetType()), progressTracker, member);
	}
	/// <summary>
	/// The given type selects the member list, so an instance can be written as one of its base
	/// types.
	/// </summary>
	public void ReflectiveWrite(TDest dest, object obj, Type type, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (dest is null)
		{
			throw new ArgumentNullException(nameof(dest));
		}
		if (obj is null)
		{
			throw new ArgumentNullException(nameof(obj));
		}
		ReflectiveWrite(dest, obj, GetSerializationReflectionInfo(type), progressTracker, member);
	}
	/// <summary>
	/// Entry point for reading with weight 1 and no member-level overrides. Null source or type is
	/// rejected before any lookup.
	/// </summary>
	public object? Read(TSource source, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (source is null)
		{
			throw new ArgumentNullException(nameof(source));
		}
		if (type is null)
		{
			throw new ArgumentNullException(nameof(type));
		}
		return Read(source, type, flags, progressTracker, member, 1f, null, null, null, null, null);
	}
	/// <summary>
	/// Unboxing a null result into a non-nullable value type throws NullReferenceException. A
	/// nullable T receives null.
	/// </summary>
	public T Read<T>(TSource source, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		return (T)Read(source, typeof(T), flags, progressTracker, member)!;
	}
	/// <summary>
	/// Fills an existing object chosen by the caller instead of creating one, using the target's
	/// runtime type to pick the content method.
	/// </summary>
	public void ReadContent(TSource source, object? target, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (source is null)
		{
			throw new ArgumentNullException(nameof(source));
		}
		if (target is null)
		{
			throw new ArgumentNullException(nameof(target));
		}
		ReadContent(source, target, target.GetType(), flags, progressTracker, member, 1f, null, null, null);
	}
	public void ReadContent(TSource source, object? target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (source is null)
		{
			throw new ArgumentNullException(nameof(source));
		}
		if (target is null)
		{
			throw new ArgumentNullException(nameof(target));
		}
		ReadContent(source, target, type, flags, progressTracker, member, 1f, null, null, null);
	}
	/// <summary>
	/// Fills the target's members by reflection only, skipping custom and self content
	/// deserializers.
	/// </summary>
	public void ReflectiveRead(TSource source, object? target, bool forceNoOption = false, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (source is null)
		{
			throw new ArgumentNullException(nameof(source));
		}
		if (target is null)
		{
			throw new ArgumentNullException(nameof(target));
		}
		ReflectiveRead(source, target, GetDeserializationReflectionInfo(target.GetType()), forceNoOption, progressTracker, member);
	}
	public void ReflectiveRead(TSource source, object target, Type type, bool forceNoOption = false, ProgressTracker? progressTracker = null, MemberInfo? member = null)
	{
		if (source is null)
		{
			throw new ArgumentNullException(nameof(source));
		}
		if (target is null)
		{
			throw new ArgumentNullException(nameof(target));
		}
		ReflectiveRead(source, target, GetDeserializationReflectionInfo(type), forceNoOption, progressTracker, member);
	}
	/// <summary>
	/// Inserts at the index BinarySearch finds. A negative result is the bitwise complement of the
	/// insertion point that keeps the list sorted under Ordered's comparison, for example ~2
	/// becomes index 2.
	/// </summary>
	public void RegisterCustomSerializer(TIBaseSerializer s, int order = 0)
	{
		if (s is null)
		{
			throw new ArgumentNullException(nameof(s));
		}
		Ordered<TIBaseSerializer, int> os = new(s, order);
		// When an equal element is found, the new entry goes in at that element's index.
		int index = _customSpecificSerializers.BinarySearch(os);
		if (index < 0)
		{
			index = ~index;
		}
		_customSpecificSerializers.Insert(index, os);
		// Cached SerializationInfo objects embed the serializer chosen at build time, so they are
		// dropped to let later writes see the new serializer.
		_serializationInfos.Clear();
		// Notifies child serializers, whose cached infos may have picked a serializer from this
		// one.
		_customSerializerRegistered?.Invoke(this, EventArgs.Empty);
	}
	public void RegisterCustomSerializer(IGenericSerializer s, int order = 0)
	{
		if (s is null)
		{
			throw new ArgumentNullException(nameof(s));
		}
		Ordered<IGenericSerializer, int> os = new(s, order);
		int index = _customGenericSerializers.BinarySearch(os);
		if (index < 0)
		{
			index = ~index;
		}
		_customGenericSerializers.Insert(index, os);
		_serializationInfos.Clear();
		_customSerializerRegistered?.Invoke(this, EventArgs.Empty);
	}
	public void RegisterCustomDeserializer(TIBaseDeserializer d, int order = 0)
	{
		if (d is null)
		{
			throw new ArgumentNullException(nameof(d));
		}
		Ordered<TIBaseDeserializer, int> od = new(d, order);
		int index = _customSpecificDeserializers.BinarySearch(od);
		if (index < 0)
		{
			index = ~index;
		}
		_customSpecificDeserializers.Insert(index, od);
		_deserializationInfos.Clear();
		_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
	}
	public void RegisterCustomDeserializer(IGenericDeserializer d, int order = 0)
	{
		if (d is null)
		{
			throw new ArgumentNullException(nameof(d));
		}
		Ordered<IGenericDeserializer, int> od = new(d, order);
		int index = _customGenericDeserializers.BinarySearch(od);
		if (index < 0)
		{
			index = ~index;
		}
		_customGenericDeserializers.Insert(index, od);
		_deserializationInfos.Clear();
		_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// Same insertion and cache clearing as the other registration methods.
	/// </summary>
	public void RegisterCustomContentDeserializer(TIBaseContentDeserializer d, int order = 0)
	{
		Ordered<TIBaseContentDeserializer, int> od = new(d, order);
		int index = _customSpecificContentDeserializers.BinarySearch(od);
		if (index < 0)
		{
			index = ~index;
		}
		_customSpecificContentDeserializers.Insert(index, od);
		_deserializationInfos.Clear();
		_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
	}
	public void RegisterCustomContentDeserializer(IGenericContentDeserializer d, int order = 0)
	{
		Ordered<IGenericContentDeserializer, int> od = new(d, order);
		int index = _customGenericContentDeserializers.BinarySearch(od);
		if (index < 0)
		{
			index = ~index;
		}
		_customGenericContentDeserializers.Insert(index, od);
		_deserializationInfos.Clear();
		_customDeserializerRegistered?.Invoke(this, EventArgs.Empty);
	}
	//Retrieves a generic serial writer based off of the dest that was provided
	public GenericSerialWriter CreateGenericSerialWriter(TDest dest)
	{
		return new GenericSerialWriterImpl(_self, dest);
	}
	//Retrieves a generic serial reader based off of the source that was provided
	public GenericSerialReader CreateGenericSerialReader(TSource source)
	{
		return new GenericSerialReaderImpl(_self, source);
	}
	/// <summary>
	/// Core write. Overrides from a member's attribute replace the method list. Otherwise the first
	/// method that accepts the object writes it, and any failure is reported as a
	/// SerializeException naming the destination.
	/// </summary>
	private void Write(TDest dest, object? obj, Type type, WriteFlags flags, ProgressTracker? pt, MemberInfo? member, float weight, string? sliceName, TIBaseSerializer? overrideSpecificSerializer, IGenericSerializer? overrideGenericSerializer)
	{
		// Opens a progress slice for this value. EndSubOperation in finally closes it on every
		// path, including early returns.
		pt?.BeginSubOperation(1f, sliceName, weight);
		// Paired with SerialState.EndOperation in finally. The returned state holds the
		// reference-tracking maps used below.
		SerialState state = SerialState.BeginOperation(null);
		try
		{
			//Generate an object with some of the infromation that was provided
			SerializationInfo info = GetSerializationInfo(type);

			//Writes a null object directly unless null serialization has been disabled for the type
			if (!info.DisableNullSerialization && obj is null && TryPutNullToDest(ref dest))
			{
				// A null written as a null marker needs none of the tracking, object-saver or
				// method steps.
				return;
			}
			// When we are using refrence serialization, track what we are currently serializing since serialization is still underway when a new serialization is started.
			if (obj is not null && info.TrackMultipleReferences && (flags & WriteFlags.DontTrackMultipleReferences) == 0)
			{
				// An object already written in this operation is written as its tracking key. For
				// example, when A holds B and B points back to A, writing B's field finds A and
				// stores A's key instead of recursing forever.
				if (state.TryGetTrackedSource(obj, out object? destKey))
				{
					PutTrackingKeyToDest(ref dest, destKey!);
					return;
				}
				// Tracked before the methods run, so references reached while writing obj's own
				// members already find it.
				state.TrackSource(obj, GetDestTrackingKey(dest));
			}

			//Set the object saver if possible
			if ((flags & WriteFlags.DontSetObjectSaver) == 0 && info.ObjectSaverField is not null)
			{
				// Assigned before serialization, so the object's own WriteTo or custom serializer
				// can already use the saver.
				IObjectSaver? objectSaver = CreateObjectSaverForDest(dest);
				if (objectSaver is not null)
				{
					// FieldInfo.SetValue on a boxed struct changes that box, so a value-type obj
					// passed in as object receives the saver.
					info.ObjectSaverField.SetValue(obj, objectSaver);
				}
			}

			// Find a method of serialization and use it
			// -- specific serializer by type, replacement to a custom type attribute
			// -- generic serializer by type
			// -- interface by type
			bool flag = false;
			// Member-level overrides ignore the flags and the type's method list entirely.
			if (overrideSpecificSerializer is not null)
			{
				overrideSpecificSerializer.Write(_self, dest, obj, type, pt, member);
				flag = true;
			}
			else if (overrideGenericSerializer is not null)
			{
				overrideGenericSerializer.Write(CreateGenericSerialWriter(dest), obj, type, pt, member);
				flag = true;
			}
			else
			{
				// Each method may decline, based on flags or a null obj. For a plain class with
				// public fields and no attributes the list holds only the reflection method.
				foreach (SerializationMethod sm in info.SerializationMethods)
				{
					if (sm.TrySerialize(_self, dest, obj, type, flags, pt, member))
					{
						flag = true;
						break;
					}
				}
			}
			// Reached when the list is empty or every method declined, for example a null obj
			// whose only method is reflection.
			if (!flag)
			{
				throw new SerializeException($"No serialization method found for object of type {type.Name}.");
			}
		}
		catch (Exception e) when (e is not ThreadAbortException and not SerializeException)
		{
			// Other exceptions are wrapped once here. Because SerializeException passes through,
			// an outer Write does not wrap it again, and the innermost destination name is the one
			// reported.
			throw new SerializeException($"Serialization to destination \"{GetDestName(dest)}\" failed.", e);
		}
		finally
		{
			// Runs even after the early returns for null and tracked objects, so each
			// BeginOperation is matched.
			SerialState.EndOperation();
			pt?.EndSubOperation();
		}
	}
	/// <summary>
	/// Writes every listed field, then every readable listed property, each under its alias path.
	/// Together they fill one progress sub-operation whose size is the sum of their weights.
	/// </summary>
	private void ReflectiveWrite(TDest dest, object? obj, SerializationReflectionInfo sri, ProgressTracker? pt, MemberInfo? member)
	{
		if (obj is null)
		{
			throw new ArgumentNullException(nameof(obj), "Cannot write null objects reflectively.");
		}
		try
		{
			// For example, fields with weights 1 and 1 plus a property with weight 2.5 give a
			// sub-operation of 4.5, and each member's Write takes its own weight from it.
			pt?.BeginSubOperation(GetTotalWeights(sri.ReflectiveSerialFields) + GetTotalWeights(sri.ReflectiveSerialProperties), null, 1f);
			// Makes dest hold an object even when no member is written, so it does not read back as null.
			MakeDestAtPath(ref dest, string.Empty);
			foreach (FieldSerializationInfo field in sri.ReflectiveSerialFields)
			{
				object? val = field.GetValue(obj);
				// Goes through the full Write with the member's declared type, so member values
				// get their own method lists, tracking and overrides.
				Write(MakeDestAtPath(ref dest, field.Alias), val, field.FieldType, field.WriteFlags, pt, field.InheritMember ? member : field.Member, field.Weight, field.Alias, field.OverrideSpecificSerializer, field.OverrideGenericSerializer);
			}
			foreach (PropertySerializationInfo prop in sri.ReflectiveSerialProperties)
			{
				// Properties without a getter are skipped, because there is nothing to read from
				// them.
				if (prop.GetValue is not null)
				{
					object? val = prop.GetValue(obj);
					Write(MakeDestAtPath(ref dest, prop.Alias), val, prop.PropertyType, prop.WriteFlags, pt, prop.InheritMember ? member : prop.Member, prop.Weight, prop.Alias, prop.OverrideSpecificSerializer, prop.OverrideGenericSerializer);
				}
			}
		}
		catch (Exception e) when (e is not ThreadAbortException and not SerializeException)
		{
			throw new SerializeException($"Writing reflectively to destination \"{GetDestName(dest)}\" failed.", e);
		}
		finally
		{
			pt?.EndSubOperation();
		}
	}
	/// <summary>
	/// Core read, in two phases. A value is first obtained from an override or the method list, or
	/// by creating a bare instance. If no method returned a finished value, content deserialization
	/// fills the instance. Tracking, locking and object-saver assignment surround both phases.
	/// </summary>
	private object? Read(TSource source, Type type, ReadFlags flags, ProgressTracker? pt, MemberInfo? member, float weight, string? sliceName, TIBaseDeserializer? overrideSpecificDeserializer, IGenericDeserializer? overrideGenericDeserializer, TIBaseContentDeserializer? overrideSpecificContentDeserializer, IGenericContentDeserializer? overrideGenericContentDeserializer)
	{
		pt?.BeginSubOperation(1f, sliceName, weight);
		SerialState state = SerialState.BeginOperation(null);
		// Set only when tracking is on, and used both to find an earlier result and to register
		// the new one.
		object? trackingKey = null;
		// Records whether Monitor.Enter was called, so finally exits only a lock that was really
		// entered.
		bool lockObtained = false;
		try
		{
			//Set deserialization info
			DeserializationInfo info = GetDeserializationInfo(type);
			//Used in case the requested type is nullable, otherwise throws an error
			if (!info.DisableNullSerialization && SourceIsNull(source))
			{
				// A null source is valid for reference types and Nullable types. For example, a
				// null entry read as int throws, and read as int? returns null.
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
				{
					throw new DeserializeException($"Deserializing from null source '{GetSourceName(source)}' but the requested type '{type}' isn't nullable.");
				}
				return null;
			}
			// Null is checked on the raw source, and the dereferenced one is used for everything
			// after.
			source = DereferenceSource(source);
			// When tracking references, lock on the source's tracking key to prevent simultaneous deserializations
			// into the same object. The lock is held until we are done deserializing the content.
			// We do still have to make sure we haven't already deserialized this object before returning it!
			if (info.TrackMultipleReferences && (flags & ReadFlags.DontTrackMultipleReferences) == 0)
			{
				// The lock is entered before the tracked-object lookup, so a concurrent read of
				// the same key waits until the first read has registered and filled its object.
				trackingKey = GetSourceTrackingKey(source, out lockObtained);
				// Lock appropriately
				if (lockObtained)
				{
					Monitor.Enter(trackingKey);
				}
				// A hit returns the object already built in this operation, which is how a cyclic
				// reference resolves to a partly filled instance. The finally block still releases
				// the lock.
				if (state.TryGetTrackedObject(trackingKey, type, out object? obj2))
				{
					return obj2;
				}
			}

			// Find a method of deserialization and use it
			// -- specific serializer by type, replacement to a custom type attribute
			// -- generic serializer by type
			// -- interface by type
			// -- default constructor & reflection
			bool flag = false;
			object? obj = null;
			// Member-level deserializer overrides produce the final value and skip the method
			// list.
			if (overrideSpecificDeserializer is not null)
			{
				obj = overrideSpecificDeserializer.Read(_self, source, type, pt, member);
				flag = true;
			}
			else if (overrideGenericDeserializer is not null)
			{
				obj = overrideGenericDeserializer.Read(CreateGenericSerialReader(source), type, pt, member);
				flag = true;
			}
			else
			{
				foreach (DeserializationMethod dm in info.DeserializationMethods)
				{
					if (dm.TryDeserialize(_self, source, type, flags, pt, member, out obj))
					{
						flag = true;
						break;
					}
				}
			}
			// flag false means no method produced the value, so a bare instance is made here and
			// filled by the content phase.
			if (!flag)
			{
				if (info.DefaultConstructor is not null)
				{
					obj = info.DefaultConstructor.Invoke(Array.Empty<object?>());
				}
				else
				{
					// GetUninitializedObject creates the instance without running any constructor,
					// so every field starts at its default value.
					obj = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				}
			}
			// Registered before content is read, so references to this object found among its own
			// members resolve to this same instance.
			if (info.TrackMultipleReferences && obj is not null && trackingKey is not null)
			{
				state.TrackObject(trackingKey, obj);
			}

			// Find a method of content deserialization and use it. Advantages:
			// 1. Lets us load the references to this object earlier since we don't have to worry about finishing the object before loading the content.
			// 2. Not all objects come with their own constructor method.
			if (!flag)
			{
				// Content overrides apply only to an instance made here. An object returned by a
				// deserializer or constructor method is treated as complete.
				if (overrideSpecificContentDeserializer is not null)
				{
					overrideSpecificContentDeserializer.ReadContent(_self, source, obj, type, pt, member);
					flag = true;
				}
				else if (overrideGenericContentDeserializer is not null)
				{
					overrideGenericContentDeserializer.ReadContent(CreateGenericSerialReader(source), obj, type, pt, member);
					flag = true;
				}
				else
				{
					foreach (ContentDeserializationMethod cdm in info.ContentDeserializationMethods)
					{
						if (cdm.TryDeserializeContent(_self, source, obj, type, flags, pt, member))
						{
							flag = true;
							break;
						}
					}
				}
			}
			if (!flag)
			{
				throw new SerializeException($"No deserialization method found for object of type {type.Name}.");
			}
			//Set the objectsaver if possible
			if ((flags & ReadFlags.DontSetObjectSaver) == 0 && info.ObjectSaverField is not null)
			{
				// Set after the content is read, so values read during filling do not overwrite
				// the saver.
				IObjectSaver? objectSaver = CreateObjectSaverForSource(source);
				if (objectSaver is not null)
				{
					info.ObjectSaverField.SetValue(obj, objectSaver);
				}
			}

			return obj;
		}
		catch (Exception e) when (e is not ThreadAbortException and not DeserializeException)
		{
			// Only exceptions that are not DeserializeException are wrapped. The
			// SerializeException thrown above for a type with no method is therefore wrapped here
			// with the source name.
			throw new DeserializeException($"Deserialization from source \"{GetSourceName(source)}\" failed.", e);
		}
		finally
		{
			// Release the lock iff we obtained an object-deserialization lock.
			if (lockObtained)
			{
				// Released after the object has been built and filled, matching the Monitor.Enter
				// done before construction.
				Monitor.Exit(trackingKey!);
			}
			SerialState.EndOperation();
			pt?.EndSubOperation();
		}
	}
	/// <summary>
	/// Fills a target the caller already has, using the same content-method priority as Read's
	/// second phase but without null, tracking or construction steps.
	/// </summary>
	private void ReadContent(TSource source, object? target, Type type, ReadFlags flags, ProgressTracker? pt, MemberInfo? member, float weight, string? sliceName, TIBaseContentDeserializer? overrideSpecificContentDeserializer, IGenericContentDeserializer? overrideGenericContentDeserializer)
	{
		pt?.BeginSubOperation(1f, sliceName, weight);
		// The state returned by BeginOperation is unused here. The call is paired with
		// EndOperation in finally.
		SerialState.BeginOperation(null);
		try
		{
			//Set deserialization info
			DeserializationInfo info = GetDeserializationInfo(type);
			source = DereferenceSource(source);

			// Find a method of content deserialization and use it
			// -- specific content deserializer by type
			// -- generic content deserializer by type
			// -- interface by type
			// -- reflection
			bool flag = false;
			if (overrideSpecificContentDeserializer is not null)
			{
				overrideSpecificContentDeserializer.ReadContent(_self, source, target, type, pt, member);
				flag = true;
			}
			else if (overrideGenericContentDeserializer is not null)
			{
				overrideGenericContentDeserializer.ReadContent(CreateGenericSerialReader(source), target, type, pt, member);
				flag = true;
			}
			else
			{
				foreach (ContentDeserializationMethod cdm in info.ContentDeserializationMethods)
				{
					if (cdm.TryDeserializeContent(_self, source, target, type, flags, pt, member))
					{
						flag = true;
						break;
					}
				}
			}
			// The target must match at least one content method. Otherwise a SerializeException is
			// raised and, not being a DeserializeException, is wrapped by the catch below.
			if (!flag)
			{
				throw new SerializeException($"No content deserialization method found for object of type {type.Name}.");
			}
			//Set the objectsaver if possible
			if ((flags & ReadFlags.DontSetObjectSaver) == 0 && info.ObjectSaverField is not null)
			{
				IObjectSaver? objectSaver = CreateObjectSaverForSource(source);
				if (objectSaver is not null)
				{
					info.ObjectSaverField.SetValue(target, objectSaver);
				}
			}
		}
		catch (Exception e) when (e is not ThreadAbortException and not DeserializeException)
		{
			throw new DeserializeException($"Deserialization from source \"{GetSourceName(source)}\" failed.", e);
		}
		finally
		{
			SerialState.EndOperation();
			pt?.EndSubOperation();
		}
	}
	/// <summary>
	/// Visits every listed field, then every listed property. A member is filled in place, read and
	/// assigned, given its default, or reported as missing, depending on ReadContentOnly, Optional,
	/// forceNoOption and whether any alias path exists.
	/// </summary>
	private void ReflectiveRead(TSource source, object target, DeserializationReflectionInfo dri, bool forceNoOption, ProgressTracker? pt, MemberInfo? member)
	{
		if (target is null)
		{
			throw new ArgumentNullException(nameof(target), "Cannot fill null objects.");
		}
		// Opened before the try, so the finally closes it even when dereferencing fails.
		pt?.BeginSubOperation(GetTotalWeights(dri.ReflectiveSerialFields) + GetTotalWeights(dri.ReflectiveSerialProperties), null, 1f);
		try
		{
			source = DereferenceSource(source);
			foreach (FieldDeserializationInfo field in dri.ReflectiveSerialFields)
			{
				// Content-only members keep their existing instance, created by the owner's
				// constructor for example, and only have their content read into it.
				if (field.ReadContentOnly)
				{
					object? content = field.GetValue!(target);
					if (content is null)
					{
						throw new DeserializeException($"ReadContentOnly was set to true but the object's '{field.Aliases[0]}' field was null.");
					}
					// SourceHasPaths receives all aliases, so data written under an alternate
					// alias still matches.
					if (SourceHasPaths(source, field.Aliases))
					{
						ReadContent(GetSourceAtPaths(source, field.Aliases), content, field.FieldType, field.ReadFlags, pt, field.InheritMember ? member : field.Member, field.Weight, field.Aliases[0], field.OverrideSpecificContentDeserializer, field.OverrideGenericContentDeserializer);
						// The getter boxed a copy of the struct, so the filled copy must be
						// written back or the changes would be lost.
						if (field.IsValueType)
						{
							field.SetValue(target, content);
						}
					}
					else if (!field.Optional || forceNoOption)
					{
						LogSourceInfo(source);
						throw new DeserializeException($"Unable to find source for non-optional field \"{field.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
					}
					// Else: leave the value at its default.
				}
				else if (SourceHasPaths(source, field.Aliases))
				{
					// Goes through the full Read with the member's override deserializers, so
					// nested values get their own null handling, tracking and construction.
					object? val = Read(GetSourceAtPaths(source, field.Aliases), field.FieldType, field.ReadFlags, pt, field.InheritMember ? member : field.Member, field.Weight, field.Aliases[0], field.OverrideSpecificDeserializer, field.OverrideGenericDeserializer, field.OverrideSpecificContentDeserializer, field.OverrideGenericContentDeserializer);
					field.SetValue(target, val!);
				}
				else if (field.Optional && !forceNoOption)
				{
					// A missing optional member with a null DefaultValue keeps its current value,
					// which for an uninitialized object is the type default.
					if (field.DefaultValue is not null)
					{
						field.SetValue(target, field.DefaultValue);
					}
				}
				else
				{
					LogSourceInfo(source);
					throw new DeserializeException($"Unable to find source for non-optional field \"{field.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
				}
			}
			foreach (PropertyDeserializationInfo prop in dri.ReflectiveSerialProperties)
			{
				// A content-only property without a getter falls through to the normal branch
				// below, which reads and assigns a new value if it has a setter.
				if (prop.ReadContentOnly && prop.GetValue is not null)
				{
					object? content = prop.GetValue(target);
					if (content is null)
					{
						throw new DeserializeException($"ReadContentOnly was set to true but the object's '{prop.Aliases[0]}' property was null.");
					}
					if (SourceHasPaths(source, prop.Aliases))
					{
						ReadContent(GetSourceAtPaths(source, prop.Aliases), content, prop.PropertyType, prop.ReadFlags, pt, prop.InheritMember ? member : prop.Member, prop.Weight, prop.Aliases[0], prop.OverrideSpecificContentDeserializer, prop.OverrideGenericContentDeserializer);
						// As with fields, a struct property needs the filled copy stored back
						// through the setter. Without a setter that is impossible, so it fails.
						if (prop.IsValueType)
						{
							if (prop.SetValue is not null)
							{
								prop.SetValue(target, content);
							}
							else
							{
								throw new DeserializeException($"ReadContentOnly was set to true on an object's '{prop.Aliases[0]}' value-type property with no setter.");
							}
						}
					}
					else if (!prop.Optional || forceNoOption)
					{
						LogSourceInfo(source);
						throw new DeserializeException($"Unable to find source for non-optional property \"{prop.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
					}
					// Else: leave the value at its default.
				}
				else if (prop.SetValue is not null)
				{
					// Properties with neither a usable content-only getter nor a setter are
					// skipped silently.
					if (SourceHasPaths(source, prop.Aliases))
					{
						object? val = Read(GetSourceAtPaths(source, prop.Aliases), prop.PropertyType, prop.ReadFlags, pt, prop.InheritMember ? member : prop.Member, prop.Weight, prop.Aliases[0], prop.OverrideSpecificDeserializer, prop.OverrideGenericDeserializer, prop.OverrideSpecificContentDeserializer, prop.OverrideGenericContentDeserializer);
						prop.SetValue(target, val!);
					}
					else if (prop.Optional && !forceNoOption)
					{
						if (prop.DefaultValue is not null)
						{
							prop.SetValue(target, prop.DefaultValue);
						}
					}
					else
					{
						LogSourceInfo(source);
						throw new DeserializeException($"Unable to find source for non-optional property \"{prop.Aliases[0]}\" in source \"{GetSourceName(source)}\".");
					}
				}
			}
		}
		catch (Exception e) when (e is not ThreadAbortException and not DeserializeException)
		{
			throw new DeserializeException($"Reflecting from source \"{GetSourceName(source)}\" failed.", e);
		}
		finally
		{
			pt?.EndSubOperation();
		}
	}
	/// <summary>
	/// Builds and caches SerializationInfo for each type under a lock on the dictionary.
	/// RegisterCustomSerializer and the base's event clear the cache, so infos are rebuilt after
	/// registrations.
	/// </summary>
	private SerializationInfo GetSerializationInfo(Type type)
	{
		lock (_serializationInfos)
		{
			if (!_serializationInfos.TryGetValue(type, out SerializationInfo? info))
			{
				_serializationInfos.Add(type, info = new SerializationInfo(type, _self));
			}
			return info;
		}
	}
	/// <summary>
	/// Caches reflection info. When a base exists, its instance is taken and stored here as well,
	/// so later lookups in this serializer do not go through the base again.
	/// </summary>
	private SerializationReflectionInfo GetSerializationReflectionInfo(Type type)
	{
		lock (_serializationReflectionInfos)
		{
			if (!_serializationReflectionInfos.TryGetValue(type, out SerializationReflectionInfo? info))
			{
				// Ask the nearest base serializer first, since the larger serialization context has priority
				// Example: if the base serializer can serialize, we always use the base serializer's SRI.
				if (_base is not null)
				{
					// The base applies its own caching recursively, so the whole chain shares the
					// root serializer's instance for each type.
					info = _base.GetSerializationReflectionInfo(type);
				}
				else
				{
					info = new SerializationReflectionInfo(type);
				}
				_serializationReflectionInfos.Add(type, info);
			}
			return info;
		}
	}
	private DeserializationInfo GetDeserializationInfo(Type type)
	{
		lock (_deserializationInfos)
		{
			if (!_deserializationInfos.TryGetValue(type, out DeserializationInfo? info))
			{
				_deserializationInfos.Add(type, info = new DeserializationInfo(type, _self));
			}
			return info;
		}
	}
	private DeserializationReflectionInfo GetDeserializationReflectionInfo(Type type)
	{
		lock (_deserializationReflectionInfos)
		{
			if (!_deserializationReflectionInfos.TryGetValue(type, out DeserializationReflectionInfo? info))
			{
				// Ask the nearest base serializer first, since the larger serialization context has priority
				// Example: if the base serializer can deserialize, we always use the base serializer's DRI.
				if (_base is not null)
				{
					info = _base.GetDeserializationReflectionInfo(type);
				}
				else
				{
					info = new DeserializationReflectionInfo(type);
				}
				_deserializationReflectionInfos.Add(type, info);
			}
			return info;
		}
	}
	//Builds a fast getter for a field
	private static Func<object, object> MakeGetValueFunc(Type instanceType, FieldInfo field)
	{
		// The dynamic method is associated with the owner type's module and skips visibility
		// checks, which lets the delegate read private fields.
		DynamicMethod dm = new("", typeof(object), new Type[] { typeof(object) }, instanceType.Module, true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		if (instanceType.IsValueType)
		{
			// A value-type owner arrives boxed. Unbox yields a pointer into the box, so the field
			// is read from the boxed instance.
			il.Emit(OpCodes.Unbox, instanceType);
		}
		il.Emit(OpCodes.Ldfld, field);
		if (field.FieldType.IsValueType)
		{
			// Value-type field values are boxed to fit the object return type. For example, an int
			// field of 5 comes back as a boxed 5.
			il.Emit(OpCodes.Box, field.FieldType);
		}
		il.Emit(OpCodes.Ret);
		return (Func<object, object>)dm.CreateDelegate(typeof(Func<object, object>));
	}
	private static Func<object, object>? MakeGetValueFunc(Type instanceType, PropertyInfo property)
	{
		if (!property.CanRead)
		{
			return null;
		}
		DynamicMethod dm = new("", typeof(object), new Type[] { typeof(object) }, instanceType.Module, true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		if (instanceType.IsValueType)
		{
			il.Emit(OpCodes.Unbox, instanceType);
			// A struct's getter is called directly on the unboxed pointer. Class getters use
			// callvirt so overrides in subclasses are used.
			il.Emit(OpCodes.Call, property.GetMethod!);
		}
		else
		{
			il.Emit(OpCodes.Callvirt, property.GetMethod!);
		}
		if (property.PropertyType.IsValueType)
		{
			il.Emit(OpCodes.Box, property.PropertyType);
		}
		il.Emit(OpCodes.Ret);
		return (Func<object, object>)dm.CreateDelegate(typeof(Func<object, object>));
	}
	private static Action<object, object> MakeSetValueAction(Type instanceType, FieldInfo field)
	{
		// The setter delegate takes the owner as object and the value as object.
		DynamicMethod dm = new("", typeof(void), new Type[] { typeof(object), typeof(object) }, instanceType.Module, true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		if (instanceType.IsValueType)
		{
			// Unbox gives a managed pointer into the boxed struct, so the stored value changes
			// that box, not a copy. This is why ReflectiveRead can fill a boxed struct target.
			il.Emit(OpCodes.Unbox, instanceType);
		}
		il.Emit(OpCodes.Ldarg_1);
		if (field.FieldType.IsValueType)
		{
			// Unbox_Any converts the boxed value to the field type before the store. A value of
			// the wrong type makes the cast fail when the delegate runs.
			il.Emit(OpCodes.Unbox_Any, field.FieldType);
		}
		il.Emit(OpCodes.Stfld, field);
		il.Emit(OpCodes.Ret);
		return (Action<object, object>)dm.CreateDelegate(typeof(Action<object, object>));
	}
	private static Action<object, object>? MakeSetValueAction(Type instanceType, PropertyInfo property)
	{
		if (!property.CanWrite)
		{
			return null;
		}
		DynamicMethod dm = new("", typeof(void), new Type[] { typeof(object), typeof(object) }, instanceType.Module, true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		if (instanceType.IsValueType)
		{
			il.Emit(OpCodes.Unbox, instanceType);
		}
		il.Emit(OpCodes.Ldarg_1);
		if (property.PropertyType.IsValueType)
		{
			il.Emit(OpCodes.Unbox_Any, property.PropertyType);
		}
		// The tail prefix asks the runtime to make the setter call a tail call. The call must be
		// followed immediately by ret, as it is here.
		il.Emit(OpCodes.Tailcall);
		il.Emit(OpCodes.Callvirt, property.SetMethod!);
		il.Emit(OpCodes.Ret);
		return (Action<object, object>)dm.CreateDelegate(typeof(Action<object, object>));
	}
	//Retrieves an attribute.
	private static TAttr? GetAttribute<TAttr>(MemberInfo mi) where TAttr : SerializerSpecificAttribute
	{
		// Returns the first attribute of the given kind that applies to this serializer type, or
		// null. An attribute aimed at another serializer is treated as absent.
		return mi.GetCustomAttributes<TAttr>().FirstOrDefault(attr => attr.AppliesToSerializer(typeof(TSerializer)));
	}
	private static List<string> GetAliasList(string? mainAlias, string memberName, string[]? alternateAliases)
	{
		// For example, no main alias, member name Speed and alternates spd and v give the list
		// Speed, spd, v with capacity 3. With no alternates, 1 plus null is null, so the capacity
		// is 0 and the list grows when Speed is added.
		List<string> aliases = new((1 + alternateAliases?.Length) ?? 0);
		aliases.Add(mainAlias ?? memberName);
		if (alternateAliases is not null)
		{
			aliases.AddRange(alternateAliases);
		}
		return aliases;
	}
	/// <summary>
	/// Returns a registered format-specific serializer whose CanWrite accepts the type, or null
	/// when none does. Only this serializer's own list is searched, and the base chain is walked by
	/// SerializationInfo.
	/// </summary>
	private TIBaseSerializer? GetSpecificSerializer(Type type)
	{
		// Look through our custom serializers
		if (!Ixmeno.Collections.Algorithms.TryFind(_customSpecificSerializers, (Ordered<TIBaseSerializer, int> s) => s.Value.CanWrite(type), out Ordered<TIBaseSerializer, int> os))
		{
			return null;
		}
		return os.Value;
	}
	private IGenericSerializer? GetGenericSerializer(Type type)
	{
		// Look through our custom serializers
		if (!Ixmeno.Collections.Algorithms.TryFind(_customGenericSerializers, (Ordered<IGenericSerializer, int> s) => s.Value.CanWrite(type), out Ordered<IGenericSerializer, int> os))
		{
			return null;
		}
		return os.Value;
	}
	private TIBaseDeserializer? GetSpecificDeserializer(Type type)
	{
		// Look through our custom deserializers
		if (!Ixmeno.Collections.Algorithms.TryFind(_customSpecificDeserializers, (Ordered<TIBaseDeserializer, int> d) => d.Value.CanRead(type), out Ordered<TIBaseDeserializer, int> od))
		{
			return null;
		}
		return od.Value;
	}
	private IGenericDeserializer? GetGenericDeserializer(Type type)
	{
		// Look through our custom deserializers
		if (!Ixmeno.Collections.Algorithms.TryFind(_customGenericDeserializers, (Ordered<IGenericDeserializer, int> d) => d.Value.CanRead(type), out Ordered<IGenericDeserializer, int> od))
		{
			return null;
		}
		return od.Value;
	}
	private TIBaseContentDeserializer? GetSpecificContentDeserializer(Type type)
	{
		// Look through our custom content deserializers
		if (!Ixmeno.Collections.Algorithms.TryFind(_customSpecificContentDeserializers, (Ordered<TIBaseContentDeserializer, int> d) => d.Value.CanReadContent(type), out Ordered<TIBaseContentDeserializer, int> od))
		{
			return null;
		}
		return od.Value;
	}
	private IGenericContentDeserializer? GetGenericContentDeserializer(Type type)
	{
		// Look through our custom content deserializers
		if (!Ixmeno.Collections.Algorithms.TryFind(_customGenericContentDeserializers, (Ordered<IGenericContentDeserializer, int> d) => d.Value.CanReadContent(type), out Ordered<IGenericContentDeserializer, int> od))
		{
			return null;
		}
		return od.Value;
	}
	//Calculate total weights
	private static float GetTotalWeights(IEnumerable<FieldSerializationInfo> infos)
	{
		// Unattributed members weigh 1 each, so the total usually equals the member count.
		return infos.Sum(fsi => fsi.Weight);
	}
	private static float GetTotalWeights(IEnumerable<PropertySerializationInfo> infos)
	{
		return infos.Sum(psi => psi.Weight);
	}
	private static float GetTotalWeights(IEnumerable<FieldDeserializationInfo> infos)
	{
		return infos.Sum(fdi => fdi.Weight);
	}
	private static float GetTotalWeights(IEnumerable<PropertyDeserializationInfo> infos)
	{
		return infos.Sum(pdi => pdi.Weight);
	}
	//Retrieves all of the types from the provided type
	private static List<Type> GetAllTypes(Type type)
	{
		List<Type> allTypes = new();
		FindAllTypes(type, allTypes);
		return allTypes;
	}
	//Collects the type, its base types and its interfaces.
	private static void FindAllTypes(Type type, List<Type> allTypes)
	{
		// A type reached twice, such as an interface implemented by both a class and its base, is
		// added only once.
		if (allTypes.Contains(type))
		{
			return;
		}
		// Order is the type, then its base chain, then interfaces. For B : A, IFoo with A : IFoo
		// this gives B, A, object, IFoo, so reflective members are written with B's own members
		// first.
		allTypes.Add(type);
		if (type.BaseType is not null)
		{
			FindAllTypes(type.BaseType, allTypes);
		}
		foreach (Type iType in type.GetInterfaces())
		{
			FindAllTypes(iType, allTypes);
		}
	}
	//Iterates through the loaded assemblies that can see the base type and collects its
	//concrete subclasses by their serial type names.
	private static Dictionary<string, Type> GetAllPolymorphicSubclasses(Type baseType, bool explicitOnly, bool oneNamePerClass)
	{
		try
		{
			// Only the base type's own assembly and assemblies that directly reference it by full
			// name are scanned, since only those can contain subclasses.
			Assembly baseAssembly = baseType.Assembly;
			string baseAssemblyName = baseAssembly.FullName!;
			Dictionary<string, Type> typesByName = new();
			foreach (Assembly testAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (testAssembly != baseAssembly)
				{
					// Indirect references do not count. A subclass in an assembly that references
					// the base only through another assembly is not found.
					if (testAssembly.GetReferencedAssemblies().All(a => a.FullName != baseAssemblyName))
					{
						continue;
					}
				}
				IEnumerable<Type> types;
				// The types of each assembly are loaded once and cached in a static map shared by
				// all serializer types, under a lock. The result reflects only assemblies loaded
				// at the time of the call.
				lock (s_assemblyTypes)
				{
					if (!s_assemblyTypes.TryGetValue(testAssembly, out types!))
					{
						s_assemblyTypes.Add(testAssembly, types = testAssembly.GetLoadableTypes());
					}
				}
				foreach (Type type in types)
				{
					// The base type itself is included when it is not abstract, under its own name
					// or SerialDerivedType names.
					if (!type.IsAbstract && baseType.IsAssignableFrom(type))
					{
						if (!explicitOnly || Attribute.IsDefined(type, typeof(SerialDerivedTypeAttribute), false))
						{
							List<SerialDerivedTypeAttribute?> attrs = new(type.GetCustomAttributes<SerialDerivedTypeAttribute>(false));
							// A null entry stands for the class name when the class has no
							// SerialDerivedType attribute.
							if (attrs.Count == 0)
							{
								attrs.Add(null);
							}
							foreach (var attr in attrs)
							{
								string typeName = attr?.TypeName ?? type.Name;
								// Two classes with the same resolved name, for example both named
								// Circle in different namespaces, throw instead of one silently
								// replacing the other.
								if (!typesByName.TryAdd(typeName, type))
								{
									throw new InvalidOperationException($"There are multiple sub-types of '{baseType}' that map to type name '{typeName}'.");
								}
								// Keeps only the first name of a class when building the writer's
								// map.
								if (oneNamePerClass)
								{
									break;
								}
							}
						}
					}
				}
			}
			return typesByName;
		}
		catch (FileLoadException fle)
		{
			// Logs the file name of the assembly that failed to load, then rethrows.
			Logger.Log("Filename: " + fle.FileName);
			throw;
		}
	}
	/// <summary>
	/// Declares which constructor parameter types the format-specific constructor method accepts.
	/// An override that adds a type must also make TryGetConstructorArgument supply it, or reads
	/// throw an internal error.
	/// </summary>
	protected virtual bool AllowsConstructorParameterType(Type argType)
	{
		return argType == typeof(TSerializer) ||
			argType == typeof(TSource) ||
			argType == typeof(ProgressTracker) ||
			argType == typeof(MemberInfo);
	}
	/// <summary>
	/// Supplies the value for each accepted parameter type by exact type match. A false result
	/// means the type is unknown to this serializer.
	/// </summary>
	protected virtual bool TryGetConstructorArgument(Type argType, TSource source, ProgressTracker? pt, MemberInfo? member, out object? arg)
	{
		if (argType == typeof(TSerializer))
		{
			arg = _self;
			return true;
		}
		if (argType == typeof(TSource))
		{
			arg = source;
			return true;
		}
		if (argType == typeof(ProgressTracker))
		{
			arg = pt;
			return true;
		}
		if (argType == typeof(MemberInfo))
		{
			arg = member;
			return true;
		}
		arg = default;
		return false;
	}
	/// <summary>
	/// Keyed by assembly and never cleared, so type lists stay cached after the first scan of each
	/// assembly.
	/// </summary>
	private static readonly Dictionary<Assembly, IEnumerable<Type>> s_assemblyTypes = new();
}
