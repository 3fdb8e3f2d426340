using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixmeno.PortableHashing
{
    /// <summary>
    /// Indicates that the hash can be created reflectively.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
    public class ReflectivePortableHashingAttribute : Attribute
    {
        /// <summary>
        /// If <c>true</c>, the object must specify which fields and properties will be considered in the hash, using the <see cref="PortableHashAttribute" /> attribute.
        /// If <c>false</c>, the object's entire public state will be used in the hash.
        /// </summary>
        public bool Explicit { get; set; } = false;
    }

    /// <summary>
    /// Indicates that this field or property will be considered in the hash.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PortableHashAttribute : Attribute { }

    /// <summary>
    /// Indicates to <see cref="PortableHasher" /> that it can use the specified serializer as a default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class DefaultPortableHasherAttribute : Attribute
    {
        /// <summary>
        /// Gets all registered default instances of serializers.
        /// There will only be one instance of each serializer during the entire program.
        /// </summary>
        public static IEnumerable<IPortableHasher> GetDefaultPortableHashers()
        {
            // The lock covers only the lookup and creation. Each hasher type is created once per
            // process and is shared by every PortableHasher.
            foreach (var pair in Util.GetTypesWithAttribute<DefaultPortableHasherAttribute>(typeof(IPortableHasher)))
            {
                var type = pair.Item1;
                IPortableHasher serializer;
                lock (_serializerInstances)
                {
                    if (!_serializerInstances.TryGetValue(type, out serializer))
                    {
                        serializer = (IPortableHasher)Activator.CreateInstance(type);
                        _serializerInstances.Add(type, serializer);
                    }
                }
                yield return serializer;
            }
        }

        // Global cache of instances of default serializers
        static readonly Dictionary<Type, IPortableHasher> _serializerInstances = new Dictionary<Type, IPortableHasher>();
    }

    /// <summary>
    /// Provides generic portable, deterministic hashing of arbitrary objects.
    /// </summary>
    public class PortableHasher : IPortableHasher
    {
        const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly PortableHasher _baseHasher;

        /// <summary>
        /// Constructor that registers the default system hashers.
        /// </summary>
        public PortableHasher() : this(true) { }

        /// <summary>
        /// Hashers are checked in the order they were registered. The first one that accepts a type
        /// wins.
        /// </summary>
        readonly List<IPortableHasher> _customHashers = new List<IPortableHasher>();

        readonly Dictionary<Type, HashingInfo> _hashingInfos = new Dictionary<Type, HashingInfo>();

        /// <summary>
        /// Constructor that registers a <paramref name="baseHasher" /> instance to be called if a custom hasher does not exist.
        /// </summary>
        /// <param name="baseHasher">Base hasher</param>
        public PortableHasher(PortableHasher baseHasher)
        {
            if (baseHasher == null)
                throw new ArgumentNullException(nameof(baseHasher));
            _baseHasher = baseHasher;
        }

        /// <summary>
        /// Creates a new <see cref="PortableHasher" /> instance with no default hashers.
        /// </summary>
        public static PortableHasher MakeWithoutDefaults() => new PortableHasher(false);

        /// <summary>
        /// Constructor that ensures the system hashers are registered.
        /// </summary>
        protected PortableHasher(bool registerDefaults)
        {
            if (registerDefaults)
            {
                foreach (var hasher in DefaultPortableHasherAttribute.GetDefaultPortableHashers())
                    RegisterCustomHasher(hasher);
            }
        }

        /// <summary>
        /// Determines if an instance of the specified <paramref name="type" /> can be hashed.
        /// </summary>
        public bool CanPortableHash(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            var info = GetHashingInfo(type);
            return
                info.CustomHasher != null ||
                info.IsSelfHashable ||
                info.CanReflectiveHash ||
                (_baseHasher != null && _baseHasher.CanPortableHash(type));
        }

        /// <inheritdoc />
        bool IPortableHasher.CanPortableHash(PortableHasher hasher, Type type) => CanPortableHash(type);

        /// <summary>
        /// <para>Returns a <see cref="Int32" /> hash code for the specified <paramref name="obj" />.</para>
        /// <para>The hash code will feature the following properties:</para>
        /// <list type="bullet">
        /// <item><description>The hash is deterministic. Multiple calls on the same object instance will always return the same hash.</description></item>
        /// <item><description>The hash is portable. Multiple instances of the program running on different platforms, at different times
        /// and against different versions will always return the same hash.</description></item>
        /// </list>
        /// <para>Null objects will always hash to the same value, and custom serializers may optionally still hash their state when the object is null.</para>
        /// <para>The hash will be consistent regarding whether the hasher is called with the type the member is explicitly declared as (such as the declared type of a field or property to which the object is assigned)
        /// or the object's runtime-type (via a call to obj.GetType()). Ideally, there is no reason to use the overload that accepts T, but if you must use it, be aware of this caveat.</para>
        /// </summary>
        public int GetPortableHash(object obj, MemberInfo member = null) => GetPortableHash(this, obj, obj?.GetType(), member, false, false);

        /// <summary>
        /// <see cref="GetPortableHash(object, MemberInfo)" />
        /// </summary>
        public int GetPortableHash(object obj, Type type, MemberInfo member = null)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return GetPortableHash(this, obj, type, member, false, false);
        }

        /// <summary>
        /// <see cref="GetPortableHash(object, MemberInfo)" />
        /// </summary>
        public int GetPortableHash(object obj, bool skipCustomHasher, bool skipSelfHasher, MemberInfo member = null)
            => GetPortableHash(this, obj, obj?.GetType(), member, skipCustomHasher, skipSelfHasher);

        /// <summary>
        /// <see cref="GetPortableHash(object, MemberInfo)" />
        /// </summary>
        public int GetPortableHash(object obj, Type type, bool skipCustomHasher, bool skipSelfHasher, MemberInfo member = null)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return GetPortableHash(this, obj, type, member, skipCustomHasher, skipSelfHasher);
        }

        /// <inheritdoc />
        int IPortableHasher.GetPortableHash(PortableHasher hasher, object obj, Type type, MemberInfo member)
            => GetPortableHash(obj, type, member);

        /// <summary>
        /// Automatically Hashes all public fields, properties, and the base class's public fields and properties recursively onto the specified <paramref name="obj" />.
        /// </summary>
        public int AutoHash(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            return AutoHash(this, obj, GetHashingInfo(obj.GetType()));
        }

        /// <summary>
        /// Registers a custom serializer.
        /// </summary>
        public void RegisterCustomHasher(IPortableHasher customHasher)
        {
            if (customHasher == null)
                throw new ArgumentNullException(nameof(customHasher));

            _customHashers.Add(customHasher);

            // Hashing infos already cached get the new hasher only when they had none. An earlier
            // registration is never replaced.
            foreach (var type in _hashingInfos.Keys)
            {
                var hashingInfo = _hashingInfos[type];
                if (hashingInfo.CustomHasher == null && customHasher.CanPortableHash(this, type))
                    hashingInfo.CustomHasher = customHasher;
            }
        }

        int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member, bool skipCustomHasher, bool skipSelfHasher)
        {
            // A null object always hashes to 0, before any hasher is consulted. A custom hasher
            // therefore never sees null here.
            if (obj == null)
                return 0;

            var hi = GetHashingInfo(type);
            try
            {
                // Custom hasher
                if (hi.CustomHasher != null && !skipCustomHasher)
                    return hi.CustomHasher.GetPortableHash(h, obj, type, member);

                // Base hasher
                if (_baseHasher != null)
                    return _baseHasher.GetPortableHash(h, obj, type, member, skipCustomHasher, skipSelfHasher);

                // Self Hasher
                if (hi.IsSelfHashable && !skipSelfHasher)
                    return ((IPortableHashable)obj).GetPortableHash(h, member);

                // Default hasher
                if (hi.CanReflectiveHash)
                    return AutoHash(h, obj, hi);

                // Not supported hasher
                throw new PortableHashException($"Hashing of objects of type {type.FullName} is not supported.");
            }
            catch (PortableHashException)
            {
                // Library exceptions pass through unchanged. Any other failure is wrapped once, so
                // callers only need to catch PortableHashException.
                throw;
            }
            catch (Exception e)
            {
                throw new PortableHashException("Hashing failed.", e);
            }
        }

        static int AutoHash(PortableHasher h, object obj, HashingInfo hi)
        {
            try
            {
                // Each member is folded in with hc * 23 + hash, so the result depends on member
                // order. The order comes from reflection.
                var hc = 17;
                foreach (var field in hi.HashableFields)
                {
                    var obj2 = field.GetValue(obj);
                    // Member values are hashed by their runtime type, so a subclass stored in a
                    // base-typed field hashes its own members.
                    hc = hc * 23 + h.GetPortableHash(h, obj2, obj2?.GetType(), field, false, false);
                }
                foreach (var prop in hi.HashableProperties)
                {
                    var obj2 = prop.GetValue(obj);
                    hc = hc * 23 + h.GetPortableHash(h, obj2, obj2?.GetType(), prop, false, false);
                }
                return hc;
            }
            catch (PortableHashException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new PortableHashException("Hashing failed.", e);
            }
        }

        HashingInfo GetHashingInfo(Type type)
        {
            // The cache is a plain Dictionary with no lock, so a single PortableHasher shared
            // across threads is not synchronised here.
            if (_hashingInfos.TryGetValue(type, out var hashingInfo))
                return hashingInfo;

            var att = type.GetCustomAttribute<ReflectivePortableHashingAttribute>();
            // Explicit mode takes only members marked with PortableHash, whether public or not.
            // Otherwise it takes only public fields and properties with public getters.
            var explicitOnly = att?.Explicit == true;
            var hi = hashingInfo  = new HashingInfo()
            {
                CustomHasher = GetCustomHasher(type),
                IsSelfHashable = typeof(IPortableHashable).IsAssignableFrom(type)
            };

            // Fields, taken level by level, since a type's fields leave out the private ones of its
            // base types
            var fields = new List<FieldInfo>();
            for (var level = type; level != null; level = level.BaseType)
            foreach (var field in level.GetFields(BINDING_FLAGS | BindingFlags.DeclaredOnly))
            {
                if (explicitOnly)
                {
                    if (Attribute.IsDefined(field, typeof(PortableHashAttribute)))
                        fields.Add(field);
                }
                else if (field.IsPublic) fields.Add(field);
            }
            hi.HashableFields = fields.ToArray();

            // Props
            var props = new List<PropertyInfo>();
            foreach (var prop in type.GetProperties(BINDING_FLAGS))
            {
                if (prop.CanRead && prop.GetIndexParameters().Length == 0)
                {
                    if (explicitOnly)
                    {
                        if (Attribute.IsDefined(prop, typeof(PortableHashAttribute)))
                            props.Add(prop);
                    }
                    else if (prop.GetMethod.IsPublic) props.Add(prop);
                }
            }
            hi.HashableProperties = props.ToArray();

            // Can Reflective Hash Self?
            hi.CanReflectiveHash = hi.HashableFields.Length > 0 || hi.HashableProperties.Length > 0 || att != null;

            _hashingInfos.Add(type, hi);
            return hi;
        }

        IPortableHasher GetCustomHasher(Type type)
        {
            // If no hasher matches, ch is left at its default, which is null.
            Ixmeno.Collections.Algorithms.TryFind(_customHashers, h => h.CanPortableHash(this, type), out var ch);
            return ch;
        }

        class HashingInfo
        {
            public IPortableHasher CustomHasher;
            public bool IsSelfHashable;
            public bool CanReflectiveHash;
            public FieldInfo[] HashableFields;
            public PropertyInfo[] HashableProperties;
        }
    }

    public class PortableHashException : ApplicationException
    {
        public PortableHashException() { }

        public PortableHashException(string message) : base(message) { }

        public PortableHashException(string message, Exception innerException) : base(message, innerException) { }
    }
}
