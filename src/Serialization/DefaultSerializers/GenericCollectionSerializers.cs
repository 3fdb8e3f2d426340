using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

using Ixmeno.Serialization;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.Generic;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Pooling;
using Ixmeno.Collections;
using System.Collections.ObjectModel;

namespace Ixmeno.Serialization.DefaultSerializers {
	/// <summary>
	/// Serializes <see cref="IDictionary{TKey, TValue}"/> generic collections.
	/// </summary>
	[DefaultSerializer]
	public class GenericDictionarySerializer : IGenericSerializer, IGenericDeserializer, IGenericContentDeserializer {

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			// Only closed generic types qualify: an open definition or a type still holding
			// generic parameters has no concrete key and value types to build the pair array from.
			if (!type.IsGenericType || type.ContainsGenericParameters || type.IsGenericTypeDefinition) return false;

			Type t = type.GetGenericTypeDefinition();
			// IDictionary<,> is accepted so that fields declared as the interface can be written;
			// the runtime object is enumerated the same way whatever its concrete type.
			return t == typeof(Dictionary<,>) || t == typeof(SortedDictionary<,>) || t == typeof(TempDictionary<,>) || t == typeof(ReversibleDictionary<,>) || t == typeof(IDictionary<,>);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Convert the dictionary into an array of key value pairs.

			Type[] arguments = type.GetGenericArguments();
			// The dictionary is written as a KeyValuePair<TKey, TValue>[] so the writer can reuse
			// its array handling, and each pair is written through whatever serializers handle the
			// key and value types.
			Type keyvalpair_type = typeof(KeyValuePair<,>).MakeGenericType(arguments);

			// Count sizes the array up front. If enumeration yields more items than Count
			// reported, SetValue goes past the end and throws.
			int count = (int)(type.GetProperty("Count") ?? typeof(ICollection<>).MakeGenericType(keyvalpair_type).GetProperty("Count")).GetValue(obj);

			// The element type is the exact pair type built above. The boxed pairs from the
			// enumerator must match it, or SetValue throws.
			Array array = Array.CreateInstance(keyvalpair_type, count);
			IEnumerable enumerable = (IEnumerable)obj;

			int i = 0;
			// Items go into the array in the dictionary's own enumeration order. For
			// SortedDictionary that order is by key; for the others it is whatever order the
			// collection enumerates in.
			foreach (object x in enumerable) {
				array.SetValue(x, i);
				i++;
			}
			// An empty dictionary gives a zero-length array, so the read side builds an empty
			// dictionary rather than a null one.
			writer.Write(array, WriteFlags.None, progressTracker, member);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			// TempDictionary<,> is not listed here, so only ReadContent into an existing instance
			// handles it on the read side.
			if (!type.IsGenericType || type.ContainsGenericParameters || type.IsGenericTypeDefinition) return false;

			Type t = type.GetGenericTypeDefinition();
			return t == typeof(Dictionary<,>) || t == typeof(SortedDictionary<,>) || t == typeof(ReversibleDictionary<,>) || t == typeof(IDictionary<,>);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Convert the array of key value pairs into a dictionary.

			Type[] arguments = type.GetGenericArguments();
			// An interface has no constructor, so a field declared as IDictionary<,> is read back
			// as a Dictionary<,> with the same type arguments.
			if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) type = typeof(Dictionary<,>).MakeGenericType(arguments);

			Type key_type = arguments[0];
			Type val_type = arguments[1];

			Type kv_type = typeof(KeyValuePair<,>).MakeGenericType(arguments);
			PropertyInfo kv_key_p = kv_type.GetProperty("Key");
			PropertyInfo kv_val_p = kv_type.GetProperty("Value");
			Type kv_arr_type = kv_type.MakeArrayType();

			// The stored form is the KeyValuePair array produced by Write. Its pair type must
			// match the type arguments requested here, or the cast and the property reads fail.
			Array array = (Array)reader.Read(kv_arr_type, ReadFlags.None, progressTracker, member);

			// A public parameterless constructor is required. A type without one makes
			// GetConstructor return null, and Invoke then throws.
			ConstructorInfo dict_con = type.GetConstructor(System.Type.EmptyTypes);
			object dict = dict_con.Invoke(Array.Empty<object>());

