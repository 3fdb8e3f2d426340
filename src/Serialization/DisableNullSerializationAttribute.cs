namespace Ixmeno.Serialization;

/// <summary>
/// Null values of the type go through its serialization methods instead of being written as null.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public class DisableNullSerializationAttribute : SerializerSpecificAttribute
{
}
