using Ixmeno.Serialization.Base;
using System;
using System.Reflection;

namespace Ixmeno.Serialization.Generic
{
    /// <summary>
    /// A generic serial reader that doesn't depend on the source format.
    /// </summary>
    public abstract class GenericSerialReader
    {
        /// <summary>
        /// Gets the object that produces this reader.
        /// </summary>
        public abstract object SourceKey
        {
            // Identifies the producer of this reader; the engine only exposes it and never
            // reads it.
            get;
        }

        /// <summary>
        /// Determines whether there's a value at the specified path.
        /// </summary>
        /// <param name="path">The path to check for a value.</param>
        /// <returns>True if there's a value at the specified path, false otherwise.</returns>
        public abstract bool HasValueAt(string path);

        /// <summary>
        /// Reads a value of the specified type from this reader.
        /// </summary>
        /// <param name="type">The type of value to read."/></param>
        /// <param name="flags">The flags to use when reading the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <returns>The deserialized value.</returns>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public abstract object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null);

        /// <summary>
        /// Reads a value at the specified path relative to this reader of the specified type from this reader.
        /// </summary>
        /// <param name="path">The path to read a value from.</param>
        /// <param name="type">The type of value to read."/></param>
        /// <param name="flags">The flags to use when reading the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <returns>The deserialized value.</returns>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public abstract object ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null);

        /// <summary>
        /// Reads included content from this reader into the specified object.
        /// </summary>
        /// <param name="target">The object to read content into.</param>
        /// <param name="type">The type of the target to deserialize content as.</param>
        /// <param name="flags">The flags to use when reading content.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public abstract void ReadContent(object target, Type type, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null);

        /// <summary>
        /// Reads an object at the specified path relative to this reader as content using the specified target.
        /// </summary>
        /// <param name="path">The path to read an object from.</param>
        /// <param name="target">The object to read content into.</param>
        /// <param name="type">The type of the target to deserialize content as.</param>
        /// <param name="flags">The flags to use when reading content.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public abstract void ReadContentFromPath(string path, object target, Type type, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null);

        /// <summary>
        /// Reads included content using reflection into the specified object.
        /// </summary>
        /// <param name="target">The value to deserialize content into.</param>
        /// <param name="type">The type of the target to deserialize content as.</param>
        /// <param name="forceNoOption">If set to true, will cause any required fields/values to not use the default value when missing.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public abstract void ReflectiveRead(object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null,
            MemberInfo member = null);

