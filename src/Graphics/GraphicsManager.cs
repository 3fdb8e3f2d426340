using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;
using Ixmeno.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using RectRef = System.Nullable<Ixmeno.Geometry.IntRect>;

namespace Ixmeno.Graphics;

/// <summary>
/// Manages a graphics device, and contains methods to draw to its surface.
/// Each window that is attached to a graphics device has its own GraphicsManager instance.
/// A graphics manager is also (possibly) attached to system resources in its underlying manager system.
/// </summary>
public abstract class GraphicsManager : IDisposable
{
	/// <summary>
	/// Creates a new GraphicsManager instance. At most one instance needs to be created per window.
	/// </summary>
	/// <param name="win">The window that the graphics manager is attached to.</param>
	protected GraphicsManager(Window win)
	{
		Window = win;
		// Each popper is created once per manager and reused by every push, so scoped state
		// changes do not allocate.
		_drawEnder = new DrawEnder(this);
		_transformPopper = new TransformPopper(this);
		_clipperPopper = new ClipperPopper(this);
		_viewportPopper = new ViewportPopper(this);
		_rtPopper = new RenderTargetPopper(this);
	}

	/// <summary>
	/// Must run before any constant setter that is not suppressed and before any draw. Until then
	/// _nonNullShader is null, and the Set* methods and RefreshShaderConstants dereference it.
	/// </summary>
	protected void InitDefaultShader()
	{
		// Shader source comes from embedded resources. "vert" and "pix" are the entry point names
		// passed to the factory.
		DefaultShader = Shaders.Create(ValmeLia.Properties.Resources.DefaultShader, "vert", "pix");
		DefaultShader.DebugName = "DefaultShader";

		// Resets the material to its default values.
		this.Shader = DefaultShader;
		this.Texture = null;
		this.Color = Color.White;
		// Identity means world coordinates pass straight through as device coordinates.
		// WorldPointToScreenPoint then maps -1..1 onto the render size.
		Transform = Matrix.Identity;
	}

	/// <summary>
	/// Releases the resources held by the graphics manager.
	/// </summary>
	public void Dispose() => Dispose(true);

	/// <summary>
	/// Releases the resources held by the graphics manager.
	/// </summary>
	/// <param name="disposing">Value indicating whether the call comes from `Dispose`.</param>
	protected virtual void Dispose(bool disposing)
	{
	}

	/// <summary>
	/// Gets a value that indicates whether it is safe to draw to the graphics device.
	/// Drawing should be disabled when the user sets the window to minimized, etc.
	/// </summary>
	public abstract bool CanRender { get; }

	/// <summary>
	/// Gets the factory used to create textures.
	/// </summary>
	public abstract TextureFactory Textures { get; }

	/// <summary>
	/// Gets the factory used to create shaders.
	/// </summary>
	public abstract ShaderFactory Shaders { get; }

	/// <summary>
	/// Gets the factory used to create fonts.
	/// </summary>
	public abstract FontFactory Fonts { get; }

	/// <summary>
	/// Gets the capabilities of the graphics device.
	/// </summary>
	public abstract GraphicsCapabilities Capabilities { get; }

	/// <summary>
	/// Gets the window that this graphics manager is attached to.
	/// </summary>
	public Window Window { get; }

	/// <summary>
	/// Gets the size of the current render target rendering surface.
	/// If `RenderTarget` is `null`, this is the same as `Window.Size`.
	/// </summary>
	public IntVector2 CurrentRenderSize => RenderTarget?.ActualSize ?? Window.Size;

	/// <summary>
	/// Gets the size of the current viewport.
	/// If `Viewport` is `null`, this is the same as `CurrentRenderSize`.
	/// </summary>
	public IntVector2 CurrentViewportSize => Viewport?.Size ?? CurrentRenderSize;

	/// <summary>
	/// Gets the default shader that will be used when no shader is specified on the graphics manager.
	/// </summary>
	public Shader DefaultShader { get; private set; }

	protected readonly DrawEnder _drawEnder;
	private readonly TransformPopper _transformPopper;
	private readonly ClipperPopper _clipperPopper;
	private readonly ViewportPopper _viewportPopper;
	private readonly RenderTargetPopper _rtPopper;
	/// <summary>
	/// True only inside SetToMaterial's shader-switch branch. While it is set, constant and shader
	/// changes update stored values without reaching the renderer.
	/// </summary>
	private bool _suppressConstantRefreshing;

	/// <summary>
	/// Prepares the graphics manager for drawing.
	/// </summary>
	public abstract DrawEnder BeginDraw();

	/// <summary>
	/// Informs the graphics manager that drawing is complete.
	/// </summary>
	public abstract void EndDraw();

	/// <summary>
	/// Draws a primitive to the device surface.
	/// </summary>
	/// <typeparam name="T">The type of the primitive.</typeparam>
	/// <param name="primitive">The primitive object instance to draw.</param>
	public abstract void Draw<T>(in T primitive) where T : unmanaged;

	/// <summary>
	/// Draws part of a `GraphicsArray` to the device surface.
	/// </summary>
	/// <typeparam name="T">The type of objects in the array.</typeparam>
	/// <param name="array">The array object instance.</param>
	/// <param name="start">The starting index in the array.</param>
	/// <param name="count">The number of elements to draw.</param>
	public abstract void Draw<T>(GraphicsArray<T> array, int start, int count) where T : unmanaged;

	/// <summary>
	/// Draws an entire `GraphicsArray` to the device surface.
	/// </summary>
	/// <typeparam name="T">The type of objects in the array.</typeparam>
	/// <param name="array">The array object instance.</param>
	public void Draw<T>(GraphicsArray<T> array) where T : unmanaged
	{
		// Checked here because array.Size is read before the abstract overload could validate its
		// arguments.
		if (array == null)
			throw new ArgumentNullException(nameof(array));
		// Draws every element from index 0.
		Draw(array, 0, array.Size);
	}

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged;

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <typeparam name="T3">The type of the third array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="array3">The third array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2, T3>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged
		where T3 : unmanaged;

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <typeparam name="T3">The type of the third array.</typeparam>
	/// <typeparam name="T4">The type of the fourth array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="array3">The third array object.</param>
	/// <param name="array4">The fourth array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2, T3, T4>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged
		where T3 : unmanaged
		where T4 : unmanaged;

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <typeparam name="T3">The type of the third array.</typeparam>
	/// <typeparam name="T4">The type of the fourth array.</typeparam>
	/// <typeparam name="T5">The type of the fifth array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="array3">The third array object.</param>
	/// <param name="array4">The fourth array object.</param>
	/// <param name="array5">The fifth array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2, T3, T4, T5>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged
		where T3 : unmanaged
		where T4 : unmanaged
		where T5 : unmanaged;

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <typeparam name="T3">The type of the third array.</typeparam>
	/// <typeparam name="T4">The type of the fourth array.</typeparam>
	/// <typeparam name="T5">The type of the fifth array.</typeparam>
	/// <typeparam name="T6">The type of the sixth array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="array3">The third array object.</param>
	/// <param name="array4">The fourth array object.</param>
	/// <param name="array5">The fifth array object.</param>
	/// <param name="array6">The sixth array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2, T3, T4, T5, T6>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged
		where T3 : unmanaged
		where T4 : unmanaged
		where T5 : unmanaged
		where T6 : unmanaged;

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <typeparam name="T3">The type of the third array.</typeparam>
	/// <typeparam name="T4">The type of the fourth array.</typeparam>
	/// <typeparam name="T5">The type of the fifth array.</typeparam>
	/// <typeparam name="T6">The type of the sixth array.</typeparam>
	/// <typeparam name="T7">The type of the seventh array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="array3">The third array object.</param>
	/// <param name="array4">The fourth array object.</param>
	/// <param name="array5">The fifth array object.</param>
	/// <param name="array6">The sixth array object.</param>
	/// <param name="array7">The seventh array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, GraphicsArray<T7> array7, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged
		where T3 : unmanaged
		where T4 : unmanaged
		where T5 : unmanaged
		where T6 : unmanaged
		where T7 : unmanaged;

