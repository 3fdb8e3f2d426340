namespace Ixmeno.ObjectBits;

/// <summary>
/// Thrown when an ObjectBits stream cannot be read.
/// </summary>
public class OBReadException : Exception
{
    public OBReadException(string message) : base(message)
    {
    }

    public OBReadException(Exception innerException) : base("Unable to read ObjectBits data: " + innerException.Message, innerException)
    {
    }
}