        /// <summary>
        /// Reads an object at the specified path relative to this reader as reflected content using the specified target.
        /// </summary>
        /// <param name="path">The path to read an object from.</param>
        /// <param name="target">The object to read content into.</param>
        /// <param name="type">The type of the target to deserialize content as.</param>
        /// <param name="forceNoOption">If set to true, will cause any required fields/values to not use the default value when missing.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public abstract void ReflectiveReadFromPath(string path, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null,
            MemberInfo member = null);

        /// <summary>
        /// Gets a reader that accesses the child value at the specified path.
        /// </summary>
        /// <param name="relativePath">The path, relative to this reader, to access.</param>
        /// <returns>The generic reader.</returns>
        public abstract GenericSerialReader GetReaderAtPath(string relativePath);

        /// <summary>
        /// Gets a reader with custom deserializers for sub-operations.
        /// </summary>
        /// <param name="customDeserializers">The custom deserializers.</param>
        /// <returns>The generic reader.</returns>
        public abstract GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers);

        /// <summary>
        /// Gets a reader with custom content deserializers for sub-operations.
        /// </summary>
        /// <param name="customContentDeserializers">The custom content deserializers.</param>
        /// <returns>The generic reader.</returns>
        public abstract GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers);

        /// <summary>
        /// Reads a value of type <typeparamref name="T"/> from this reader.
        /// </summary>
        /// <typeparam name="T">The type of value to read.</typeparam>
        /// <param name="flags">The flags to use when reading the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <returns>The deserialized value.</returns>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public T Read<T>(ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null)
            where T : notnull
        {
            // The cast fails with an InvalidCastException rather than a DeserializeException when
            // the concrete reader returns a value that is not a T, so callers catching only
            // DeserializeException will not see it.
            return (T)Read(typeof(T), flags, progressTracker, member);
        }

        /// <summary>
        /// Reads a value at the specified path relative to this reader of the specified type from this reader or uses
        /// the specified default value if no value is present at the specified path.
        /// </summary>
        /// <param name="path">The path to read a value from.</param>
        /// <param name="type">The type of value to read.</param>
        /// <param name="defaultValue">The default value to use if no value is present.</param>
        /// <param name="flags">The flags to use when reading the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <returns>The deserialized value.</returns>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public object ReadOptionalFromPath(string path, Type type, object defaultValue, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null)
        {
            // The presence check and the read are two separate calls, so a reader whose content
            // changes between them can still throw from ReadFromPath even though HasValueAt
            // returned true.
            return HasValueAt(path) ? ReadFromPath(path, type, flags, progressTracker, member) : defaultValue;
        }

        /// <summary>
        /// Reads a value at the specified path relative to this reader of type <typeparamref name="T"/> from this reader.
        /// </summary>
        /// <typeparam name="T">The type of value to read.</typeparam>
        /// <param name="path">The path to read a value from.</param>
        /// <param name="flags">The flags to use when reading the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <returns>The deserialized value.</returns>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public T ReadFromPath<T>(string path, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null) where T : notnull
        {
            // Like Read<T>, this relies on the untyped overload returning an instance of T; a
            // mismatch surfaces as an InvalidCastException from the cast.
            return (T)ReadFromPath(path, typeof(T), flags, progressTracker, member);
        }
        
        /// <summary>
        /// Reads a value at the specified path relative to this reader of type <typeparamref name="T"/> from this reader
        /// or uses the specified default value if no value is present at the specified path.
        /// </summary>
        /// <typeparam name="T">The type of value to read.</typeparam>
        /// <param name="path">The path to read a value from.</param>
        /// <param name="defaultValue">The default value to use if no value is present.</param>
        /// <param name="flags">The flags to use when reading the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <returns>The deserialized value.</returns>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public T ReadOptionalFromPath<T>(string path, T defaultValue, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null) where T : notnull
        {
            // The default value is returned as given and is not copied, so a mutable default is
            // shared with every caller that falls back to it.
            return HasValueAt(path) ? ReadFromPath<T>(path, flags, progressTracker, member) : defaultValue;
        }

        /// <summary>
        /// Reads included content from this reader back into the specified object.
        /// </summary>
        /// <param name="target">The value to deserialize content into.</param>
        /// <param name="flags">The flags to use when reading content.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public void ReadContent(object target, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null)
        {
            // The runtime type of the target is used in place of a declared type, so a null target
            // has nothing to take a type from and is rejected up front.
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Because GetType returns the most derived type, content is read as that type even
            // when the caller holds the target through a base type.
            ReadContent(target, target.GetType(), flags, progressTracker, member);
        }

        /// <summary>
        /// Reads an object at the specified path relative to this reader as content using the specified target.
        /// </summary>
        /// <param name="path">The path to read an object from.</param>
        /// <param name="target">The object to read content into.</param>
        /// <param name="flags">The flags to use when reading content.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public void ReadContentFromPath(string path, object target, ReadFlags flags = ReadFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null)
        {
            // Rejected for the same reason as in ReadContent: the target's runtime type stands in
            // for the omitted type argument.
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // The path is passed through unchecked; resolving it and reporting a missing value is
            // left to the concrete reader.
            ReadContentFromPath(path, target, target.GetType(), flags, progressTracker, member);
        }

        /// <summary>
        /// Reads included content using reflection back into the specified object.
        /// </summary>
        /// <param name="target">The value to deserialize content into.</param>
        /// <param name="forceNoOption">If set to true, will cause any required fields/values to not use the default value when missing.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public void ReflectiveRead(object target, bool forceNoOption = false, ProgressTracker progressTracker = null,
            MemberInfo member = null)
        {
            // The runtime type of the target drives which members reflection visits, so null
            // cannot be accepted.
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Members declared only on a subclass of the static type are included, since the type
            // comes from GetType rather than from the caller.
            ReflectiveRead(target, target.GetType(), forceNoOption, progressTracker, member);
        }

        /// <summary>
        /// Reads an object at the specified path relative to this reader as reflected content using the specified target.
        /// </summary>
        /// <param name="path">The path to read an object from.</param>
        /// <param name="target">The object to read content into.</param>
        /// <param name="forceNoOption">If set to true, will cause any required fields/values to not use the default value when missing.</param>
        /// <param name="progressTracker">An object reporting the progress of the deserialization operation.</param>
        /// <param name="member">The member declaring the value being deserialized in the enclosing type.</param>
        /// <exception cref="DeserializeException">If an error occurs while deserializing.</exception>
        public void ReflectiveReadFromPath(string path, object target, bool forceNoOption = false,
            ProgressTracker progressTracker = null, MemberInfo member = null)
        {
            // Same guard as ReflectiveRead; the path form still needs a non-null target to obtain
            // its type.
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // The forceNoOption flag is forwarded unchanged, so required members missing at the
            // path behave as in the non-path overload.
            ReflectiveReadFromPath(path, target, target.GetType(), forceNoOption, progressTracker, member);
        }
    }
}
