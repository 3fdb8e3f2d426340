using Ixmeno.Collections;
using Ixmeno.Pooling;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Ixmeno
{
	/// <summary>
	/// A miscellaneous stack structure containing values that travel between various steps of execution.
	/// </summary>
	public static class DataStack
	{
		/// <summary>
		/// Each thread gets its own stack, created lazily on first push, so values pushed on one
		/// thread are invisible to others unless carried over with GetStackData and PushStackData.
		/// </summary>
		[ThreadStatic]
		private static List<TempDictionary<object, object>>? s_stack;

		#region Frame Managemnt

		/// <summary>
		/// Adds a new frame onto the stack.
		/// </summary>
		public static StackFramePopper PushStackFrame()
		{
			(s_stack ??= new List<TempDictionary<object, object>>()).Add(TempDictionary<object, object>.Alloc());
			// The popper holds no state; disposing it pops whatever frame is on top, so using
			// blocks must nest strictly or the wrong frame is removed.
			return default;
		}

		/// <summary>
		/// Adds a new frame onto the stack with the given key and value initialized.
		/// </summary>
		public static StackFramePopper PushStackFrame(object key, object value)
		{
			(s_stack ??= new List<TempDictionary<object, object>>()).Add(TempDictionary<object, object>.Alloc());
			// The frame is added first because Set writes only to the top frame and throws when
			// none exists.
			Set(key, value);
			return default;
		}

		/// <summary>
		/// Adds a new frame onto the stack with the given value underneath the typeof(T) key.
		/// </summary>
		public static StackFramePopper PushStackFrame<T>(T value)
		{
			(s_stack ??= new List<TempDictionary<object, object>>()).Add(TempDictionary<object, object>.Alloc());
			// Keyed by the static type T, so pushing a derived object as its base type is found
			// only by Get of the base type.
			Set(typeof(T), value);
			return default;
		}

		/// <summary>
		/// Pops off the last frame of the stack.
		/// </summary>
		public static void PopStackFrame()
		{
			// Popping disposes the frame's pooled dictionary before removing it, so a frame must
			// not be used after its pop.
			if (s_stack == null || s_stack.Count == 0) { throw new InvalidOperationException("No stack frame currently pushed."); }
			s_stack!.Last().Dispose();
			s_stack.RemoveLast();
		}

		public readonly struct StackFramePopper : IDisposable
		{
			public void Dispose()
			{
				DataStack.PopStackFrame();
			}
		}

		#endregion
		#region Values

		/// <summary>
		/// Sets the value at the specified key.
		/// </summary>
		public static void Set(object key, object value)
		{
			// Writes go only to the top frame, overwriting an existing key there while leaving
			// outer frames untouched.
			if (s_stack == null || s_stack.Count == 0) { throw new InvalidOperationException("No stack frame currently pushed."); }
			s_stack!.Last()[key] = value;
		}

		/// <summary>
		/// Sets the value for the typeof(T) key.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Set<T>(T value)
		{
			Set(typeof(T), value!);
		}

		/// <summary>
		/// Returns the value with the given key.
		/// </summary>
		public static object Get(object key)
		{
			if (s_stack == null || s_stack.Count == 0) { throw new InvalidOperationException("No stack frame currently pushed."); }
			// Searches from the newest frame down, so an inner frame shadows the same key in outer
			// frames.
			for (int i = s_stack.Count - 1; i >= 0; i--)
			{
				if (s_stack[i].TryGetValue(key, out object? val))
				{
					return val;
				}
			}
			// A missing key throws rather than returning null; use TryGetValue when absence is
			// expected.
			throw new InvalidOperationException($"No value with key '{key}' was pushed onto the data stack.");
		}

		/// <summary>
		/// Returns the value for typeof(T).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T Get<T>()
		{
			return (T)Get(typeof(T));
		}

		/// <summary>
		/// Gets the value with the given key.
		/// </summary>
		public static bool TryGetValue(object key, out object val)
		{
			// Unlike Get, an absent or empty stack is not an error here and simply reports false.
			if (s_stack != null)
			{
				for (int i = s_stack.Count - 1; i >= 0; i--)
				{
					if (s_stack[i].TryGetValue(key, out val))
					{
						return true;
					}
				}
			}
			val = default!;
			return false;
		}

		/// <summary>
		/// Gets the value for typeof(T).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryGetValue<T>([MaybeNullWhen(false)] out T val)
		{
			if (TryGetValue(typeof(T), out object? v))
			{
				val = (T)v;
				return true;
			}
			val = default!;
			return false;
		}

		#endregion
		#region Static Stack Data

		/// <summary>
		/// Copies all of the values of the current stack.
		/// </summary>
		public static StackData GetStackData()
		{
			// Takes a snapshot of every frame; the caller owns the result and must dispose it to
			// return the pooled containers.
			return new StackData(s_stack);
		}

		/// <summary>
		/// Pushes the copied stack data onto the current stack.
		/// </summary>
		public static void PushStackData(StackData stackData)
		{
			TempList<TempDictionary<object, object>>? objStack = stackData.Stack;
			if (objStack != null && objStack.Count > 0)
			{
				// Copied frames are pushed above the current ones, one new frame per snapshot
				// frame, keeping the original order so shadowing still works.
				var newStack = s_stack ??= new List<TempDictionary<object, object>>();
				for (int i = 0; i < objStack.Count; i++)
				{
					newStack.Add(TempDictionary<object, object>.Alloc());
					foreach (var kvp in objStack[i])
					{
						// Set targets the frame just added, because it is now the top.
						Set(kvp.Key, kvp.Value);
					}
				}
			}
		}

		/// <summary>
		/// Pops the previously pushed stack data off of the current stack.
		/// </summary>
		public static void PopStackData(StackData stackData)
		{
			// Pops as many frames as the snapshot holds, which is correct only if nothing else was
			// pushed and left on since PushStackData.
			if (stackData.Stack != null)
			{
				for (int i = 0; i < stackData.Stack.Count; i++)
				{
					PopStackFrame();
				}
			}
		}

		/// <summary>
		/// An immutable copy of an entire data stack, with disposable struct semantics.
		/// </summary>
		public struct StackData : IDisposable
		{
			/// <summary>
			/// Keys and values are copied by reference, so only the dictionaries are new; a null or
			/// empty stack gives a null Stack, which both push and pop treat as no frames.
			/// </summary>
			public StackData(List<TempDictionary<object, object>>? stack)
			{
				if (stack != null && stack.Count > 0)
				{
					Stack = TempList<TempDictionary<object, object>>.Alloc();
					for (int i = 0; i < stack.Count; i++)
					{
						var objDict = stack[i];
						var newDict = TempDictionary<object, object>.Alloc();
						foreach (var kvp in objDict)
						{
							newDict.Add(kvp.Key, kvp.Value);
						}
						Stack.Add(newDict);
					}
				}
				else
				{
					Stack = null;
				}
			}

			public TempList<TempDictionary<object, object>>? Stack { get; set; }

			/// <summary>
			/// Safe to call twice on the same copy, since Stack is nulled; a struct copy taken
			/// before disposal still holds the returned pooled lists.
			/// </summary>
			public void Dispose()
			{
				if (Stack == null) { return; }
				for (int i = 0; i < Stack.Count; i++)
				{
					Stack[i].Dispose();
				}
				Stack.Dispose();
				Stack = null;
			}
		}

		#endregion
	}
}
