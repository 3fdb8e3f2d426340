/*
 * Packs a stencil state into one 32-bit value: test mask, write mask, reference value, comparison
 * and modification. The properties read and write their bit ranges of that value, so equality and
 * hashing compare the whole word and the binary formats store it as one uint. Public static fields
 * of this type are collected by name in a static constructor. Text output then writes a matching
 * built-in mode as its name, and text input accepts either such a name or a group of properties.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ixmeno.Graphics;

/// <summary>
/// Represents the different stencil masking modes used to determine whether a mask can render pixels into the stencil
/// mask and when other objects can render into those pixels.
/// </summary>
#pragma warning disable CA1066
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct StencilBufferMode: 
    IEquatable<StencilBufferMode>, 
    IBinarySerializable, 
    IObjectTextSerializable,
    IObjectBitsSerializable,
    IBinaryContentDeserializable,
    IObjectTextContentDeserializable,
    IObjectBitsContentDeserializable
{
    /// <summary>
    /// Bit layout of _mode: test mask in bits 0-7, write mask 8-15, reference 16-23, comparison
    /// 24-27 and modification 28-31. The last two get four bits each.
    /// </summary>
    private const int MODE_TEST_MASK_OFFSET = 0;
    private const uint MODE_TEST_MASK_MASK = 0xFF;
    private const int MODE_WRITE_MASK_OFFSET = 8;
    private const uint MODE_WRITE_MASK_MASK = 0xFF00;
    private const int MODE_REFERENCE_OFFSET = 16;
    private const uint MODE_REFERENCE_MASK = 0xFF0000;
    private const int MODE_COMPARISON_OFFSET = 24;
    private const uint MODE_COMPARISON_MASK = 0xF000000;
    private const int MODE_MODIFICATION_OFFSET = 28;
    private const uint MODE_MODIFICATION_MASK = 0xF0000000;

    /// <summary>
    /// Disables stencil buffering.
    /// </summary>
    public static readonly StencilBufferMode Disabled = new(0,
        0,
        0,
        StencilComparison.AlwaysPass,
        StencilModification.None);

    /// <summary>
    /// Names are matched case-insensitively, so text "disabled" and "Disabled" resolve to the same
    /// mode.
    /// </summary>
    private static readonly Dictionary<string, StencilBufferMode> s_builtinModes = new(StringComparer.OrdinalIgnoreCase);
        
    /// <summary>
    /// Static field initializers run before this body, so Disabled already holds its value when
    /// reflection reads it here.
    /// </summary>
    static StencilBufferMode()
    {
        var type = typeof(StencilBufferMode);
        foreach (var fieldInfo in type.GetFields(BindingFlags.Static | BindingFlags.Public))
        {
            // Only fields of type StencilBufferMode are collected; any other public static field
            // is skipped.
            if (fieldInfo.FieldType == type)
            {
                s_builtinModes.Add(fieldInfo.Name, (StencilBufferMode)fieldInfo.GetValue(null)!);
            }
        }
    }

    private uint _mode;

    /// <summary>
    /// Gets the mask is used along with <see cref="Comparison"/> to determine if the stencil mask is rendered.
    /// </summary>
    [Serialize(Optional = true, DefaultValue = (byte)0xFF, InheritMember = true)]
    [PortableHash]
    public byte TestMask
    {
        readonly get => (byte)_mode;
        // Clears the low byte, then ORs the value in. For example, _mode 0x12345678 with TestMask
        // 0xAB gives 0x123456AB.
        set => _mode = (_mode & ~MODE_TEST_MASK_MASK) | value;
    }

    /// <summary>
    /// Gets the mask used by stencil buffer write operations.
    /// </summary>
    [Serialize(Optional = true, DefaultValue = (byte)0xFF, InheritMember = true)]
    [PortableHash]
    public byte WriteMask
    {
        // Shifting right by 8 and truncating to byte isolates bits 8-15; 0x12345678 gives 0x56.
        readonly get => (byte) (_mode >> MODE_WRITE_MASK_OFFSET);
        set => _mode = (_mode & ~MODE_WRITE_MASK_MASK) | ((uint)value << MODE_WRITE_MASK_OFFSET);
    }

    /// <summary>
    /// Gets the reference value used by stencil comparisons.
    /// </summary>
    [Serialize(Optional = true, DefaultValue = (byte)0, InheritMember = true)]
    [PortableHash]
    public byte Reference
    {
        // Shifting by 16 and truncating isolates bits 16-23; 0x12345678 gives 0x34.
        readonly get => (byte)(_mode >> MODE_REFERENCE_OFFSET);
        set => _mode = (_mode & ~MODE_REFERENCE_MASK) | ((uint)value << MODE_REFERENCE_OFFSET);
    }

    /// <summary>
    /// Gets the operation used by the stencil test to determine if the stencil mask is rendered.
    /// </summary>
    [Serialize(Optional = true, DefaultValue = StencilComparison.AlwaysPass, InheritMember = true)]
    [PortableHash]
    public StencilComparison Comparison
    {
        // Masking before the shift keeps the modification bits out of the result; 0x12345678 gives
        // 0x2.
        readonly get => (StencilComparison)(byte) ((_mode & MODE_COMPARISON_MASK) >> MODE_COMPARISON_OFFSET);
        set
        {
            // An undefined enum value throws before _mode changes, so the stored fields stay as
            // they were.
            if (!Enum.IsDefined(value))
            {
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(StencilComparison));
            }
            _mode = (_mode & ~MODE_COMPARISON_MASK) | ((uint)(byte)value << MODE_COMPARISON_OFFSET);
        }
    }

    /// <summary>
    /// Gets a value determining what operation is used to modify the existing contents of a stencil buffer pixel.
    /// </summary>
    [Serialize(Optional = true, DefaultValue = StencilModification.ReplaceWithReference, InheritMember = true)]
    [PortableHash]
    public StencilModification Modification
    {
        // The mask keeps only the top four bits, which are then shifted down; 0x12345678 gives
        // 0x1.
        readonly get => (StencilModification)(byte) ((_mode & MODE_MODIFICATION_MASK) >> MODE_MODIFICATION_OFFSET);
        set
        {
            if (!Enum.IsDefined(value))
            {
                throw new InvalidEnumArgumentException(nameof(value), (byte)value, typeof(StencilModification));
            }
            _mode = (_mode & ~MODE_MODIFICATION_MASK) | ((uint)(byte)value << MODE_MODIFICATION_OFFSET);
        }
    }

    public StencilBufferMode(byte testMask, byte writeMask, byte reference, StencilComparison comparison,
        StencilModification modification)
    {
        // The setters read and mask _mode, so it has to hold zero before the first of them runs.
        _mode = 0;
        
        TestMask = testMask;
        WriteMask = writeMask;
        Reference = reference;
        Comparison = comparison;
        Modification = modification;
    }
    
    /// <summary>
    /// Comparing the packed word compares all five fields at once.
    /// </summary>
    public readonly bool Equals(StencilBufferMode other)
    {
        return _mode == other._mode;
    }

    public override readonly bool Equals(object? obj)
    {
        return obj is StencilBufferMode stencilBufferMode && Equals(stencilBufferMode);
    }

    public override readonly int GetHashCode()
    {
        // The unchecked cast keeps the bit pattern, so values at or above 0x80000000 give negative
        // hashes.
        return unchecked((int)_mode);
    }

    public override readonly string ToString()
    {
        return $"TestMask: {TestMask}, WriteMask: {WriteMask}, Reference: {Reference}, Comparison: {Comparison}, Modification: {Modification}";
    }

    public static bool operator ==(StencilBufferMode sbm1, StencilBufferMode sbm2) => sbm1.Equals(sbm2);

    public static bool operator !=(StencilBufferMode sbm1, StencilBufferMode sbm2) => !sbm1.Equals(sbm2);

    public static explicit operator uint(StencilBufferMode sbm) => sbm._mode;

    readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Writes the four-byte packed word; the binary ReadContentFrom reads it back as a UInt32.
        writer.Write(_mode);
    }

    readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        using var writer = node.GetDataWriter();
        writer.Write(_mode);
    }

    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // A built-in name can only go into a field or void node; other nodes, and modes matching
        // no built-in, are written property by property.
        if (node is OTFieldNode or OTVoidNode)
        {
            if (s_builtinModes.Values.Contains(this))
            {
                // A lambda in a struct cannot capture this, so a copy is captured for the
                // comparison.
                var wrapper = this;
                // The key of the first built-in equal to this mode is written, which the text
                // reader looks up again by name.
                s.Write(node, s_builtinModes.First(kvp => kvp.Value == wrapper).Key);
                return;
            }
        }
        
        s.ReflectiveWrite(node, this, null, member);
    }

    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        _mode = source.ReadUInt32();
    }

    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        using var reader = source.GetDataReader();
        _mode = reader.ReadUInt32();
    }

    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        if (source is OTFieldNode)
        {
            // A field node must hold a built-in name; the dictionary indexer throws
            // KeyNotFoundException for an unknown one.
            _mode = s_builtinModes[s.Read<string>(source, member: member)]._mode;
        }
        else
        {
            // The struct is boxed so ReflectiveRead can set its properties on one shared copy. It
            // starts from a zero mode, and the packed word is then copied out of the box.
            object wrapper = new StencilBufferMode();
            s.ReflectiveRead(source, wrapper, member: member);
            _mode = ((StencilBufferMode)wrapper)._mode;
        }
    }
}
#pragma warning restore CA1066
