/*
 * Stores Type objects as their assembly-qualified name in the generic formats. On read it resolves
 * the name with looser and looser lookups: first the stored name as is, then the type name with
 * its assembly part removed, then by loading assemblies named after each namespace prefix of the
 * type name.
 */
using System;
using System.Reflection;
using Ixmeno.Serialization.Generic;

namespace Ixmeno.Serialization.DefaultSerializers;

[DefaultSerializer]
public class TypeSerializer : IGenericSerializer, IGenericDeserializer
{
    /// <inheritdoc />
    public bool CanWrite(Type type)
    {
        // Uses IsAssignableFrom rather than equality because the objects that represent types at
        // runtime are instances of classes derived from Type.
        return typeof(Type).IsAssignableFrom(type);
    }

    /// <inheritdoc />
    public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        var typeType = (Type) obj;
        writer.Write(typeType.AssemblyQualifiedName, member: member);
    }

    /// <inheritdoc />
    public bool CanRead(Type type)
    {
        return typeof(Type).IsAssignableFrom(type);
    }

    /// <inheritdoc />
    public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
    {
        var assemblyQualified = reader.Read<string>(member: member);
        var result = Type.GetType(assemblyQualified);
        if (result != null)
            return result;

        // try to strip version information
        var name = GetTypeName(assemblyQualified);
        result = Type.GetType(name);
        if (result != null)
            return result;

        // try to find assembly name
        var index = name.LastIndexOf('.');
        // Trace for "Foo.Bar.Baz, Foo.Bar": GetTypeName yields "Foo.Bar.Baz", so the loop tries
        // Assembly.Load("Foo.Bar"), then Assembly.Load("Foo"), and stops when no dot remains. Load
        // failures are swallowed so that the next shorter prefix is still tried.
        while (index > 0)
        {
            var assemblyName = name[..index];
            try
            {
                var assembly = Assembly.Load(assemblyName);
                result = assembly.GetType(name);
                if (result != null)
                    return result;
            }
            catch
            {
                // ignored
            }

            index = assemblyName.LastIndexOf('.');
        }

        // couldn't find any matches
        throw new DeserializeException($"Unable to find any matching type for {assemblyQualified}.");
    }

    /// <summary>
    ///     Strips all version information (if any exists) from the full name.
    ///     <para>If no version information could be found the original string is returned.</para>
    /// </summary>
    private static string GetTypeName(string assemblyQualifiedName)
    {
        // Commas inside square brackets separate generic arguments, so depth counts open brackets
        // and only a comma at depth 0 ends the type name; e.g. "List`1[[Int32, lib]], lib" is cut
        // to "List`1[[Int32, lib]]".
        var depth = 0;
        for (var i = 0; i < assemblyQualifiedName.Length; i++)
            switch (assemblyQualifiedName[i])
            {
                case ',':
                    if (depth > 0)
                        continue;
                    return assemblyQualifiedName.Substring(0, i).Trim();
                case '[':
                    depth += 1;
                    continue;
                case ']':
                    depth -= 1;
                    continue;
            }

        return assemblyQualifiedName;
    }
}
