namespace Ixmeno.Serialization;

/// <summary>
/// Thrown when an object cannot be deserialized. It is unrelated to <see cref="SerializeException"/>, so a
/// SerializeException raised while reading gets wrapped in one of these.
/// </summary>
public class DeserializeException : Exception
{
    public DeserializeException(string message) : base(message)
    {
    }

    public DeserializeException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
