namespace Ixmeno.Serialization;

/// <summary>
/// Saves the data an object was read from or written to back to where it came from.
/// </summary>
public interface IObjectSaver
{
    /// <summary>
    /// Saves the files that hold the object's data.
    /// </summary>
    void SaveFiles();
}
