namespace Ixmeno.Serialization;

/// <summary>
/// A deserialization constructor throws this to make the deserialized value null.
/// </summary>
public class DeserializeAsNullException : Exception
{
    public DeserializeAsNullException() : base("The object deserializes as null.")
    {
    }
}