	/// <summary>
	/// Draws multiple arrays to the device surface, bound together as an interleved array.
	/// </summary>
	/// <typeparam name="T1">The type of the first array.</typeparam>
	/// <typeparam name="T2">The type of the second array.</typeparam>
	/// <typeparam name="T3">The type of the third array.</typeparam>
	/// <typeparam name="T4">The type of the fourth array.</typeparam>
	/// <typeparam name="T5">The type of the fifth array.</typeparam>
	/// <typeparam name="T6">The type of the sixth array.</typeparam>
	/// <typeparam name="T7">The type of the seventh array.</typeparam>
	/// <typeparam name="T8">The type of the eighth array.</typeparam>
	/// <param name="array1">The first array object.</param>
	/// <param name="array2">The second array object.</param>
	/// <param name="array3">The third array object.</param>
	/// <param name="array4">The fourth array object.</param>
	/// <param name="array5">The fifth array object.</param>
	/// <param name="array6">The sixth array object.</param>
	/// <param name="array7">The seventh array object.</param>
	/// <param name="array8">The eighth array object.</param>
	/// <param name="start">The starting index in each.</param>
	/// <param name="count">The number of elements to draw in each.</param>
	/// <remarks>
	/// The arrays must have the same vertex element size.
	/// </remarks>
	public abstract void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7, T8>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, GraphicsArray<T7> array7, GraphicsArray<T8> array8, int start, int count)
		where T1 : unmanaged
		where T2 : unmanaged
		where T3 : unmanaged
		where T4 : unmanaged
		where T5 : unmanaged
		where T6 : unmanaged
		where T7 : unmanaged
		where T8 : unmanaged;

	/// <summary>
	/// Clears some or all the data from the current rendering surface.
	/// </summary>
	/// <param name="color">The forced pixel color in the case where the color is not cleared, or `null` to not clear any color data.</param>
	/// <param name="depth">The forced depth value in the case where the depth buffer is not cleared, or `null` to not clear any depth data.</param>
	/// <param name="stencil">The forced stencil value in the case where the stencil buffer is not cleared, or `null` to not clear any stencil data.</param>
	public abstract void Clear(Color? color, float? depth, byte? stencil);

	/// <summary>
	/// Clears all the data from the current rendering surface.
	/// </summary>
	public void Clear()
	{
		// NOTE: ClearDepth = 1
		Clear(Color.Black, 1.0f, 0);
	}

	/// <summary>
	/// Creates a new render target.
	/// </summary>
	/// <param name="size">The size of the render target.</param>
	/// <param name="depthStencil">Value indicating whether the render target has a depth-stencil buffer.</param>
	/// <param name="mipLevels">The number of mip levels.</param>
	public abstract RenderTarget CreateRenderTarget(IntVector2 size, bool depthStencil = false, int mipLevels = 1);

	/// <summary>
	/// Creates a new graphics array of the given size.
	/// </summary>
	/// <typeparam name="T">The type of objects in the array.</typeparam>
	/// <param name="size">The number of elements in the array.</param>
	/// <param name="perfMode">The performance mode of the array.</param>
	public abstract GraphicsArray<T> CreateGraphicsArray<T>(int size, PerformanceMode perfMode) where T : unmanaged;

	/// <summary>
	/// Creates a new graphics array from initial data.
	/// </summary>
	/// <typeparam name="T">The type of objects in the array.</typeparam>
	/// <param name="initData">The initial data of the array.</param>
	/// <param name="perfMode">The performance mode of the array.</param>
	public abstract GraphicsArray<T> CreateGraphicsArray<T>(T[] initData, PerformanceMode perfMode) where T : unmanaged;

	#region Shader constants

	// This code is geared towards performance. To eliminate the jump that would be needed
	// if these operations were just wrappers around the SetConstant method, type-specific
	// methods are provided so that the JIT can save us a few costly & redundant conditional
	// evaluations when assigning constant values.

	private readonly ConstantList<bool> _boolConstants = new ConstantList<bool>();
	/// <summary>
	/// One store per constant type. The same ID can hold unrelated values in different stores.
	/// </summary>
	private readonly ConstantList<int> _intConstants = new ConstantList<int>();
	private readonly ConstantList<float> _floatConstants = new ConstantList<float>();
	private readonly ConstantList<Vector2> _vector2DConstants = new ConstantList<Vector2>();
	private readonly ConstantList<Vector3> _vector3DConstants = new ConstantList<Vector3>();
	private readonly ConstantList<Vector4> _vector4DConstants = new ConstantList<Vector4>();
	private readonly ConstantList<Color> _colorConstants = new ConstantList<Color>();
	private readonly ConstantList<Matrix> _matrixConstants = new ConstantList<Matrix>();
	private readonly ConstantList<Texture> _textureConstants = new ConstantList<Texture>();

	/// <summary>
	/// Assigns the state of the shader constants from a collection, but no further shader constants are cleared.
	/// If a shader is assigned to the graphics manager, the supplied shader constants are also assigned, but
	/// the shader will not refresh for all other constants based on the value in the graphics manager.
	/// </summary>
	/// <param name="constants">The collection of shader constants to use.</param>
	public void SetConstants(ShaderConstantCollection constants)
	{
		// Throws before any constant is touched, so a null collection leaves the stored state
		// unchanged.
		if (constants == null)
			throw new ArgumentNullException(nameof(constants));

		// This code duplication may be ugly, but it improves performance by removing repetitive conditional checks
		if (this._suppressConstantRefreshing)
		{
			// Set constants directly
			if (constants.BoolConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, bool> constant in constants.BoolConstants.FastEnumerable)
					this._boolConstants[constant.Key] = constant.Value;
			// Categories are applied in a fixed order: bool, int, float, vectors, color, matrix,
			// texture. A later category never overrides an earlier one, because each type has its
			// own store even when IDs coincide.
			if (constants.IntConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, int> constant in constants.IntConstants.FastEnumerable)
					this._intConstants[constant.Key] = constant.Value;
			if (constants.FloatConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, float> constant in constants.FloatConstants.FastEnumerable)
					this._floatConstants[constant.Key] = constant.Value;
			if (constants.Vector2Constants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Vector2> constant in constants.Vector2Constants.FastEnumerable)
					this._vector2DConstants[constant.Key] = constant.Value;
			if (constants.Vector3Constants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Vector3> constant in constants.Vector3Constants.FastEnumerable)
					this._vector3DConstants[constant.Key] = constant.Value;
			if (constants.Vector4Constants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Vector4> constant in constants.Vector4Constants.FastEnumerable)
					this._vector4DConstants[constant.Key] = constant.Value;
			if (constants.ColorConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Color> constant in constants.ColorConstants.FastEnumerable)
					this._colorConstants[constant.Key] = constant.Value;
			if (constants.MatrixConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Matrix> constant in constants.MatrixConstants.FastEnumerable)
					this._matrixConstants[constant.Key] = constant.Value;
			if (constants.TextureConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Texture> constant in constants.TextureConstants.FastEnumerable)
					this._textureConstants[constant.Key] = constant.Value;
		}
		else
		{
			// Set constants through `SetXXX` methods, which can call out to the renderer
			if (constants.BoolConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, bool> constant in constants.BoolConstants.FastEnumerable)
					SetBool(constant.Key, constant.Value);
			if (constants.IntConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, int> constant in constants.IntConstants.FastEnumerable)
					SetInt(constant.Key, constant.Value);
			if (constants.FloatConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, float> constant in constants.FloatConstants.FastEnumerable)
					SetFloat(constant.Key, constant.Value);
			if (constants.Vector2Constants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Vector2> constant in constants.Vector2Constants.FastEnumerable)
					SetVector2(constant.Key, constant.Value);
			if (constants.Vector3Constants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Vector3> constant in constants.Vector3Constants.FastEnumerable)
					SetVector3(constant.Key, constant.Value);
			if (constants.Vector4Constants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Vector4> constant in constants.Vector4Constants.FastEnumerable)
					SetVector4(constant.Key, constant.Value);
			if (constants.ColorConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Color> constant in constants.ColorConstants.FastEnumerable)
					SetColor(constant.Key, constant.Value);
			if (constants.MatrixConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Matrix> constant in constants.MatrixConstants.FastEnumerable)
					SetMatrix(constant.Key, constant.Value);
			if (constants.TextureConstants.Count > 0)
				foreach (KeyValuePair<ShaderConstantID, Texture> constant in constants.TextureConstants.FastEnumerable)
					SetTexture(constant.Key, constant.Value);
		}
	}

	/// <summary>
	/// Assigns a new value to a shader constant using a `ShaderConstant` object, and initiates a refreshing
	/// of all changed shader constants if the constant was changed.
	/// </summary>
	/// <param name="constant">The `ShaderConstant` object.</param>
	/// <param name="value">The new value.</param>
	public unsafe void SetConstant(ShaderConstant constant, object value)
	{
		if (constant == null)
			throw new ArgumentNullException(nameof(constant));

		switch (constant.Type)
		{
		case ShaderConstantType.Bool:
			// Unboxing casts require the exact type: a boxed value of another type throws
			// InvalidCastException, and null throws for every value type. Texture is the only case
			// that accepts null.
			bool boolVal = (bool) value;
			// The stored value is updated and the renderer notified only on an actual change.
			// Repeating the same value costs one comparison.
			if (boolVal != _boolConstants[constant.ID])
			{
				_boolConstants[constant.ID] = boolVal;
				// This overload notifies only when the ShaderConstant belongs to the effective
				// shader, compared by reference. A constant object taken from a different shader
				// updates the stored value silently. It is still applied later when that shader
				// becomes current, through RefreshShaderConstants.
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentBoolConstantChanged(constant, boolVal);
			}
			break;
		case ShaderConstantType.Int:
			int intVal = (int) value;
			if (intVal != _intConstants[constant.ID])
			{
				_intConstants[constant.ID] = intVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentIntConstantChanged(constant, intVal);
			}
			break;
		case ShaderConstantType.Float:
			float floatVal = (float) value;
			// float.Equals, unlike ==, treats NaN as equal to NaN. Setting NaN twice therefore
			// does not notify again.
			if (!floatVal.Equals(_floatConstants[constant.ID]))
			{
				_floatConstants[constant.ID] = floatVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentFloatConstantChanged(constant, floatVal);
			}
			break;
		case ShaderConstantType.Vector2:
			Vector2 vector2DVal = (Vector2) value;
			if (!vector2DVal.Equals(_vector2DConstants[constant.ID]))
			{
				_vector2DConstants[constant.ID] = vector2DVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentVector2ConstantChanged(constant, vector2DVal);
			}
			break;
		case ShaderConstantType.Vector3:
			Vector3 vector3DVal = (Vector3) value;
			if (!vector3DVal.Equals(_vector3DConstants[constant.ID]))
			{
				_vector3DConstants[constant.ID] = vector3DVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentVector3ConstantChanged(constant, vector3DVal);
			}
			break;
		case ShaderConstantType.Vector4:
			Vector4 vector4DVal = (Vector4) value;
			if (!vector4DVal.Equals(_vector4DConstants[constant.ID]))
			{
				_vector4DConstants[constant.ID] = vector4DVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentVector4ConstantChanged(constant, vector4DVal);
			}
			break;
		case ShaderConstantType.Color:
			Color colorVal = (Color) value;
			if (!colorVal.Equals(_colorConstants[constant.ID]))
			{
				_colorConstants[constant.ID] = colorVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentColorConstantChanged(constant, colorVal);
			}
			break;
		case ShaderConstantType.Matrix:
			Matrix matrixVal = (Matrix) value;
			if (!matrixVal.Equals(_matrixConstants[constant.ID]))
			{
				_matrixConstants[constant.ID] = matrixVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentMatrixConstantChanged(constant, &matrixVal);
			}
			break;
		case ShaderConstantType.Texture:
			Texture textureVal = (Texture) value;
			// Textures compare by reference. A different texture object with identical contents
			// still counts as a change, and null to null does not.
			if (!ReferenceEquals(textureVal, _textureConstants[constant.ID]))
			{
				_textureConstants[constant.ID] = textureVal;
				if (!_suppressConstantRefreshing && ReferenceEquals(_nonNullShader, constant.Shader))
					OnCurrentTextureConstantChanged(constant, textureVal);
			}
			break;
		default:
			// An undefined enum value reaches here because ShaderConstantType is not validated
			// elsewhere.
			throw new InvalidOperationException($"Unknown ShaderConstantType '{constant.Type}'.");
		}
	}

	/// <summary>
	/// Assigns a new value to a shader constant by name, and initiates a refreshing
	/// of all changed shader constants if the constant was changed.
	/// </summary>
	/// <param name="constantName">The constant name.</param>
	/// <param name="constantType">The constant type.</param>
	/// <param name="value">The new value.</param>
	public void SetConstant(string constantName, ShaderConstantType constantType, object value)
	{
		// The name is resolved to an ID keyed by both name and type. The same name with a
		// different type gives a separate ID.
		SetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType, value);
	}

	/// <summary>
	/// Assigns a new value to a shader constant by ID, and initiates a refreshing
	/// of all changed shader constants if the constant was changed.
	/// </summary>
	/// <param name="constantID">The constant ID.</param>
	/// <param name="constantType">The constant type.</param>
	/// <param name="value">The new value.</param>
	public unsafe void SetConstant(ShaderConstantID constantID, ShaderConstantType constantType, object value)
	{
		// Dispatches to the typed setters, so this path checks the effective shader by ID and
		// type. The ShaderConstant overload instead checks which shader the constant belongs to.
		switch (constantType)
		{
		case ShaderConstantType.Bool:
			SetBool(constantID, (bool) value);
			break;
		case ShaderConstantType.Int:
			SetInt(constantID, (int) value);
			break;
		case ShaderConstantType.Float:
			SetFloat(constantID, (float) value);
			break;
		case ShaderConstantType.Vector2:
			SetVector2(constantID, (Vector2) value);
			break;
		case ShaderConstantType.Vector3:
			SetVector3(constantID, (Vector3) value);
			break;
		case ShaderConstantType.Vector4:
			SetVector4(constantID, (Vector4) value);
			break;
		case ShaderConstantType.Color:
			SetColor(constantID, (Color) value);
			break;
		case ShaderConstantType.Matrix:
			// Copied into a local because an unboxed value has no address that can be passed to
			// SetMatrix.
			Matrix tmp = (Matrix) value;
			SetMatrix(constantID, &tmp);
			break;
		case ShaderConstantType.Texture:
			SetTexture(constantID, (Texture) value);
			break;
		default:
			throw new ArgumentException($"Unknown ShaderConstantType '{constantType}'.", nameof(constantType));
		}
	}

	/// <summary>
	/// Gets the value of a shader constant using the specified `ShaderConstant` object.
	/// </summary>
	/// <param name="constant">The constant object of which to retrieve the value.</param>
	public object GetConstant(ShaderConstant constant)
	{
		if (constant == null)
			throw new ArgumentNullException(nameof(constant));

		return GetConstant(constant.ID, constant.Type);
	}

	/// <summary>
	/// Gets the value of a shader constant by name.
	/// </summary>
	/// <param name="constantName">The constant name.</param>
	/// <param name="constantType">The constant type.</param>
	public object GetConstant(string constantName, ShaderConstantType constantType)
	{
		// The same name lookup as the setters. Reading a name that was never set gives the type's
		// default value.
		return GetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType);
	}

	/// <summary>
	/// Gets the value of a shader constant by ID.
	/// </summary>
	/// <param name="constantID">The constant ID.</param>
	/// <param name="constantType">The constant type.</param>
	public object GetConstant(ShaderConstantID constantID, ShaderConstantType constantType)
	{
		// Value types come back boxed. An undefined type throws ArgumentException instead of
		// returning null.
		switch (constantType)
		{
		case ShaderConstantType.Bool:
			return GetBool(constantID);
		case ShaderConstantType.Int:
			return GetInt(constantID);
		case ShaderConstantType.Float:
			return GetFloat(constantID);
		case ShaderConstantType.Vector2:
			return GetVector2(constantID);
		case ShaderConstantType.Vector3:
			return GetVector3(constantID);
		case ShaderConstantType.Vector4:
			return GetVector4(constantID);
		case ShaderConstantType.Color:
			return GetColor(constantID);
		case ShaderConstantType.Matrix:
			return GetMatrix(constantID);
		case ShaderConstantType.Texture:
			return GetTexture(constantID);
		default:
			throw new ArgumentException($"Unknown ShaderConstantType '{constantType}'.", nameof(constantType));
		}
	}

	
	/// <summary>
	/// Sets the global bool shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetBool(string constantName, bool value) => SetBool(ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool), value);

	/// <summary>
	/// Sets the global bool shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetBool(ShaderConstantID constantID, bool value)
	{
		if (value != _boolConstants[constantID])
		{
			_boolConstants[constantID] = value;
			// The value is always stored under its ID, even when the current shader lacks the
			// constant. The renderer hears about it only if the effective shader declares a
			// constant with this ID and type. A later shader switch applies the stored value
			// through RefreshShaderConstants.
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Bool, out ShaderConstant constant))
				OnCurrentBoolConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global bool shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public bool GetBool(string constantName) => _boolConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool)];

	/// <summary>
	/// Gets the global bool shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public bool GetBool(ShaderConstantID constantID) => _boolConstants[constantID];

	/// <summary>
	/// Sets the global int shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetInt(string constantName, int value) => SetInt(ShaderConstantID.Lookup(constantName, ShaderConstantType.Int), value);

	/// <summary>
	/// Sets the global int shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetInt(ShaderConstantID constantID, int value)
	{
		if (value != _intConstants[constantID])
		{
			_intConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Int, out ShaderConstant constant))
				OnCurrentIntConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global int shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public int GetInt(string constantName) => _intConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Int)];

	/// <summary>
	/// Gets the global int shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public int GetInt(ShaderConstantID constantID) => _intConstants[constantID];

	/// <summary>
	/// Sets the global float shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetFloat(string constantName, float value) => SetFloat(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float), value);

	/// <summary>
	/// Sets the global float shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetFloat(ShaderConstantID constantID, float value)
	{
		if (!value.Equals(_floatConstants[constantID]))
		{
			_floatConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Float, out ShaderConstant constant))
				OnCurrentFloatConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global float shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public float GetFloat(string constantName) => _floatConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float)];

	/// <summary>
	/// Gets the global float shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public float GetFloat(ShaderConstantID constantID) => _floatConstants[constantID];

	/// <summary>
	/// Sets the global vec2 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="x">The X value to set.</param>
	/// <param name="y">The Y value to set.</param>
	public void SetVector2(string constantName, float x, float y) => SetVector2(constantName, new Vector2(x, y));

	/// <summary>
	/// Sets the global vec2 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="x">The X value to set.</param>
	/// <param name="y">The Y value to set.</param>
	public void SetVector2(ShaderConstantID constantID, float x, float y) => SetVector2(constantID, new Vector2(x, y));

	/// <summary>
	/// Sets the global vec2 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetVector2(string constantName, Vector2 value) => SetVector2(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector2), value);

	/// <summary>
	/// Sets the global vec2 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetVector2(ShaderConstantID constantID, Vector2 value)
	{
		if (!value.Equals(_vector2DConstants[constantID]))
		{
			_vector2DConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector2, out ShaderConstant constant))
				OnCurrentVector2ConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global vec2 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public Vector2 GetVector2(string constantName) => _vector2DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector2)];

	/// <summary>
	/// Gets the global vec2 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public Vector2 GetVector2(ShaderConstantID constantID) => _vector2DConstants[constantID];

	/// <summary>
	/// Sets the global vec3 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="x">The X value to set.</param>
	/// <param name="y">The Y value to set.</param>
	/// <param name="z">The Z value to set.</param>
	public void SetVector3(string constantName, float x, float y, float z) => SetVector3(constantName, new Vector3(x, y, z));

	/// <summary>
	/// Sets the global vec3 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="x">The X value to set.</param>
	/// <param name="y">The Y value to set.</param>
	/// <param name="z">The Z value to set.</param>
	public void SetVector3(ShaderConstantID constantID, float x, float y, float z) => SetVector3(constantID, new Vector3(x, y, z));
	/// <summary>
	/// Sets the global vec3 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetVector3(string constantName, Vector3 value) => SetVector3(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector3), value);

	/// <summary>
	/// Sets the global vec3 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetVector3(ShaderConstantID constantID, Vector3 value)
	{
		if (!value.Equals(_vector3DConstants[constantID]))
		{
			_vector3DConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector3, out ShaderConstant constant))
				OnCurrentVector3ConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global vec3 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public Vector3 GetVector3(string constantName) => _vector3DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector3)];

	/// <summary>
	/// Gets the global vec3 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public Vector3 GetVector3(ShaderConstantID constantID) => _vector3DConstants[constantID];

	/// <summary>
	/// Sets the global vec4 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="x">The X value to set.</param>
	/// <param name="y">The Y value to set.</param>
	/// <param name="z">The Z value to set.</param>
	/// <param name="w">The W value to set.</param>
	public void SetVector4(string constantName, float x, float y, float z, float w) => SetVector4(constantName, new Vector4(x, y, z, w));

	/// <summary>
	/// Sets the global vec4 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="x">The X value to set.</param>
	/// <param name="y">The Y value to set.</param>
	/// <param name="z">The Z value to set.</param>
	/// <param name="w">The W value to set.</param>
	public void SetVector4(ShaderConstantID constantID, float x, float y, float z, float w) => SetVector4(constantID, new Vector4(x, y, z, w));

	/// <summary>
	/// Sets the global vec4 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetVector4(string constantName, Vector4 value) => SetVector4(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector4), value);

	/// <summary>
	/// Sets the global vec4 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetVector4(ShaderConstantID constantID, Vector4 value)
	{
		if (!value.Equals(_vector4DConstants[constantID]))
		{
			_vector4DConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector4, out ShaderConstant constant))
				OnCurrentVector4ConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global vec4 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public Vector4 GetVector4(string constantName) => _vector4DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector4)];

	/// <summary>
	/// Gets the global vec4 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public Vector4 GetVector4(ShaderConstantID constantID) => _vector4DConstants[constantID];

	/// <summary>
	/// Sets the global color shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="r">The red component.</param>
	/// <param name="g">The green component.</param>
	/// <param name="b">The blue component.</param>
	/// <param name="a">The alpha component.</param>
	public void SetColor(string constantName, float r, float g, float b, float a = 1) => SetColor(constantName, new Color(r, g, b, a));

	/// <summary>
	/// Sets the global color shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="r">The red component.</param>
	/// <param name="g">The green component.</param>
	/// <param name="b">The blue component.</param>
	/// <param name="a">The alpha component.</param>
	public void SetColor(ShaderConstantID constantID, float r, float g, float b, float a = 1) => SetColor(constantID, new Color(r, g, b, a));

	/// <summary>
	/// Sets the global color shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetColor(string constantName, Color value) => SetColor(ShaderConstantID.Lookup(constantName, ShaderConstantType.Color), value);

	/// <summary>
	/// Sets the global color shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetColor(ShaderConstantID constantID, Color value)
	{
		if (!value.Equals(_colorConstants[constantID]))
		{
			_colorConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Color, out ShaderConstant constant))
				OnCurrentColorConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global color shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public Vector4 GetColor(string constantName) => (Vector4) _colorConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Color)];

	/// <summary>
	/// Gets the global color shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public Vector4 GetColor(ShaderConstantID constantID) => (Vector4) _colorConstants[constantID];

	/// <summary>
	/// Sets the global mat4 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">A pointer to the matrix value to set.</param>
	public unsafe void SetMatrix(string constantName, Matrix* value) => SetMatrix(ShaderConstantID.Lookup(constantName, ShaderConstantType.Matrix), value);

	/// <summary>
	/// Sets the global mat4 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">A pointer to the matrix value to set.</param>
	public unsafe void SetMatrix(ShaderConstantID constantID, Matrix* value)
	{
		// The matrix is compared and stored by value. After this call returns, the caller's
		// pointer is no longer needed.
		if (!(*value).Equals(_matrixConstants[constantID]))
		{
			_matrixConstants[constantID] = *value;
			// The same pointer is forwarded, so the notification reads the caller's memory. It
			// must stay valid for the call, which holds for the local and parameter addresses used
			// by the overloads here.
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Matrix, out ShaderConstant constant))
				OnCurrentMatrixConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Sets the global mat4 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public unsafe void SetMatrix(string constantName, Matrix value) => SetMatrix(constantName, &value);

	/// <summary>
	/// Sets the global mat4 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public unsafe void SetMatrix(ShaderConstantID constantID, Matrix value) => SetMatrix(constantID, &value);

	/// <summary>
	/// Gets the global mat4 shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public Matrix GetMatrix(string constantName) => _matrixConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Matrix)];

	/// <summary>
	/// Gets the global mat4 shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public Matrix GetMatrix(ShaderConstantID constantID) => _matrixConstants[constantID];

	/// <summary>
	/// Sets the global texture shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetTexture(string constantName, Texture value) => SetTexture(ShaderConstantID.Lookup(constantName, ShaderConstantType.Texture), value);

	/// <summary>
	/// Sets the global texture shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	/// <param name="value">The value to set.</param>
	public void SetTexture(ShaderConstantID constantID, Texture value)
	{
		// Reference comparison, as in SetConstant: only a different texture object, or a switch to
		// or from null, counts as a change.
		if (!ReferenceEquals(value, _textureConstants[constantID]))
		{
			_textureConstants[constantID] = value;
			if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Texture, out ShaderConstant constant))
				OnCurrentTextureConstantChanged(constant, value);
		}
	}

	/// <summary>
	/// Gets the global texture shader constant's value.
	/// </summary>
	/// <param name="constantName">The name of the shader constant.</param>
	public Texture GetTexture(string constantName) => _textureConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Texture)];

	/// <summary>
	/// Gets the global texture shader constant's value.
	/// </summary>
	/// <param name="constantID">The ID of the shader constant.</param>
	public Texture GetTexture(ShaderConstantID constantID) => _textureConstants[constantID];
	#endregion

	#region State getters/setters

	/// <summary>
	/// Gets the current shader that is being used by the graphics interface.
	/// </summary>
	public Shader Shader
	{
		get => p_shader;
		set
		{
			// Reassigning the same shader does nothing, so it neither raises a state change nor
			// triggers a full constant refresh.
			if (!ReferenceEquals(p_shader, value))
			{
				p_shader = value;
				// A null Shader keeps rendering with DefaultShader. All constant lookups and
				// refreshes go through this field so they never see null.
				_nonNullShader = value ?? DefaultShader;
				OnStateChanged(RenderStateProperty.Shader);
				// While SetToMaterial suppresses refreshing, the full refresh is deferred to a
				// single call after every constant is assigned.
				if (!_suppressConstantRefreshing)
					RefreshShaderConstants();
			}
		}
	}
	private Shader p_shader;

	/// <summary>
	/// The shader that is actually used: `Shader` if it is not null, otherwise `DefaultShader`.
	/// </summary>
	private Shader _nonNullShader;

	/// <summary>
	/// Gets or sets the `Texture` shader constant.
	/// </summary>
	public Texture Texture
	{
		// Texture, Color and Transform are thin wrappers over built-in constant IDs. Assigning
		// them behaves exactly like calling the matching Set* method, including change checks and
		// notifications.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => GetTexture(BuiltinShaderConstantIDs.Texture);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set => SetTexture(BuiltinShaderConstantIDs.Texture, value);
	}

	/// <summary>
	/// Gets or sets the `Color` shader constant.
	/// </summary>
	public Color Color
	{
		// Color is stored in the color constants and read back as Vector4, so the getter casts it
		// back to Color.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => (Color) GetColor(BuiltinShaderConstantIDs.Color);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set => SetColor(BuiltinShaderConstantIDs.Color, value);
	}

	/// <summary>
	/// Gets or sets the topmost `Transform` shader constant on the stack.
	/// </summary>
	public unsafe Matrix Transform
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => GetMatrix(BuiltinShaderConstantIDs.Transform);

		// Takes the address of the setter's own value parameter, so the caller's matrix is not
		// referenced after the call.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set => SetMatrix(BuiltinShaderConstantIDs.Transform, &value);
	}

	/// <summary>
	/// Gets the bottom-most `Transform` shader constant on the stack (always Identity if no transforms have 
	/// been pushed).
	/// </summary>
	public Matrix BaseTransform => (_transformStack.Count > 0 ? _transformStack.Peek() : Matrix.Identity);
	private readonly Stack<Matrix> _transformStack = new Stack<Matrix>();

	/// <summary>
	/// Gets the current viewport for rendering (or `null` if there is no current viewport).
	/// </summary>
	public RectRef Viewport
	{
		get => p_viewport;
		private set
		{
			// Nullable Equals compares the contained rectangles, and null equals null. Reassigning
			// an equal viewport raises no state change.
			if (!p_viewport.Equals(value))
			{
				p_viewport = value;
				OnStateChanged(RenderStateProperty.Viewport);
			}
		}
	}
	private RectRef p_viewport;

	/// <summary>
	/// Gets or sets the current clipper for rendering (or `null` if there is no current clipper).
	/// </summary>
	public RectRef Clipper
	{
		get => p_clipper;
		set
		{
			// Same value comparison as Viewport, so redundant assignments from push/pop pairs are
			// filtered out.
			if (!p_clipper.Equals(value))
			{
				p_clipper = value;
				OnStateChanged(RenderStateProperty.Clipper);
			}
		}
	}
	private RectRef p_clipper;

	private readonly Stack<RectRef> _clipperStack = new Stack<RectRef>();
	private readonly Stack<RectRef> _viewportStack = new Stack<RectRef>();

	/// <summary>
	/// Gets the bottom-most `Clipper` (or `null` if no clippers have been pushed).
	/// </summary>
	public RectRef BaseClipper => (_clipperStack.Count > 0 ? _clipperStack.Peek() : null);

	/// <summary>
	/// Gets or sets the rendering surface that drawing operations will go out.
	/// If null, rendering goes out to the window's backbuffer.
	/// </summary>
	public RenderTarget RenderTarget
	{
		get => p_renderTarget;
		set
		{
			// Render targets compare by reference, so only switching to another object raises a
			// state change.
			if (!ReferenceEquals(p_renderTarget, value))
			{
				p_renderTarget = value;
				OnStateChanged(RenderStateProperty.RenderTarget);
			}
		}
	}
	private RenderTarget p_renderTarget;

	private readonly Stack<RenderTarget> _rtStack = new Stack<RenderTarget>();

	/// <summary>
	/// Gets the bottom-most render target object (or `null` if no render target stacks have been pushed).
	/// </summary>
	public RenderTarget BaseRenderTarget => (_rtStack.Count > 0 ? _rtStack.Peek() : null);

	/// <summary>
	/// Gets or sets the rendering target blend operation.
	/// Target blending allows you to control the way the graphics driver blends the pixel color values
	/// that are being drawn out with those that are already written into pixels.
	/// The default target blend is `TargetBlendMode.AlphaBlend`.
	/// </summary>
	public TargetBlendMode TargetBlendMode
	{
		get => p_targetBlendMode;
		set
		{
			// Each render state setter raises OnStateChanged only on an actual change. The
			// renderer can therefore treat every notification as real work.
			if (p_targetBlendMode != value)
			{
				p_targetBlendMode = value;
				OnStateChanged(RenderStateProperty.TargetBlendMode);
			}
		}
	}
	/// <summary>
	/// Alpha blending is also the state that SetToMaterial(null) restores.
	/// </summary>
	private TargetBlendMode p_targetBlendMode = TargetBlendMode.AlphaBlend;

	/// <summary>
	/// Gets or sets the rendering depth operation.
	/// Allows you to control how the graphics driver handles 3D depth when writing resulting pixel values out.
	/// The default depth operation is `DepthBufferMode.Disabled`.
	/// </summary>
	public DepthBufferMode DepthBufferMode
	{
		get => p_depthBufferMode;
		set
		{
			if (p_depthBufferMode != value)
			{
				p_depthBufferMode = value;
				OnStateChanged(RenderStateProperty.DepthBufferMode);
			}
		}
	}
	private DepthBufferMode p_depthBufferMode = DepthBufferMode.Disabled;

	/// <summary>
	/// Gets or sets the rendering stencil operation.
	/// Allows you to control how the graphics driver handles masking and stenciling when writing resulting pixel values out.
	/// The default stencil operation is `StencilBufferMode.Disabled`.
	/// </summary>
	public StencilBufferMode StencilBufferMode
	{
		get => p_stencilBufferMode;
		set
		{
			if (p_stencilBufferMode != value)
			{
				p_stencilBufferMode = value;
				OnStateChanged(RenderStateProperty.StencilBufferMode);
			}
		}
	}
	private StencilBufferMode p_stencilBufferMode = StencilBufferMode.Disabled;

	/// <summary>
	/// Gets or sets the rendering channel write mask.
	/// Channel write masking allows you to prevent the driver from writing to the red, green, blue, and/or alpha channels of a rendered pixel.
	/// </summary>
	public ChannelMask ChannelWriteMask
	{
		get => p_channelWriteMask;
		set
		{
			if (p_channelWriteMask != value)
			{
				p_channelWriteMask = value;
				OnStateChanged(RenderStateProperty.ChannelWriteMask);
			}
		}
	}
	/// <summary>
	/// All channels are written by default.
	/// </summary>
	private ChannelMask p_channelWriteMask = ChannelMask.All;

	/// <summary>
	/// Identifies which render state changed in OnStateChanged. Shader constant changes are
	/// reported through their own typed callbacks instead.
	/// </summary>
	protected enum RenderStateProperty
	{
		Shader,
		Viewport,
		Clipper,
		RenderTarget,
		TargetBlendMode,
		DepthBufferMode,
		StencilBufferMode,
		ChannelWriteMask
	}

	#endregion

	#region Utility starter methods

	/// <summary>
	/// Draws a renderable object to the current rendering device.
	/// </summary>
	/// <param name="obj">The object to draw.</param>
	public void Draw(IRenderable obj)
	{
		if (obj == null)
			throw new ArgumentNullException(nameof(obj));
		// The object draws itself through this manager, so any state it changes stays changed
		// after the call unless it restores it.
		obj.Draw(this);
	}

	/// <summary>
	/// Pushes a copy of the current transform onto the state stack.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public TransformPopper PushTransform()
	{
		// Saves the current transform without changing it. A later PopTransform restores it,
		// discarding whatever was assigned in between.
		_transformStack.Push(Transform);
		// The same popper instance is returned for every push, so pushing allocates nothing.
		// Disposing it pops whatever is on top, so using blocks must nest strictly.
		return _transformPopper;
	}

	/// <summary>
	/// Pushes a new transform onto the state stack.
	/// </summary>
	/// <param name="newTransform">The `Transform` to push.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public TransformPopper PushTransform(Matrix newTransform)
	{
		// The old value is saved before the new one is assigned, so the pop restores exactly the
		// state from before this push.
		_transformStack.Push(Transform);
		Transform = newTransform;
		return _transformPopper;
	}

	/// <summary>
	/// Pops the topmost transform object from the state stack and assigns it.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void PopTransform() => Transform = _transformStack.Pop();

	/// <summary>
	/// Pushes a copy of the current clipper onto the state stack.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ClipperPopper PushClipper()
	{
		// The current clipper is pushed even when it is null, so the pop can restore the unclipped
		// state.
		_clipperStack.Push(Clipper);
		return _clipperPopper;
	}

	/// <summary>
	/// Pushes a copy of the current clipper onto the state stack.
	/// Will set a new `Clipper` value constructed from the intersection of `Clipper` with
	/// `intersectWith` (an empty rectangle if they don't intersect), or `intersectWith` if `Clipper` is null.
	/// </summary>
	/// <param name="intersectWith">The rectangle to intersect.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ClipperPopper PushClipperIntersect(IntRect intersectWith)
	{
		_clipperStack.Push(Clipper);
		// With no current clipper, the new area is used as is. Otherwise it is narrowed to the
		// overlap, so nested clip areas can only shrink.
		if (Clipper != null)
		{
			// When the areas don't overlap, the zero rectangle is used, not null. Null would mean
			// no clipping at all, while the zero rectangle clips everything.
			IntRect newClipper = Clipper.Value.FindIntersection(intersectWith) ?? IntRect.Zero;
			Clipper = new RectRef(newClipper);
		}
		else
		{
			Clipper = new RectRef(intersectWith);
		}
		return _clipperPopper;
	}

	/// <summary>
	/// Pushes a copy of the current clipper onto the state stack.
	/// Assigns new clipper value to the provide parameter value.
	/// </summary>
	/// <param name="newClipper">The new clipper value to assign.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ClipperPopper PushClipper(RectRef newClipper)
	{
		// Pushing null is allowed and turns clipping off until the matching pop.
		_clipperStack.Push(Clipper);
		Clipper = newClipper;
		return _clipperPopper;
	}

	/// <summary>
	/// Pops the topmost clipper object from the state stack and assigns it.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void PopClipper() => Clipper = _clipperStack.Pop();

	/// <summary>
	/// Pushes a copy of the current viewport onto the state stack.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ViewportPopper PushViewport()
	{
		// A null viewport is saved as well. Restoring it means the whole render surface again,
		// through CurrentViewportSize.
		_viewportStack.Push(Viewport);
		return _viewportPopper;
	}

	/// <summary>
	/// Pushes a new viewport onto the state stack.
	/// </summary>
	/// <param name="newViewport">The `Viewport` to push.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ViewportPopper PushViewport(RectRef newViewport)
	{
		// The previous viewport is saved before the new one is assigned, so PopViewport restores
		// it even when it was null.
		_viewportStack.Push(Viewport);
		Viewport = newViewport;
		return _viewportPopper;
	}

	/// <summary>
	/// Pops the topmost viewport object from the state stack and assigns it.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void PopViewport() => Viewport = _viewportStack.Pop();

	/// <summary>
	/// Pushes a copy of the current render target onto the state stack.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public RenderTargetPopper PushRenderTarget()
	{
		// A null render target is a valid saved state and means the window backbuffer.
		_rtStack.Push(RenderTarget);
		return _rtPopper;
	}

	/// <summary>
	/// Pushes a new render target onto the state stack.
	/// </summary>
	/// <param name="newRenderTarget">The `RenderTarget` to push.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public RenderTargetPopper PushRenderTarget(RenderTarget newRenderTarget)
	{
		// Changing the target also changes CurrentRenderSize. The screen/world point conversions
		// follow it until the pop.
		_rtStack.Push(RenderTarget);
		RenderTarget = newRenderTarget;
		return _rtPopper;
	}

	/// <summary>
	/// Pops the topmost render target object from the state stack and assigns it.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void PopRenderTarget() => RenderTarget = _rtStack.Pop();
	#endregion

	#region Shader constant notifications

	/// <summary>
	/// This method is invoked whenever the current state is changed (including when the underlying
	/// shader value is changed)
	/// </summary>
	protected abstract void OnStateChanged(RenderStateProperty changedProperty);

	/// <summary>
	/// Called only for constants the effective shader declares, and only when the value changed or
	/// during a full refresh.
	/// </summary>
	protected abstract void OnCurrentBoolConstantChanged(ShaderConstant curConstant, bool value);
	protected abstract void OnCurrentIntConstantChanged(ShaderConstant curConstant, int value);
	protected abstract void OnCurrentFloatConstantChanged(ShaderConstant curConstant, float value);
	protected abstract void OnCurrentVector2ConstantChanged(ShaderConstant curConstant, Vector2 value);
	protected abstract void OnCurrentVector3ConstantChanged(ShaderConstant curConstant, Vector3 value);
	protected abstract void OnCurrentVector4ConstantChanged(ShaderConstant curConstant, Vector4 value);
	protected abstract void OnCurrentColorConstantChanged(ShaderConstant curConstant, Color value);
	/// <summary>
	/// The pointer is valid only for the duration of the call. An implementation must copy the
	/// matrix if it needs it afterwards.
	/// </summary>
	protected abstract unsafe void OnCurrentMatrixConstantChanged(ShaderConstant curConstant, Matrix* value);
	protected abstract void OnCurrentTextureConstantChanged(ShaderConstant curConstant, Texture value);
	#endregion

	#region Material commands

	/// <summary>
	/// Assigns all of the values on the provided material object to this graphics device.
	/// </summary>
	/// <param name="material">The material whose values to assign.</param>
	public void SetToMaterial(IMaterial material)
	{
		// A null material is valid and resets to defaults: the default shader, no texture, white
		// and alpha blending. Constants not touched by a material keep their stored values in both
		// branches.
		if (material != null)
		{
			// Only a shader switch takes the batched path. With the same shader, a full refresh
			// would resend every constant even though just a few may change.
			if (!ReferenceEquals(material.Shader, Shader))
			{
				// Suppress individual constant refreshing until after all constants are assigned
				_suppressConstantRefreshing = true;

				// Because refreshing is suppressed, this raises OnStateChanged for the shader but
				// does not refresh constants against it yet.
				Shader = material.Shader;
				Texture = material.Texture;
				Color = material.Color;
				if (material.ShaderConstants != null)
					SetConstants(material.ShaderConstants);

				// Must be cleared before the refresh below. Otherwise every later assignment
				// outside this method would stay silent.
				_suppressConstantRefreshing = false;

				// The single full refresh sends all constants of the new shader, including those
				// set just above and those left over from before.
				RefreshShaderConstants();
			}
			else
			{
				// Try not to let the constant manager figure out what needs updating on you
				Texture = material.Texture;
				Color = material.Color;
				if (material.ShaderConstants != null)
					SetConstants(material.ShaderConstants);
			}

			// Blend mode is part of render state, not of the shader constants, so it is applied in
			// both branches.
			TargetBlendMode = material.TargetBlendMode;
		}
		else
		{
			// Assigning null selects DefaultShader through _nonNullShader and refreshes its
			// constants, since suppression is off here.
			Shader = null;
			Texture = null;
			Color = Color.White;
			TargetBlendMode = TargetBlendMode.AlphaBlend;
		}
	}

	/// <summary>
	/// Converts a point in world space to screen space.
	/// </summary>
	/// <param name="point">The point in world space.</param>
	/// <returns>The screen-space coordinates of the world space point.</returns>
	public virtual Vector3 WorldPointToScreenPoint(Vector3 point)
	{
		// Transform maps the world point into device space, where visible X and Y run from -1 to
		// 1. The next two lines convert that to pixels of the current render surface. Z passes
		// through unchanged.
		Vector3 retVal = Transform.TransformPoint(point);
		// X is shifted from -1..1 to 0..2, then scaled by half the width. With an 800-pixel width,
		// -1 gives 0, 0 gives 400 and 1 gives 800.
		retVal.X = (retVal.X + 1f) * (CurrentRenderSize.X / 2f);
		// Y is negated because device Y points up and screen Y points down. With a 600-pixel
		// height, device Y 1 gives 0, 0 gives 300 and -1 gives 600.
		retVal.Y = (-retVal.Y + 1f) * (CurrentRenderSize.Y / 2f);
		return retVal;
	}

	/// <summary>
	/// Converts a point in screen space to world space.
	/// </summary>
	/// <param name="point">The point in screen space.</param>
	/// <returns>The world-space coordinates of the screen space point.</returns>
	public virtual Vector3 ScreenPointToWorldPoint(Vector3 point)
	{
		// This is the exact inverse of the X mapping above. With an 800-pixel width, 400 gives 0
		// and 800 gives 1.
		point.X = (point.X / (CurrentRenderSize.X / 2f)) - 1f;
		// This is the inverse of the Y mapping, including the flip. With a 600-pixel height, 0
		// gives 1 and 600 gives -1.
		point.Y = -((point.Y / (CurrentRenderSize.Y / 2f)) - 1f);

		Matrix invTransform = Transform;
		// Undoes the current Transform. The result depends on which transform is on top of the
		// stack when this is called, and on the matrix being invertible.
		invTransform = invTransform.Invert();

		return invTransform.TransformPoint(point);
	}

	/// <summary>
	/// Copies data from the backbuffer into a target buffer. The source rectangle data must
	/// match the dimensions of the destination.
	/// </summary>
	/// <param name="target">The target rendering surface.</param>
	/// <param name="sourceRect">The source rectangle from the backbuffer.</param>
	/// <param name="destLoc">The location to copy the data onto the target render buffer.</param>
	/// <param name="copyRgba">Value indicating whether to copy color data.</param>
	/// <param name="copyDepthStencil">Value indicating whether to copy the depth-stencil data.</param>
	public abstract void CopyBackBufferTo(RenderTarget target, IntRect sourceRect, IntVector2 destLoc, bool copyRgba = true, bool copyDepthStencil = false);

	/// <summary>
	/// Copies data from the backbuffer into a target buffer. The whole window area of the backbuffer
	/// is copied to the origin of the target.
	/// </summary>
	/// <param name="target">The target rendering surface.</param>
	/// <param name="copyRgba">Value indicating whether to copy color data.</param>
	/// <param name="copyDepthStencil">Value indicating whether to copy the depth-stencil data.</param>
	public void CopyBackBufferTo(RenderTarget target, bool copyRgba = true, bool copyDepthStencil = false)
	{
		// Copies the whole window area, starting at the backbuffer origin, to the target origin.
		// The target must be at least the window size.
		CopyBackBufferTo(target, new IntRect(IntVector2.Zero, Window.Size), IntVector2.Zero, copyRgba, copyDepthStencil);
	}
	#endregion

	/// <summary>
	/// Attempts to capture the last frame rendered by the renderer.
	/// </summary>
	public abstract TextureData GetLastFrameScreenShot();

	/// <summary>
	/// Waits until the end of the frame render, before copying the data from the screen to a buffer.
	/// </summary>
	public abstract Task<TextureData> GetEndOfFrameScreenShot();

	/// <summary>
	/// Gets the debug string from the graphics manager.
	/// </summary>
	public abstract string GetDebugText();

	/// <summary>
	/// Pushes the stored value of every constant the effective shader declares to the renderer,
	/// whether it changed or not. It runs after the shader switches, and after a batch of
	/// suppressed assignments, because individual notifications were skipped in both cases.
	/// </summary>
	protected unsafe void RefreshShaderConstants()
	{
		// Walks the constants of _nonNullShader, not Shader, so a null Shader still refreshes the
		// default shader's constants.
		int constantCount = _nonNullShader.Constants.Count;
		for (int pos = 0; pos < constantCount; pos++)
		{
			ShaderConstant curConstant = _nonNullShader.Constants[pos];
			switch (curConstant.Type)
			{
			case ShaderConstantType.Bool:
				OnCurrentBoolConstantChanged(curConstant, _boolConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Int:
				OnCurrentIntConstantChanged(curConstant, _intConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Float:
				OnCurrentFloatConstantChanged(curConstant, _floatConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Vector2:
				OnCurrentVector2ConstantChanged(curConstant, _vector2DConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Vector3:
				OnCurrentVector3ConstantChanged(curConstant, _vector3DConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Vector4:
				OnCurrentVector4ConstantChanged(curConstant, _vector4DConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Color:
				OnCurrentColorConstantChanged(curConstant, _colorConstants[curConstant.ID]);
				break;
			case ShaderConstantType.Matrix:
				// The matrix notification takes a pointer, so the value is first copied into a
				// local whose address stays valid for the call.
				Matrix tmp = _matrixConstants[curConstant.ID];
				OnCurrentMatrixConstantChanged(curConstant, &tmp);
				break;
			case ShaderConstantType.Texture:
				OnCurrentTextureConstantChanged(curConstant, _textureConstants[curConstant.ID]);
				break;
			default:
				// Every ShaderConstantType value needs a case here and in both SetConstant
				// switches and GetConstant. A new type that is missing here throws on the first
				// refresh of a shader that declares it.
				throw new InvalidOperationException($"Unknown ShaderConstantType '{curConstant.Type}'.");
			}
		}
	}

	/// <summary>
	/// Tooling for automatic invocation of the `EndDraw` method.
	/// </summary>
	public class DrawEnder : IDisposable
	{
		private readonly GraphicsManager _gfx;

		public DrawEnder(GraphicsManager gfx)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			_gfx = gfx;
		}

		/// <summary>
		/// Returned by BeginDraw so that a using block guarantees EndDraw runs, even when drawing
		/// throws.
		/// </summary>
		public void Dispose() => _gfx.EndDraw();
	}

	public class TransformPopper : IDisposable
	{
		private readonly GraphicsManager _gfx;

		public TransformPopper(GraphicsManager gfx)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			_gfx = gfx;
		}

		/// <summary>
		/// Ends a using block started by PushTransform. Disposing twice pops twice.
		/// </summary>
		public void Dispose() => _gfx.PopTransform();
	}

	public class ClipperPopper : IDisposable
	{
		private readonly GraphicsManager _gfx;

		public ClipperPopper(GraphicsManager gfx)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			_gfx = gfx;
		}

		/// <summary>
		/// Ends a using block started by PushClipper or PushClipperIntersect. Each dispose pops
		/// exactly one entry.
		/// </summary>
		public void Dispose() => _gfx.PopClipper();
	}

	public class ViewportPopper : IDisposable
	{
		private readonly GraphicsManager _gfx;

		public ViewportPopper(GraphicsManager gfx)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			_gfx = gfx;
		}

		/// <summary>
		/// Ends a using block started by PushViewport. Each dispose pops exactly one entry.
		/// </summary>
		public void Dispose() => _gfx.PopViewport();
	}

	public class RenderTargetPopper : IDisposable
	{
		private readonly GraphicsManager _gfx;

		public RenderTargetPopper(GraphicsManager gfx)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			_gfx = gfx;
		}

		/// <summary>
		/// Ends a using block started by PushRenderTarget. Each dispose pops exactly one entry.
		/// </summary>
		public void Dispose() => _gfx.PopRenderTarget();
	}

#pragma warning disable CA1034
	/// <summary>
	/// Flat per-type value store keyed by ShaderConstantID. It replaces a dictionary so that reads
	/// and writes on the drawing hot path are a bounds check plus an array access.
	/// </summary>
	private class ConstantList<T>
	{
		/// <summary>
		/// Each list starts with 100 slots indexed directly by the numeric constant ID. It grows
		/// only when a setter writes past the end, never when a getter reads past it.
		/// </summary>
		private T[] _array = new T[100];
		public T this[ShaderConstantID id]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				// The ID is cast to uint, so one unsigned comparison rejects both negative and
				// too-large IDs before the array is indexed.
				uint index = (uint) id;
				// An ID that has never been written reads as default(T): false, 0, a zero vector
				// or matrix, or a null texture. So a constant that was never assigned is still a
				// valid read.
				if (index >= (uint) _array.Length)
					return default(T);
				return _array[(int) index];
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				uint index = (uint) id;
				// Writing past the end grows the array before storing. The store on the next line
				// then always hits a valid slot.
				if (index >= (uint) _array.Length)
					EnlargeToFit(index + 1);
				_array[(int) index] = value;
			}
		}

		public int MaxIndex => _array.Length - 1;

		/// <summary>
		/// Grows to twice the slot count needed and keeps existing values at their indexes. Writing
		/// ID 150 into a 100-slot list needs 151 slots, so the new array has 302.
		/// </summary>
		private void EnlargeToFit(uint neededSize)
		{
			// Doubling leaves room so that IDs just above this one don't each force another
			// reallocation and copy.
			neededSize *= 2;
			T[] newArray = new T[neededSize];
			_array.CopyTo(newArray, 0);
			_array = newArray;
		}
	}
#pragma warning restore CA1034
}
