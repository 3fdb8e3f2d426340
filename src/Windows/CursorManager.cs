/*
 * Creates and tracks cursors for a window back end, and reads and writes them as object text.
 * Subclasses supply the actual cursor objects through CreateCursor and CreateOSCursor. This class
 * caches one OS cursor per OSCursor value in a dictionary and keeps cursors made from files,
 * streams or texture data in a WeakCollection. Enumeration yields the OS cursors first, then the
 * others, and Load by path searches that same sequence to reuse a cursor for a file. Reading goes
 * back through Load and GetOSCursor, so a path or OS cursor that already has a cursor reuses it.
 */
using System.Collections;
using System.ComponentModel;
using Ixmeno.Collections;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.IO;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.ObjectText;

namespace Ixmeno.Windows;

public abstract class CursorManager : IEnumerable<Cursor>, IObjectTextSerializer, IObjectTextDeserializer
{
    readonly Dictionary<OSCursor, Cursor> _osCursors = [];
    readonly WeakCollection<Cursor> _cursors = new(8, false);

    public abstract Cursor CurrentCursor
    {
        get;
        set;
    }

    public abstract bool ShowCursor
    {
        get;
        set;
    }

    public abstract float CursorScale
    {
        get;
        set;
    }

    protected abstract Cursor CreateCursor(TextureData data, bool ownsData, AbsolutePath? filepath, IntVector2 hotSpot, float scale);
    protected abstract Cursor CreateOSCursor(OSCursor osCursor);

    /// <summary>
    /// Undefined enum values are rejected before they can be cached. Each defined value is created
    /// on its first request, and the same cursor is returned afterwards.
    /// </summary>
    public Cursor GetOSCursor(OSCursor osCursor)
    {
        if (!Enum.IsDefined(osCursor))
            throw new InvalidEnumArgumentException(nameof(osCursor), (int)osCursor, typeof(OSCursor));

        if (!_osCursors.TryGetValue(osCursor, out var cursor))
        {
            cursor = CreateOSCursor(osCursor);
            _osCursors.Add(osCursor, cursor);
        }

        return cursor;
    }

    public Cursor Load(string filepath, IntVector2 hotSpot = default, float scale = 1, bool useExisting = true)
    {
        ArgumentNullException.ThrowIfNull(filepath);

        // The match is by file alone, so a reused cursor keeps the hot spot and scale it was first
        // loaded with, even if this call asks for others.
        if (useExisting)
        {
            // OS cursors and cursors made from a stream or data have no file and are skipped.
            var existing = this.FirstOrDefault(cur => cur.File is not null && cur.File.Equals(filepath));
            if (existing != null)
                return existing;
        }

        var data = TextureData.LoadFrom(filepath);
        // ownsData is true because the texture data was loaded here; Create passes false because
        // its caller supplied the data.
        var cursor = CreateCursor(data, true, new AbsolutePath(filepath), hotSpot, scale);
        _cursors.Add(cursor);

        return cursor;
    }

    public Cursor Load(Stream stream, IntVector2 hotSpot = default, float scale = 1)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var data = TextureData.LoadFrom(stream);
        var cursor = CreateCursor(data, true, null, hotSpot, scale);
        _cursors.Add(cursor);

        return cursor;
    }

    public Cursor Create(TextureData data, IntVector2 hotSpot = default, float scale = 1)
    {
        ArgumentNullException.ThrowIfNull(data);

        // Any format other than ARGB throws before a cursor is made.
        if (data.Format != TextureFormat.ARGB)
            throw new InvalidOperationException("Cannot create a Cursor from a compressed TextureData.");

        var cursor = CreateCursor(data, false, null, hotSpot, scale);
        _cursors.Add(cursor);

        return cursor;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<Cursor> GetEnumerator()
    {
        foreach (var cursor in _osCursors.Values)
            yield return cursor;

        foreach (var cursor in _cursors)
            yield return cursor;
    }

    bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
    {
        // Accepts Cursor and its subclasses, while CanRead accepts only Cursor itself.
        return typeof(Cursor).IsAssignableFrom(type);
    }

    /// <summary>
    /// The mirror of Read: an OS cursor as a group with OSCursor, a file cursor as its path alone
    /// or, when it has a hot spot or scale, as a group with File, HotSpot and Scale.
    /// </summary>
    void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object? obj, Type type, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member)
    {
        ArgumentNullException.ThrowIfNull(s);
        ArgumentNullException.ThrowIfNull(node);

        // A null object, or one that is not a Cursor, stops here with a SerializeException.
        var cursor = obj as Cursor ?? throw new SerializeException("Cannot serialize a null Cursor.");

        if (cursor.CreateParams.OSCursor is OSCursor osCursor)
        {
            // A field node is swapped for a group through OTGroupNode.Replace, because the OS form
            // needs a named child.
            var osGroup = node as OTGroupNode ?? OTGroupNode.Replace(node);
            // Read prefers File over OSCursor, so a File left in the group would win.
            if (osGroup.Contains("File"))
                osGroup.LocalChildren.Remove(osGroup["File"]);
            s.WriteToPath(osGroup, "OSCursor", osCursor);
            return;
        }

        if (cursor.File is null)
            throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file nor an OS cursor.");

        // The bare-path form is used only for a non-group node with a zero hot spot and scale 1;
        // an existing group always keeps the group form.
        if (node is not OTGroupNode && cursor.CreateParams.HotSpot == IntVector2.Zero && cursor.CreateParams.Scale == 1)
        {
            s.Write(node, (FilePath)cursor.File);
            return;
        }

        var group = node as OTGroupNode ?? OTGroupNode.Replace(node);
        s.WriteToPath(group, "File", (FilePath)cursor.File);
        // A HotSpot or Scale already in the group is rewritten even at its default value, so a
        // stale value from earlier text is not read back.
        if (cursor.CreateParams.HotSpot != IntVector2.Zero || group.Contains("HotSpot"))
            s.WriteToPath(group, "HotSpot", cursor.CreateParams.HotSpot);
        if (cursor.CreateParams.Scale != 1 || group.Contains("Scale"))
            s.WriteToPath(group, "Scale", cursor.CreateParams.Scale);
    }

    bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
    {
        return type == typeof(Cursor);
    }

    object? IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode? node, Type type, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member)
    {
        ArgumentNullException.ThrowIfNull(s);
        ArgumentNullException.ThrowIfNull(node);

        if (node is OTFieldNode)
        {
            // A bare path means a zero hot spot and scale 1, matching the short form that Write
            // emits.
            var file = s.Read<AbsolutePath>(node);
            return Load(file, scale: 1);
        }
        else
        {
            // Any node that is neither a field nor a group fails this cast with an
            // InvalidCastException.
            var groupNode = (OTGroupNode)node;

            // File is checked first, so a group holding both File and OSCursor loads the file.
            if (groupNode.Contains("File"))
            {
                var file = s.Read<AbsolutePath>(groupNode["File"]);

                var hotSpot = IntVector2.Zero;
                if (groupNode.Contains("HotSpot"))
                    hotSpot = s.Read<IntVector2>(groupNode["HotSpot"]);

                var scale = 1f;
                if (groupNode.Contains("Scale"))
                    scale = s.Read<float>(groupNode["Scale"]);

                // Load runs with useExisting left true, so a file already loaded is returned as it
                // is, ignoring this hot spot and scale.
                return Load(file, hotSpot, scale);
            }
            else if (groupNode.Contains("OSCursor"))
            {
                var osCursor = s.Read<OSCursor>(groupNode["OSCursor"]);
                return GetOSCursor(osCursor);
            }
            else
            {
                throw new DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
            }
        }
    }
}
