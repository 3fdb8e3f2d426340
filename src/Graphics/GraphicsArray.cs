using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Base class for graphics arrays, an unbounded container of direct-to-GPU data.
	/// </summary>
	/// <typeparam name="T">The type of data to store.</typeparam>
	public abstract class GraphicsArray<T> : IDisposable, IEnumerable<T>
		where T : unmanaged
	{
		/// <summary>
		/// Gets or sets an item at the given index.
		/// </summary>
		/// <param name="i">The index of the item.</param>
		/// <returns>The item at the index.</returns>
		/// <exception cref="ArgumentOutOfRangeException">The index was out of range.
		/// </exception>
		public abstract T this[int i] { get; set; }
		/// <summary>
		/// The number of items in the array.
		/// </summary>
		public abstract int Size { get; }
		/// <summary>
		/// The performance usage mode of the array.
		/// </summary>
		public PerformanceMode PerformanceMode { get; }
		/// <summary>
		/// A name that may be applied to the array for debugging purposes. An
		/// implementation may support this, or it may be a no-op forever.
		/// </summary>
		public abstract string DebugName { get; set; }

		/// <summary>
		/// Constructs a new <see cref="GraphicsArray{T}"/>.
		/// </summary>
		/// <param name="perfMode">The performance usage mode of the array.</param>
		protected GraphicsArray(PerformanceMode perfMode)
		{
			// Enum.IsDefined rejects integers cast to the enum that are not declared members, for
			// example (PerformanceMode)99, before they reach any implementation.
			if (!Enum.IsDefined(perfMode))
				throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));

			PerformanceMode = perfMode;
		}

		#region Disposer

		/// <inheritdoc/>
		public void Dispose() => Dispose(true);
		/// <summary>
		/// Disposes managed and unmanaged resources owned by this instace.
		/// </summary>
		/// <param name="disposing">Whether we are disposing or finalizing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// This class has no resources to free
		}

		#endregion

		/// <summary>
		/// A hint that scopes between which the contents of this
		/// <see cref="GraphicsArray{T}"/> may be uploaded to the GPU.
		/// </summary>
		/// <remarks>
		/// Depending on the implementation and the specified <see cref="PerformanceMode"/>,
		/// uploading changes to the GPU may happen more or less lazily. This method marks
		/// the earliest time at which any changes may be asynchronously uploaded; they may
		/// also be uploaded later. Graphics are not guaranteed to be uploaded any time
		/// before they are actually used. This method is especially relevant to
		/// <see cref="PerformanceMode.DynamicStreaming"/>.
		/// </remarks>
		public virtual void UploadHint()
		{
		}

		#region IEnumerable impls

		/// <inheritdoc/>
		public IEnumerator<T> GetEnumerator()
		{
			// Size is reread on every step, so a resize during enumeration changes how many items
			// are yielded. Items are yielded by value.
			for (int i = 0; i < Size; i++)
				yield return this[i];
		}
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion IEnumerable impls

		/// <summary>
		/// Obtains a reference to an item in the array at a specific index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="readOnly">Whether or not the values within the ref will be
		/// modified. Used as a hint to optimize certain data retrieval operations, but a
		/// value of <see langword="true"/> does not guarantee immunity from modification.
		/// </param>
		/// <returns>A reference to item at the specified index.</returns>
		public abstract ref T GetRef(int index, bool readOnly = false);

		/// <summary>
		/// Resizes the array.
		/// </summary>
		/// <param name="size">The new size of the array, in number of items.</param>
		/// <param name="keepData">Whether or not the array should retain its current
		/// contents after being resized.</param>
		/// <exception cref="NotSupportedException">The array was a fixed size and could
		/// not be resized.</exception>
		public abstract void Resize(int size, bool keepData = true);

		#region CopyTo

		/// <inheritdoc/>
		public void CopyTo(GraphicsArray<T> array) => CopyTo(0, array, 0, Size);
		/// <inheritdoc cref="CopyTo(GraphicsArray{T})"/>
		/// <param name="arrayIndex">
		/// The <em>destination</em> index at which to copy items to.
		/// </param>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex) => CopyTo(0, array, arrayIndex, Size);
		
		/// <inheritdoc cref="CopyTo(GraphicsArray{T}, int)"/>
		/// <param name="index">The <em>source</em> index at which to begin copying.</param>
		/// <param name="count">The number of items to copy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> was null.
		/// </exception>
		/// <exception cref="ArgumentException">The range of items to copy was outside
		/// of either of the ranges of reachable items for the source or destination
		/// arrays.</exception>
		public unsafe void CopyTo(int index, GraphicsArray<T> array,
			int arrayIndex, int count)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			// index + count may equal Size, so copying zero items at the very end is allowed. For
			// example, with Size 10, index 8 and count 2 pass, but count 3 throws.
			if (index < 0 || count < 0 || (index + count) > Size)
			{
				throw new ArgumentException($"The source range of items to copy must " +
					$"be within the source {nameof(GraphicsArray<T>)}.");
			}
			if (arrayIndex < 0 || (arrayIndex + count) > array.Size)
			{
				throw new ArgumentException($"The destination range of items to copy " +
					$"must be within the destination {nameof(GraphicsArray<T>)}.");
			}

			// The readOnly flags follow the direction of the copy: the source pointer is only read
			// and the destination pointer is written.
			T* source = GetUnsafeTempPointer(true);
			T* destination = array.GetUnsafeTempPointer(false);

			// The byte count is items times item size. For example, 100 items of a 16-byte T give
			// 1600 bytes. The product is computed in int before the cast to uint.
			uint sizeofCopy = (uint)(sizeof(T) * count);
			// Arithmetic on T* advances by whole items, so arrayIndex and index are item offsets,
			// not byte offsets.
			Unsafe.CopyBlock(destination + arrayIndex, source + index, sizeofCopy);
		}

		/// <inheritdoc cref="CopyTo(GraphicsArray{T})"/>
		public void CopyTo(T[] array) => CopyTo(0, array, 0, Size);

		/// <inheritdoc cref="CopyTo(GraphicsArray{T}, int)"/>
		public void CopyTo(T[] array, int arrayIndex) => CopyTo(0, array, arrayIndex, Size);

		/// <inheritdoc cref="CopyTo(int, GraphicsArray{T}, int, int)"/>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> was null.
		/// </exception>
		/// <exception cref="ArgumentException">The range of items to copy was outside
		/// of either of the ranges of reachable items for the source or destination
		/// arrays.</exception>
		public unsafe void CopyTo(int index, T[] array, int arrayIndex, int count)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (index < 0 || count < 0 || (index + count) > Size)
			{
				throw new ArgumentException($"The source range of items to copy must " +
					$"be within the source {nameof(GraphicsArray<T>)}.");
			}
			if (arrayIndex < 0 || (arrayIndex + count) > array.Length)
			{
				throw new ArgumentException($"The destination range of items to copy " +
					$"must be within the destination {nameof(GraphicsArray<T>)}.");
			}

			T* source = GetUnsafeTempPointer(true);
			// fixed pins the managed array so the garbage collector cannot move it during the
			// block copy. The pointer is valid only inside this block.
			fixed (T* destination = array)
			{
				uint sizeofCopy = (uint)(count * sizeof(T));
				Unsafe.CopyBlock(destination + arrayIndex, source + index, sizeofCopy);
			}
		}

		#endregion CopyTo

		#region CopyFrom

		/// <summary>
		/// Copies a range of items from a raw array into this array.
		/// </summary>
		/// <param name="array">The raw array to copy data from.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> was null.
		/// </exception>
		/// <exception cref="ArgumentException">The range of items to copy was outside
		/// of either of the ranges of reachable items for the source or destination
		/// arrays.</exception>
		public void CopyFrom(T[] array) => CopyFrom(0, array, 0, array.Length);

		/// <inheritdoc cref="CopyFrom(T[])"/>
		/// <param name="index">The starting index in this graphics array to begin
		/// copying items to.</param>
		public void CopyFrom(int index, T[] array) => CopyFrom(index, array, 0, array.Length);

		/// <inheritdoc cref="CopyFrom(T[])"/>
		/// <param name="index">The starting index in this graphics array to begin
		/// copying items to.</param>
		/// <param name="arrayIndex">
		/// The <em>source</em> index at which to begin copying items from.
		/// </param>
		/// <param name="count"> The number of items to copy.</param>
		public unsafe void CopyFrom(int index, T[] array,
			int arrayIndex, int count)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			// Here the first check bounds the destination range within this array, and the second
			// check bounds the source range within the array argument.
			if (index < 0 || count < 0 || (index + count) > Size)
			{
				throw new ArgumentException($"The source range of items to copy must " +
					$"be within the source {nameof(GraphicsArray<T>)}.");
			}
			if (arrayIndex < 0 || (arrayIndex + count) > array.Length)
			{
				throw new ArgumentException($"The destination range of items to copy " +
					$"must be within the destination {nameof(GraphicsArray<T>)}.");
			}

			// The offset is applied to the destination in items, and the source offset is added
			// separately below.
			T* destination = GetUnsafeTempPointer(false) + index;
			fixed (T* source = array)
			{
				uint sizeofCopy = (uint)(sizeof(T) * count);
				Unsafe.CopyBlock(destination, source + arrayIndex, sizeofCopy);
			}
		}

		#endregion CopyFrom

		#region Temp pointer

		/// <summary>
		/// Obtains a temporary unsafe pointer to the data, which should not be persisted
		/// or used after certain actions.
		/// </summary>
		/// <param name="readOnly">Whether or not the data will be written to by the
		/// caller.</param>
		/// <returns>An unsafe pointer to managed or unmanaged memory, the contents of
		/// which should be treated as undefined outside of the use of the pointer.
		/// </returns>
		public abstract unsafe T* GetUnsafeTempPointer(bool readOnly);

		#endregion Temp pointer

		/// <summary>
		/// Converts the remote contents of this <see cref="GraphicsArray{T}"/> into
		/// a local array.
		/// </summary>
		/// <returns>A new array containing the contents of the
		/// <see cref="GraphicsArray{T}"/>.</returns>
		public T[] ToArray()
		{
			// Size is read once for the allocation, and CopyTo copies Size items, so the result is
			// exactly full. An empty graphics array yields a zero-length array.
			T[] array = new T[Size];
			CopyTo(array);
			return array;
		}
	}
}
