using System.Reflection;

namespace Ixmeno.Serialization;

/// <summary>
/// Marks an instance field of type <see cref="IObjectSaver"/> that a serializer fills with the saver of the
/// source or destination the object was read from or written to.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ObjectSaverAttribute : Attribute
{
    /// <summary>
    /// Gets the first instance field of the type, or of its base types, that carries this attribute, or null.
    /// </summary>
    public static FieldInfo? GetObjectSaverField(Type type)
    {
        for (Type? t = type; t is not null; t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsDefined(typeof(ObjectSaverAttribute), false))
                {
                    return field;
                }
            }
        }
        return null;
    }
}
