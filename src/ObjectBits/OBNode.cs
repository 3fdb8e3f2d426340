/*
 * Builds and stores a graph of nodes and reads and writes it in a compact binary form. Each node
 * is unset, null, a byte blob, an ordered child list, a name-keyed child map with case-insensitive
 * names, or a link to another node. The _type field decides how the single _contents object is
 * cast by the private accessors. Every public member checks that type first, and the add and set
 * helpers turn an Unset node into the needed kind on first use. Writing walks the graph
 * depth-first, numbering each node on its first visit and writing a back-reference for any repeat,
 * and reading rebuilds the same numbering in the same order, so shared nodes and cycles survive a
 * round trip. GetSubtreeString prints that same walk as indented text.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

using Ixmeno.IO;
using Ixmeno.Geometry;
using Ixmeno.Pooling;

namespace Ixmeno.ObjectBits
{
	/// <summary>
	/// Enumerating as OBNode yields the children of a list or map, and enumerating as key/value
	/// pairs yields only map entries; every other node type enumerates as empty.
	/// </summary>
	public class OBNode :
		IEnumerable<OBNode>,
		IEnumerable<KeyValuePair<string, OBNode>>
	{
		// CONSTANTS

		private const byte REFERENCE = 255;
		private const byte NULL = 254;

		// PROPERTIES

		private OBNodeType _type;
		/// <summary>
		/// Holds a byte[] for Data, a List for ChildList, a case-insensitive Dictionary for
		/// ChildMap, the target (possibly null) for Link, and null for Unset and Null; the
		/// double-underscore accessors below cast it without checking _type.
		/// </summary>
		private object _contents;

		private byte[] __data
		{
			get
			{
				return (byte[])_contents;
			}
		}

		private List<OBNode> __childList
		{
			get
			{
				return (List<OBNode>)_contents;
			}
		}

		private Dictionary<string, OBNode> __childMap
		{
			get
			{
				return (Dictionary<string, OBNode>)_contents;
			}
		}

		private OBNode __linkedNode
		{
			get
			{
				return (OBNode)_contents;
			}
		}

		public OBNodeType NodeType
		{
			get
			{
				return _type;
			}
		}

		public byte[] Data
		{
			get
			{
				if (_type != OBNodeType.Data)
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type Data in order to retrieve its data."
						);
				}
				return __data;
			}
			set
			{
				if (value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// An Unset node becomes a Data node on first assignment; the array is stored as
				// given.
				if (_type == OBNodeType.Unset)
				{
					ChangeToData(value);
				}
				else if (_type == OBNodeType.Data)
				{
					_contents = value;
				}
				else
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type Data or Unset in order to set its data."
						);
				}
			}
		}

		public int ChildCount
		{
			get
			{
				// Nodes that are not containers report zero children instead of throwing.
				switch (_type)
				{
					case OBNodeType.ChildList:
						return __childList.Count;

					case OBNodeType.ChildMap:
						return __childMap.Count;

					default:
						return 0;
				}
			}
		}

		public OBNode this[int index]
		{
			get
			{
				if (_type != OBNodeType.ChildList)
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type ChildList in order to retrieve a child node by index."
						);
				}
				return __childList[index];
			}
			// Unlike the string indexer, this setter does not convert an Unset node, and it can
			// only replace an existing slot; an index outside the list throws from List.
			set
			{
				if (value is null)
					throw new ArgumentNullException(nameof(value));

				if (_type != OBNodeType.ChildList)
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type ChildList in order to set a child node by index."
						);
				}
				__childList[index] = value;
			}
		}

		public OBNode this[string key]
		{
			get
			{
				if (_type != OBNodeType.ChildMap)
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type ChildMap in order to retrieve a child node by key string."
						);
				}
				return __childMap[key];
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// Assigning by key to an Unset node turns it into an empty map first; an existing
				// key is replaced, and names that differ only in case count as the same key.
				if (_type == OBNodeType.Unset)
				{
					ChangeToChildMap();
				}
				else if (_type != OBNodeType.ChildMap)
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type ChildMap or Unset in order to set a child node by key string."
						);
				}

				__childMap[key] = value;
			}
		}

		public OBNode LinkTarget
		{
			get
			{
				if (_type != OBNodeType.Link)
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type Link in order to retrieve its linked node."
						);
				}
				return __linkedNode;
			}
			// A null target is accepted and is written to the stream as the NULL marker.
			set
			{
				if (_type == OBNodeType.Unset)
				{
					ChangeToLink(value);
				}
				else if (_type == OBNodeType.Link)
				{
					_contents = value;
				}
				else
				{
					throw new InvalidOperationException(
						"The specified OBNode must be of type Link in order to set the linked node."
						);
				}
			}
		}

		public OBNode FinalLinkTarget
		{
			get
			{
				// Follows Link nodes until one is not a link and returns it: a non-link returns
				// itself, and a link to null returns null. For example, A -> B -> C with C holding
				// data returns C, while A -> B -> A throws on the second visit to A because the
				// visited set already holds it.
				var temp = this;
				var visited = new HashSet<OBNode>();
				while (temp != null && temp._type == OBNodeType.Link)
				{
					if (!visited.Add(temp))
					{
						throw new InvalidOperationException(
							"The specified OBNode's chain of links forms a cycle and has no final target."
							);
					}
					temp = temp.LinkTarget;
				}
				return temp;
			}
		}

		// CONSTRUCTORS

		public OBNode()
		{
			_type = OBNodeType.Unset;
		}

		public OBNode(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			_type = OBNodeType.Data;
			_contents = data;
		}

		public OBNode(IEnumerable<OBNode> children)
		{
			if (children == null)
			{
				throw new ArgumentNullException(nameof(children));
			}

			_type = OBNodeType.ChildList;

			// When the source is a collection, its count sizes the list up front.
			List<OBNode> childList = (children is ICollection<OBNode> childrenAsCollection) ?
				new List<OBNode>(childrenAsCollection.Count) :
				new List<OBNode>();

			int index = 0;
			foreach (var child in children)
			{
				if (child == null)
				{
					// The index in the message counts the children read so far, so it points at
					// the null entry.
					throw new ArgumentException($"The specified child at index {index} is null.");
				}

				childList.Add(child);
				index++;
			}

			_contents = childList;
		}

		public OBNode(IEnumerable<KeyValuePair<string, OBNode>> children)
		{
			if (children == null)
			{
				throw new ArgumentNullException(nameof(children));
			}

			_type = OBNodeType.ChildMap;

			// Keys are compared case-insensitively with the invariant culture, so "Name" and
			// "name" are one key; Dictionary.Add then throws on such a duplicate.
			var childMap = (children is ICollection<KeyValuePair<string, OBNode>> childrenAsCollection) ?
				new Dictionary<string, OBNode>(childrenAsCollection.Count, StringComparer.InvariantCultureIgnoreCase) :
				new Dictionary<string, OBNode>(StringComparer.InvariantCultureIgnoreCase);

			foreach (var pair in children)
			{
				var (key, value) = pair;

				if (key == null)
				{
					throw new ArgumentException($"One of the specified key-names is null.");
				}
				if (value == null)
				{
					throw new ArgumentException($"The specified child corresponding to key-name '{key}' is null.");
				}

				childMap.Add(key, value);
			}

			_contents = childMap;
		}

		public OBNode(OBNode linkTarget)
		{
			_type = OBNodeType.Link;
			// No null check: a link with no target is a valid state.
			_contents = linkTarget;
		}

		public OBNode(BinaryReader reader, bool closeReader = false)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			// nodesById maps each read node's id, which is its position in this list, to the node;
			// back-references in the stream index into it.
			using var nodesById = TempList<OBNode>.Alloc();
			try
			{
				// The root's type byte is read here and passed straight to ReadFrom, so the root
				// always registers itself as id 0 and cannot be a reference or NULL marker.
				var type = (OBNodeType)reader.ReadByte();
				ReadFrom(type, reader, nodesById);
			}
			catch (Exception ex)
			when (!(ex is OBReadException) &&
					!(ex is ThreadAbortException))
			{
				throw new OBReadException(ex);
			}
			finally
			{
				// Closing the BinaryReader also closes its underlying stream.
				if (closeReader)
				{
					reader.Close();
				}
			}
		}

		public OBNode(Stream stream, bool closeStream = false) : this(
			new BinaryReader(stream), closeStream)
		{ }

		/// <summary>
		/// The file stream is always closed after reading, whether or not the read succeeds.
		/// </summary>
		public OBNode(string filepath) : this(
			new FileStream(filepath, FileMode.Open, FileAccess.Read), closeStream: true)
		{ }

		// METHODS

		#region constructor helpers

		public void ChangeToUnset()
		{
			// Each ChangeTo method discards the previous contents, whatever the node held before.
			_type = OBNodeType.Unset;
			_contents = null;
		}

		public void ChangeToData(byte[] data = null)
		{
			_type = OBNodeType.Data;
			// A null argument gives an empty array, so a Data node never holds null.
			_contents = data ?? Array.Empty<byte>();
		}

		public void ChangeToChildList(IEnumerable<OBNode> children = null)
		{
			// The type is set before the children are checked, so a null child throws after the
			// node has already been marked as a ChildList.
			_type = OBNodeType.ChildList;

			List<OBNode> childList = (children is ICollection<OBNode> childrenAsCollection) ?
				new List<OBNode>(childrenAsCollection.Count) :
				new List<OBNode>();

			if (children != null)
			{
				int index = 0;
				foreach (var child in children)
				{
					if (child == null)
					{
						throw new ArgumentException($"The specified child at index {index} is null.");
					}

					childList.Add(child);
					index++;
				}
			}

			_contents = childList;
		}

		public void ChangeToChildMap(IEnumerable<KeyValuePair<string, OBNode>> children = null)
		{
			_type = OBNodeType.ChildMap;

			var childMap = (children is ICollection<KeyValuePair<string, OBNode>> childrenAsCollection) ?
				new Dictionary<string, OBNode>(childrenAsCollection.Count, StringComparer.InvariantCultureIgnoreCase) :
				new Dictionary<string, OBNode>(StringComparer.InvariantCultureIgnoreCase);

			if (children != null)
			{
				foreach (var pair in children)
				{
					var (key, value) = pair;

					if (key == null)
					{
						throw new ArgumentException($"One of the specified key-names is null.");
					}
					if (value == null)
					{
						throw new ArgumentException($"The specified child corresponding to key-name '{key}' is null.");
					}

					childMap.Add(key, value);
				}
			}

			_contents = childMap;
		}

		/// <summary>
		/// Unlike the LinkTarget setter, this converts a node of any type.
		/// </summary>
		public void ChangeToLink(OBNode linkTarget = null)
		{
			_type = OBNodeType.Link;
			_contents = linkTarget;
		}

		public void ChangeToNull()
		{
			_type = OBNodeType.Null;
			_contents = null;
		}

		#endregion

		#region collection helpers

		public void AddChild(OBNode child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			if (_type == OBNodeType.Unset)
			{
				// Adding to an Unset node makes it an empty list first.
				ChangeToChildList();
			}
			else if (_type != OBNodeType.ChildList)
			{
				throw new InvalidOperationException(
					"The specified OBNode must be of type ChildList or Unset."
					);
			}

			__childList.Add(child);
		}

		public void AddChild(string key, OBNode child)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			if (_type == OBNodeType.Unset)
			{
				ChangeToChildMap();
			}
			else if (_type != OBNodeType.ChildMap)
			{
				throw new InvalidOperationException(
					"The specified OBNode must be of type ChildMap or Unset."
					);
			}

			// Dictionary.Add throws on a key that already exists, compared case-insensitively; the
			// string indexer replaces instead.
			__childMap.Add(key, child);
		}

		public void InsertChild(int index, OBNode child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			if (_type == OBNodeType.Unset)
			{
				ChangeToChildList();
			}
			else if (_type != OBNodeType.ChildList)
			{
				throw new InvalidOperationException(
					"The specified OBNode must be of type ChildList or Unset."
					);
			}

			__childList.Insert(index, child);
		}

		public bool RemoveChild(OBNode child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			// Matching is by reference, since OBNode does not override equality; only the first
			// matching entry is removed.
			if (_type == OBNodeType.ChildList)
			{
				return __childList.Remove(child);
			}

			if (_type == OBNodeType.ChildMap)
			{
				var childMap = __childMap;
				foreach (var pair in childMap)
				{
					var (key, pairChild) = pair;
					if (pairChild == child)
					{
						// The method returns right after the removal, so the enumeration is never
						// advanced after the dictionary has changed.
						childMap.Remove(key);
						return true;
					}
				}
			}

			return false;
		}

		public void RemoveChild(int index)
		{
			if (_type != OBNodeType.ChildList)
			{
				throw new InvalidOperationException(
					"The specified OBNode must be of type ChildList."
					);
			}
			__childList.RemoveAt(index);
		}

		public bool RemoveChild(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			// Returns false for nodes that are not maps instead of throwing.
			return
				_type == OBNodeType.ChildMap &&
				__childMap.Remove(key);
		}

		public void ClearChildren()
		{
			// Other node types are left unchanged.
			switch (_type)
			{
				case OBNodeType.ChildList:
					__childList.Clear();
					break;

				case OBNodeType.ChildMap:
					__childMap.Clear();
					break;
			}
		}

		public bool ContainsChild(OBNode child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			switch (_type)
			{
				case OBNodeType.ChildList:
					return __childList.Contains(child);

				case OBNodeType.ChildMap:
					// A value scan that checks every entry, unlike the key lookup below.
					return __childMap.ContainsValue(child);

				default:
					return false;
			}
		}

		public bool ContainsChild(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			return
				_type == OBNodeType.ChildMap &&
				__childMap.ContainsKey(key);
		}

		public bool TryGetChild(
			string key,
			[MaybeNullWhen(false)] out OBNode child
		)
		{
			if (key is null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			// On non-map nodes, the lookup simply fails with a null child instead of throwing.
			if (_type == OBNodeType.ChildMap)
			{
				return __childMap.TryGetValue(key, out child);
			}

			child = null;
			return false;
		}

		public int IndexOfChild(OBNode child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			if (_type == OBNodeType.ChildList)
			{
				return __childList.IndexOf(child);
			}

			// Map children have no index, so they also give -1.
			return -1;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<OBNode> GetEnumerator()
		{
			switch (_type)
			{
				case OBNodeType.ChildList:
					return __childList.GetEnumerator();

				case OBNodeType.ChildMap:
					// Map children are yielded without their keys, in the dictionary's own order.
					return __childMap.Values.GetEnumerator();

				default:
					return Enumerable.Empty<OBNode>().GetEnumerator();
			}
		}

		IEnumerator<KeyValuePair<string, OBNode>> IEnumerable<KeyValuePair<string, OBNode>>.GetEnumerator()
		{
			if (_type == OBNodeType.ChildMap)
			{
				return __childMap.GetEnumerator();
			}
			return Enumerable.Empty<KeyValuePair<string, OBNode>>().GetEnumerator();
		}

		/// <summary>
		/// The node type is checked only when enumeration starts, not when this method is called.
		/// </summary>
		public IEnumerable<KeyValuePair<string, OBNode>> EnumerateChildrenByName()
		{
			if (_type == OBNodeType.ChildMap)
			{
				foreach (var pair in __childMap)
				{
					yield return pair;
				}
			}
		}

		/// <summary>
		/// Returns the existing child for the key or adds a new Unset child. An Unset parent
		/// becomes a map first, so a chain such as node.GetOrMakeChild("a").GetOrMakeChild("b")
		/// builds nested maps.
		/// </summary>
		public OBNode GetOrMakeChild(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (_type == OBNodeType.Unset)
			{
				ChangeToChildMap();

				var child = new OBNode();
				__childMap.Add(key, child);

				return child;
			}

			if (_type == OBNodeType.ChildMap)
			{
				var childMap = __childMap;
				if (!childMap.TryGetValue(key, out var child))
				{
					childMap.Add(key, child = new OBNode());
				}

				return child;
			}

			throw new InvalidOperationException(
				"The specified OBNode must be of type ChildMap or Unset."
				);
		}

		#endregion

		#region IO

		public void WriteTo(BinaryWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// nodeIds assigns each node its id on first visit; it must be fresh per write so that
			// ids start at 0 for the root.
			using var nodeIds = TempDictionary<OBNode, uint>.Alloc();
			WriteTo(writer, nodeIds);
		}

		public void WriteTo(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			// The writer is not disposed, so the caller's stream stays open.
			var writer = new BinaryWriter(stream);
			WriteTo(writer);
		}

		public void WriteTo(string filepath)
		{
			// FileMode.Create truncates any existing file at this path.
			using var stream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
			using var writer = new BinaryWriter(stream);

			WriteTo(writer);
		}

		public BinaryReader GetDataReader()
		{
			// The Data getter throws unless this is a Data node.
			return new BinaryReader(new MemoryStream(Data));
		}

		public BinaryWriter GetDataWriter()
		{
			// The bytes written through the returned writer reach this node only when the writer
			// is disposed.
			return new OBNodeWriter(this);
		}

		class OBNodeWriter : BinaryWriter
		{
			private readonly OBNode _node;

			public OBNodeWriter(OBNode node) : base(TempMemoryStream.Alloc())
			{
				_node = node;
			}

			/// <summary>
			/// At disposal, the buffered bytes become this node's Data through the Data setter.
			/// That turns an Unset node into Data and throws if the node has meanwhile become
			/// another type.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				var ms = (TempMemoryStream)BaseStream;
				_node.Data = ms.ToArray();
				ms.Dispose();
			}
		}

		#endregion

		// OVERRIDES

		public override string ToString()
		{
			// Shows only the node type, not its contents.
			return $"OBNode({NodeType})";
		}

		// PRIVATE

		private void WriteTo(BinaryWriter writer, Dictionary<OBNode, uint> nodeIds)
		{
			// check for reference
			if (nodeIds.TryGetValue(this, out uint id))
			{
				writer.Write(REFERENCE);
				writer.WriteVariableLength(id);
				return;
			}
			else
			{
				// write id
				id = (uint)nodeIds.Count;
				// Ids are given in depth-first pre-order and registered before the children are
				// written. For example, a root with children X and Y gets 0, X gets 1 and Y gets
				// the next free id; if Y is X again, the writer emits the REFERENCE marker and the
				// number 1 instead of X's contents. Registering first is what lets a cycle back to
				// an ancestor end in a reference.
				nodeIds.Add(this, id);
			}

			// The type byte is written only for nodes seen for the first time; repeats were
			// handled above by the reference marker.
			writer.Write((byte)_type);
			switch (_type)
			{
				case OBNodeType.Data:
				{
					var bytes = __data;
					// Layout: a variable-length length, then the raw bytes.
					writer.WriteVariableLength((uint)bytes.Length);
					writer.Write(bytes);
					break;
				}

				case OBNodeType.ChildList:
				{
					var children = __childList;
					int count = children.Count;

					writer.WriteVariableLength((uint)count);
					for (int i = 0; i < count; i++)
					{
						children[i].WriteTo(writer, nodeIds);
					}
					break;
				}

				case OBNodeType.ChildMap:
				{
					var childMap = __childMap;

					writer.WriteVariableLength((uint)childMap.Count);
					// Entries are written in sorted key order, not the dictionary's enumeration
					// order, and each key is written as a length-prefixed string followed by the
					// child.
					foreach (var pair in childMap.OrderBy(pair => pair.Key))
					{
						var (key, child) = pair;

						writer.Write(key);
						child.WriteTo(writer, nodeIds);
					}
					break;
				}

				case OBNodeType.Link:
				{
					var target = __linkedNode;
					// An absent target is written as the NULL marker where the child's type byte
					// would go.
					if (target == null)
					{
						writer.Write(NULL);
					}
					else
					{
						target.WriteTo(writer, nodeIds);
					}
					break;
				}

				// These types carry no payload after the type byte.
				case OBNodeType.Unset:
				case OBNodeType.Null:
					break;

				default:
					throw new Exception("Internal error.");
			}
		}

		private void ReadFrom(OBNodeType type, BinaryReader reader, List<OBNode> nodesById)
		{
			// Registering before the payload is read gives the same pre-order ids the writer
			// assigned, so references to this node from inside its own subtree resolve.
			nodesById.Add(this);

			_type = type;
			switch (type)
			{
				case OBNodeType.Data:
				{
					// A length above int.MaxValue turns negative in this cast, and ReadBytes then
					// throws; the constructor wraps that in OBReadException.
					int length = (int)reader.ReadVariableLengthUInt32();
					var bytes = reader.ReadBytes(length);
					// ReadBytes returns fewer bytes when the stream ends early, so a short array
					// means the data was cut off.
					if (bytes.Length != length)
					{
						throw new OBReadException(
							$"Unexpected end of stream reached. Read {bytes.Length} bytes but expected {length} bytes.");
					}
					_contents = bytes;
					break;
				}

				case OBNodeType.ChildList:
				{
					int count = (int)reader.ReadVariableLengthUInt32();
					// A count above int.MaxValue turns negative in the cast, so it is rejected
					// here.
					if (count < 0)
					{
						throw new OBReadException($"Invalid child count '{(uint)count}'.");
					}
					var children = new List<OBNode>();
					for (int i = 0; i < count; i++)
					{
						var child = ReadNewNodeFrom(reader, nodesById);
						if (child == null)
						{
							// A NULL marker is only valid as a link target, never as a list or map
							// child.
							throw new OBReadException($"Unexpected NULL-typed node.");
						}

						children.Add(child);
					}
					_contents = children;
					break;
				}

				case OBNodeType.ChildMap:
				{
					int count = (int)reader.ReadVariableLengthUInt32();
					if (count < 0)
					{
						throw new OBReadException($"Invalid child count '{(uint)count}'.");
					}
					var childMap = new Dictionary<string, OBNode>(
						StringComparer.InvariantCultureIgnoreCase);

					for (int i = 0; i < count; i++)
					{
						var key = reader.ReadString();
						var child = ReadNewNodeFrom(reader, nodesById);
						if (child == null)
						{
							throw new OBReadException($"Unexpected NULL-typed node.");
						}

						// Keys that differ only in case throw on Add here; the constructor wraps
						// that in OBReadException.
						childMap.Add(key, child);
					}
					_contents = childMap;
					break;
				}

				case OBNodeType.Link:
					// A NULL marker leaves a Link with a null target, matching what WriteTo emits
					// for one.
					_contents = ReadNewNodeFrom(reader, nodesById);
					break;

				case OBNodeType.Unset:
				case OBNodeType.Null:
					break;

				default:
					throw new OBReadException($"Invalid OBNodeType '{type}'");
			}
		}

		private static OBNode? ReadNewNodeFrom(BinaryReader reader, List<OBNode> nodesById)
		{
			// get type now to check for reference (special) early-out
			var type = reader.ReadByte();
			if (type == REFERENCE)
			{
				uint id = reader.ReadVariableLengthUInt32();
				// Only ids already registered are valid, which covers earlier nodes and the
				// current node's ancestors, so cycles resolve to nodes that are still being read.
				if (id >= nodesById.Count)
				{
					throw new OBReadException($"Invalid OBNode reference ID '{id}'.");
				}
				return nodesById[(int)id];
			}
			if (type == NULL)
			{
				return null;
			}

			var node = new OBNode();
			// Any byte other than the two markers is taken as a node type; ReadFrom rejects values
			// that are not OBNodeType members.
			node.ReadFrom((OBNodeType)type, reader, nodesById);
			return node;
		}

		/// <summary>
		/// Used only by GetSubtreeString to test whether a data blob also reads as a
		/// length-prefixed UTF-8 string, failing with false where BinaryReader would throw.
		/// </summary>
		class SubtreeStringBinaryReader : BinaryReader
		{
			public SubtreeStringBinaryReader(Stream input) : base(input) { }

			public bool TryReadString([MaybeNullWhen(false)] out string str)
			{
				// NOTE:    This code is modified from the version in the BinaryReader class to return false instead of
				//          throwing an exception.
				str = null;

				int currPos = 0;
				int numBytes;
				if (!this.TryRead7BitEncodedInt(out numBytes))
				{
					return false;
				}

				// A prefix of five groups can set the sign bit, giving a negative length.
				if (numBytes < 0)
				{
					return false;
				}
				if (numBytes == 0)
				{
					str = "";
					return true;
				}

				// The decoder keeps a partial multi-byte character between 128-byte chunks, so a
				// character split across chunks still decodes.
				var utf8Encoding = new UTF8Encoding();
				var decoder = utf8Encoding.GetDecoder();

				var charRaw = new byte[128];
				var charArr = new char[utf8Encoding.GetMaxCharCount(128)];

				StringBuilder stringBuilder = null;
				do
				{
					int readLength = (numBytes - currPos) > 128 ? 128 : (numBytes - currPos);
					// A zero-byte read means the stream ended before the promised length.
					int bytesRead = this.BaseStream.Read(charRaw, 0, readLength);
					if (bytesRead == 0)
					{
						return false;
					}
					int charCount = decoder.GetChars(charRaw, 0, bytesRead, charArr, 0);
					// When the whole string fits in the first chunk, it is built directly without
					// a StringBuilder.
					if (currPos == 0 && bytesRead == numBytes)
					{
						str = new string(charArr, 0, charCount);
						return true;
					}
					if (stringBuilder == null)
					{
						stringBuilder = new StringBuilder();
					}
					stringBuilder.Append(charArr, 0, charCount);
					currPos += bytesRead;
				} while (currPos < numBytes);

				str = stringBuilder.ToString();
				return true;
			}

			private bool TryRead7BitEncodedInt(out int value)
			{
				// NOTE:    This code is modified from the version in the BinaryReader class
				//          to return false at the end of the stream instead of throwing an exception.

				value = 0;

				int offset = 0;
				// Reads at most five 7-bit groups (35 bits); a fifth byte with its high bit set
				// ends the loop and fails.
				while (offset != 5 * 7)
				{
					// Checking Position against Length needs a seekable stream; here it is always
					// a MemoryStream.
					if (this.BaseStream.Position >= this.BaseStream.Length)
					{
						return false;
					}

					byte b = this.ReadByte();

					// Low 7 bits first. For example, 0x96 0x01 gives 0x16, then adds 1 << 7, for a
					// value of 150.
					value |= (b & 0x7F) << offset;
					offset += 7;

					if ((b & 0x80) == 0)
					{
						return true;
					}
				}

				return false;

			}
		}

		public string GetSubtreeString()
		{
			// Both helpers are released when this method returns, after the text has been copied
			// out.
			using var sb = TempStringBuilder.Alloc();
			using var nodeIds = TempDictionary<OBNode, uint>.Alloc();
			
			// Indentation starts at one tab; each child adds one.
			GetSubtreeString(sb, nodeIds, 1, null);
			return sb.StringBuilder.ToString();
		}
		private void GetSubtreeString(
			StringBuilder sb,
			Dictionary<OBNode, uint> nodeIds,
			int indent,
			string? name)
		{
			// check for reference
			if (nodeIds.TryGetValue(this, out var id))
			{
				// Eight '>' characters fill the column where an eight-digit id would stand, so a
				// repeated node lines up with the others and shows "-> id" pointing at its first
				// appearance.
				sb.Append(">>>>>>>>");
				sb.Append(new string('\t', indent));
				if (name != null)
				{
					sb.Append(name + ": ");
				}
				sb.Append("-> ");
				sb.AppendLine(id.ToString("00000000"));
				return;
			}
			else
			{
				// write id
				id = (uint)nodeIds.Count;
				// Ids follow the same pre-order as WriteTo (list order, sorted keys, then link
				// target), so the printed numbers match the reference ids in the binary form.
				nodeIds.Add(this, id);
			}

			// write node id, indent, name, node type
			sb.Append(id.ToString("00000000"));
			sb.Append(new string('\t', indent));
			if (name != null)
			{
				sb.Append(name + ": ");
			}
			sb.Append($"({_type}) ");

			// write additional details
			switch (_type)
			{
				case OBNodeType.Unset:
				case OBNodeType.Null:
					sb.AppendLine();
					return;

				case OBNodeType.Data:
				{
					var bytes = __data;
					sb.Append($"[{bytes.Length} bytes] ");

					// append hex version of the data
					string hex = BitConverter.ToString(bytes).Replace("-", "");
					// Each data line shows the length, the hex bytes, and then every reading the
					// blob allows.
					sb.Append(hex);

					// use a modified BinaryReader class that doesn't throw exceptions
					using (var reader = new SubtreeStringBinaryReader(new MemoryStream(bytes)))
					{
						// The blob stores no type, so it is decoded under every interpretation
						// that fits its length, rewinding to the start each time; an 8-byte blob,
						// for example, prints as Int64, UInt64, Double, Vector2 and IntVector2.
						reader.BaseStream.Position = 0;
						// Shown only when the bytes start with a length prefix whose payload fits
						// inside the blob; trailing bytes are ignored.
						if (reader.TryReadString(out var str))
						{
							sb.Append(" String:" + StringTools.FormatString(str, forceFormat: true));
						}
						if (bytes.Length == 1)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadByte();
							sb.Append($" Byte:{value}");
						}
						if (bytes.Length == 1)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadSByte();
							sb.Append($" SByte:{value}");
						}
						if (bytes.Length == 1)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadBoolean();
							sb.Append($" Bool:{value}");
						}
						if (bytes.Length == 2)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadInt16();
							sb.Append($" Int16:{value}");
						}
						if (bytes.Length == 2)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadUInt16();
							sb.Append($" UInt16:{value}");
						}
						if (bytes.Length == 2)
						{
							reader.BaseStream.Position = 0;
							try
							{
								var value = reader.ReadChar();
								sb.Append($" Char:{value}");
							}
							catch (EndOfStreamException)
							{
								// the bytes do not form a complete character
							}
						}
						if (bytes.Length == 4)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadInt32();
							sb.Append($" Int32:{value}");
						}
						if (bytes.Length == 4)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadUInt32();
							sb.Append($" UInt32:{value}");
						}
						if (bytes.Length == 4)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadSingle();
							sb.Append($" Single:{value}");
						}
						if (bytes.Length == 8)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadInt64();
							sb.Append($" Int64:{value}");
						}
						if (bytes.Length == 8)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadUInt64();
							sb.Append($" UInt64:{value}");
						}
						if (bytes.Length == 8)
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadDouble();
							sb.Append($" Double:{value}");
						}
						// The Vector and IntVector readers come from the project's own extensions,
						// and each is tried only when the length matches its component count.
						if (bytes.Length == (2 * sizeof(float)))
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadVector2();
							sb.Append($" Vector2:{value}");
						}
						if (bytes.Length == (3 * sizeof(float)))
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadVector3();
							sb.Append($" Vector3:{value}");
						}
						if (bytes.Length == (4 * sizeof(float)))
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadVector4();
							sb.Append($" Vector4:{value}");
						}
						if (bytes.Length == (2 * sizeof(int)))
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadIntVector2();
							sb.Append($" IntVector2:{value}");
						}
						if (bytes.Length == (3 * sizeof(int)))
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadIntVector3();
							sb.Append($" IntVector3:{value}");
						}
						if (bytes.Length == (4 * sizeof(int)))
						{
							reader.BaseStream.Position = 0;
							var value = reader.ReadIntVector4();
							sb.Append($" IntVector4:{value}");
						}
					}

					// all end up on one line
					sb.AppendLine();

					break;
				}

				case OBNodeType.ChildList:
				{
					var children = __childList;
					int count = children.Count;

					// The child count ends this line; each child follows on its own line, named by
					// its index in brackets.
					sb.AppendLine($"[{count} children]");
					for (int i = 0; i < count; i++)
					{
						children[i].GetSubtreeString(sb, nodeIds, indent + 1, $"[{i}]");
					}
					break;
				}

				case OBNodeType.ChildMap:
				{
					var childMap = __childMap;
					
					sb.AppendLine($"[{childMap.Count} children]");
					// Map children are listed in the same sorted key order as in WriteTo, each
					// named by its quoted key.
					foreach (var pair in childMap.OrderBy(pair => pair.Key))
					{
						var (key, child) = pair;
						child.GetSubtreeString(sb, nodeIds, indent + 1, "\"" + key + "\"");
					}
					break;
				}

				case OBNodeType.Link:
				{
					var target = __linkedNode;
					if (target == null)
					{
						sb.AppendLine("NULL");
					}
					else
					{
						// A non-null target is printed on the next line one level deeper, without
						// a name; if it was already printed, it appears as a reference line.
						sb.AppendLine();
						target.GetSubtreeString(sb, nodeIds, indent + 1, null);
					}
					break;
				}

				default:
					throw new Exception("Internal error.");
			}
		}
	}
}
