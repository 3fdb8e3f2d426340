using Ixmeno.IO;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.ObjectText;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers;

/// <summary>
/// Writes a <see cref="FilePath"/> as a plain field with its path. A relative path read as an
/// <see cref="AbsolutePath"/> is taken relative to the folder of the node's file.
/// </summary>
[DefaultSerializer]
public class FilePathSerializer : IObjectTextSerializer, IObjectTextDeserializer
{
    public bool CanWrite(Type type)
    {
        return typeof(FilePath).IsAssignableFrom(type);
    }

    public void Write(ObjectTextSerializer s, IOTNode node, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
    {
        s.Write(node, (string)(FilePath)obj!, member: member);
    }

    public bool CanRead(Type type)
    {
        return type == typeof(FilePath) || type == typeof(AbsolutePath);
    }

    public object? Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
    {
        string path = s.Read<string>(node, member: member);
        if (type == typeof(FilePath))
        {
            return (FilePath)path;
        }
        string? folder = Path.GetDirectoryName((string?)node.FileRoot?.FilePath);
        return new AbsolutePath(folder is null ? path : Path.Combine(folder, path));
    }
}
