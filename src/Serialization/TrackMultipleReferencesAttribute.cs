namespace Ixmeno.Serialization;

/// <summary>
/// An instance met more than once in one operation is written once, and later occurrences refer to it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public class TrackMultipleReferencesAttribute : SerializerSpecificAttribute
{
}