			// Add is looked up by its exact (TKey, TValue) signature. Add throws on a duplicate
			// key, and through Invoke that surfaces as a TargetInvocationException.
			MethodInfo dict_add = type.GetMethod("Add", new Type[] { key_type, val_type });

			for (int i = 0; i < array.Length; i++) {
				object kv = array.GetValue(i);
				object kvp_key = kv_key_p.GetValue(kv, null);
				// Each Add runs inside its own serial-state operation with the current key stored
				// under "Key". The state is disposed after every pair, so the key never carries
				// over to the next entry.
				using (SerialState state = SerialState.BeginOperation(null)) {
					state.SetCustomObject("Key", kvp_key);
					object kvp_val = kv_val_p.GetValue(kv, null);
					dict_add.Invoke(dict, new object[] { kvp_key, kvp_val });
				}
			}
			return dict;
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanReadContent(Type type) {
			// This list differs from CanRead: TempDictionary<,> can be filled in place here but
			// cannot be created by Read.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(SortedDictionary<,>) || type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) || type.GetGenericTypeDefinition() == typeof(IDictionary<,>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void ReadContent(GenericSerialReader reader, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Convert the array of key value pairs into a dictionary.

			Type[] arguments = type.GetGenericArguments();

			Type key_type = arguments[0];
			Type val_type = arguments[1];

			Type kv_type = typeof(KeyValuePair<,>).MakeGenericType(arguments);
			PropertyInfo kv_key_p = kv_type.GetProperty("Key");
			PropertyInfo kv_val_p = kv_type.GetProperty("Value");
			Type kv_arr_type = kv_type.MakeArrayType();

			// The whole array is read before Clear is called. A read that throws therefore leaves
			// the existing dictionary contents untouched.
			Array array = (Array)reader.Read(kv_arr_type, ReadFlags.None, progressTracker, member);

			MethodInfo dict_add = type.GetMethod("Add", new Type[] { key_type, val_type });

			// The target is emptied first so the result holds exactly the stored pairs. Without
			// this, stored keys that already exist in the target would make Add throw.
			(type.IsInterface ? typeof(ICollection<>).MakeGenericType(kv_type) : type).InvokeMember("Clear", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.Public, null, obj, Array.Empty<object>());

			for (int i = 0; i < array.Length; i++) {
				object kv = array.GetValue(i);
				object kvp_key = kv_key_p.GetValue(kv, null);
				// Same per-pair serial-state scope as Read, so the current key is available under
				// "Key" only while that pair is added.
				using (SerialState state = SerialState.BeginOperation(null)) {
					state.SetCustomObject("Key", kvp_key);
					object kvp_val = kv_val_p.GetValue(kv, null);
					dict_add.Invoke(obj, new object[] { kvp_key, kvp_val });
				}
			}
		}
	}

	/// <summary>
	/// Serializes <see cref="List{T}"/> generic collections.
	/// </summary>
	[DefaultSerializer]
	public class GenericListSerializer : IGenericSerializer, IGenericDeserializer, IGenericContentDeserializer {

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			// ListDataSource<> and TempList<> can be written and filled in place, but Read only
			// creates List<> and the two interfaces.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(TempList<>) || type.GetGenericTypeDefinition() == typeof(Ixmeno.Gui.Components.DataBinding.ListDataSource<>) || type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(ICollection<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Get the elements as array. Count and CopyTo are ICollection<T>'s, which IList<T> does not redeclare.
			Type collectionType = typeof(ICollection<>).MakeGenericType(type.GetGenericArguments()[0]);
			Array array = Array.CreateInstance(type.GetGenericArguments()[0], (int)collectionType.GetProperty("Count").GetValue(obj));
			// CopyTo writes the elements from index 0 in list order into an array sized by Count.
			// An empty list gives a zero-length array.
			collectionType.InvokeMember("CopyTo", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[] { array, 0 });
			// The array's own runtime type is passed, so the writer treats the value as T[] rather
			// than as the list type.
			writer.Write(array, array.GetType(), WriteFlags.None, progressTracker, member);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(ICollection<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then create a list around the array.
			if (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(ICollection<>)) type = typeof(List<>).MakeGenericType(type.GetGenericArguments());

			// After the interface mapping above, type is always a concrete List<T>, so its
			// constructors can be looked up.
			Type elementType = type.GetGenericArguments()[0];
			Type enumerableType = typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType });
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			// The IEnumerable<T> constructor copies the array into the new list, and element order
			// is kept.
			ConstructorInfo con = type.GetConstructor(new Type[] { enumerableType });
			// This is reached only if type has no constructor taking IEnumerable<T>.
			if (con == null) throw new Exception("Unable to find constructor for generic List.");
			object obj = con.Invoke(new object[] { array });
			return obj;
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanReadContent(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(TempList<>) || type.GetGenericTypeDefinition() == typeof(Ixmeno.Gui.Components.DataBinding.ListDataSource<>) || type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(ICollection<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void ReadContent(GenericSerialReader reader, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then add each element to the list.
			Type elementType = type.GetGenericArguments()[0];
			// The array is read before Clear, so a failed read leaves the target list unchanged.
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			MethodInfo method = type.GetMethod("Add", new Type[] { elementType });
			// The list is cleared so the result matches the stored elements exactly instead of
			// appending to what was already there.
			type.InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, Array.Empty<object>());

			for (int i = 0; i < array.Length; i++) {
				method.Invoke(obj, new object[] { array.GetValue(i) });
			}
		}
	}

	/// <summary>
	/// Serializes <see cref="Queue{T}"/> generic collections.
	/// </summary>
	[DefaultSerializer]
	public class GenericQueueSerializer : IGenericSerializer, IGenericDeserializer, IGenericContentDeserializer {

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			// Only Queue<> and TempQueue<> are written. Interfaces are not accepted here.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(Queue<>) || type.GetGenericTypeDefinition() == typeof(TempQueue<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Get the elements as array.
			Array array = Array.CreateInstance(type.GetGenericArguments()[0], (int)type.GetProperty("Count").GetValue(obj));
			// Queue.CopyTo copies from the front of the queue to the back, so index 0 is the next
			// item to be dequeued.
			type.InvokeMember("CopyTo", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[] { array, 0 });
			writer.Write(array, array.GetType(), WriteFlags.None, progressTracker, member);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			// Read can only create Queue<>. TempQueue<> is only filled through ReadContent.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(Queue<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then create a queue around the array.
			Type elementType = type.GetGenericArguments()[0];
			Type enumerableType = typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType });
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			// Passing the array to the IEnumerable<T> constructor enqueues the items in array
			// order, which restores the original front-to-back order.
			ConstructorInfo con = type.GetConstructor(new Type[] { enumerableType });
			if (con == null) throw new Exception("Unable to find constructor for generic Queue.");
			object obj = con.Invoke(new object[] { array });
			return obj;
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanReadContent(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(Queue<>) || type.GetGenericTypeDefinition() == typeof(TempQueue<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void ReadContent(GenericSerialReader reader, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then add each element to the queue.
			Type elementType = type.GetGenericArguments()[0];
			// The array is read before Clear, so a failed read keeps the queue's current contents.
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			MethodInfo method = type.GetMethod("Enqueue", new Type[] { elementType });
			type.InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, Array.Empty<object>());

			for (int i = 0; i < array.Length; i++) {
				// Enqueuing in array order rebuilds the queue with the same item at the front as
				// when it was written.
				method.Invoke(obj, new object[] { array.GetValue(i) });
			}
		}
	}

	/// <summary>
	/// Serializes <see cref="ReadOnlyCollection{T}"/> generic collections.
	/// </summary>
	[DefaultSerializer]
	public class GenericROCSerializer : IGenericSerializer, IGenericDeserializer {

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Get the elements as array.
			Type elementType = type.GetGenericArguments()[0];
			// Count is read as a public instance property through InvokeMember. The CopyTo call
			// below fills the array with the elements in index order.
			Array array = Array.CreateInstance(elementType, (int)type.InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[0]));
			type.InvokeMember("CopyTo", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[] { array, 0 });
			writer.Write(array, array.GetType(), WriteFlags.None, progressTracker, member);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then create a read-only collection around the array.
			Type elementType = type.GetGenericArguments()[0];
			// Array.AsReadOnly<T> is the only public static method of that name on Array, so the
			// lookup is unambiguous. It is closed over the element type before the call.
			MethodInfo asreadonly_method = typeof(Array).GetMethod("AsReadOnly", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(new Type[] { elementType });
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			// The collection returned wraps the array that was just read, so no further copy is
			// made.
			object obj = asreadonly_method.Invoke(null, new object[] { array });
			return obj;
		}
	}

	/// <summary>
	/// Serializes <see cref="ISet{T}"/> generic collections.
	/// </summary>
	[DefaultSerializer]
	public class GenericSetSerializer : IGenericSerializer, IGenericDeserializer, IGenericContentDeserializer {

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			// SortedSet<> is written but cannot be created by Read. It can only be filled through
			// ReadContent.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(HashSet<>) || type.GetGenericTypeDefinition() == typeof(TempHashSet<>) || type.GetGenericTypeDefinition() == typeof(SortedSet<>) || type.GetGenericTypeDefinition() == typeof(ISet<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Get the elements as array.
			Array array = Array.CreateInstance(type.GetGenericArguments()[0], (int)type.GetProperty("Count").GetValue(obj));
			// CopyTo writes the set's elements in its enumeration order. For SortedSet that order
			// is sorted; for a hash set it carries no meaning.
			type.InvokeMember("CopyTo", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[] { array, 0 });
			writer.Write(array, array.GetType(), WriteFlags.None, progressTracker, member);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(HashSet<>) || type.GetGenericTypeDefinition() == typeof(ISet<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then create a set around the array.

			if (type.GetGenericTypeDefinition() == typeof(ISet<>)) type = typeof(HashSet<>).MakeGenericType(type.GetGenericArguments());

			Type elementType = type.GetGenericArguments()[0];
			Type enumerableType = typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType });
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			// The HashSet IEnumerable<T> constructor drops duplicates from the array instead of
			// throwing on them.
			ConstructorInfo con = type.GetConstructor(new Type[] { enumerableType });
			if (con == null) throw new Exception("Unable to find constructor for generic HashSet.");
			object obj = con.Invoke(new object[] { array });
			return obj;
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanReadContent(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(HashSet<>) || type.GetGenericTypeDefinition() == typeof(TempHashSet<>) || type.GetGenericTypeDefinition() == typeof(SortedSet<>) || type.GetGenericTypeDefinition() == typeof(ISet<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void ReadContent(GenericSerialReader reader, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then add each element to the set.
			Type elementType = type.GetGenericArguments()[0];
			// The array is read before Clear, so a failed read leaves the set as it was.
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			// Set Add returns false for an element that is already present, so duplicates in the
			// stored array are silently skipped.
			MethodInfo method = type.GetMethod("Add", new Type[] { elementType });
			type.InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, Array.Empty<object>());

			for (int i = 0; i < array.Length; i++) {
				method.Invoke(obj, new object[] { array.GetValue(i) });
			}
		}
	}

	/// <summary>
	/// Serializes <see cref="Stack{T}"/> generic collections.
	/// </summary>
	[DefaultSerializer]
	public class GenericStackSerializer : IGenericSerializer, IGenericContentDeserializer {

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			// Stacks have only a write path and an in-place read path; this class has no Read that
			// creates a new stack.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(Stack<>) || type.GetGenericTypeDefinition() == typeof(TempStack<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Get the elements as array.
			Array array = Array.CreateInstance(type.GetGenericArguments()[0], (int)type.GetProperty("Count").GetValue(obj));
			// Stack.CopyTo copies in pop order, so index 0 holds the top of the stack. For
			// example, pushing 1, 2, 3 gives the array [3, 2, 1].
			type.InvokeMember("CopyTo", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[] { array, 0 });
			writer.Write(array, array.GetType(), WriteFlags.None, progressTracker, member);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanReadContent(Type type) {
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
				(type.GetGenericTypeDefinition() == typeof(Stack<>) || type.GetGenericTypeDefinition() == typeof(TempStack<>));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void ReadContent(GenericSerialReader reader, object obj, Type type, ProgressTracker progressTracker, MemberInfo member) {
			// Read the array, then add each element to the stack.
			Type elementType = type.GetGenericArguments()[0];
			// The array is read before Clear, so a failed read keeps the stack as it was.
			Array array = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker, member);

			MethodInfo method = type.GetMethod("Push", new Type[] { elementType });
			type.InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, Array.Empty<object>());

			// Items are pushed from the last index down to the first so the top ends up at index 0
			// again. The array [3, 2, 1] pushes 1, then 2, then 3, which leaves 3 on top as it was
			// originally.
			for (int i = array.Length - 1; i >= 0; i--) {
				method.Invoke(obj, new object[] { array.GetValue(i) });
			}
		}
	}
}
