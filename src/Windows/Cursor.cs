namespace Ixmeno.Windows;

using Ixmeno.Geometry;
using Ixmeno.IO;
using Ixmeno.Serialization;

/// <summary>
/// Class <c>Cursor</c> represents a cursor that can be displayed by a graphical window.
/// </summary>
[TrackMultipleReferences]
public abstract class Cursor : IDisposable
{
    /// <summary>
    /// Get the size of the image that the cursor is composed of.
    /// </summary>
    public IntVector2 Size { get; }

    /// <summary>
    /// Get the creation parameters of the cursor.
    /// </summary>
    public CreationParameters CreateParams { get; }

    /// <summary>
    /// Get whether the cursor is a built-in operating system cursor rather than an image.
    /// </summary>
    public bool IsOSCursor => CreateParams.OSCursor.HasValue;

    /// <summary>
    /// Get the path to the cursor image file, or null if the cursor is not backed by a file.
    /// </summary>
    public AbsolutePath File => CreateParams.FilePath;

    /// <summary>
    /// Size and creation parameters are fixed at construction; derived classes only add the
    /// platform resource.
    /// </summary>
    protected Cursor(IntVector2 size, CreationParameters createParams)
    {
        Size = size;
        CreateParams = createParams;
    }

    public void Dispose()
    {
        // Passing true tells overrides that managed resources may be released as well.
        Dispose(true);
        // The finalizer is suppressed because cleanup already ran.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Derived cursors release their native handle here; the base holds nothing to free.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Class <c>CreationParameters</c> represents the parameters for creating a <see cref="Cursor"/> instance.
    /// </summary>
    public class CreationParameters
    {
        /// <summary>
        /// Get the path to the cursor image file.
        /// </summary>
        public AbsolutePath FilePath { get; }

        /// <summary>
        /// Get the built-in operating system cursor to use, or none if the <see cref="FilePath"/> should be used.
        /// </summary>
        public OSCursor? OSCursor { get; }

        /// <summary>
        /// Get the pixel coordinates of the cursor hot-spot within the image.
        /// </summary>
        public IntVector2 HotSpot { get; }

        /// <summary>
        /// Get the scale factor of the loaded cursor image.
        /// </summary>
        public float Scale { get; }

        /// <summary>
        /// Either a file path or an OS cursor is meant to be chosen; the constructor accepts both
        /// without checking which is set.
        /// </summary>
        public CreationParameters(AbsolutePath filePath, OSCursor? osCursor, IntVector2 hotSpot, float scale)
        {
            FilePath = filePath;
            OSCursor = osCursor;
            HotSpot = hotSpot;
            Scale = scale;
        }
    }
}
