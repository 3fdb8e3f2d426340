namespace Ixmeno.Serialization;

/// <summary>
/// Holds one instance of each serializer type for the whole process.
/// </summary>
public static class SerializerCache
{
    private static readonly Dictionary<Type, object> s_instances = new();

    /// <summary>
    /// Gets the shared instance of the serializer type, creating it with its parameterless constructor (public or
    /// not) on first use.
    /// </summary>
    public static object Get(Type type)
    {
        lock (s_instances)
        {
            if (!s_instances.TryGetValue(type, out object? instance))
            {
                instance = Activator.CreateInstance(type, nonPublic: true)!;
                s_instances.Add(type, instance);
            }
            return instance;
        }
    }

    /// <inheritdoc cref="Get(Type)"/>
    public static T Get<T>()
    {
        return (T)Get(typeof(T));
    }
}
