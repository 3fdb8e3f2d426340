/*
 * Provides a graphics backend that discards draw, clear and shader-state calls but still hands out
 * working resource objects. Textures keep their pixels in an in-memory TextureData. Graphics
 * arrays keep their elements in aligned native memory. Render targets, fonts and shaders are
 * lightweight placeholders that report sizes or empty results. Each factory is constructed with
 * this manager and passes it to the objects it creates, so their GetGraphicsManager returns this
 * instance; screenshots and render-target pointer access throw NotSupportedException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;
using Ixmeno.IO;
using Ixmeno.Windows;

namespace Ixmeno.Graphics.Null
{
	/// <summary>
	/// A <see cref="GraphicsManager"/> implementation that does not require a graphics device to function.
	/// </summary>
	/// <remarks>
	/// This can be used to verify that code does not call graphics device dependent functionality
	/// since it will throw exceptions whenever any of such functionality is used.
	/// It can also be use to profile the CPU side costs of render trees.
	/// </remarks>
	public class NullGraphicsManager : GraphicsManager
	{
		/// <inheritdoc/>
		public override bool CanRender => true;

		/// <inheritdoc/>
		public override TextureFactory Textures { get; }

		/// <inheritdoc/>
		public override ShaderFactory Shaders { get; }

		/// <inheritdoc/>
		public override FontFactory Fonts { get; }

		/// <inheritdoc/>
		public override GraphicsCapabilities Capabilities { get; } = new GraphicsCapabilities(new IntVector2(8192, 8192), false);

		/// <summary>
		/// Textures, Shaders and Fonts are assigned before InitDefaultShader is called, so any use
		/// of those factories from that call finds them already set.
		/// </summary>
		public NullGraphicsManager(Window win) : base(win)
		{
			Textures = new NullTextureFactory(this);
			Shaders = new NullShaderFactory(this);
			Fonts = new NullFontFactory(this);

			InitDefaultShader();
		}

		/// <inheritdoc/>
		public override DrawEnder BeginDraw()
		{
			// Hands back the base class's draw ender without doing any device work; EndDraw below
			// is likewise empty, so a BeginDraw/EndDraw pair costs nothing here.
			return _drawEnder;
		}

		/// <inheritdoc/>
		public override void EndDraw()
		{
		}

		/// <inheritdoc/>
		public override void Draw<T>(in T primitive)
		{
		}

		/// <inheritdoc/>
		public override void Draw<T>(GraphicsArray<T> array, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2, T3>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2, T3, T4>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2, T3, T4, T5>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2, T3, T4, T5, T6>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, GraphicsArray<T7> array7, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7, T8>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, GraphicsArray<T7> array7, GraphicsArray<T8> array8, int start, int count)
		{
		}

		/// <inheritdoc/>
		public override void Clear(Color? color, float? depth, byte? stencil)
		{
		}

		/// <inheritdoc/>
		public override RenderTarget CreateRenderTarget(IntVector2 size, bool depthStencil = false, int mipLevels = 1)
		{
			// The requested count is checked against the maximum chain length this size allows
			// before the zero case is resolved, so an oversized request throws instead of being
			// clamped.
			int maxLevels = TextureData.CalculateMaxMipmapLevels(size);
			if(mipLevels > maxLevels)
				throw new ArgumentOutOfRangeException(nameof(mipLevels), "mipLevels is greater than the maximum number of mipmap levels for the given pixel size.");

			// A mipLevels of 0 asks for the full chain and is replaced with maxLevels, so the
			// render target always stores a concrete count.
			if(mipLevels == 0)
				mipLevels = maxLevels;

			return new NullRenderTarget(this, size, depthStencil, mipLevels);
		}

		/// <inheritdoc/>
		public override GraphicsArray<T> CreateGraphicsArray<T>(int size, PerformanceMode perfMode)
		{
			// Only the element count and performance mode reach the array, which reserves native
			// memory for size elements without zeroing it.
			return new NullGraphicsArray<T>(size, perfMode);
		}

		/// <inheritdoc/>
		public override GraphicsArray<T> CreateGraphicsArray<T>(T[] initData, PerformanceMode perfMode)
		{
			// Only initData.Length is used here, to size the native block.
			return new NullGraphicsArray<T>(initData.Length, perfMode);
		}

		/// <inheritdoc/>
		public override TextureData GetLastFrameScreenShot()
		{
			// There is no back buffer to read pixels from, so both screenshot methods throw rather
			// than returning an image or a task.
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public override Task<TextureData> GetEndOfFrameScreenShot()
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public override void CopyBackBufferTo(RenderTarget target, IntRect sourceRect, IntVector2 destLoc, bool copyRgba = true, bool copyDepthStencil = false)
		{
		}

		/// <inheritdoc/>
		public override string GetDebugText()
		{
			// The debug text is only the runtime type name, so a subclass would report its own
			// name.
			return GetType().Name;
		}

		/// <inheritdoc/>
		protected override void OnStateChanged(RenderStateProperty changedProperty)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentBoolConstantChanged(ShaderConstant curConstant, bool value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentIntConstantChanged(ShaderConstant curConstant, int value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentFloatConstantChanged(ShaderConstant curConstant, float value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentVector2ConstantChanged(ShaderConstant curConstant, Vector2 value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentVector3ConstantChanged(ShaderConstant curConstant, Vector3 value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentVector4ConstantChanged(ShaderConstant curConstant, Vector4 value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentColorConstantChanged(ShaderConstant curConstant, Color value)
		{
		}

		/// <inheritdoc/>
		protected override unsafe void OnCurrentMatrixConstantChanged(ShaderConstant curConstant, Matrix* value)
		{
		}

		/// <inheritdoc/>
		protected override void OnCurrentTextureConstantChanged(ShaderConstant curConstant, Texture value)
		{
		}

		/// <summary>
		/// Stands in for a device texture by holding its pixels in a TextureData, so indexing,
		/// sizes, mip counts and raw pointers all come from that in-memory data.
		/// </summary>
		private class NullTexture : Texture
		{
			public NullTexture(NullGraphicsManager gfx, TextureData data, bool ownsData, CreationParameters createParams, PerformanceMode perfMode, IntVector2 sourceSize)
				: base(createParams, perfMode, sourceSize)
			{
				_gfx = gfx;
				// When the caller keeps ownership of data, a clone is taken so that this texture
				// can dispose its own copy without touching the caller's.
				_data = ownsData ? data : data.Clone();
			}

			~NullTexture()
			{
				Dispose(false);
			}

			public override IntColor this[int x, int y, int mipLevel = 0]
			{
				get => _data[x, y, mipLevel];
				set => _data[x, y, mipLevel] = value;
			}

			/// <summary>
			/// Size and mip count are read from the held data rather than from the sourceSize
			/// passed to the base constructor.
			/// </summary>
			public override IntVector2 ActualSize => _data.PixelSize;
			public override int MipLevels => _data.MipLevels;
			/// <summary>
			/// Linear is only the initial value; NullTextureFactory overwrites SampleMode, UMode
			/// and VMode right after construction.
			/// </summary>
			public override TextureSampleMode SampleMode { get; set; } = TextureSampleMode.Linear;
			public override TextureUVMode UMode { get; set; }
			public override TextureUVMode VMode { get; set; }
			public override string DebugName { get; set; }
			protected override void Dispose(bool disposing)
			{
				// The base disposal runs first, then the held TextureData is released, on both
				// explicit disposal and finalization.
				base.Dispose(disposing);
				_data.Dispose();
			}

			/// <inheritdoc/>
			public override Texture Clone(PerformanceMode perfMode)
			{
				// Passing ownsData false makes the new texture clone _data, so disposing either
				// texture leaves the other's pixels intact; CreateParams and SourceSize carry
				// over.
				return new NullTexture(_gfx, _data, false, CreateParams, perfMode, SourceSize);
			}

			/// <inheritdoc/>
			public override unsafe IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly)
			{
				// The stride is the width of the mipmap level in texels,
				// times the number of bytes per texel, which will always be 4.
				strideBytes = GetMipLevelSize(mipLevel).X * sizeof(IntColor);

				// Get the location of the mipmap level within the array.
				_data.GetMipLevelData(mipLevel, out IntPtr ptr, out IntVector2 _, out int _, out strideBytes);

				// The pointer addresses the held TextureData directly, so writes through it change
				// this texture's pixels.
				return ptr;
			}

			public override IntVector2 GetMipLevelSize(int mipLevel)
			{
				// Only the size output of GetMipLevelData is needed; the pointer and both int
				// outputs are discarded.
				_data.GetMipLevelData(mipLevel, out IntPtr _, out IntVector2 size, out int _, out int _);
				return size;
			}

			protected override GraphicsManager GetGraphicsManager() => _gfx;

			private readonly NullGraphicsManager _gfx;
			private readonly TextureData _data;
		}

		/// <summary>
		/// Builds NullTexture objects and applies the requested sampling and wrap modes through an
		/// object initializer, because the NullTexture constructor does not take them.
		/// </summary>
		private class NullTextureFactory : TextureFactory
		{
			public NullTextureFactory(NullGraphicsManager gfx)
			{
				_gfx = gfx;
			}

			protected override Texture CreateTexture(TextureData data, bool ownsData, Texture.CreationParameters createParams, TextureSampleMode sampleMode, TextureUVMode uMode, TextureUVMode vMode, PerformanceMode perfMode, IntVector2 sourceSize)
			{
				return new NullTexture(_gfx, data, ownsData, createParams, perfMode, sourceSize)
				{
					SampleMode = sampleMode,
					UMode = uMode,
					VMode = vMode
				};
			}

			/// <summary>
			/// Textures of any size are accepted; power-of-two sizes are not required.
			/// </summary>
			protected override bool RequirePow2Textures() => false;

			private readonly NullGraphicsManager _gfx;
		}

		/// <summary>
		/// Keeps only the size, depth-stencil flag and mip count, with no pixel storage, so mip
		/// generation, depth-stencil linking and copies do nothing, and pointer access throws.
		/// </summary>
		private class NullRenderTarget : RenderTarget
		{
			public NullRenderTarget(NullGraphicsManager gfx, IntVector2 size, bool depthStencil, int mipLevels)
				: base(size)
			{
				_gfx = gfx;

				// ActualSize is exactly the requested size.
				ActualSize = size;
				HasDepthStencil = depthStencil;
				MipLevels = mipLevels;
			}

			public override IntVector2 ActualSize { get; }
			public override int MipLevels { get; }
			public override bool HasDepthStencil { get; }
			public override TextureSampleMode SampleMode { get; set; } = TextureSampleMode.Linear;
			public override TextureUVMode UMode { get; set; }
			public override TextureUVMode VMode { get; set; }
			public override string DebugName { get; set; }
			public override void GenerateMipLevels()
			{
			}

			public override void LinkDepthStencilTo(RenderTarget target)
			{
			}

			public override void LinkDepthStencilToBackBuffer()
			{
			}

			public override IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly)
			{
				throw new NotSupportedException();
			}

			public override void CopyTo(RenderTarget target, IntRect sourceRect, IntVector2 destLoc, bool copyRgba = true, bool copyDepthStencil = false)
			{
			}

			public override IntVector2 GetMipLevelSize(int mipLevel)
			{
				// Valid levels run from 0 to MipLevels - 1.
				if(mipLevel < 0 || mipLevel >= MipLevels)
					throw new ArgumentOutOfRangeException(nameof(mipLevel));

				// The level size is computed from ActualSize each time rather than stored.
				return TextureData.CalculateMipmapLevelSize(ActualSize, mipLevel);
			}

			protected override GraphicsManager GetGraphicsManager() => _gfx;

			private readonly NullGraphicsManager _gfx;
		}

		/// <summary>
		/// Reports every glyph as a pixelSize square with a default UV rectangle, padding and
		/// offset, zero kerning and a line height of pixelSize, so text layout still produces
		/// sizes; e.g. at pixelSize 16, three characters lay out as 16x16 cells with 16-pixel
		/// lines.
		/// </summary>
		private class NullFont : Font
		{
			public override Texture Texture { get; }

			public NullFont(NullGraphicsManager gfx)
			{
				// A 1x1 texture is created through the manager's texture factory so that Texture
				// refers to a real texture object.
				Texture = gfx.Textures.Create(IntVector2.One, 1, TextureSampleMode.Linear, TextureUVMode.Clamp, TextureUVMode.Clamp, PerformanceMode.Static);
			}

			protected override void Dispose(bool disposing)
			{
				Texture.Dispose();
			}

			public override void PreloadCharacters(IEnumerable<char> chars, int pixelSize, FontStyle style)
			{
			}

			public override void GetCharacterInfo(int pass, char c, out Rect uvRect, out IntVector2 baseSize, out GlyphPadding effectPadding, out IntVector2 offset, int pixelSize = 16, FontStyle style = FontStyle.Regular)
			{
				uvRect = default;
				baseSize = new IntVector2(pixelSize, pixelSize);
				effectPadding = default;
				offset = default;
			}

			public override int GetKerningValue(int pass, char? c1, char c2, int pixelSize = 16, FontStyle style = FontStyle.Regular)
			{
				return 0;
			}

			public override int GetLineHeight(int pixelSize = 16, FontStyle style = FontStyle.Regular)
			{
				return pixelSize;
			}
		}

		private class NullFontFactory : FontFactory
		{
			public NullFontFactory(NullGraphicsManager gfx)
			{
				// The check happens here because both creation methods pass _gfx to NullFont,
				// whose constructor dereferences gfx.Textures.
				if(gfx is null)
					throw new ArgumentNullException(nameof(gfx));

				_gfx = gfx;
			}

			protected override Font LoadImpl(params string[] files)
			{
				// The requested files are ignored, and each load yields a new placeholder font.
				return new NullFont(_gfx);
			}

			protected override Font CreateGenericImpl()
			{
				return new NullFont(_gfx);
			}

			private readonly NullGraphicsManager _gfx;
		}

		/// <summary>
		/// Keeps its elements in a block of unmanaged memory, so the indexer and GetRef read and
		/// write raw memory with no bounds check; _size only records the element count.
		/// </summary>
		private unsafe class NullGraphicsArray<T> : GraphicsArray<T> where T : unmanaged
		{
			public NullGraphicsArray(int size, PerformanceMode perfMode)
				: base(perfMode)
			{
				// _size is recorded before the block is allocated.
				_size = size;

				// The block is aligned to sizeof(T) rounded up to a power of 2, since alignments
				// must be powers of 2, and is not zeroed. With T = float and size 100, this
				// reserves 400 bytes aligned to 4; a 144-byte Quad is aligned to 256.
				_data = (T*)NativeMemory.AlignedAlloc((nuint)(size * sizeof(T)), s_alignment);
			}

			~NullGraphicsArray()
			{
				Dispose(false);
			}

			/// <summary>
			/// i is not checked against Size, so callers must stay within 0 to Size - 1.
			/// </summary>
			public override T this[int i]
			{
				get => _data[i];
				set => _data[i] = value;
			}

			public override int Size => _size;
			public override string DebugName { get; set; }

			/// <inheritdoc/>
			public override ref T GetRef(int index, bool readOnly = false) => ref _data[index];

			/// <inheritdoc/>
			protected override void Dispose(bool disposing)
			{
				// Freeing the native block is valid even from the finalizer because it is
				// unmanaged memory; SuppressFinalize keeps the finalizer from freeing it a second
				// time after an explicit Dispose.
				base.Dispose(disposing);

				NativeMemory.AlignedFree(_data);
				GC.SuppressFinalize(this);
			}

			public override void Resize(int size, bool keepData = true)
			{
				// With keepData the block is reallocated and its first min(old, new) bytes
				// survive; e.g. growing from 100 to 150 floats keeps the first 400 bytes and
				// leaves the remaining 200 uninitialized.
				if(keepData)
				{
					nuint newSize = (nuint)(size * sizeof(T));
					_data = (T*)NativeMemory.AlignedRealloc(_data, newSize, s_alignment);
				}
				else
				{
					// Without keepData the old block is freed and a fresh, uninitialized block of
					// the new size is allocated.
					NativeMemory.AlignedFree(_data);
					_data = (T*)NativeMemory.AlignedAlloc((nuint)(size * sizeof(T)), s_alignment);
				}

				// _size is updated only after the new block is in place.
				_size = size;
			}

			/// <inheritdoc/>
			public override T* GetUnsafeTempPointer(bool readOnly)
			{
				// Returns the live block itself, which Resize or Dispose may free or move.
				return _data;
			}

			/// <summary>
			/// Each closed generic type computes its own alignment once, from the size of its T.
			/// </summary>
			private static readonly nuint s_alignment = System.Numerics.BitOperations.RoundUpToPowerOf2((nuint)sizeof(T));
			private T* _data;
			private int _size;
		}

		/// <summary>
		/// Declares no constants: GetConstant throws KeyNotFoundException, TryGetConstant yields
		/// null and false, and DefinesConstant returns false for every ID and type.
		/// </summary>
		private class NullShader : Shader
		{
			/// <summary>
			/// One empty read-only list is shared by all NullShader instances.
			/// </summary>
			private static readonly IReadOnlyList<ShaderConstant> s_constants = Array.AsReadOnly(Array.Empty<ShaderConstant>());

			public NullShader(NullGraphicsManager gfx, AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
				: base(new CreationParameters(filepath, vertexEntryPoint, pixelEntryPoint))
			{
				_gfx = gfx;
			}

			public override IReadOnlyList<ShaderConstant> Constants => s_constants;
			public override string DebugName { get; set; }

			public override ShaderConstant GetConstant(ShaderConstantID id, ShaderConstantType type)
			{
				throw new KeyNotFoundException();
			}

			public override bool TryGetConstant(ShaderConstantID id, ShaderConstantType type, [MaybeNullWhen(false)] out ShaderConstant sc)
			{
				sc = null;
				return false;
			}

			public override bool DefinesConstant(ShaderConstantID id, ShaderConstantType type)
			{
				return false;
			}

			protected override GraphicsManager GetGraphicsManager()
			{
				return _gfx;
			}

			private readonly NullGraphicsManager _gfx;
		}

		private class NullShaderFactory : ShaderFactory
		{
			public NullShaderFactory(NullGraphicsManager gfx)
			{
				_gfx = gfx;
			}

			protected override Shader LoadShader(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
			{
				return new NullShader(_gfx, filepath, vertexEntryPoint, pixelEntryPoint);
			}

			protected override Shader CreateShader(byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint)
			{
				// A shader created from source bytes has no file, so a null path is passed;
				// textBytes is neither compiled nor stored.
				return new NullShader(_gfx, null, vertexEntryPoint, pixelEntryPoint);
			}

			private readonly NullGraphicsManager _gfx;
		}
	}
}
