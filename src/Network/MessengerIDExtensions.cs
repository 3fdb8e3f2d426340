using System.IO;

namespace Ixmeno.Network;

/// <summary>
/// Reads and writes <see cref="MessengerID"/>s as 8 bytes.
/// </summary>
public static class MessengerIDExtensions
{
    public static void Write(this BinaryWriter writer, MessengerID id)
    {
        writer.Write(id.Value);
    }

    public static MessengerID ReadMessengerID(this BinaryReader reader)
    {
        return new MessengerID(reader.ReadUInt64());
    }
}
