using System.ComponentModel;
using System.Reflection;
using Ixmeno.Geometry;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Graphics;

/// <summary>
/// Specifies all driver-agnostic possible target blending modes.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct TargetBlendMode :
    IEquatable<TargetBlendMode>,
    IBinarySerializable,
    IObjectTextSerializable,
    IObjectBitsSerializable,
    IBinaryContentDeserializable,
    IObjectTextContentDeserializable,
    IObjectBitsContentDeserializable
{
    #region Built-in Modes

    /// <summary>
    /// Common alpha blend mode where: RGB = SourceRGB * SourceAlpha + DestRGB * (1 - SourceAlpha), Alpha = SourceAlpha * (1 - DestAlpha) + DestAlpha
    /// </summary>
    public static readonly TargetBlendMode AlphaBlend = new(
        BlendFactor.SourceAlpha,
        BlendFactor.InverseSourceAlpha,
        BlendOperator.Add,
        BlendFactor.InverseDestAlpha,
        BlendFactor.One,
        BlendOperator.Add
    );

    /// <summary>
    /// Alpha blend that is to be used when the textures are pre-multiplied. I.e. when their RGB values are already multiplied by their Alpha.
    /// </summary>
    public static readonly TargetBlendMode AlphaBlendPreMultiplied = new(
        BlendFactor.One,
        BlendFactor.InverseSourceAlpha,
        BlendOperator.Add,
        BlendFactor.InverseDestAlpha,
        BlendFactor.One,
        BlendOperator.Add
    );

    /// <summary>
    /// Source gets set to the destination with no blending.
    /// </summary>
    public static readonly TargetBlendMode ReplaceNoBlend = new(
        BlendFactor.One,
        BlendFactor.Zero,
        BlendOperator.Add,
        BlendFactor.One,
        BlendFactor.Zero,
        BlendOperator.Add
    );

    /// <summary>
    /// Source gets added to destination.
    /// </summary>
    public static readonly TargetBlendMode Add = new(
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.Add,
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.Add
    );

    /// <summary>
    /// Source (minus dest) gets subtracted from dest.
    /// </summary>
    public static readonly TargetBlendMode SubtractSourceFromDest = new(
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.SubtractSourceFromDest,
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.SubtractSourceFromDest
    );

    /// <summary>
    /// Dest (minus source) gets subtracted from source.
    /// </summary>
    public static readonly TargetBlendMode SubtractDestFromSource = new(
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.SubtractDestFromSource,
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.SubtractDestFromSource
    );

    /// <summary>
    /// Multiplies the source and the dest.
    /// </summary>
    public static readonly TargetBlendMode Multiply = new(
        BlendFactor.DestColor,
        BlendFactor.Zero,
        BlendOperator.Add,
        BlendFactor.DestAlpha,
        BlendFactor.Zero,
        BlendOperator.Add
    );

    /// <summary>
    /// The minimum source or destination color gets chosen.
    /// </summary>
    public static readonly TargetBlendMode Min = new(
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.Min,
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.Min
    );

    /// <summary>
    /// The maximum source or destination color gets chosen.
    /// </summary>
    public static readonly TargetBlendMode Max = new(
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.Max,
        BlendFactor.One,
        BlendFactor.One,
        BlendOperator.Max
    );

    /// <summary>
    /// Built-in presets keyed by field name without regard to case. Object-text serialization uses
    /// this table to write a preset as its name and to read a name back.
    /// </summary>
    private static readonly Dictionary<string, TargetBlendMode> s_builtinModes;

    #endregion Built-in Modes

    #region Private Mask/Offset Constants

    /// <summary>
    /// Six 4-bit fields are packed into the low 24 bits of _mode, in constructor order. Every
    /// BlendFactor and BlendOperator value must therefore fit in 0..15, or a setter would spill
    /// into the next field. For example, a DestRgbFactor of 3 is stored as 3 &lt;&lt; 4 = 0x30.
    /// </summary>
    private const int MODE_SOURCE_RGB_FACTOR_OFFSET  = 0;
    private const uint MODE_SOURCE_RGB_FACTOR_MASK   = 0b_0000_0000_0000_0000_0000_0000_0000_1111;

    private const int MODE_DEST_RGB_FACTOR_OFFSET  = 4;
    private const uint MODE_DEST_RGB_FACTOR_MASK   = 0b_0000_0000_0000_0000_0000_0000_1111_0000;

    private const int MODE_RGB_OPERATOR_OFFSET  = 8;
    private const uint MODE_RGB_OPERATOR_MASK   = 0b_0000_0000_0000_0000_0000_1111_0000_0000;

    private const int MODE_SOURCE_ALPHA_FACTOR_OFFSET  = 12;
    private const uint MODE_SOURCE_ALPHA_FACTOR_MASK   = 0b_0000_0000_0000_0000_1111_0000_0000_0000;

    private const int MODE_DEST_ALPHA_FACTOR_OFFSET  = 16;
    private const uint MODE_DEST_ALPHA_FACTOR_MASK   = 0b_0000_0000_0000_1111_0000_0000_0000_0000;

    private const int MODE_ALPHA_OPERATOR_OFFSET  = 20;
    private const uint MODE_ALPHA_OPERATOR_MASK   = 0b_0000_0000_1111_0000_0000_0000_0000_0000;

    #endregion Private Mask/Offset Constants

    /// <summary>
    /// The packed value is the whole state: equality, hashing, the binary formats and the uint
    /// conversion all use it directly. A default instance has 0 in every field.
    /// </summary>
    private uint _mode;

    #region Constructors

    /// <summary>
    /// Static field initializers run before this body in textual order, so every preset is already
    /// built when it is read here. Any new public static field of this type is picked up as a named
    /// preset. A name that differs from an existing one only by case makes Add throw and fails type
    /// initialization.
    /// </summary>
    static TargetBlendMode()
    {
        // Get the default (static) TargetBlendMode objects from this class.
        Type tbmType = typeof(TargetBlendMode);
        s_builtinModes = new Dictionary<string, TargetBlendMode>(StringComparer.OrdinalIgnoreCase);
        foreach (FieldInfo fi in tbmType.GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            // Only fields of exactly this type become presets; the private dictionary is never
            // matched because only public fields are listed.
            if (fi.FieldType == tbmType)
                s_builtinModes.Add(fi.Name, (TargetBlendMode)fi.GetValue(null));
        }
    }

    /// <summary>
    /// Construct a new TargetBlendMode object.
    /// </summary>
    /// <param name="sourceRgbFactor">Source Factor for RGB channels.</param>
    /// <param name="destRgbFactor">Destination Factor for RGB channels</param>
    /// <param name="rgbOperator">The blend operator used for RGB channels</param>
    /// <param name="sourceAlphaFactor">Source Factor for Alpha channels</param>
    /// <param name="destAlphaFactor">Destination Factor for Alpha channels</param>
    /// <param name="alphaOperator">The blend operator used for Alpha channels</param>
    public TargetBlendMode(BlendFactor sourceRgbFactor, BlendFactor destRgbFactor, BlendOperator rgbOperator, BlendFactor sourceAlphaFactor, BlendFactor destAlphaFactor, BlendOperator alphaOperator) : this()
    {
        // Each property setter validates its value. An invalid factor or operator, or a *Color
        // factor for alpha, throws here, leaving the new instance unusable.
        SourceRgbFactor = sourceRgbFactor;
        DestRgbFactor = destRgbFactor;
        RgbOperator = rgbOperator;
        SourceAlphaFactor = sourceAlphaFactor;
        DestAlphaFactor = destAlphaFactor;
        AlphaOperator = alphaOperator;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets the source factor for RGB channels.
    /// </summary>
    [PortableHash]
    [Serialize(Optional = true, DefaultValue = BlendFactor.SourceAlpha, InheritMember = true)]
    public BlendFactor SourceRgbFactor
    {
        // This field sits at offset 0, so no shift is needed. Masking first keeps the neighbouring
        // fields out of the byte cast.
        readonly get => (BlendFactor)(byte)(_mode & MODE_SOURCE_RGB_FACTOR_MASK);
        set
        {
            // Undefined numeric casts are rejected before the field is cleared, so a failed set
            // leaves _mode unchanged.
            if (!Enum.IsDefined(value))
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(BlendFactor));
            _mode &= ~MODE_SOURCE_RGB_FACTOR_MASK;
            // With an offset of 0 the value is ORed in without shifting, after the old bits were
            // cleared.
            _mode |= (byte)value;
        }
    }

    /// <summary>
    /// Gets or sets the destination factor for RGB channels.
    /// </summary>
    [PortableHash]
    [Serialize(Optional = true, DefaultValue = BlendFactor.InverseSourceAlpha, InheritMember = true)]
    public BlendFactor DestRgbFactor
    {
        readonly get => (BlendFactor)((_mode & MODE_DEST_RGB_FACTOR_MASK) >> MODE_DEST_RGB_FACTOR_OFFSET);
        set
        {
            if (!Enum.IsDefined(value))
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(BlendFactor));
            _mode &= ~MODE_DEST_RGB_FACTOR_MASK;
            _mode |= ((uint)(byte)value) << MODE_DEST_RGB_FACTOR_OFFSET;
        }
    }

    /// <summary>
    /// Gets or sets the blend operator for RGB channels.
    /// </summary>
    [PortableHash]
    [Serialize(Optional = true, DefaultValue = BlendOperator.Add, InheritMember = true)]
    public BlendOperator RgbOperator
    {
        readonly get => (BlendOperator)((_mode & MODE_RGB_OPERATOR_MASK) >> MODE_RGB_OPERATOR_OFFSET);
        set
        {
            if (!Enum.IsDefined(value))
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(BlendOperator));
            _mode &= ~MODE_RGB_OPERATOR_MASK;
            _mode |= ((uint)(byte)value) << MODE_RGB_OPERATOR_OFFSET;
        }
    }

    /// <summary>
    /// Gets or sets the source factor for alpha channels.
    /// </summary>
    /// <exception cref="ArgumentException">SourceAlphaFactor cannot be set to any of the *Color values.</exception>
    [PortableHash]
    [Serialize(Optional = true, DefaultValue = BlendFactor.InverseDestAlpha, InheritMember = true)]
    public BlendFactor SourceAlphaFactor
    {
        readonly get => (BlendFactor)((_mode & MODE_SOURCE_ALPHA_FACTOR_MASK) >> MODE_SOURCE_ALPHA_FACTOR_OFFSET);
        set
        {
            if (!Enum.IsDefined(value))
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(BlendFactor));
            // Alpha factors may not use the four *Color values. Both checks run before the field
            // is touched.
            if (value is BlendFactor.SourceColor or BlendFactor.InverseSourceColor or BlendFactor.DestColor or BlendFactor.InverseDestColor)
                throw new ArgumentException("Cannot use a *Color BlendFactor with SourceAlphaFactor or DestAlphaFactor.", nameof(value));
            _mode &= ~MODE_SOURCE_ALPHA_FACTOR_MASK;
            _mode |= ((uint)(byte)value) << MODE_SOURCE_ALPHA_FACTOR_OFFSET;
        }
    }

    /// <summary>
    /// Gets or sets the destination factor for alpha channels.
    /// </summary>
    /// <exception cref="ArgumentException">DestAlphaFactor cannot be set to any of the *Color values.</exception>
    [PortableHash]
    [Serialize(Optional = true, DefaultValue = BlendFactor.One, InheritMember = true)]
    public BlendFactor DestAlphaFactor
    {
        readonly get => (BlendFactor)((_mode & MODE_DEST_ALPHA_FACTOR_MASK) >> MODE_DEST_ALPHA_FACTOR_OFFSET);
        set
        {
            if (!Enum.IsDefined(value))
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(BlendFactor));
            if (value is BlendFactor.SourceColor or BlendFactor.InverseSourceColor or BlendFactor.DestColor or BlendFactor.InverseDestColor)
                throw new ArgumentException("Cannot use a *Color BlendFactor with SourceAlphaFactor or DestAlphaFactor.", nameof(value));
            _mode &= ~MODE_DEST_ALPHA_FACTOR_MASK;
            _mode |= ((uint)(byte)value) << MODE_DEST_ALPHA_FACTOR_OFFSET;
        }
    }

    /// <summary>
    /// Gets or sets the blend operator for alpha channels.
    /// </summary>
    [PortableHash]
    [Serialize(Optional = true, DefaultValue = BlendOperator.Add, InheritMember = true)]
    public BlendOperator AlphaOperator
    {
        readonly get => (BlendOperator)((_mode & MODE_ALPHA_OPERATOR_MASK) >> MODE_ALPHA_OPERATOR_OFFSET);
        set
        {
            if (!Enum.IsDefined(value))
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(BlendOperator));
            _mode &= ~MODE_ALPHA_OPERATOR_MASK;
            _mode |= ((uint)(byte)value) << MODE_ALPHA_OPERATOR_OFFSET;
        }
    }

    #endregion Properties

    #region Public Methods

    /// <inheritdoc />
    public readonly bool Equals(TargetBlendMode other)
    {
        // Two modes are equal exactly when all six packed fields match.
        return _mode == other._mode;
    }

    /// <inheritdoc />
    public readonly override bool Equals(object obj)
    {
        if (obj is TargetBlendMode tbm)
            return Equals(tbm);
        return false;
    }

    /// <inheritdoc />
    public readonly override int GetHashCode()
    {
        // The packed value fits in 24 bits, so it is used as the hash directly and distinct modes
        // never collide.
        return (int)_mode;
    }

    /// <inheritdoc />
    public readonly override string ToString()
    {
        return $"SourceRgbFactor: {SourceRgbFactor}, DestRgbFactor: {DestRgbFactor}, RgbOperator: {RgbOperator}, SourceAlphaFactor: {SourceAlphaFactor}, DestAlphaFactor: {DestAlphaFactor}, AlphaOperator: {AlphaOperator}";
    }

    #region Serialization

    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker, MemberInfo member)
    {
        // Inside a field or void node, a value equal to a preset is written as just the preset
        // name. Everything else, including every other node kind, falls through to the
        // member-by-member write below.
        if (node is OTFieldNode || node is OTVoidNode)
            if (s_builtinModes.Values.Contains(this))
            {
                // A lambda in a struct member cannot capture this, so the value is copied to a
                // local first.
                TargetBlendMode tbm = this;
                // If two presets ever held the same value, the name written would be whichever one
                // the dictionary yields first.
                s.Write(node, s_builtinModes.First(kvp => kvp.Value == tbm).Key, member: member);
                return;
            }

        s.ReflectiveWrite(node, this, member: member);
    }

    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker, MemberInfo member)
    {
        // A field node holds a preset name, matched without regard to case. An unknown name throws
        // from the dictionary indexer.
        if (source is OTFieldNode)
            _mode = s_builtinModes[s.Read<string>(source, member: member)]._mode;
        else
        {
            // Boxed so ReflectiveRead sets members on this one heap copy. Reading into an unboxed
            // local would change a separate copy. The box starts with every field at 0.
            object val = default(TargetBlendMode);
            s.ReflectiveRead(source, val, member: member);
            _mode = ((TargetBlendMode)val)._mode;
        }
    }

    readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker, MemberInfo member)
    {
        // The binary form is the packed uint as is. Changing the field layout changes the meaning
        // of data already written this way.
        writer.Write(_mode);
    }

    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker, MemberInfo member)
    {
        // Assigned directly, without going through the property setters' checks.
        _mode = source.ReadUInt32();
    }

