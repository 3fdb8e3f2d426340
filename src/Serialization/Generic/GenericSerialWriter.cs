using Ixmeno.Serialization.Base;
using System;
using System.Reflection;

namespace Ixmeno.Serialization.Generic
{
    /// <summary>
    /// A generic serial writer that doesn't depend on the source format.
    /// </summary>
    public abstract class GenericSerialWriter
    {
        /// <summary>
        /// Gets the object that produces this writer.
        /// </summary>
        public abstract object DestKey
        {
            // Identifies the producer of this writer; the engine only exposes it and never
            // reads it.
            get;
        }

        /// <summary>
        /// Writes a value of the specified type to this writer.
        /// </summary>
        /// <param name="obj">The object to write.</param>
        /// <param name="type">The type of value to write.</param>
        /// <param name="flags">The flags to use when writing the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public abstract void Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null);
        
        /// <summary>
        /// Writes the specified object into this reader at the specified position.
        /// </summary>
        /// <param name="path">The path to write the object at.</param>
        /// <param name="obj">The object to write.</param>
        /// <param name="type">The type of value to write.</param>
        /// <param name="flags">The flags to use when writing the object.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public abstract void WriteToPath(string path, object obj, Type type, WriteFlags flags = WriteFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null);

        /// <summary>
        /// Writes a reflected value of the specified type to this writer.
        /// </summary>
        /// <param name="obj">The object to write.</param>
        /// <param name="type">The type of value to write.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public abstract void ReflectiveWrite(object obj, Type type, ProgressTracker progressTracker = null,
            MemberInfo member = null);

        /// <summary>
        /// Writes the specified object into this reader at the specified position using reflection.
        /// </summary>
        /// <param name="path">The path to write the object at.</param>
        /// <param name="obj">The object to write.</param>
        /// <param name="type">The type of value to write.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public abstract void ReflectiveWriteToPath(string path, object obj, Type type, ProgressTracker progressTracker = null,
            MemberInfo member = null);

        /// <summary>
        /// Gets a generic writer at the specified path.
        /// </summary>
        /// <param name="relativePath">The path, relative to this writer, to get an object.</param>
        /// <returns>The generic writer.</returns>
        public abstract GenericSerialWriter GetWriterAtPath(string relativePath);

        /// <summary>
        /// Gets a generic writer that has custom serializers to be applied to sub-operations.
        /// </summary>
        /// <param name="customSerializers">The custom serializers.</param>
        /// <returns>The generic writer.</returns>
        public abstract GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers);

        /// <summary>
        /// Writes a value to this writer.
        /// </summary>
        /// <param name="obj">The object to write.</param>
        /// <param name="flags">The flags to use when writing the value.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public void Write(object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null,
            MemberInfo member = null)
        {
            // Null cannot be written through this overload because no type is supplied; callers
            // needing to write null must use the overload that takes an explicit type.
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            // The runtime type is written, so a derived instance held through a base-typed
            // variable is serialized with its derived members.
            Write(obj, obj.GetType(), flags, progressTracker, member);
        }
        
        /// <summary>
        /// Writes the specified object into this reader at the specified position.
        /// </summary>
        /// <param name="path">The path to write the object at.</param>
        /// <param name="obj">The object to write.</param>
        /// <param name="flags">The flags to use when writing the object.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public void WriteToPath(string path, object obj, WriteFlags flags = WriteFlags.None,
            ProgressTracker progressTracker = null, MemberInfo member = null)
        {
            // Rejected for the same reason as in Write: GetType needs an instance.
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            // The path is passed through unchecked; creating or replacing the node there is left
            // to the concrete writer.
            WriteToPath(path, obj, obj.GetType(), flags, progressTracker, member);
        }

        /// <summary>
        /// Writes a reflected value to this writer.
        /// </summary>
        /// <param name="obj">The object to write.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public void ReflectiveWrite(object obj, ProgressTracker progressTracker = null, MemberInfo member = null)
        {
            // Reflection walks the members of the runtime type, which requires a non-null
            // instance.
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            // Members declared only on a subclass of the static type are written, since the type
            // comes from GetType.
            ReflectiveWrite(obj, obj.GetType(), progressTracker, member);
        }
        
        /// <summary>
        /// Writes the specified object into this reader at the specified position using reflection.
        /// </summary>
        /// <param name="path">The path to write the object at.</param>
        /// <param name="obj">The object to write.</param>
        /// <param name="progressTracker">An object reporting the progress of the serialization operation.</param>
        /// <param name="member">The member containing the object being serialized in the enclosing type.</param>
        /// <exception cref="SerializeException">If an error occurs while serializing.</exception>
        public void ReflectiveWriteToPath(string path, object obj, ProgressTracker progressTracker = null,
            MemberInfo member = null)
        {
            // Same guard as ReflectiveWrite, applied before the path is touched.
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            // Delegates with the runtime type, matching how the non-path overload chooses its
            // type.
            ReflectiveWriteToPath(path, obj, obj.GetType(), progressTracker, member);
        }
    }
}
