using System.ComponentModel;
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.IO;
using Ixmeno.Serialization;
using Ixmeno.Gui.Quick;

namespace Ixmeno.Graphics;

/// <summary>
/// Represents a possibly GPU-uploaded image file that can be be drawn.
/// </summary>
[TrackMultipleReferences]
[ReflectiveEditing(Explicit = true)]
public abstract class Texture :
    ISprite,
    IMaterial,
    IDisposable,
    ICloneable<Texture>,
    ICloneable,
    IEditable
{
    /// <summary>
    /// Fixed at construction. SourceUVRect divides it by ActualSize; for example, 100x60 inside
    /// 128x64 gives the UV rect (0, 0, 0.78125, 0.9375).
    /// </summary>
    private IntVector2 p_sourceSize;

    /// <summary>
    /// Gets or sets Color data for the texture.
    /// </summary>
    public abstract IntColor this[int x, int y, int mipLevel = 0] { get; set; }

    /// <summary>
    /// Gets the actual size of the texture as it is encoded.
    /// </summary>
    public abstract IntVector2 ActualSize { get; }

    /// <summary>
    /// Gets the source size of the texture, a.k.a. the portion of the texture we care about.
    /// </summary>
    public IntVector2 SourceSize => p_sourceSize;

    /// <summary>
    /// Gets the source UV rectangle of this texture. I.e. the portion of the texture we care about.
    /// </summary>
    public Rect SourceUVRect => new Rect(0, 0, (float)SourceSize.X / ActualSize.X, (float)SourceSize.Y / ActualSize.Y);

    /// <summary>
    /// Gets the amount of mip-levels this texture is made up of.
    /// </summary>
    public abstract int MipLevels { get; }

    /// <summary>
    /// Gets or sets the sample mode that should be used when sampling this Texture.
    /// </summary>
    [Editable]
    public abstract TextureSampleMode SampleMode { get; set; }

    /// <summary>
    /// Gets or sets the UV behavior for the U-axis.
    /// </summary>
    [Editable]
    public abstract TextureUVMode UMode { get; set; }

    /// <summary>
    /// Gets or sets the UV behavior for the V-axis.
    /// </summary>
    [Editable]
    public abstract TextureUVMode VMode { get; set; }

    /// <summary>
    /// Gets or sets the UV behavior for both U and V-axes.
    /// </summary>
    /// <exception cref="InvalidOperationException">Attempted to get this property when UVMode is different.</exception>
    public TextureUVMode UVMode
    {
        get
        {
            // Reading the combined mode is only valid while both axes agree; read UMode and VMode
            // separately when they can differ.
            if (UMode != VMode)
                throw new InvalidOperationException("UMode and VMode are different.");
            return UMode;
        }
        set
        {
            // U is set first; if the VMode setter throws, UMode has already changed.
            UMode = value;
            VMode = value;
        }
    }

    /// <summary>
    /// Gets or sets the DebugName of this texture which can appear in logs or some widgets.
    /// </summary>
    public abstract string DebugName { get; set; }

    /// <summary>
    /// Parameters that should be used for creating a texture.
    /// </summary>
    public CreationParameters CreateParams { get; }

    /// <summary>
    /// Gets the performance mode that this texture was created with.
    /// </summary>
    public PerformanceMode PerformanceMode { get; }

    #region Public Methods

    /// <summary>
    /// Constructs a Texture.
    /// </summary>
    /// <param name="createParams">CreationParameters</param>
    /// <param name="perfMode">PerformanceMode that this texture should have.</param>
    /// <param name="sourceSize">SourceSize of this texture.</param>
    protected Texture(CreationParameters createParams, PerformanceMode perfMode, IntVector2 sourceSize)
    {
        // All checks run before any property is assigned.
        if (createParams == null)
            throw new ArgumentNullException(nameof(createParams));
        if (!Enum.IsDefined(perfMode))
            throw new InvalidEnumArgumentException(nameof(perfMode), (int) perfMode, typeof(PerformanceMode));

        CreateParams = createParams;
        PerformanceMode = perfMode;
        p_sourceSize = sourceSize;
    }

    /// <summary>
    /// Disposes of this texture.
    /// </summary>
    public void Dispose()
    {
        // Subclasses release their own resources by overriding Dispose(bool) and calling the base.
        Dispose(true);
    }

    /// <summary>
    /// Disposes of this texture.
    /// </summary>
    /// <remarks>
    /// By default, if there are any Shader constants with variables of type ShaderConstantType.Texture, and they just got disposed
    /// then this texture will be set to null in the GraphicsManager.
    /// </remarks>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            GraphicsManager gm = GetGraphicsManager();
            // Only the current shader, or the default one when none is set, is scanned. Texture
            // slots of other shaders are left as they are.
            Shader shader = gm.Shader ?? gm.DefaultShader;

            foreach (ShaderConstant sc in shader.Constants)
                if (sc.Type == ShaderConstantType.Texture)
                    if (gm.GetTexture(sc.ID) == this)
                        gm.SetTexture(sc.ID, null);
        }
    }

    /// <summary>
    /// A Texture GPU upload hint.
    /// </summary>
    /// <remarks>
    /// This method identifies that the Texture is about to be used, and can be overridden for Textures that are uploaded to the GPU,
    /// in order to ensure they are uploaded immediately and not in the middle of a rendering loop.
    /// </remarks>
    public virtual void UploadHint() { }

    /// <summary>
    /// Clone the Texture.
    /// </summary>
    /// <returns>Cloned Texture.</returns>
    public Texture Clone()
    {
        // The clone keeps this texture's PerformanceMode.
        return Clone(PerformanceMode);
    }

    object ICloneable.Clone()
    {
        return Clone();
    }

    /// <summary>
    /// Gets the Texture as TextureData.
    /// </summary>
    /// <param name="useSourceSize">Indicates whether to use the actual size or the source size</param>
    /// <returns>TextureData object which contains the top Texture mip level.</returns>
    public TextureData ToData(bool useSourceSize)
    {
        // With useSourceSize, only the top-left SourceSize region of mip 0 is copied.
        IntVector2 size = useSourceSize ? SourceSize : ActualSize;

        // The result always has a single mip level in the uncompressed format that CopyTo
        // requires.
        TextureData retVal = TextureData.CreateEmpty(size, 1, TextureFormat.B8G8R8A8);
        this.CopyTo(new IntRect(IntVector2.Zero, size), retVal, IntVector2.Zero);
        return retVal;
    }

    /// <summary>
    /// Gets the Texture as TextureData.
    /// </summary>
    /// <returns>TextureData object which contains all the Texture mip levels.</returns>
    public TextureData ToData()
    {
        // CopyTo below throws unless this data is in B8G8R8A8 format.
        TextureData retVal = new TextureData(ActualSize, MipLevels);
        for (int i = 0; i < MipLevels; i++)
        {
            // Each mip level is copied whole into the same level index, at the origin.
            IntRect rect = new IntRect(IntVector2.Zero, GetMipLevelSize(i));
            this.CopyTo(rect, retVal, IntVector2.Zero, i, i);
        }
        return retVal;
    }

    /// <summary>
    /// Copy data from this Texture into a TextureData.
    /// </summary>
    /// <param name="fromRect">Rectangle in this Texture to copy data from.</param>
    /// <param name="toData">TextureData object to copy data into.</param>
    /// <param name="toLoc">Top-Left location in the TextureData object to start writing data.</param>
    /// <param name="fromMipLevel">The Mip-Level this surface is on.</param>
    /// <param name="toMipLevel">The surface index from the data.</param>
    public void CopyTo(IntRect fromRect, TextureData toData, IntVector2 toLoc, int fromMipLevel = 0, int toMipLevel = 0)
    {
        // Argument checks.
        if (toData == null)
            throw new ArgumentNullException(nameof(toData));
        // Only uncompressed B8G8R8A8 targets are accepted.
        if (toData.Format != TextureFormat.B8G8R8A8)
            throw new InvalidOperationException("Cannot copy data to a compressed TextureData.");
        if (fromMipLevel < 0 || fromMipLevel >= this.MipLevels)
            throw new ArgumentOutOfRangeException(nameof(fromMipLevel));
        IntVector2 mipLevelSize = GetMipLevelSize(fromMipLevel);
        // A zero-sized rectangle passes and copies nothing; a negative size is rejected.
        if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > mipLevelSize.X ||
            fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > mipLevelSize.Y)
            throw new ArgumentException("The from rectangle must be entirely inside the Texture.");

        // Write check.
        IntPtr toDataPtr; IntVector2 toMipSize; int toStride;
        IntPtr fromDataPtr; int fromStride, _;
        toData.GetMipLevelData(toMipLevel, out toDataPtr, out toMipSize, out _, out toStride);
        // fromRect was already validated above, so its width and height are known to be
        // non-negative here.
        if (toLoc.X < 0 || toLoc.X + fromRect.Width > toMipSize.X ||
            toLoc.Y < 0 || toLoc.Y + fromRect.Height > toMipSize.Y)
            throw new ArgumentException("The to rectangle must be entirely inside the texture data.");

        // The temporary pointer is fetched last. Any other member call, even reading MipLevels,
        // would invalidate it, so every check that uses the texture has to run before this. It is
        // read-only, so the texture's data is not changed.
        fromDataPtr = GetUnsafeTempPointer(fromMipLevel, out fromStride, true);
        TextureData.CopyRect(fromDataPtr, fromStride, fromRect, toDataPtr, toStride, toLoc);
    }

    /// <summary>
    /// Copy data from TextureData into a Texture.
    /// </summary>
    /// <param name="fromData">TextureData object to copy data from.</param>
    /// <param name="fromRect">Rectangle in the TextureData data to copy data from.</param>
    /// <param name="toLoc">Top-Left location in the Texture to start writing data.</param>
    /// <param name="fromMipLevel">The surface index from the data.</param>
    /// <param name="toMipLevel">The Mip-Level this surface is on.</param>
    public void CopyFrom(TextureData fromData, IntRect fromRect, IntVector2 toLoc, int fromMipLevel = 0, int toMipLevel = 0)
    {
        // Argument checks.
        if (fromData == null)
            throw new ArgumentNullException(nameof(fromData));
        // Only uncompressed B8G8R8A8 sources are accepted.
        if (fromData.Format != TextureFormat.B8G8R8A8)
            throw new InvalidOperationException("Cannot copy data from a compressed TextureData object.");
        if (toMipLevel < 0 || toMipLevel >= this.MipLevels)
            throw new ArgumentOutOfRangeException(nameof(toMipLevel));
        IntVector2 toMipSize = GetMipLevelSize(toMipLevel);
        // A negative fromRect size can pass this check. The source-rectangle check below rejects
        // it before anything is written.
        if (toLoc.X < 0 || toLoc.X + fromRect.Width > toMipSize.X ||
            toLoc.Y < 0 || toLoc.Y + fromRect.Height > toMipSize.Y)
            throw new ArgumentException("The to rectangle must be entirely inside the Texture.");

        // Read check.
        IntPtr fromDataPtr; IntVector2 mipSize; int fromStride;
        IntPtr toDataPtr;   int toStride, _;
        fromData.GetMipLevelData(fromMipLevel, out fromDataPtr, out mipSize, out _, out fromStride);
        if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > mipSize.X ||
            fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > mipSize.Y)
            throw new ArgumentException("The from rectangle must be entirely inside the texture data.");

        // Requested writable so the copied rows are kept by the texture. It is fetched last
        // because other member calls invalidate it.
        toDataPtr = GetUnsafeTempPointer(toMipLevel, out toStride, false);
        TextureData.CopyRect(fromDataPtr, fromStride, fromRect, toDataPtr, toStride, toLoc);
    }

    /// <summary>
    /// Converts the pixel source rectangle into a 0..1 UV rectangle.
    /// </summary>
    /// <param name="pixelSourceRect">The source rectangle in terms of pixels.</param>
    public Rect GetUVRect(Rect pixelSourceRect)
    {
        // Divides by ActualSize, not SourceSize; for example, X = 32 in a 128-wide texture gives
        // 0.25.
        return new Rect(pixelSourceRect.X / ActualSize.X,
                        pixelSourceRect.Y / ActualSize.Y,
                        pixelSourceRect.Width / ActualSize.X,
                        pixelSourceRect.Height / ActualSize.Y);
    }

    /// <summary>
    /// Converts 0..1 UV rectangle into a pixel source rectangle.
    /// </summary>
    /// <param name="uvRect">UV rectangle.</param>
    public Rect GetPixelSourceRect(Rect uvRect)
    {
        // Inverse of GetUVRect, also scaled by ActualSize.
        return new Rect(uvRect.X * ActualSize.X,
                        uvRect.Y * ActualSize.Y,
                        uvRect.Width * ActualSize.X,
                        uvRect.Height * ActualSize.Y);
    }
    #endregion Public Methods

    #region ISprite Explicit implementation

    /// <summary>
    /// Drawn as a material, a bare texture has no shader or constants, uses a white tint and uses
    /// AlphaBlend.
    /// </summary>
    Shader IMaterial.Shader => null;
    ShaderConstantCollection IMaterial.ShaderConstants => null;
    Texture IMaterial.Texture => this;
    Color IMaterial.Color => Color.White;
    TargetBlendMode IMaterial.TargetBlendMode => TargetBlendMode.AlphaBlend;
    Color ISprite.VertexColor => Color.White;
    /// <summary>
    /// As a sprite, it covers only the SourceSize part, so any padding out to ActualSize is never
    /// drawn.
    /// </summary>
    Vector2 ISprite.Size => (Vector2)SourceSize;
    Rect ISprite.UVRect => SourceUVRect;

    #endregion ISprite Explicit implementation

    /// <summary>
    /// Parameters used to create a Texture.
    /// </summary>
    public class CreationParameters : IEquatable<CreationParameters>
    {
        /// <summary>
        /// Gets the file path of the texture, or null if the Texture is not backed by a file.
        /// </summary>
        public AbsolutePath FilePath { get; }

        /// <summary>
        /// If non-null, this color will be treated as transparent.
        /// </summary>
        public IntColor ColorKey { get; }

        /// <summary>
        /// If true, color information from non-opaque pixels will be overwritten to prevent dark edges during rendering.
        /// </summary>
        /// <remarks>
        /// This feature may only be supported when loading TGA or PNG files.
        /// </remarks>
        public bool FixTransparentColors { get; }

        /// <summary>
        /// If true, pixel color information will be multiplied by its alpha before upload.
        /// </summary>
        public bool MultiplyByAlpha { get; }

        /// <summary>
        /// Compression mode that should be attempted if possible.
        /// </summary>
        public CompressionFormat Compression { get; }

        /// <summary>
        /// Constructs a CreationParameters object (used by Texture when constructing a Texture.
        /// </summary>
        /// <param name="filePath">The file path used to create the Texture (if it is backed by a file).</param>
        /// <param name="colorKey">Color key to use upon creation (if not null).</param>
        /// <param name="fixTransparentColors">Whether or not to fix transparent colors upon creation.</param>
        /// <param name="multiplyByAlpha">Whether or not to pre-multiply colors by pixels.</param>
        /// <param name="compression">Mode that describes the compression format, if any, that should be used on the texture.</param>
        public CreationParameters(AbsolutePath filePath, IntColor colorKey, bool fixTransparentColors, bool multiplyByAlpha, CompressionFormat compression)
        {
            // Stored without validation; FilePath is null for textures not backed by a file.
            FilePath = filePath;
            ColorKey = colorKey;
            FixTransparentColors = fixTransparentColors;
            MultiplyByAlpha = multiplyByAlpha;
            Compression = compression;
        }

        /// <inheritdoc />
        public bool Equals(CreationParameters other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Compression takes no part in equality, matching GetHashCode, which also leaves it
            // out.
            return Equals(FilePath, other.FilePath) && ColorKey.Equals(other.ColorKey) && FixTransparentColors == other.FixTransparentColors && MultiplyByAlpha == other.MultiplyByAlpha;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
                return false;
            return Equals((CreationParameters) obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Unchecked so that the multiply by 397 wraps on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                int hashCode = FilePath?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ ColorKey.GetHashCode();
                hashCode = (hashCode * 397) ^ FixTransparentColors.GetHashCode();
                hashCode = (hashCode * 397) ^ MultiplyByAlpha.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Checks two CreationParameters objects for equality.
        /// </summary>
        /// <param name="cp1">First object.</param>
        /// <param name="cp2">Second object.</param>
        /// <returns>Returns true whether or not the items are equal.</returns>
        public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
        {
            // Static object.Equals: two nulls are equal, one null is not, and otherwise the
            // virtual Equals is called.
            return Equals(cp1, cp2);
        }

        /// <summary>
        /// Checks two CreationParameters objects for inequality.
        /// </summary>
        /// <param name="cp1">First object.</param>
        /// <param name="cp2">Second object.</param>
        /// <returns>Returns true whether or not the items are different.</returns>
        public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
        {
            return !Equals(cp1, cp2);
        }
    }

    /// <summary>
    /// Gets the size of a mip-level without having to request the texture data.
    /// </summary>
    /// <param name="mipLevel">Mip-level to get the size of.</param>
    /// <returns>IntVector2 describing the size of the mip level.</returns>
    public abstract IntVector2 GetMipLevelSize(int mipLevel);

    /// <summary>
    /// Creates a new Texture by doing a deep-copy of all texture contents.
    /// </summary>
    /// <param name="perfMode">Performance characteristic of the new Texture object.</param>
    public abstract Texture Clone(PerformanceMode perfMode);

    /// <summary>
    /// Gets a pointer to a temporary copy of the texture data. Pointer becomes invalidated when any other method of the object (other than GetMipLevelSize or CopyTo) is used; even things like reading MipLevels.
    /// </summary>
    /// <param name="mipLevel">Mip-level to get the size of.</param>
    /// <param name="strideBytes">The amount of bytes in a row of data that should be moved into the next row.</param>
    /// <param name="readOnly">If true, changes to the data that's pointed to will not be reflected in the Texture, and they will be discarded. More efficient if this is true.</param>
    /// <returns>Pointer to a copy of the raw texture data. Memory spans (mipSize.Y * strideBytes). Do not free this pointer.</returns>
    public abstract IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly);

    /// <summary>
    /// Gets the GraphicsManager that was used to create this Texture.
    /// </summary>
    protected abstract GraphicsManager GetGraphicsManager();

    #region Editor Implementation

    EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
    {
        // Texture members are edited through the reflective editor factory, with this instance as
        // the value.
        return ef.GetEditorFormFactor(typeof(Texture), member, this, curPath, flags, false, true);
    }

    object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
    {
        // Shows the encoded size, which can be larger than SourceSize.
        using (gui.InlineLabelLayout("Size"))
        {
            gui.Label($"{ActualSize.X} x {ActualSize.Y}", QuickWidgetModifiers.TextAlignLeft);
        }

        // Root widget only:
        if (ef.AllowPopouts && gui.Root is GuiRoot root)
        {
            if (gui.ImageButton("PREVIEW", this))
            {
                // The window opens at the mouse and is titled with the file path when there is
                // one.
                WindowBox previewWindow = new WindowBox { Width = 200, Height = 200, Location = root.UIMouseLocation, TitleText = CreateParams.FilePath is not null ? (string)CreateParams.FilePath : "Texture" };
                previewWindow.AddChild(new Image(this) { AnchorRect = AnchorPresets.Fill, Sprite = { ScaleMode = SpriteScaleMode.FitMaintainAspect } });
                root.AddChild(previewWindow);
                // The close handler removes the window from the root widget's children.
                previewWindow.CloseButton.Clicked += (_, _) => root.RootWidget.Children.Remove(previewWindow);
            }
        }
        else
        {
            gui.Image(this);
        }

        // The remaining editable members are drawn by the factory, and its result is returned.
        return ef.OnEditorGui(gui, typeof(Texture), member, this, curPath, flags, false, true);
    }

    #endregion Editor Implementation
}
