using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Ixmeno
{
	/// <summary>
	/// Public static class containing extension methods for various types.
	/// </summary>
	public static partial class Extensions
	{
		#region .NET

		/// <returns>
		/// Returns true if the <see cref="Type"/> is a subclass of the raw generic type. Returns false otherwise.
		/// </returns>
		/// <param name="toCheck">The <see cref="Type"/> to check.</param>
		/// <param name="generic">The <see cref="Type"/> to check against.</param>
		///  <param name="includeInterfaces">Whether or not to check interface types as well.</param>
		/// <summary>
		/// Checks if the supplied <see cref="Type"/> is a subclass of a generic <see cref="Type"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		public static bool IsSubclassOfRawGeneric(this Type toCheck, Type generic, bool includeInterfaces)
		{
			if (toCheck == null) { throw new ArgumentNullException(nameof(toCheck)); }
			if (generic == null) { throw new ArgumentNullException(nameof(generic)); }
			// Walks the base-type chain only; the includeInterfaces argument is never consulted in
			// this loop.
			for (Type? current = toCheck; current != null && current != typeof(object); current = current.BaseType)
			{
				// Non-generic levels compare toCheck itself, which only matches if generic is that
				// exact type.
				Type? cur = current.IsGenericType ? current.GetGenericTypeDefinition() : toCheck;
				if (generic == cur)
				{
					return true;
				}
			}
			if (includeInterfaces && toCheck.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == generic))
			{
				return true;
			}
			return false;
		}

		/// <returns>
		/// The method, if the types fit and satisfy, or null otherwise.
		/// </returns>
		/// <param name="type">The <see cref="Type"/> to get the method from.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="bindingFlags">The BindingFlags for the search.</param>
		/// <param name="genericTypeArguments">The generic type arguments provided to the method.</param>
		/// <param name="parameterTypes">The parameter types that should be passed in.</param>
		/// <summary>
		/// Attempts to get any generic method from the specified type, its type arguments, and the desired method name.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		public static MethodInfo? GetGenericMethod(this Type type, string methodName, BindingFlags bindingFlags, Type[] genericTypeArguments, Type[] parameterTypes)
		{
			if (type == null) { throw new ArgumentNullException(nameof(type)); }
			if (methodName == null) { throw new ArgumentNullException(nameof(methodName)); }
			if (genericTypeArguments == null) { throw new ArgumentNullException(nameof(genericTypeArguments)); }
			if (parameterTypes == null) { throw new ArgumentNullException(nameof(parameterTypes)); }
			// Overloads are filtered by name, then generic arity, then closed parameter types, so
			// parameterTypes must list the types after substituting the generic arguments.
			MethodInfo[] methods = type.GetMethods(bindingFlags);
			for (int i = 0; i < methods.Length; i++)
			{
				MethodInfo method = methods[i];
				if (method.Name != methodName) { continue; }
				if (method.GetGenericArguments().Length != genericTypeArguments.Length) { continue; }
				// MakeGenericMethod throws if the arguments break the method's constraints, so a
				// constraint mismatch ends the search with an exception rather than skipping to
				// the next overload.
				MethodInfo meth = genericTypeArguments.Length > 0 ? method.MakeGenericMethod(genericTypeArguments) : method;
				ParameterInfo[] paramInfo = meth.GetParameters();
				if (paramInfo.Length != parameterTypes.Length) { continue; }
				if (parameterTypes.SequenceEqual(paramInfo.Select(pi => pi.ParameterType))) { return meth; }
			}
			// Returns null instead of throwing when no overload matches.
			return null;
		}

		/// <returns>
		/// A collection of all types loaded.
		/// </returns>
		/// <param name="assembly">The assembly to attempt to load types from.</param>
		/// <summary>
		/// Attempts to gather all of the types possible from the given assembly.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
		{
			if (assembly == null) { throw new ArgumentNullException(nameof(assembly)); }
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// When some types fail to load, the ones that did load are still returned; failed
				// entries are null in Types and are filtered out.
				return e.Types.Where(t => t != null);
			}
		}

		#endregion
		#region Primitives

		#region Numerics

		#region Squared

		/// <summary>
		/// The small integer overloads compute in int and then cast, so results wrap silently; for
		/// example 20 squared is 400, which becomes 144 as a byte.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte Squared(this byte num)
		{
			return (byte)(num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte Squared(this sbyte num)
		{
			return (sbyte)(num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Squared(this short num)
		{
			return (short)(num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort Squared(this ushort num)
		{
			return (ushort)(num * num);
		}

		/// <summary>
		/// Wider integer types overflow silently too unless the caller's context is checked.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Squared(this int num)
		{
			return num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Squared(this uint num)
		{
			return num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Squared(this long num)
		{
			return num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Squared(this ulong num)
		{
			return num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Squared(this float num)
		{
			return num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Squared(this double num)
		{
			return num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static decimal Squared(this decimal num)
		{
			return num * num;
		}

		#endregion
		#region Cubed

		/// <summary>
		/// Cubing wraps the same way; for example a byte 7 gives 343, stored as 87.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte Cubed(this byte num)
		{
			return (byte)(num * num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte Cubed(this sbyte num)
		{
			return (sbyte)(num * num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Cubed(this short num)
		{
			return (short)(num * num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort Cubed(this ushort num)
		{
			return (ushort)(num * num * num);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Cubed(this int num)
		{
			return num * num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Cubed(this uint num)
		{
			return num * num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Cubed(this long num)
		{
			return num * num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Cubed(this ulong num)
		{
			return num * num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Cubed(this float num)
		{
			return num * num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Cubed(this double num)
		{
			return num * num * num;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static decimal Cubed(this decimal num)
		{
			return num * num * num;
		}

		#endregion

		#endregion
		#region Nullable

		/// <summary>
		/// Two nulls compare equal, and a null never equals a value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals<T>(this T? self, T? other) where T : struct, IEquatable<T>
		{
			if (!self.HasValue) { return !other.HasValue; }
			if (!other.HasValue) { return false; }
			return self.Value.Equals(other.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals<T>(this T self, T? other) where T : struct, IEquatable<T>
		{
			if (!other.HasValue) { return false; }
			return self.Equals(other.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals<T>(this T? self, T other) where T : struct, IEquatable<T>
		{
			if (!self.HasValue) { return false; }
			return self.Value.Equals(other);
		}

		#endregion

		#region String

		/// <summary>
		/// Returns the same instance when it already fits; a negative maxLength makes Substring
		/// throw, and a null str throws on Length.
		/// </summary>
		public static string Truncate(this string str, int maxLength)
		{
			if (str.Length > maxLength)
			{
				return str.Substring(0, maxLength);
			}
			return str;
		}

		/// <summary>
		/// Removes all characters from the string that match the given predicate.
		/// </summary>
		public static string RemoveCharacters(this string str, Predicate<char> test)
		{
			if (test == null) { throw new ArgumentNullException(nameof(test)); }
			StringBuilder? sb = null;
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				if (test(c))
				{
					// The builder is created only at the first removed character, seeded with the
					// kept prefix; for "a1b" removing digits seeds "a" and then appends "b".
					sb ??= new StringBuilder(str, 0, i, str.Length);
				}
				else
				{
					sb?.Append(c);
				}
			}
			// When nothing is removed, the original instance is returned without allocating.
			return sb?.ToString() ?? str;
		}

		#endregion

		#region BinaryReader & BinaryWriter

		/// <summary>
		/// A 1 KB scratch buffer per thread, so concurrent readers and writers never share it.
		/// </summary>
		private static readonly ThreadLocal<byte[]> s_buf = new ThreadLocal<byte[]>(() => new byte[1024]);

		/// <summary>
		/// Writes the given number of bytes from the pointer directly to the underlying stream,
		/// which the caller must keep valid for that length.
		/// </summary>
		public static unsafe void Write(this BinaryWriter writer, byte* ptr, int bytes)
		{
			if (writer == null) { throw new ArgumentNullException(nameof(writer)); }
			Write(writer.BaseStream, ptr, bytes);
		}

		/// <summary>
		/// Returns the count actually read from the base stream, which can be less than requested
		/// at the end of the stream.
		/// </summary>
		public static unsafe int Read(this BinaryReader reader, byte* ptr, int bytes)
		{
			if (reader == null) { throw new ArgumentNullException(nameof(reader)); }
			return Read(reader.BaseStream, ptr, bytes);
		}

		/// <summary>
		/// Writes the given number of bytes from the pointer to the stream, copying them through the
		/// per-thread buffer one chunk at a time.
		/// </summary>
		public static unsafe void Write(this Stream stream, byte* ptr, int bytes)
		{
			if (stream == null) { throw new ArgumentNullException(nameof(stream)); }
			byte[] buf = s_buf.Value!;
			while (bytes > 0)
			{
				int chunk = Math.Min(bytes, buf.Length);
				new ReadOnlySpan<byte>(ptr, chunk).CopyTo(buf);
				stream.Write(buf, 0, chunk);
				ptr += chunk;
				bytes -= chunk;
			}
		}

		/// <summary>
		/// Reads up to the given number of bytes from the stream to the pointer, through the
		/// per-thread buffer, and returns the count read; it is less only at the end of the stream.
		/// </summary>
		public static unsafe int Read(this Stream stream, byte* ptr, int bytes)
		{
			if (stream == null) { throw new ArgumentNullException(nameof(stream)); }
			byte[] buf = s_buf.Value!;
			int total = 0;
			while (bytes > 0)
			{
				int read = stream.Read(buf, 0, Math.Min(bytes, buf.Length));
				if (read == 0)
				{
					break;
				}
				new ReadOnlySpan<byte>(buf, 0, read).CopyTo(new Span<byte>(ptr, read));
				ptr += read;
				bytes -= read;
				total += read;
			}
			return total;
		}

		#endregion

		#endregion
	}
}
