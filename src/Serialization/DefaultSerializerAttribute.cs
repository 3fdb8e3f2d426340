namespace Ixmeno.Serialization;

/// <summary>
/// Registers a serializer class with every serializer created with its defaults. The class is registered for
/// each serializer interface it declares.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public class DefaultSerializerAttribute : Attribute
{
    /// <summary>
    /// Registration order: lower orders are tried first.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets the one shared instance of every concrete default serializer that implements <typeparamref name="T"/>,
    /// with its order.
    /// </summary>
    public static IEnumerable<(T serializer, int order)> GetDefaultSerializers<T>() where T : class
    {
        foreach ((Type type, DefaultSerializerAttribute attr) in Util.GetTypesWithAttribute<DefaultSerializerAttribute>(typeof(T)))
        {
            if (type.IsAbstract || type.ContainsGenericParameters)
            {
                continue;
            }
            yield return ((T)SerializerCache.Get(type), attr.Order);
        }
    }
}
