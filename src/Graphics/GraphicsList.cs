using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

using Ixmeno.Collections;
using ValmeLia;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A list of primitives "owned" by the graphics system. The list is guaranteed to be
	/// locally stored such that both fast primitive access and fast GPU access are
	/// provided.
	/// </summary>
	/// <typeparam name="T">The type of points to store in the list.</typeparam>
	[DebuggerDisplay("Count = {Count}, Size = {InternalArray.Size}")]
	public class GraphicsList<T> : ListBase<T>, IRenderable, IDisposable
		where T : unmanaged
	{
		/// <summary>
		/// Capacity grows to the needed count times ARRAY_RESIZE_RATIO. For example, adding a 33rd
		/// item to a full list of 32 resizes the array to 66.
		/// </summary>
		private const int INIT_ARRAY_SIZE = 32;
		private const float ARRAY_RESIZE_RATIO = 2f;

		/// <summary>
		/// _array.Size is the capacity, and _count is the number of leading items that are live.
		/// Slots from _count up to Size keep whatever they held before.
		/// </summary>
		private readonly GraphicsArray<T> _array;
		private int _count;

		private bool _disposed;

		/// <summary>
		/// Returns the primitive at the specified index.
		/// </summary>
		/// <param name="index">The index of the primitive to get.</param>
		/// <returns>The primitive.</returns>
		public override T this[int index]
		{
			get => _array[index];
			set => _array[index] = value;
		}
		/// <summary>
		/// The number of primitives in the list.
		/// </summary>
		public override int Count => _count;
		/// <summary>
		/// The internally backing <see cref="GraphicsArray{T}"/> of the
		/// <see cref="GraphicsList{T}"/>.
		/// </summary>
		public GraphicsArray<T> InternalArray => _array;

		/// <summary>
		/// A name that may be applied to the collection for debugging purposes. An
		/// implementation may support this, or it may be a no-op forever.
		/// </summary>
		public string DebugName
		{
			get => _array.DebugName;
			set => _array.DebugName = value;
		}

		/// <summary>
		/// Constructs a new <see cref="GraphicsList{T}"/> with the default initial
		/// capacity.
		/// </summary>
		public GraphicsList(GraphicsManager gfx, PerformanceMode perfMode) :
			this(gfx, INIT_ARRAY_SIZE, perfMode)
		{ }
		/// <summary>
		/// Constructs a new <see cref="GraphicsList{T}"/> with the specified
		/// initial capacity.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="gfx"/> was null.
		/// </exception>
		public GraphicsList(GraphicsManager gfx, int initialCapacity,
			PerformanceMode perfMode)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			if (!Enum.IsDefined(perfMode))
				throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
			// Immutable is rejected because the list resizes and writes its array whenever it
			// changes.
			if (perfMode == PerformanceMode.Immutable)
				throw new ArgumentException("Performance mode cannot be Immutable.", nameof(perfMode));

			// initialCapacity is passed through without checks, so validating it is left to the
			// created array.
			_array = gfx.CreateGraphicsArray<T>(initialCapacity, perfMode);
		}

		#region Dispose impls

		/// <inheritdoc/>
		public void Dispose() => Dispose(true);
		/// <summary>
		/// Disposes managed and unmanaged resources owned by this instace.
		/// </summary>
		/// <param name="disposing">Whether we are disposing or finalizing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// The guard makes repeated Dispose calls no-ops. The array is released only when
			// disposing is true, and this class has no finalizer that would pass false.
			if (!_disposed)
			{
				if (disposing)
					_array.Dispose();

				_disposed = true;
			}
		}

		#endregion Dispose impls

		/// <summary>
		/// Obtains a reference to an item in the list. If the index references an unset
		/// value at the end of the list, it will be initialized to default.
		/// </summary>
		/// <param name="index">The index in the list.</param>
		/// <param name="readOnly">Whether or not the values within the ref will be
		/// modified. Used as a hint to optimize certain data retrieval operations, but a
		/// value of <see langword="true"/> does not guarantee immunity from modification.
		/// </param>
		/// <returns>A reference to item in the list.</returns>
		/// <exception cref="ArgumentOutOfRangeException">The index was not a valid
		/// index in the list.</exception>
		public ref T GetRef(int index, bool readOnly = false)
			=> ref _array.GetRef(index, readOnly);

		/// <inheritdoc/>
		public override void Add(T primitive)
		{
			// The list grows only when full. Resize keeps the existing data because keepData
			// defaults to true.
			if (_count + 1 > _array.Size)
			{
				// Automatically resize, do remain in bounds
				_array.Resize((int)((_count + 1) * ARRAY_RESIZE_RATIO));
			}

			_array[_count] = primitive;
			_count++;
		}
		/// <summary>
		/// Adds multiple primitives to the end of the list.
		/// </summary>
		/// <param name="primitives">The primitives to add.</param>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> was
		/// null.</exception>
		public void AddRange(params T[] primitives)
		{
			if (primitives == null)
				throw new ArgumentNullException(nameof(primitives));

			int newCount = _count + primitives.Length;

			// One resize covers the whole batch. For example, with count 30 and capacity 32,
			// adding 10 items needs 40 slots, so the capacity becomes 80.
			if (newCount > _array.Size)
			{
				// Automatically resize, do remain in bounds
				_array.Resize((int)(newCount * ARRAY_RESIZE_RATIO));
			}

			// CopyFrom writes at the old _count before the count moves, so the new items follow
			// the old ones directly. An empty argument copies nothing.
			_array.CopyFrom(_count, primitives);
			_count = newCount;
		}
		/// <summary>
		/// Allocates a new primitive and returns a reference to it, and which may then
		/// be written to. This is a more efficient method for adding primitives, because
		/// <see cref="Add(T)"/> simply copies a primitive from elsewhere.
		/// </summary>
		/// <returns>A reference to a newly allocated primitive.</returns>
		public ref T AllocOne()
		{
			if (_count + 1 > _array.Size)
			{
				// Automatically resize, do remain in bounds
				_array.Resize((int)((_count + 1) * ARRAY_RESIZE_RATIO));
			}

			// The post-increment returns the slot at the old count while already counting it, so
			// the item is live even before the caller writes to it.
			return ref _array.GetRef(_count++);
		}

		/// <inheritdoc/>
		public override void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}
		/// <summary>
		/// Removes a range of primitives from the list.
		/// </summary>
		/// <param name="index">The index of the first primitive to remove.</param>
		/// <param name="count">The number of primitives to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="index"/> or <paramref name="count"/> was negative, or
		/// <paramref name="index"/> + <paramref name="count"/> was greater than or equal
		/// to <see cref="Count"/>.
		/// </exception>
		public override void RemoveRange(int index, int count)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 1)
				throw new ArgumentOutOfRangeException(nameof(count));
			if (index + count > _count)
				throw new ArgumentException($"Index of last Quad must not be past end of batch.");

			// backCount is the index just past the removed range, and everything from there to the
			// end shifts left by count. For example, with count 10, removing 3 items at index 2
			// moves items 5..9 to 2..6 and leaves a count of 7.
			int backCount = index + count;
			int rightCount = Count - backCount; // Move these primitives left
			_array.CopyTo(backCount, _array, index, rightCount);
			_count -= count;
		}
		/// <summary>
		/// Swap-removes a range of primitives from the list.
		/// </summary>
		/// <param name="index">The index of the first primitive to remove.</param>
		/// <param name="count">The number of primitives to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="index"/> or <paramref name="count"/> was negative, or
		/// <paramref name="index"/> + <paramref name="count"/> was greater than or equal
		/// to <see cref="Count"/>.
		/// </exception>
		public void FastRemoveRange(int index, int count)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 1)
				throw new ArgumentOutOfRangeException(nameof(count));
			if (index + count > _count)
				throw new ArgumentException($"Index of last Quad must not be past end of batch.");

			// Only min(tail after the range, count) items move from the back into the hole. For
			// example, with count 10, removing 3 items at index 2 gives n = 3, so items 7..9 fill
			// slots 2..4 and the count becomes 7. This does not keep the order of the remaining
			// items. If the range reaches the end, n is 0 and the list only shrinks.
			int n = Mathx.Min(_count - index - count, count);
			int end = _count - n; // Fill holes with these primitives from back of list
			_array.CopyTo(end, _array, index, n);
			_count -= count;
		}

		/// <inheritdoc/>
		public override void Insert(int index, T primitive)
		{
			// index may equal Count, which appends at the end; the shifting copy then moves zero
			// items.
			if (index < 0 || index > _count)
				throw new ArgumentOutOfRangeException(nameof(index));

			// Inserting at end is equivalent to add
			int newCount = _count + 1;
			if (newCount > _array.Size)
			{
				// Automatically resize, do remain in bounds
				_array.Resize((int)(newCount * ARRAY_RESIZE_RATIO));
			}

			// The shift happens after growth, so the item moved into slot _count is within
			// capacity.
			_array.CopyTo(index, _array, index + 1, _count - index);
			_array[index] = primitive;
			_count = newCount;
		}
		/// <summary>
		/// Inserts multiple primitives into a particular index in the list.
		/// </summary>
		/// <param name="primitives">The primitives to insert.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/>
		/// was negative or greater than <see cref="Count"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> was
		/// null.</exception>
		public void InsertRange(int index, T[] primitives)
		{
			if (index < 0 || index > _count)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (primitives == null)
				throw new ArgumentNullException(nameof(primitives));

			int newCount = _count + primitives.Length;

			if (newCount > _array.Size)
			{
				// Automatically resize, do remain in bounds
				_array.Resize((int)(newCount * ARRAY_RESIZE_RATIO));
			}

			// The tail shifts right by primitives.Length first, and then the new items are written
			// into the gap.
			_array.CopyTo(index, _array, index + primitives.Length, _count - index);
			_array.CopyFrom(index, primitives);
			_count = newCount;
		}
		/// <summary>
		/// Replaces a range of primitives with a range of different primitives. The
		/// number of replaced primitives need not match the number of replacing
		/// primitives.
		/// </summary>
		/// <param name="index">The index of the first item to be replaced.</param>
		/// <param name="count">The number of items to replace with
		/// <paramref name="primitives"/>.</param>
		/// <param name="primitives">The primitives to insert.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/>
		/// was negative or greater than <see cref="Count"/>, or <paramref name="count"/>
		/// was negative or would cause <c>index + count</c> to be greater than
		/// <see cref="Count"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> was
		/// null.</exception>
		public void ReplaceRange(int index, int count, T[] primitives)
		{
			if (primitives == null)
				throw new ArgumentNullException(nameof(primitives));
			if (index < 0 || index > _count)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 0 || index + count > _count)
				throw new ArgumentOutOfRangeException(nameof(count));

			// The net change can be negative when fewer items go in than are replaced, and then
			// capacity is left as it is. For example, with count 10, replacing 4 items at index 2
			// with 1 item gives a count of 7.
			int newCount = _count + primitives.Length - count;

			if (newCount > _array.Size)
			{
				// Automatically resize, do remain in bounds
				_array.Resize((int)(newCount * ARRAY_RESIZE_RATIO));
			}

			// The items after the replaced range move to sit right after where the new items will
			// go, before those items are copied in.
			_array.CopyTo(index + count, _array, index + primitives.Length,
				_count - index - count);
			_array.CopyFrom(index, primitives);
			_count = newCount;
		}

		/// <inheritdoc/>
		public override void Clear()
		{
			// Only the count resets. Capacity and old contents remain, so adding again reuses the
			// storage without a resize.
			_count = 0;
		}

		/// <summary>
		/// A hint that scopes between which the contents of this
		/// <see cref="GraphicsList{T}"/> may be uploaded to the GPU.
		/// </summary>
		/// <remarks>
		/// Depending on the implementation and the specified <see cref="PerformanceMode"/>,
		/// uploading changes to the GPU may happen more or less lazily. This method marks
		/// the earliest time at which any changes may be asynchronously uploaded; they may
		/// also be uploaded later. Graphics are not guaranteed to be uploaded any time
		/// before they are actually used. This method is especially relevant to
		/// <see cref="PerformanceMode.DynamicStreaming"/>.
		/// </remarks>
		public void UploadHint() => _array.UploadHint();

		/// <inheritdoc cref="GraphicsArray{T}.CopyTo(GraphicsArray{T})"/>
		public void CopyTo(GraphicsArray<T> array) => CopyTo(0, array, 0, Count);
		/// <inheritdoc cref="GraphicsArray{T}.CopyTo(GraphicsArray{T}, int)"/>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex) => CopyTo(0, array, arrayIndex, Count);
		/// <inheritdoc cref="GraphicsArray{T}.CopyTo(int, GraphicsArray{T}, int, int)"/>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> was null.
		/// </exception>
		public void CopyTo(int index, GraphicsArray<T> array,
			int arrayIndex, int count)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));

			// This copies item by item through both indexers instead of a block copy. The only
			// range checking here is what those indexers do.
			for (int i = 0; i < count; i++)
				array[i + arrayIndex] = this[i + index];
		}

		/// <summary>
		/// Draws the entire list with a particular graphics manager.
		/// </summary>
		/// <param name="gfx">The graphics manager.</param>
		public void Draw(GraphicsManager gfx) => Draw(gfx, 0, _count);
		/// <summary>
		/// Draws a range of primitives in the list with a particular graphics manager.
		/// </summary>
		/// <param name="gfx">The graphics manager.</param>
		/// <param name="index">The index of the first primitive to draw.</param>
		/// <param name="count">The number of primitives to draw.</param>
		public void Draw(GraphicsManager gfx, int index, int count)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			// A count of zero is accepted and draws nothing.
			if (index + count > _count)
				throw new ArgumentException($"Index of last primitive must not be past end of batch.");

			// The range is handed to the device before the count is reset below. In
			// DynamicStreaming mode, the list is therefore empty after every draw and must be
			// refilled before the next one.
			gfx.Draw(_array, index, count);

			if (_array.PerformanceMode == PerformanceMode.DynamicStreaming)
			{
				// In dynamic streaming mode, buffers are only guaranteed to live until
				// the next time the buffer is updated (e.g. its contents are changed)
				_count = 0;
			}
		}

		/// <summary>
		/// Trims capacity to match <see cref="Count"/> exactly. Subsequent additions to
		/// the list, etc. will likely end up wasting additional time on array resizes, so
		/// this method should be called only if the list will not be modified again.
		/// </summary>
		public void Trim() => _array.Resize(_count);
	}
}
