namespace Ixmeno.Serialization;

/// <summary>
/// The elements of the array held by this member are read in parallel.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ParallelDeserializeAttribute : SerializerSpecificAttribute
{
}
