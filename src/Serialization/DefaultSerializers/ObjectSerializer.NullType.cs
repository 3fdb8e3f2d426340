namespace Ixmeno.Serialization.DefaultSerializers;

public partial class ObjectSerializer
{
    /// <summary>
    /// Written as the type of a null <see cref="object"/> value, which then has no value entry.
    /// </summary>
    public sealed class NullType
    {
        private NullType()
        {
        }
    }
}
