namespace Ixmeno.Serialization;

/// <summary>
/// Thrown when an object cannot be serialized.
/// </summary>
public class SerializeException : Exception
{
    public SerializeException(string message) : base(message)
    {
    }

    public SerializeException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
