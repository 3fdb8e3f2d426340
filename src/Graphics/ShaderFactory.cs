using Ixmeno.Collections;
using Ixmeno.IO;
using Ixmeno.ObjectText;
using Ixmeno.Pooling;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ixmeno.Graphics;

/// <summary>
/// A factory used to create and cache <see cref="Shader"/> instances.
/// </summary>
public abstract class ShaderFactory : IEnumerable<Shader>, IObjectTextSerializer, IObjectTextDeserializer
{
    /// <summary>
    /// Cache identity of a shader: the file path plus both entry points, so one file loaded with
    /// different entry points gets separate entries. Any field added to Equals must also go into
    /// GetHashCode.
    /// </summary>
    private readonly struct ShaderKey: IEquatable<ShaderKey>
    {
        private readonly AbsolutePath _filePath;
        private readonly string _vertEntryPoint;
        private readonly string _pixEntryPoint;

        public ShaderKey(AbsolutePath filePath, string vertEntryPoint, string pixEntryPoint)
        {
            _filePath = filePath;
            _vertEntryPoint = vertEntryPoint;
            _pixEntryPoint = pixEntryPoint;
        }

        public ShaderKey(Shader shader)
        {
            _filePath = shader.CreateParams.FilePath;
            _vertEntryPoint = shader.CreateParams.VertexEntryPoint;
            _pixEntryPoint = shader.CreateParams.PixelEntryPoint;
        }

        public bool Equals(ShaderKey other)
        {
            return Equals(_filePath, other._filePath) && _vertEntryPoint == other._vertEntryPoint &&
                   _pixEntryPoint == other._pixEntryPoint;
        }

        public override bool Equals(object? obj)
        {
            return obj is ShaderKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_filePath, _vertEntryPoint, _pixEntryPoint);
        }
    }
    
    /// <summary>
    /// Each key maps to its shaders, held weakly. Load and Create add entries; only GetEnumerator
    /// removes them, once a collection yields no shader.
    /// </summary>
    private readonly Dictionary<ShaderKey, WeakCollection<Shader>> _shaders = new();

    /// <summary>
    /// Gets and sets the shader cache used to load shaders containing tokens.
    /// </summary>
    public IShaderCache? ShaderCache { get; set; }

    /// <summary>
    /// Loads a shader at the file located at <paramref name="filepath"/>.
    /// </summary>
    /// <param name="filepath">The file of the shader to load.</param>
    /// <param name="vertexEntryPoint">The entry point of the vertex shader.</param>
    /// <param name="pixelEntryPoint">The entry point of the pixel shader.</param>
    /// <param name="useExisting">If true, any current factory cached shaders whose <see cref="ShaderCreateParams.FilePath"/> is equal to <paramref name="filepath"/> will be returned instead.</param>
    /// <returns>The loaded <see cref="Shader"/>.</returns>
    /// <exception cref="PathFormatException">If <paramref name="filepath"/> is not a valid absolute path.</exception>
    /// <exception cref="FileNotFoundException">If <paramref name="filepath"/> does not exist.</exception>
    [return: NotNullIfNotNull("filepath")]
    public Shader? Load(string? filepath, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix", bool useExisting = true)
    {
        if (vertexEntryPoint is null)
        {
            throw new ArgumentNullException(nameof(vertexEntryPoint));
        }

        if (pixelEntryPoint is null)
        {
            throw new ArgumentNullException(nameof(pixelEntryPoint));
        }

        if (filepath is null)
        {
            return null;
        }

        // The path is built before any lock or cache entry, so a malformed path throws without
        // leaving an entry behind.
        AbsolutePath absPath = new AbsolutePath(filepath);
        
        WeakCollection<Shader> shaderCollection;

        // The dictionary lock is released before loading, so loads for different keys do not wait
        // on each other. Only callers sharing a key serialize, on that key's collection.
        lock (_shaders)
        {
            var key = new ShaderKey(absPath, vertexEntryPoint, pixelEntryPoint);

            if (!_shaders.TryGetValue(key, out shaderCollection!))
            {
                _shaders.Add(key, shaderCollection = new WeakCollection<Shader>(8, autoReclaim: false));
            }
        }

        lock (shaderCollection)
        {
            // Loading happens inside the collection lock. Two concurrent calls for the same key
            // with useExisting therefore load once and both get the same shader.
            if (useExisting)
            {
                var existing = shaderCollection.FirstOrDefault();

                if (existing is not null)
                {
                    return existing;
                }
            }
            
            // If LoadShader throws, the collection stays registered and empty until the next
            // enumeration removes it.
            var shader = LoadShader(absPath, vertexEntryPoint, pixelEntryPoint);
            
            shaderCollection.Add(shader);

            return shader;
        }
    }

    /// <summary>
    /// Creates a new shader from bytes representing some text.
    /// </summary>
    /// <param name="textBytes">The bytes to use to create the shader.</param>
    /// <param name="vertexEntryPoint">The entry point of the vertex shader.</param>
    /// <param name="pixelEntryPoint">The entry point of the pixel shader.</param>
    /// <returns>The new shader.</returns>
    ///<exception cref="ArgumentNullException">If <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/> is null.</exception>
    [return: NotNullIfNotNull("textBytes")]
    public Shader? Create(byte[]? textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
    {
        if (vertexEntryPoint is null)
        {
            throw new ArgumentNullException(nameof(vertexEntryPoint));
        }

        if (pixelEntryPoint is null)
        {
            throw new ArgumentNullException(nameof(pixelEntryPoint));
        }
        
        if (textBytes is null)
        {
            return null;
        }

        // Text-created shaders are never reused: each call adds a new one. The key comes from the
        // CreateParams that CreateShader set, not from the arguments.
        var shader = CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);

        WeakCollection<Shader> shaderCollection;
        lock (_shaders)
        {
            var key = new ShaderKey(shader);
            
            if (!_shaders.TryGetValue(key, out shaderCollection!))
            {
                _shaders.Add(key, shaderCollection = new WeakCollection<Shader>(8, autoReclaim: false));
            }
        }

        lock (shaderCollection)
        {
            shaderCollection.Add(shader);
        }

        return shader;
    }
    
    /// <summary>
    /// Creates a new shader from a string.
    /// </summary>
    /// <param name="text">The text to use to create the shader.</param>
    /// <param name="vertexEntryPoint">The entry point of the vertex shader.</param>
    /// <param name="pixelEntryPoint">The entry point of the pixel shader.</param>
    /// <returns>The new shader.</returns>
    /// <exception cref="ArgumentNullException">If <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/> is null.</exception>
    [return: NotNullIfNotNull("text")]
    public Shader? Create(string? text, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
    {
        // Unlike the byte overload, a null text returns null before the entry points are checked.
        if (text is null)
        {
            return null;
        }

        // ASCII encoding turns every non-ASCII character, including ones in comments, into '?'.
        var bytes = Encoding.ASCII.GetBytes(text);

        return Create(bytes, vertexEntryPoint, pixelEntryPoint);
    }

    /// <summary>
    /// Creates a new shader from a text file.
    /// </summary>
    /// <param name="reader">The text to use to create the shader.</param>
    /// <param name="vertexEntryPoint">The entry point of the vertex shader.</param>
    /// <param name="pixelEntryPoint">The entry point of the pixel shader.</param>
    /// <returns>The new shader.</returns>
    /// <exception cref="ArgumentNullException">If <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/> is null.</exception>
    [return: NotNullIfNotNull("reader")]
    public Shader? Create(TextReader? reader, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
    {
        if (reader is null)
        {
            return null;
        }

        // The reader is read to its end and is not disposed here, so the caller keeps ownership.
        return Create(reader.ReadToEnd(), vertexEntryPoint, pixelEntryPoint);
    }
    
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>Returns an enumerator that iterates through the collection.</summary>
    /// <returns>An enumerator that can be used to iterate through the collection.</returns>
    public IEnumerator<Shader> GetEnumerator()
    {
        // The dictionary lock and the current collection's lock stay held across each yield. Load
        // and Create on other threads block until the enumeration finishes or the enumerator is
        // disposed.
        lock (_shaders)
        {
            TempList<ShaderKey>? toRemove = null;
            try
            {
                foreach (var (key, collection) in _shaders)
                {
                    lock (collection)
                    {
                        // Stays true only when the collection yielded no shader, which marks its key
                        // for removal.
                        bool empty = true;
                        foreach (var shader in collection)
                        {
                            yield return shader;
                            empty = false;
                        }

                        if (empty)
                        {
                            collection.Dispose();
                            toRemove ??= TempList<ShaderKey>.Alloc();
                            toRemove.Add(key);
                        }
                    }
                }
            }
            finally
            {
                // Keys are removed after the outer loop because changing a dictionary during its own
                // enumeration throws.
                if (toRemove is not null)
                {
                    foreach (var key in toRemove)
                    {
                        _shaders.Remove(key);
                    }

                    toRemove.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Loads a shader at the file located at <paramref name="filepath"/>.
    /// </summary>
    /// <param name="filepath">The file of the shader to load.</param>
    /// <param name="vertexEntryPoint">The entry point of the vertex shader.</param>
    /// <param name="pixelEntryPoint">The entry point of the pixel shader.</param>
    /// <returns>The loaded <see cref="Shader"/>.</returns>
    /// <exception cref="PathFormatException">If <paramref name="filepath"/> is not a valid absolute path.</exception>
    /// <exception cref="FileNotFoundException">If <paramref name="filepath"/> does not exist.</exception>
    protected abstract Shader LoadShader(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint);

    protected abstract Shader CreateShader(byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint);

    bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        // Any Shader subtype can be written, but CanRead accepts the exact Shader type only.
        return typeof(Shader).IsAssignableFrom(type);
    }

    void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
    {
        ArgumentNullException.ThrowIfNull(s);
        ArgumentNullException.ThrowIfNull(node);
        
        Shader? shader = (Shader?)obj;
        // A null shader is written as an empty path. A shader whose path converts to null cannot
        // be written.
        string? filePath = shader is not null ? (string?)(FilePath)shader.CreateParams.FilePath : "";

        if (filePath is null)
        {
            throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");
        }

        // A field node with the default entry points keeps the short form, just the path. Any
        // other entry point turns the node into a group.
        if (node is OTFieldNode)
        {
            if (shader is null ||
                (shader.CreateParams.VertexEntryPoint == "vert" && shader.CreateParams.PixelEntryPoint == "pix"))
            {
                s.Write(node, (FilePath)filePath);
                return;
            }
        }

        var group = node as OTGroupNode ?? OTGroupNode.Replace(node);

        // Empty or default values are left out unless the group already holds that key. In that
        // case the key is overwritten, so no stale value survives.
        if (filePath != "" || group.Contains("File"))
        {
            s.WriteToPath(group, "File", (FilePath)filePath);
        }

        if (shader is not null)
        {
            if (shader.CreateParams.VertexEntryPoint != "vert" || group.Contains("VertexEntryPoint"))
            {
                s.WriteToPath(group, "VertexEntryPoint", shader.CreateParams.VertexEntryPoint);
            }
            
            if (shader.CreateParams.PixelEntryPoint != "pix" || group.Contains("PixelEntryPoint"))
            {
                s.WriteToPath(group, "PixelEntryPoint", shader.CreateParams.PixelEntryPoint);
            }
        }
    }

    bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        return type == typeof(Shader);
    }

    object? IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
    {
        ArgumentNullException.ThrowIfNull(s);
        ArgumentNullException.ThrowIfNull(node);

        AbsolutePath? filePath = null;
        // These defaults match the values Write leaves out, so omitted entry points round-trip.
        string vertexEntryPoint = "vert";
        string pixelEntryPoint = "pix";
        
        if (node is OTFieldNode)
        {
            // Read as a plain string first so an empty path means no file, and Load then returns
            // null instead of parsing an empty absolute path.
            var path = s.Read<string>(node);

            if (path != "")
            {
                filePath = s.Read<AbsolutePath>(node);
            }
        }
        else
        {
            var group = (OTGroupNode)node;

            if (group.Contains("File"))
            {
                var path = s.Read<string>(group["File"]);
                if (path != "")
                {
                    filePath = s.Read<AbsolutePath>(group["File"]);
                }
            }

            if (group.Contains("VertexEntryPoint"))
            {
                vertexEntryPoint = s.Read<string>(group["VertexEntryPoint"]);
            }
            
            if (group.Contains("PixelEntryPoint"))
            {
                pixelEntryPoint = s.Read<string>(group["PixelEntryPoint"]);
            }
        }

        // Goes through Load with useExisting on, so a read reuses a cached shader with the same
        // key. A missing or empty File yields null.
        return Load((string?)(FilePath?)filePath, vertexEntryPoint, pixelEntryPoint);
    }
}