#region ObjectBits Serialization

    /// <summary>
    /// Same 4-byte packed value as the binary form, written to the node's own data stream.
    /// </summary>
    readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker, MemberInfo member)
    {
        using BinaryWriter writer = node.GetDataWriter();
        writer.Write(_mode);
    }

    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker, MemberInfo member)
    {
        using BinaryReader reader = source.GetDataReader();
        _mode = reader.ReadUInt32();
    }

    #endregion ObjectBits Serialization

    #endregion Serialization

    #endregion Public Methods

    #region Operators

    /// <summary>
    /// Compares two TargetBlendModes.
    /// </summary>
    /// <param name="tbm1">First TargetBlendMode.</param>
    /// <param name="tbm2">Second TargetBlendMode.</param>
    /// <returns>Whether the two TargetBlendModes are equal</returns>
    public static bool operator ==(TargetBlendMode tbm1, TargetBlendMode tbm2)
    {
        return tbm1.Equals(tbm2);
    }

    /// <summary>
    /// Compares two TargetBlendModes.
    /// </summary>
    /// <param name="tbm1">First TargetBlendMode.</param>
    /// <param name="tbm2">Second TargetBlendMode.</param>
    /// <returns>Whether the two TargetBlendModes are NOT equal</returns>
    public static bool operator !=(TargetBlendMode tbm1, TargetBlendMode tbm2)
    {
        return !tbm1.Equals(tbm2);
    }

    /// <summary>
    /// Gets the TargetBlendMode as a uint.
    /// </summary>
    /// <param name="tbm">TargetBlendMode object.</param>
    /// <returns>uint representation of the TargetBlendMode.</returns>
    public static explicit operator uint(TargetBlendMode tbm)
    {
        // Exposes the raw packed layout; only the low 24 bits are used.
        return tbm._mode;
    }

    #endregion Operators
}
