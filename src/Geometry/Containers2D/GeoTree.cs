using Ixmeno.Collections;
using Ixmeno.Geometry.Containers;
using Ixmeno.Pooling;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Geometry.Containers2D;

/// <summary>
/// A container of 2D-<see cref="Rect"/>-bounded positions,
/// implemented as a Dynamic BVH
/// <br/>
/// <see href="https://en.wikipedia.org/wiki/Bounding_volume_hierarchy"/>
/// </summary>
/// <typeparam name="TObj">The Geo's payload object</typeparam>
/// <typeparam name="TPos">The Geo's position object, e.g. Vec2f</typeparam>
public class GeoTree<TObj, TPos> : CollectionBase<Geo<TObj, TPos>>
	where TPos : IShapeMethods<Rect>, IBounded2D
{
	/// <summary>
	/// The number of nodes to add when nodes are exhausted
	/// </summary>
	private const int INIT_NODES = 32;

	/// <summary>
	/// The dictionary of leaf nodes. Maps from a unique <see cref="int"/> key to <see cref="Node"/> (leaves only)
	/// </summary>
	private readonly Dictionary<int, Node> _leaves = new();
	/// <summary>
	/// The next key that will be generated for a leaf
	/// </summary>
	private int _nextKey = int.MinValue;
	/// <summary>
	/// The root <see cref="Node"/>
	/// </summary>
	private Node? _root;
	/// <summary>
	/// The stack of recycled <see cref="Node"/>s, which reduces dynamic allocations
	/// </summary>
	private readonly Stack<Node> _recycledNodes = new();

	/// <summary>
	/// The number of objects contained by the tree
	/// </summary>
	public override int Count => _leaves.Count;
	/// <summary>
	/// Accessor for all the <see cref="Geo{TObj, TPos}.Object"/>s, via <see cref="LINQ"/>'s <see cref="Enumerable.Select{TSource, TResult}(IEnumerable{TSource}, Func{TSource, int, TResult})"/>
	/// </summary>
	public IEnumerable<TObj> Objects
		=> this.Select(geo => geo.Object);
	/// <summary>
	/// Accessor for all the <see cref="Geo{TObj, TPos}.Position"/>s, via <see cref="LINQ"/>'s <see cref="Enumerable.Select{TSource, TResult}(IEnumerable{TSource}, Func{TSource, int, TResult})"/>
	/// </summary>
	public IEnumerable<TPos> Positions
		=> this.Select(geo => geo.Position);
	/// <summary>
	/// The collection of keys, which can be used with the indexing operator (this[<see cref="int"/>]) to access Geos in the container
	/// </summary>
	public IEnumerable<int> Keys
		=> _leaves.Keys;
	/// <summary>
	/// The indexing operator for the <see cref="GeoTree{TObj, TPos}"/> class. Accesses a Geo in the container by a unique key (<see cref="int"/>)
	/// </summary>
	/// <param name="key">The unique key (<see cref="int"/>) of the Geo</param>
	/// <returns>The Geo specified by <paramref name="key"/></returns>
	public Geo<TObj, TPos> this[int key]
		=> _leaves[key].Geo;

	/// <summary>
	/// <para>The fractional amount to inflate a Geo's bounds when it is added to the tree.</para>
	/// <para>Value of 0.5 means will inflate by 50%, and 1 means 100%.</para>
	/// </summary>
	public float BoundsInflateFactor { get; set; } = 0.5f;
	/// <summary>
	/// The amount to inflate a Geo's bounds when it is added to the tree
	/// </summary>
	public float BoundsInflate { get; set; }

	/// <summary>
	/// Constructor
	/// </summary>
	public GeoTree()
	{
		// The pool starts pre-filled, so the first INIT_NODES allocations create no new nodes.
		AddRecycledNodes(INIT_NODES);
	}

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="collection">The collection of <see cref="Geo{TObj, TPos}"/>s to add</param>
	/// <exception cref="ArgumentNullException"></exception>
	public GeoTree(IEnumerable<Geo<TObj, TPos>> collection)
	{
		// A null collection throws before any nodes are pooled.
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		// The pool is filled before adding, so the first insertions reuse nodes.
		AddRecycledNodes(INIT_NODES);
		// Each element goes through Add, so duplicates become separate leaves with distinct keys.
		AddRange(collection);
	}

	/// <summary>
	/// Add a Geo to the container
	/// </summary>
	/// <param name="geo">The Geo to add</param>
	public override void Add(Geo<TObj, TPos> geo)
	{
		// The generated key is discarded. Use AddGetKey to keep it.
		AddGetKey(geo);
	}

	/// <summary>
	/// Add an object and its position to the container. A <see cref="Geo{TObj, TPos}"/> instance will be created and added.
	/// </summary>
	/// <param name="obj">The object</param>
	/// <param name="pos">The object's position</param>
	public void Add(TObj obj, TPos pos, int layer = 0)
	{
		// The new Geo is given layer 0 unless a layer is passed.
		AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
	}

	/// <summary>
	/// Add a Geo to the container and get its key in return
	/// </summary>
	/// <param name="geo">The Geo to add</param>
	/// <returns>The unique <see cref="Geo{TObj, TPos}"/> key</returns>
	public int AddGetKey(Geo<TObj, TPos> geo)
	{
		var leaf = AllocateNode(geo, out int key);
		AddLeaf(leaf);
		// The key stays valid until the Geo is removed or the tree is cleared.
		return key;
	}

	/// <summary>
	/// Add an object and its position to the container and get its key in return. A <see cref="Geo{TObj, TPos}"/> instance will be created and added.
	/// </summary>
	/// <param name="obj">The object</param>
	/// <param name="pos">The object's position</param>
	/// <returns>The unique <see cref="Geo{TObj, TPos}"/> key</returns>
	public int AddGetKey(TObj obj, TPos pos, int layer = 0)
	{
		// The wrapped Geo gets the given layer, which is 0 by default.
		return AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
	}

	/// <summary>
	/// Move the Geo with the specified key to a new position
	/// </summary>
	/// <param name="key">The unique Geo key</param>
	/// <param name="newPos">The new position</param>
	/// <returns><see langword="true"/> if the Geo is found and moved, otherwise <see langword="false"/></returns>
	public bool Move(int key, TPos newPos, int? newLayer = null)
	{
		// A move by key costs one dictionary lookup plus any reinsert.
		if (_leaves.TryGetValue(key, out Node? leaf))
		{
			MoveLeaf(leaf, newPos, newLayer);
			return true;
		}
		// An unknown key leaves the tree unchanged.
		return false;
	}

	/// <summary>
	/// Move the specified Geo to a new position
	/// </summary>
	/// <param name="geo">The Geo to move</param>
	/// <param name="newPos">The new position</param>
	/// <returns><see langword="true"/> if the Geo is found and moved, otherwise <see langword="false"/></returns>
	public bool Move(Geo<TObj, TPos> geo, TPos newPos, int? newLayer = null)
	{
		// Lookup by Geo matches its object, position and layer. Moving the first match leaves any
		// duplicates where they are.
		if (GetLeaf(geo) is Node leaf)
		{
			MoveLeaf(leaf, newPos, newLayer);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the specified object and move it to a new position
	/// </summary>
	/// <param name="obj">The object to search for</param>
	/// <param name="curPos">The object's current position</param>
	/// <param name="newPos">The object's new position</param>
	/// <param name="newLayer">An updated layer value or <see langword="null"/></param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the object is found and moved, otherwise <see langword="false"/></returns>
	public bool Move(TObj obj, TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = 0xFFFFFFFF)
	{
		// The current position is used to prune the search by bounds, so a stale curPos can miss
		// the entry.
		if (GetLeaf(obj, curPos, layerMask) is Node leaf)
		{
			MoveLeaf(leaf, newPos, newLayer);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Move the specified object to a new position
	/// </summary>
	/// <param name="obj">The object to search for</param>
	/// <param name="newPos">The object's new position</param>
	/// <param name="newLayer">An updated layer value or <see langword="null"/></param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the object is found and moved, otherwise <see langword="false"/></returns>
	public bool Move(TObj obj, TPos newPos, int? newLayer = null, uint layerMask = 0xFFFFFFFF)
	{
		// Without a position this scans every leaf whose layer matches.
		if (GetLeaf(obj, layerMask) is Node leaf)
		{
			MoveLeaf(leaf, newPos, newLayer);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Move a node from one position to another
	/// </summary>
	/// <param name="curPos">The specified current position of the node</param>
	/// <param name="newPos">The new position of the node</param>
	/// <param name="newLayer">An updated layer value or <see langword="null"/></param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the node is found and moved, otherwise <see langword="false"/></returns>
	public bool Move(TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = 0xFFFFFFFF)
	{
		// The first leaf with an equal position is moved, whichever object it holds.
		if (GetLeaf(curPos, layerMask) is Node leaf)
		{
			MoveLeaf(leaf, newPos, newLayer);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove a leaf node that has the specified key
	/// </summary>
	/// <param name="key">The unique Geo key</param>
	/// <returns><see langword="true"/> if the node is found and removed, otherwise <see langword="false"/></returns>
	public bool Remove(int key)
	{
		// Lookup by key skips the tree search.
		if (_leaves.TryGetValue(key, out Node? leaf))
		{
			RemoveLeaf(leaf);
			RecycleNode(leaf);
			// The key is dropped from _leaves by RecycleNode, so this key no longer resolves after
			// the remove.
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the specified Geo
	/// </summary>
	/// <param name="geo">The Geo to remove</param>
	/// <returns><see langword="true"/> if the Geo is found and removed, otherwise <see langword="false"/></returns>
	public override bool Remove(Geo<TObj, TPos> geo)
	{
		// The first leaf matching object, position and layer bit is removed.
		if (GetLeaf(geo) is Node leaf)
		{
			RemoveLeaf(leaf);
			RecycleNode(leaf);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the specified object
	/// </summary>
	/// <param name="obj">The object to search for</param>
	/// <param name="pos">The object's position</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the object is found and removed, otherwise <see langword="false"/></returns>
	public bool Remove(TObj obj, TPos pos, uint layerMask = 0xFFFFFFFF)
	{
		// Removes the first match within the layer mask.
		if (GetLeaf(obj, pos, layerMask) is Node leaf)
		{
			RemoveLeaf(leaf);
			RecycleNode(leaf);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the first instance of the specified object
	/// </summary>
	/// <param name="obj">The object to search for</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the object is found and removed, otherwise <see langword="false"/></returns>
	public bool RemoveObject(TObj obj, uint layerMask = 0xFFFFFFFF)
	{
		// Scans for the first leaf holding the object and removes it.
		if (GetLeaf(obj, layerMask) is Node leaf)
		{
			RemoveLeaf(leaf);
			RecycleNode(leaf);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the first instance of a position
	/// </summary>
	/// <param name="pos">The position to search for</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the position is found and removed, otherwise <see langword="false"/></returns>
	public bool RemovePosition(TPos pos, uint layerMask = 0xFFFFFFFF)
	{
		// Removes the first leaf with an equal position.
		if (GetLeaf(pos, layerMask) is Node leaf)
		{
			RemoveLeaf(leaf);
			RecycleNode(leaf);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clear the container
	/// </summary>
	public override void Clear()
	{
		if (_root == null)
			return;

		// Every node, internal and leaf, goes back to the pool. Leaf keys are removed by
		// RecycleNode, and _leaves.Clear below catches any that remain.
		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);

		// Children are pushed before their parent is recycled. Once recycled, a node's child links
		// are null.
		while (stack.Count > 0)
		{
			var current = stack.Pop();
			if (!current.IsLeaf)
			{
				stack.Push(current.Child1!);
				stack.Push(current.Child2!);
			}
			// The node's links are cleared here. Its children are already on the stack.
			RecycleNode(current);
		}
		// _nextKey is not reset, so keys issued after Clear do not repeat recent ones until the
		// counter wraps.
		_root = null;
		// Any keys still held are dropped.
		_leaves.Clear();
	}

	/// <summary>
	/// Determine whether the container has the specified leaf
	/// </summary>
	/// <param name="key">The unique Geo key</param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool Contains(int key)
	{
		// This only checks key presence and does no traversal.
		return _leaves.ContainsKey(key);
	}

	/// <summary>
	/// Determine whether the container has the specified Geo
	/// </summary>
	/// <param name="geo">The Geo to search for</param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public override bool Contains(Geo<TObj, TPos> geo)
	{
		// Matches object, position and own layer bit as GetLeaf(geo) does.
		return GetLeaf(geo) != null;
	}

	/// <summary>
	/// Determine whether the container has the specified object
	/// </summary>
	/// <param name="obj">The object to search for</param>
	/// <param name="pos">The object's position</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool Contains(TObj obj, TPos pos, uint layerMask = 0xFFFFFFFF)
	{
		// The position prunes by bounds before the object is compared.
		return GetLeaf(obj, pos, layerMask) != null;
	}

	/// <summary>
	/// Determine whether the container has the specified object
	/// </summary>
	/// <param name="obj">The object to search for</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool ContainsObject(TObj obj, uint layerMask = 0xFFFFFFFF)
	{
		// Scans all leaves whose layer matches.
		return GetLeaf(obj, layerMask) != null;
	}

	/// <summary>
	/// Determine whether the container has the specified position
	/// </summary>
	/// <param name="pos">The object's position</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool ContainsPosition(TPos pos, uint layerMask = 0xFFFFFFFF)
	{
		// Matches the first leaf with an equal position.
		return GetLeaf(pos, layerMask) != null;
	}

	/// <summary>
	/// Try getting the <see cref="Geo{TObj, TPos}"/> with the given key.
	/// </summary>
	/// <param name="key">The unique Geo key</param>
	/// <param name="geo">The <see cref="Geo{TObj, TPos}"/> that shares the same key</param>
	/// <returns><see langword="true"/> if the key is found in the container, otherwise <see langword="false"/></returns>
	public bool TryGet(int key, out Geo<TObj, TPos> geo)
	{
		if (_leaves.TryGetValue(key, out Node? leaf))
		{
			geo = leaf.Geo;
			return true;
		}
		geo = default;
		// Default geo on a miss. Check the return value before using it.
		return false;
	}

	/// <summary>
	/// Try getting the object with the given key.
	/// </summary>
	/// <param name="key">The unique Geo key</param>
	/// <param name="obj">The object that shares the same key</param>
	/// <returns><see langword="true"/> if the key is found in the container, otherwise <see langword="false"/></returns>
	public bool TryGet(int key, [MaybeNullWhen(false)] out TObj obj)
	{
		if (_leaves.TryGetValue(key, out Node? leaf))
		{
			obj = leaf.Geo.Object;
			return true;
		}
		obj = default;
		// obj is default on a miss.
		return false;
	}

	/// <summary>
	/// Try getting the position with the given key.
	/// </summary>
	/// <param name="key">The unique Geo key</param>
	/// <param name="pos">The position that shares the same key</param>
	/// <returns><see langword="true"/> if the key is found in the container, otherwise <see langword="false"/></returns>
	public bool TryGet(int key, [MaybeNullWhen(false)] out TPos pos)
	{
		if (_leaves.TryGetValue(key, out Node? leaf))
		{
			pos = leaf.Geo.Position;
			return true;
		}
		pos = default;
		// pos is default on a miss.
		return false;
	}

	/// <summary>
	/// Get the key of the given Geo
	/// </summary>
	/// <param name="geo">The search Geo</param>
	/// <returns>The unique key (<see cref="int"/>) of the Geo</returns>
	/// <exception cref="InvalidOperationException">Specified <paramref name="geo"/> was not found in the tree</exception>
	public int GetKey(Geo<TObj, TPos> geo)
	{
		// Matching uses the Geo's object, its position and its own layer bit. The key of the first
		// matching leaf is returned.
		if (GetLeaf(geo) is Node leaf)
			return leaf.Key;

		// Throws when absent. TryGetKey is the non-throwing form.
		throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
	}

	/// <summary>
	/// Get the key of the given object and pos
	/// </summary>
	/// <param name="obj">The search object</param>
	/// <param name="pos">The search position</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on nodes whose layers align with the mask's 1 bits</param>
	/// <returns>The unique key (<see cref="int"/>) of the Geo</returns>
	/// <exception cref="InvalidOperationException">Specified <paramref name="obj"/> and <paramref name="pos"/> were not found in the tree</exception>
	public int GetKey(TObj obj, TPos pos, uint layerMask = 0xFFFFFFFF)
	{
		if (GetLeaf(obj, pos, layerMask) is Node leaf)
			return leaf.Key;

		throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
	}

	/// <summary>
	/// Get the key of the given object
	/// </summary>
	/// <param name="obj">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns>The unique key (<see cref="int"/>) of the Geo</returns>
	/// <exception cref="InvalidOperationException">Specified <paramref name="obj"/> was not found in the tree</exception>
	public int GetKey(TObj obj, uint layerMask = 0xFFFFFFFF)
	{
		if (GetLeaf(obj, layerMask) is Node leaf)
			return leaf.Key;

		throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
	}

	/// <summary>
	/// Get the key of the given pos
	/// </summary>
	/// <param name="pos">The search position</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on nodes whose layers align with the mask's 1 bits</param>
	/// <returns>The unique key (<see cref="int"/>) of the Geo</returns>
	/// <exception cref="InvalidOperationException">Specified <paramref name="pos"/> was not found in the tree</exception>
	public int GetKey(TPos pos, uint layerMask = 0xFFFFFFFF)
	{
		if (GetLeaf(pos, layerMask) is Node leaf)
			return leaf.Key;

		throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
	}

	/// <summary>
	/// Get the key of the given Geo
	/// </summary>
	/// <param name="geo">The search Geo</param>
	/// <param name="key">The unique key (<see cref="int"/>) of the Geo</param>
	/// <returns><see langword="true"/> if the Geo was found, otherwise <see langword="false"/></returns>
	public bool TryGetKey(Geo<TObj, TPos> geo, out int key)
	{
		if (GetLeaf(geo) is Node leaf)
		{
			key = leaf.Key;
			return true;
		}
		// key is zero on a miss, but zero can also be a valid key, so trust only the return value.
		key = 0;
		return false;
	}

	/// <summary>
	/// Get the key of the given object and pos
	/// </summary>
	/// <param name="obj">The search object</param>
	/// <param name="pos">The search position</param>
	/// <param name="key">The unique key (<see cref="int"/>) of the Geo</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on nodes whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the Geo was found, otherwise <see langword="false"/></returns>
	public bool TryGetKey(TObj obj, TPos pos, out int key, uint layerMask = 0xFFFFFFFF)
	{
		if (GetLeaf(obj, pos, layerMask) is Node leaf)
		{
			key = leaf.Key;
			return true;
		}
		// Zero on a miss. It can also be a real key.
		key = 0;
		return false;
	}

	/// <summary>
	/// Get the key of the given object
	/// </summary>
	/// <param name="obj">The search object</param>
	/// <param name="key">The unique key (<see cref="int"/>) of the Geo</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the Geo was found, otherwise <see langword="false"/></returns>
	public bool TryGetKey(TObj obj, out int key, uint layerMask = 0xFFFFFFFF)
	{
		if (GetLeaf(obj, layerMask) is Node leaf)
		{
			key = leaf.Key;
			return true;
		}
		// Zero on a miss. It can also be a real key.
		key = 0;
		return false;
	}

	/// <summary>
	/// Get the key of the given pos
	/// </summary>
	/// <param name="pos">The search position</param>
	/// <param name="key">The unique key (<see cref="int"/>) of the Geo</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on nodes whose layers align with the mask's 1 bits</param>
	/// <returns><see langword="true"/> if the Geo was found, otherwise <see langword="false"/></returns>
	public bool TryGetKey(TPos pos, out int key, uint layerMask = 0xFFFFFFFF)
	{
		if (GetLeaf(pos, layerMask) is Node leaf)
		{
			key = leaf.Key;
			return true;
		}
		// Zero on a miss. It can also be a real key.
		key = 0;
		return false;
	}

	/// <summary>
	/// Get an enumerator for all the Geos
	/// </summary>
	/// <returns>The Geo enumerator</returns>
	public override IEnumerator<Geo<TObj, TPos>> GetEnumerator()
	{
		// The order follows the dictionary's internal order, not tree order. Removing a Geo during
		// enumeration makes the enumerator throw.
		return _leaves.Values.Select(leaf => leaf.Geo).GetEnumerator();
	}

	/// <summary>
	/// Get all the <see cref="Geo{TObj, TPos}"/>s in this tree.
	/// </summary>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <returns>All the Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		// The recursive node iterators are lazy. Changing the tree while enumerating their results
		// gives undefined traversal.
		return _root != null ? _root.GetAllGeos(layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Get all the Geos in this tree
	/// </summary>
	/// <param name="geos">The output list of Geos</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		// A null collection is rejected up front.
		if (geos == null)
			throw new ArgumentNullException(nameof(geos));

		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);

		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// A failing internal mask prunes the whole subtree, because it is the union of all
			// leaf masks beneath it.
			if (node.MatchesLayerMask(layerMask))
			{
				if (node.IsLeaf)
				{
					// A null condition accepts every leaf.
					if (condition?.Invoke(node.Geo) ?? true)
						geos.Add(node.Geo);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Get all the <see cref="Geo{TObj, TPos}.Object"/>s in this tree
	/// </summary>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found objects</returns>
	public IEnumerable<TObj> GetObjects(uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		// Lazily yields objects from the recursive walk.
		return _root != null ? _root.GetAllObjects(layerMask, condition) : Enumerable.Empty<TObj>();
	}

	/// <summary>
	/// Get all the Geos in this tree
	/// </summary>
	/// <param name="objects">The output list of Geos</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void GetObjects(ICollection<TObj> objects, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		if (objects == null)
			throw new ArgumentNullException(nameof(objects));

		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);

		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						objects.Add(node.Geo.Object);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Get all the <see cref="Geo{TObj, TPos}.Position"/>s in this tree
	/// </summary>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found positions</returns>
	public IEnumerable<TPos> GetPositions(uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		// Lazily yields positions.
		return _root != null ? _root.GetAllPositions(layerMask, condition) : Enumerable.Empty<TPos>();
	}

	/// <summary>
	/// Get all the Geos in this tree
	/// </summary>
	/// <param name="positions">The output list of Geos</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void GetPositions(ICollection<TPos> positions, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		if (positions == null)
			throw new ArgumentNullException(nameof(positions));

		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);

		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						positions.Add(node.Geo.Position);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Get all the keys in the tree
	/// </summary>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> GetKeys(uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		// Lazily yields keys.
		return _root != null ? _root.GetAllKeys(layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Get all the Geos in this tree
	/// </summary>
	/// <param name="keys">The output list of keys</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void GetKeys(ICollection<int> keys, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
	{
		if (keys == null)
			throw new ArgumentNullException(nameof(keys));

		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);

		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						keys.Add(node.Key);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindAt<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindAt(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindAt<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// A search that is not inside a node's inflated bounds cannot equal any position
			// beneath it, so the subtree is skipped.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					if (search.Equals(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
						found.Add(node.Geo);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo returns <see langword="true"/> in its <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasAt<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					// Exact position equality is required after box pruning.
					if (search.Equals(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
						return true;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all keys of Geos that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysAt<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysAt(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysAt<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				// The key comes from the leaf node, not from the Geo.
				if (node.IsLeaf)
				{
					if (search.Equals(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
						found.Add(node.Key);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindWithin<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindWithin(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindWithin<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				// Full containment is checked first, because it allows the cheaper drain.
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					// The whole subtree lies inside the search. Its nodes are drained in a nested
					// loop down to the saved depth, with no more shape tests, and only layer masks
					// and condition are checked.
					stack.Push(node);
					// count marks the stack height before this subtree. Entries below it belong to
					// the outer traversal and are left in place.
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Geo);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						// Only the partial-overlap path tests the exact position. Leaves reached
						// through the contained path rely on their inflated bounds being inside
						// the search.
						if (search.Contains(node.Geo.Position)
							&& (condition?.Invoke(node.Geo) ?? true))
							found.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo returns <see langword="true"/> in its <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with its own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasWithin<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// An empty tree has nothing to find.
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									return true;
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						// Leaves reached by partial overlap need the exact containment test.
						if (search.Contains(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
							return true;
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all ints of Geos that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysWithin<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// The recursive form yields keys lazily and follows the same shape tests as the stack
		// version.
		return _root != null ? _root.FindKeysWithin(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all ints of Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysWithin<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Key);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						if (search.Contains(node.Geo.Position)
							&& (condition?.Invoke(node.Geo) ?? true))
							found.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindContains<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindContains(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindContains<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					// The test is whether the search lies inside the position, and it is reached
					// only through boxes that contain the search.
					if (search.ContainedBy(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
						found.Add(node.Geo);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo returns <see langword="true"/> in its <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasContains<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					// The search must lie inside the leaf's exact position.
					if (search.ContainedBy(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
						return true;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all keys of Geos that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysContains<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysContains(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{T}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (<see cref="int"/>s, output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysContains<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));

		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					if (search.ContainedBy(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
						found.Add(node.Key);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindIntersectsWith(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindIntersectsWith<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					// This drain mirrors the one in FindWithin.
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Geo);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						// For leaves reached through partial overlap, the exact position must
						// intersect the search. Contained subtrees skip this test.
						if (search.IntersectsWith(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
							found.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and returns <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasIntersectsWith<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									return true;
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						// A partly overlapping leaf needs its exact position to intersect the
						// search.
						if (search.IntersectsWith(node.Geo.Position) && (condition?.Invoke(node.Geo) ?? true))
							return true;
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all Geo keys that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysIntersectsWith<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysIntersectsWith(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (<see cref="int"/>s, output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysIntersectsWith<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Key);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						if (search.IntersectsWith(node.Geo.Position)
							&& (condition?.Invoke(node.Geo) ?? true))
							found.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <param name="search">The specified search bounds</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindAtApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindAtApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch"></typeparam>
	/// <param name="search">The specified search bounds</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindAtApproximate<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Approximate searches stop at the leaf's inflated bounds and never test the exact
			// position. Results can include Geos whose true position misses the search by up to
			// the inflate amount.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						found.Add(node.Geo);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo returns <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The specified search bounds</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasAtApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					// Same approximate rule: a box containing the search is enough.
					if (condition?.Invoke(node.Geo) ?? true)
						return true;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all keys of Geos that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <typeparam name="TSearch"></typeparam>
	/// <param name="search">The specified search bounds</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysAtApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysAtApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with this container's overall bounding rectangle as its search parameter.
	/// </summary>
	/// <param name="search">The specified search bounds</param>
	/// <param name="found">The collection of found keys (<see cref="int"/>s, output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void FindKeysAtApproximate<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));

		// The root is read once into a local, and the traversal uses that snapshot.
		var root = _root;
		if (root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						found.Add(node.Key);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindWithinApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindWithinApproximate<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			if (node.MatchesLayerMask(layerMask))
			{
				// A contained subtree is taken whole.
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Geo);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds) && !node.IsLeaf)
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo returns <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasWithinApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									return true;
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds) && !node.IsLeaf)
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all keys of Geos that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysWithinApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysWithinApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with their own <see cref="IBounded2D.BoundingRect"/> as the search bounds.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (<see cref="int"/>s, output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysWithinApproximate<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Key);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds) && !node.IsLeaf)
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindContainsApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void FindContainsApproximate<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));

		// Same snapshot of the root.
		var root = _root;
		if (root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						found.Add(node.Geo);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo returns <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasContainsApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					// Returns on the first leaf whose inflated box holds the search and passes
					// condition.
					if (condition?.Invoke(node.Geo) ?? true)
						return true;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all keys of Geos that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysContainsApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysContainsApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that are contained by the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (<see cref="int"/>s, output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysContainsApproximate<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Nodes whose box does not hold the search are pruned.
			if (node.MatchesLayerMask(layerMask) && search.ContainedBy(in node.Bounds))
			{
				if (node.IsLeaf)
				{
					if (condition?.Invoke(node.Geo) ?? true)
						found.Add(node.Key);
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
	}

	/// <summary>
	/// Find all Geos that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found Geos</returns>
	public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindIntersectsWithApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<Geo<TObj, TPos>>();
	}

	/// <summary>
	/// Find all Geos (and output to a given collection) that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void FindIntersectsWithApproximate<TSearch>(TSearch search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// Subtrees whose mask fails are pruned.
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Geo);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					// Here a partly overlapping leaf is accepted on its inflated bounds alone.
					if (node.IsLeaf)
					{
						if (condition?.Invoke(node.Geo) ?? true)
							found.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
	}

	/// <summary>
	/// Determine whether at least one Geo that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and returns <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only returning <see langword="true"/> if the result of this invocation is also <see langword="true"/></param>
	/// <returns><see langword="true"/> if found, otherwise <see langword="false"/></returns>
	public bool HasIntersectsWithApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (_root == null)
			return false;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			if (node.MatchesLayerMask(layerMask))
			{
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									return true;
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					if (node.IsLeaf)
					{
						// The approximate form answers on the inflated box overlap alone.
						if (condition?.Invoke(node.Geo) ?? true)
							return true;
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
		// The search ended with no match.
		return false;
	}

	/// <summary>
	/// Find all Geo keys that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The found keys</returns>
	public IEnumerable<int> FindKeysIntersectsWithApproximate<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		// Returns a lazy recursive walk.
		return _root != null ? _root.FindKeysIntersectsWithApproximate<TSearch>(search, layerMask, condition) : Enumerable.Empty<int>();
	}

	/// <summary>
	/// Find all keys of Geos (and output to a given collection) that <see cref="IePositionship2D.IntersectsWith(in IBounded2D)"/> the given search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in their <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found keys (<see cref="int"/>s, output)</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindKeysIntersectsWithApproximate<TSearch>(TSearch search, ICollection<int> found, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>
	{
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null)
			return;

		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			if (node.MatchesLayerMask(layerMask))
			{
				// A contained subtree is taken whole without further shape tests.
				if (search.Contains(in node.Bounds))
				{
					// The entire subtree is contained
					int count = stack.Count;
					stack.Push(node);
					while (stack.Count > count)
					{
						node = stack.Pop();
						if (node.MatchesLayerMask(layerMask))
						{
							if (node.IsLeaf)
							{
								if (condition?.Invoke(node.Geo) ?? true)
									found.Add(node.Key);
							}
							else
							{
								stack.Push(node.Child1!);
								stack.Push(node.Child2!);
							}
						}
					}
				}
				// The subtree partially intersects, check it
				else if (search.IntersectsWith(in node.Bounds))
				{
					// A partly overlapping leaf is accepted on its box alone.
					if (node.IsLeaf)
					{
						if (condition?.Invoke(node.Geo) ?? true)
							found.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1!);
						stack.Push(node.Child2!);
					}
				}
			}
		}
	}

	/// <summary>
	/// Find the Geo that is closest to the search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The Geo (or <see langword="null"/>) and the distance from its position to its closest point to <paramref name="search"/></returns>
	public (Geo<TObj, TPos> Geo, float Distance)? FindSingleClosest<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Best-first search: the queue is ordered by squared distance. A leaf leaves the queue
		// only after every box that could hold something nearer has been expanded, so the first
		// leaf that passes condition is the closest.
		if (_root == null || !_root.MatchesLayerMask(layerMask))
			return null;
		// The pooled queue is ordered by the shared distance comparer.
		using var queue = TempMinQueue<(Node, float)>.Alloc(s_closestComparer);
		// The root's own distance seeds the queue.
		queue.Enqueue((_root, GetSqrDist(_root, search)));
		while (queue.Count > 0)
		{
			// The dequeued distance is squared. It is square-rooted only for leaves that are
			// returned.
			var (node, sqrDist) = queue.Dequeue();
			if (node.IsLeaf)
			{
				// A leaf that fails the condition is dropped and the search goes on to the next
				// nearest entry.
				if (condition?.Invoke(node.Geo) ?? true)
					return (node.Geo, Mathx.Sqrt(sqrDist));
			}
			else
			{
				// A child is queued only if some leaf under it can match the mask. The root was
				// checked before the loop.
				if (node.Child1!.MatchesLayerMask(layerMask))
					queue.Enqueue((node.Child1!, GetSqrDist(node.Child1!, search)));
				if (node.Child2!.MatchesLayerMask(layerMask))
					queue.Enqueue((node.Child2!, GetSqrDist(node.Child2!, search)));
			}
		}
		// No leaf passed the condition.
		return null;
	}

	/// <summary>
	/// Find the Geos ordered by how close they are to the search object of type <typeparamref name="TSearch"/>.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	/// <returns>The Geos and the distance from each position to its closest point to <paramref name="search"/></returns>
	public IEnumerable<(Geo<TObj, TPos> Geo, float Distance)> FindClosest<TSearch>(TSearch search, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// This is a lazy iterator. The pooled queue is disposed only when enumeration ends or the
		// enumerator is disposed, so abandoning it without disposing keeps the queue out of the
		// pool.
		if (_root == null || !_root.MatchesLayerMask(layerMask))
			yield break;
		// The pooled queue lives as long as the iterator.
		using var queue = TempMinQueue<(Node, float)>.Alloc(s_closestComparer);
		queue.Enqueue((_root, GetSqrDist(_root, search)));
		while (queue.Count > 0)
		{
			var (node, sqrDist) = queue.Dequeue();
			if (node.IsLeaf)
			{
				// Each yield resumes the search from the queue where it left off, so taking the
				// first few results is cheap.
				if (condition?.Invoke(node.Geo) ?? true)
					yield return (node.Geo, Mathx.Sqrt(sqrDist));
			}
			else
			{
				if (node.Child1!.MatchesLayerMask(layerMask))
					queue.Enqueue((node.Child1!, GetSqrDist(node.Child1!, search)));
				// A second child that fails the mask is never queued.
				if (node.Child2!.MatchesLayerMask(layerMask)) 
					queue.Enqueue((node.Child2!, GetSqrDist(node.Child2!, search)));
			}
		}
	}

	/// <summary>
	/// Find the Geo that is closest to the search object of type <typeparamref name="TSearch"/> and return <see langword="true"/> in its <see cref="IContainable2D{TPos}.ContainedBy(in T)"/> method of type <typeparamref name="TSearch"/> when called with the search object as the search parameter.
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="search">The search object</param>
	/// <param name="found">The collection of found Geos (output)</param>
	/// <param name="maxToFind">The maximum number of closest Geos to find</param>
	/// <param name="layerMask">An eligibility bitmask, e.g. only allow search callbacks to be run on Geos whose layers align with the mask's 1 bits</param>
	/// <param name="condition">Invoke this for each candidate Geo, only adding it to the callback if <see langword="true"/></param>
	public void FindClosest<TSearch>(TSearch search, ICollection<(Geo<TObj, TPos> Geo, float Distance)> found, int maxToFind = int.MaxValue, uint layerMask = 0xFFFFFFFF, Predicate<Geo<TObj, TPos>>? condition = null)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// A null output collection is rejected before any traversal.
		if (found == null)
			throw new ArgumentNullException(nameof(found));
		if (_root == null || !_root.MatchesLayerMask(layerMask))
			return;
		// The pooled queue is returned when the method exits.
		using var queue = TempMinQueue<(Node, float)>.Alloc(s_closestComparer);
		queue.Enqueue((_root, GetSqrDist(_root, search)));
		// maxToFind counts only accepted leaves. A value of zero or less returns before anything
		// is added.
		while (queue.Count > 0 && maxToFind > 0)
		{
			var (node, sqrDist) = queue.Dequeue();
			if (node.IsLeaf)
			{
				if (condition?.Invoke(node.Geo) ?? true)
				{
					// Results are added nearest first, because the queue pops the smallest
					// distance.
					found.Add((node.Geo, Mathx.Sqrt(sqrDist)));
					maxToFind--;
				}
			}
			else
			{
				if (node.Child1!.MatchesLayerMask(layerMask))
					queue.Enqueue((node.Child1!, GetSqrDist(node.Child1!, search)));
				if (node.Child2!.MatchesLayerMask(layerMask))
					queue.Enqueue((node.Child2!, GetSqrDist(node.Child2!, search)));
			}
		}
	}

	/// <summary>
	/// The Comparer with which to compare <see cref="Node"/>s in the priority queue
	/// </summary>
	private static readonly IComparer<(Node, float)> s_closestComparer = Comparer<(Node, float)>.Create((a, b) => a.Item2.CompareTo(b.Item2));

	/// <summary>
	/// Recursively add a node to the tree
	/// </summary>
	/// <param name="leaf">The leaf to add</param>
	private void AddLeaf(Node leaf)
	{
		if (_root == null)
		{
			// In an empty tree the leaf becomes the root and has no parent. WalkUpAndFix is not
			// needed.
			_root = leaf;
			return;
		}

		// Chase down the tree in search of the position's sibling
		Rect bounds = leaf.Bounds;
		Node currentNode = _root;
		// The loop ends at a leaf or breaks early at an internal node. Either one can be the
		// sibling.
		while (!currentNode.IsLeaf)
		{
			var child1 = currentNode.Child1!;
			var child2 = currentNode.Child2!;

			var curBounds = currentNode.Bounds;
			// This is the total cost of the current node
			float curCost = curBounds.Perimeter;
			// Cost of choosing this node to be the sibling of the leaf
			var boundLeft = Rect.BoundRects(in curBounds, in bounds);
			// This is the perimeter of the box that would hold both the current node and the new
			// leaf.
			float leftCost = boundLeft.Perimeter;
			// Making the current node the sibling creates a parent whose perimeter is leftCost.
			// The factor 2 weights it in the same way as the inherited cost below.
			float cost = 2f * leftCost;
			// Cost of descending further
			float diffCost = 2f * (leftCost - curCost);

			// Sibling cost 1
			float costC1;
			var boundC1 = child1.Bounds;
			// This is the box the leaf would share if it were paired with child1.
			var left = Rect.BoundRects(in bounds, in boundC1);
			if (child1.IsLeaf)
				// Cost of child as sibling plus the cost of increasing its parent
				costC1 = left.Perimeter + diffCost;
			else
			{
				// Cost of child as sibling minus its current cost plus the cost of increasing its ancestors
				float old1 = boundC1.Perimeter;
				float new1 = left.Perimeter;
				// For an internal child only the growth of its box counts, because its own
				// perimeter is already paid.
				costC1 = new1 - old1 + diffCost;
			}

			// Sibling cost 2
			float costC2;
			var boundC2 = child2.Bounds;
			// This is the box the leaf would share if it were paired with child2.
			var right = Rect.BoundRects(in bounds, in boundC2);
			if (child2.IsLeaf)
				// Cost of child as sibling plus the cost of increasing its parent
				costC2 = right.Perimeter + diffCost;
			else
			{
				// Cost of child as sibling minus its current cost plus the cost of increasing its ancestors
				float old2 = boundC2.Perimeter;
				float new2 = right.Perimeter;
				costC2 = new2 - old2 + diffCost;
			}

			// Stop when pairing with the current node is strictly cheaper than going into either
			// child. On ties the descent continues.
			if (cost < costC1 && cost < costC2)
				break;

			// Continue with the less expensive subtree
			if (costC1 < costC2)
				currentNode = child1;
			else
				currentNode = child2;
		}

		// Create a new parent for the sibling and the leaf
		var sibling = currentNode;

		var oldParent = sibling.Parent;
		// The new parent's Set call links both children to it. It also fills in bounds, mask and
		// height from the sibling and the leaf.
		var newParent = AllocateNode(sibling, leaf);
		// Parent must be taken from the sibling before AllocateNode, because Set overwrites
		// sibling.Parent.
		newParent.Parent = oldParent;
		if (oldParent != null)
		{
			// The sibling was not the root
			if (oldParent.Child1 == sibling)
				oldParent.Child1 = newParent;
			else
				oldParent.Child2 = newParent;
		}
		else
			// The sibling was the root, so replace it with the parent
			_root = newParent;

		// Refitting starts at the new parent and walks to the root. Every ancestor's bounds,
		// height and layer mask then covers the inserted leaf, and each step may rotate.
		WalkUpAndFix(leaf.Parent);
	}

	/// <summary>
	/// Move a leaf to a new position
	/// </summary>
	/// <param name="leaf">The leaf node to move</param>
	/// <param name="newPos">The new position</param>
	private void MoveLeaf(Node leaf, TPos newPos, int? newLayer)
	{
		// The position is written before the containment check, so the leaf holds the new position
		// even when no reinsert happens.
		leaf.Geo.Position = newPos;
		if (newLayer.HasValue) leaf.Geo.Layer = newLayer.Value;
		// A node's layer mask holds one bit per layer, 1U << layer. C# masks a uint shift count to
		// its low five bits, so layer 32 maps to the same bit as layer 0, and layer 33 to the same
		// bit as layer 1.
		uint newLayerMask = newLayer.HasValue ? (1U << newLayer.Value) : leaf.LayerMask;

		// Reinsertion is skipped while the new position still fits in the leaf's inflated bounds
		// and the layer bit is unchanged. This is what makes small moves cheap. The Geo's position
		// and layer have already been updated in place above, so the leaf stays correct either
		// way.
		if (leaf.LayerMask != newLayerMask || !newPos.ContainedBy(leaf.Bounds)) // FatBounds
		{
			// The leaf must be detached before its bounds and mask change. RemoveLeaf refits the
			// ancestors from the remaining children, so the stale bounds never reach them.
			RemoveLeaf(leaf);
			// Recompute the inflated bounds from the new position before re-adding. AddLeaf picks
			// a sibling using leaf.Bounds.
			leaf.Bounds = GetLeafBounds(newPos);
			leaf.LayerMask = newLayerMask;
			// The same Node object and key are reused, so the _leaves entry stays valid and no new
			// key is made.
			AddLeaf(leaf);
		}
	}

	/// <summary>
	/// Remove the leaf from the tree
	/// </summary>
	/// <param name="leaf">The leaf node to remove</param>
	private void RemoveLeaf(Node leaf)
	{
		// A lone root leaf leaves the tree empty. The caller still recycles the leaf and drops its
		// key.
		if (leaf == _root)
		{
			_root = null;
			return;
		}
		// A non-root leaf always has a parent, because only the root lacks one.
		Node parent = leaf.Parent!;
		var grandParent = parent.Parent;
		// Every internal node has exactly two children, so removing one leaf means removing its
		// parent and promoting the sibling.
		var sibling = (parent.Child1 == leaf) ? parent.Child2 : parent.Child1;

		if (grandParent != null)
		{
			// Destroy the parent and connect the sibling to the grandparent
			if (grandParent.Child1 == parent)
				grandParent.Child1 = sibling;
			else
				grandParent.Child2 = sibling;

			sibling!.Parent = grandParent;
			// RecycleNode only drops a key for leaves, so recycling the internal parent never
			// touches _leaves.
			RecycleNode(parent);
			// The grandparent's bounds and mask may now be too large. Refit upward from it.
			WalkUpAndFix(grandParent);
		}
		else
		{
			// When the parent was the root, the sibling becomes the new root and there are no
			// ancestors to refit.
			_root = sibling;
			// A new root must have no parent. Walks up stop at a null Parent.
			sibling!.Parent = null;
			RecycleNode(parent);
		}
	}

	/// <summary>
	/// Walk up a subtree, adjusting node heights, and balance the tree if needed
	/// </summary>
	/// <param name="node">The subtree to tilt</param>
	private void WalkUpAndFix(Node? node)
	{
		// A null start does nothing.
		while (node != null)
		{
			// Balance can swap this node with a child. The loop continues from whichever node now
			// sits in this position, so the refit below and the walk to Parent follow the rotated
			// shape.
			node = Balance(node);

			var child1 = node.Child1!;
			var child2 = node.Child2!;

			// Walking up is only valid for internal nodes. Both AddLeaf and RemoveLeaf start from
			// an internal node, and Parent is never a leaf.
			node.Height = Mathx.Max(child1.Height, child2.Height) + 1;
			node.Bounds = Rect.BoundRects(in child1.Bounds, in child2.Bounds);
			// An internal mask is the OR of its children. This lets searches prune whole subtrees
			// whose layers never match.
			node.LayerMask = child1.LayerMask | child2.LayerMask;

			// This walks to the root, so each insert or remove costs O(height).
			node = node.Parent;
		}
	}

	/// <summary>
	/// Rebalance a sub-tree
	/// </summary>
	/// <param name="a">The subtree to rebalance</param>
	/// <returns>The new subtree</returns>
	private Node Balance(Node a)
	{
		// If is leaf or if height is at least 2
		if (a.IsLeaf || a.Height < 2)
			return a;

		// With height at least 2 and two children, both children exist.
		var b = a.Child1!;
		var c = a.Child2!;
		// A positive value means the second child is taller. Example: heights b=1 and c=3 give 2,
		// so c is rotated up.
		int balance = c.Height - b.Height;

		// Rotate c up
		if (balance > 1)
		{
			// The taller child c has height at least 1 here, so it has children.
			var f = c.Child1!;
			var g = c.Child2!;

			// Swap a and c
			c.Child1 = a;
			c.Parent = a.Parent;
			a.Parent = c;

			if (c.Parent != null)
			{
				if (c.Parent.Child1 == a)
					c.Parent.Child1 = c;
				else
					c.Parent.Child2 = c;
			}
			else
				_root = c;

			// f is taller
			if (f.Height > g.Height)
			{
				c.Child2 = f;
				a.Child2 = g;
				// g's Parent is repointed to a in the same way. f stays under c, so its Parent
				// already points to c.
				g.Parent = a;
				// a must be refit before c, because c's bounds, height and mask are built from a's
				// new values.
				a.Bounds = Rect.BoundRects(in b.Bounds, in g.Bounds);
				c.Bounds = Rect.BoundRects(in a.Bounds, in f.Bounds);

				a.Height = 1 + Mathx.Max(b.Height, g.Height);
				// c's height is computed from a's freshly computed height, so this order must be
				// kept.
				c.Height = 1 + Mathx.Max(a.Height, f.Height);

				a.LayerMask = b.LayerMask | g.LayerMask;
				c.LayerMask = a.LayerMask | f.LayerMask;
			}
			// g is taller
			else
			{
				// Here f moves under a and g stays with c.
				c.Child2 = g;
				a.Child2 = f;
				f.Parent = a;
				a.Bounds = Rect.BoundRects(in b.Bounds, in f.Bounds);
				c.Bounds = Rect.BoundRects(in a.Bounds, in g.Bounds);

				a.Height = 1 + Mathx.Max(b.Height, f.Height);
				c.Height = 1 + Mathx.Max(a.Height, g.Height);

				a.LayerMask = b.LayerMask | f.LayerMask;
				c.LayerMask = a.LayerMask | g.LayerMask;
			}

			// The caller refits c's ancestors.
			return c;
		}

		// Rotate b up
		if (balance < -1)
		{
			// The taller child b has height at least 1 here, so it has children.
			var d = b.Child1!;
			var e = b.Child2!;

			// Swap a and b
			b.Child1 = a;
			b.Parent = a.Parent;
			a.Parent = b;

			if (b.Parent != null)
			{
				// The parent link that pointed to a is rewritten.
				if (b.Parent.Child1 == a)
					b.Parent.Child1 = b;
				else
					b.Parent.Child2 = b;
			}
			else
				_root = b;

			// d is taller
			if (d.Height > e.Height)
			{
				b.Child2 = d;
				// e takes b's old place as a's first child, and its Parent is repointed to a.
				a.Child1 = e;
				// Without this line e would still point to b, and later refits would walk the
				// wrong chain.
				e.Parent = a;
				a.Bounds = Rect.BoundRects(in c.Bounds, in e.Bounds);
				b.Bounds = Rect.BoundRects(in a.Bounds, in d.Bounds);

				// In this branch a keeps c as its second child. c's values are unchanged and are
				// read as they are.
				a.Height = 1 + Mathx.Max(c.Height, e.Height);
				b.Height = 1 + Mathx.Max(a.Height, d.Height);

				a.LayerMask = c.LayerMask | e.LayerMask;
				b.LayerMask = a.LayerMask | d.LayerMask;
			}
			// e is taller
			else
			{
				// In the other case d moves down and e stays with b.
				b.Child2 = e;
				a.Child1 = d;
				d.Parent = a;
				a.Bounds = Rect.BoundRects(in c.Bounds, in d.Bounds);
				b.Bounds = Rect.BoundRects(in a.Bounds, in e.Bounds);

				a.Height = 1 + Mathx.Max(c.Height, d.Height);
				// b's height is computed from a's freshly computed height, so this order must be
				// kept.
				b.Height = 1 + Mathx.Max(a.Height, e.Height);

				a.LayerMask = c.LayerMask | d.LayerMask;
				b.LayerMask = a.LayerMask | e.LayerMask;
			}

			// The caller refits b's ancestors.
			return b;
		}

		// Heights within one level need no rotation.
		return a;
	}

	/// <summary>
	/// Get a leaf node
	/// </summary>
	/// <param name="geo">The specified Geo</param>
	/// <returns>The first matching leaf or <see langword="null"/></returns>
	private Node? GetLeaf(Geo<TObj, TPos> geo)
	{
		// A Geo carries a single layer, so lookup uses just that layer's bit.
		return GetLeaf(geo.Object, geo.Position, 1U << geo.Layer);
	}

	/// <summary>
	/// Get a leaf node
	/// </summary>
	/// <param name="obj">The specified Object</param>
	/// <param name="pos">The specified Pos</param>
	/// <param name="layerMask">Only get Geos with layers that align to this mask</param>
	/// <returns>The first matching leaf or <see langword="null"/></returns>
	private Node? GetLeaf(TObj obj, TPos pos, uint layerMask)
	{
		if (_root == null)
			return null;

		// The target's own rect is used to prune nodes by containment.
		var bounds = pos.BoundingRect;
		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// We can ignore the layers of non-leaf nodes
			if (node.MatchesLayerMask(layerMask) && node.Bounds.Contains(in bounds))
			{
				if (node.IsLeaf)
				{
					// Both object and position must be equal under the default comparers. The
					// first leaf found in depth-first order is returned.
					if (!EqualityComparer<TObj>.Default.Equals(node.Geo.Object, obj) || !EqualityComparer<TPos>.Default.Equals(node.Geo.Position, pos))
						continue;
					// The stack is emptied before returning, so the pooled stack goes back empty
					// when disposed.
					stack.Clear();
					return node;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// No leaf matched.
		return null;
	}

	/// <summary>
	/// Get a leaf node
	/// </summary>
	/// <param name="obj">The specified Object</param>
	/// <param name="layerMask">Only get Geos with layers that align to this mask</param>
	/// <returns>The first matching leaf or <see langword="null"/></returns>
	private Node? GetLeaf(TObj obj, uint layerMask)
	{
		if (_root == null)
			return null;

		// With no position there is no spatial pruning. This scans every leaf whose layer matches.
		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// We can ignore the layers of non-leaf nodes
			if (node.MatchesLayerMask(layerMask))
			{
				if (node.IsLeaf)
				{
					// Only the object is compared.
					if (!EqualityComparer<TObj>.Default.Equals(node.Geo.Object, obj))
						continue;
					// The stack is emptied before it returns to the pool.
					stack.Clear();
					return node;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// No leaf matched.
		return null;
	}

	/// <summary>
	/// Get a leaf node
	/// </summary>
	/// <param name="pos">The specified Pos</param>
	/// <param name="layerMask">Only get Geos with layers that align to this mask</param>
	/// <returns>The first matching leaf or <see langword="null"/></returns>
	private Node? GetLeaf(TPos pos, uint layerMask)
	{
		if (_root == null)
			return null;

		// The target's own rect is used to prune nodes by containment.
		var bounds = pos.BoundingRect;
		using var stack = TempStack<Node>.Alloc();
		stack.Push(_root);
		while (stack.Count > 0)
		{
			var node = stack.Pop();
			// We can ignore the layers of non-leaf nodes
			if (node.MatchesLayerMask(layerMask) && node.Bounds.Contains(in bounds))
			{
				if (node.IsLeaf)
				{
					// This calls the position's own Equals instead of EqualityComparer. For struct
					// positions that can box, depending on the type.
					if (!node.Geo.Position.Equals(pos))
						continue;
					// The stack is emptied before it returns to the pool.
					stack.Clear();
					return node;
				}
				else
				{
					stack.Push(node.Child1!);
					stack.Push(node.Child2!);
				}
			}
		}
		// No leaf matched.
		return null;
	}

	/// <summary>
	/// Allocate a node
	/// </summary>
	/// <param name="geo">The Geo of the new leaf node</param>
	/// <returns>The allocated node</returns>
	private Node AllocateNode(Geo<TObj, TPos> geo, out int key)
	{
		// Leaf allocation also registers the key.
		Node newNode;
		// A pooled node is reused when one is available.
		if (_recycledNodes.Count > 0)
			newNode = _recycledNodes.Pop();
		else
		{
			// When the pool is empty, INIT_NODES - 1 spare nodes are added along with the one
			// created here, so the pool grows in batches of INIT_NODES.
			AddRecycledNodes(INIT_NODES - 1);
			// This new node is used at once and is not pushed to the pool.
			newNode = new Node();
		}

		// Keys are handed out from a counter that starts at int.MinValue and wraps on overflow.
		// The loop skips any value still held by a live leaf, so a key is never shared even after
		// wrapping. It only spins forever if every int is in use.
		do { key = _nextKey++; } while (_leaves.ContainsKey(key));

		// Set does not clear the child links. It relies on RecycleNode having cleared them, so
		// IsLeaf is true for a reused node.
		newNode.Set(geo, key, this);
		// Registration happens here. A leaf's key is in _leaves from allocation until RecycleNode
		// removes it.
		_leaves.Add(key, newNode);
		return newNode;
	}

	/// <summary>
	/// Allocate a node
	/// </summary>
	/// <param name="child1">The first child</param>
	/// <param name="child2">The second child</param>
	/// <returns>The allocated node</returns>
	private Node AllocateNode(Node child1, Node child2)
	{
		// Internal nodes never get a key.
		Node newNode;
		// A pooled node is reused when one is available.
		if (_recycledNodes.Count > 0)
			newNode = _recycledNodes.Pop();
		else
		{
			AddRecycledNodes(INIT_NODES - 1);
			// This new node is used at once and is not pushed to the pool.
			newNode = new Node();
		}
		// Set links both children to this node as their parent.
		newNode.Set(child1, child2);
		return newNode;
	}

	/// <summary>
	/// Recycles a node
	/// </summary>
	/// <param name="node">The node to recycle</param>
	private void RecycleNode(Node node)
	{
		// Clear runs after this check because IsLeaf reads Child1. Clearing first would make every
		// node look like a leaf and drop keys for internal nodes too.
		if (node.IsLeaf)
			_leaves.Remove(node.Key);
		node.Clear();
		// The node is pooled for reuse, and nothing frees it afterwards.
		_recycledNodes.Push(node);
	}

	/// <summary>
	/// Add N nodes to the stack
	/// </summary>
	/// <param name="count">The count of new nodes to add to the stack</param>
	private void AddRecycledNodes(int count)
	{
		// Each call allocates new nodes up front. They are reused through the pool after that.
		for (int i = 0; i < count; i++)
			_recycledNodes.Push(new Node());
	}

	/// <summary>
	/// Get the fat bounds of a leaf node containing the given position
	/// </summary>
	/// <param name="pos">The position</param>
	/// <returns>The fat bounds of this position</returns>
	private Rect GetLeafBounds(TPos pos)
	{
		var bounds = pos.BoundingRect;
		// Inflation scales with the shorter side of the position's bounding rect, plus the fixed
		// BoundsInflate. Example: a 4x10 rect with factor 0.5 and BoundsInflate 1 gets
		// inflateAmount = 1 + 4*0.5 = 3 on each axis. A point has a zero-size rect, so only
		// BoundsInflate applies to it.
		float factor = Mathx.Min(bounds.Width, bounds.Height);
		float inflateAmount = BoundsInflate + factor * BoundsInflateFactor;
		return bounds.Inflate(inflateAmount, inflateAmount);
	}

	/// <summary>
	/// Get the squared distance between a given search object and a node
	/// </summary>
	/// <typeparam name="TSearch">The search object type, e.g. <see cref="Vec2f"/>, or <see cref="Circle"/></typeparam>
	/// <param name="node">The given node</param>
	/// <param name="search">The search object</param>
	/// <returns>The squared distance to the node, clamped to 0 if the search object is contained within the node</returns>
	private static float GetSqrDist<TSearch>(Node node, TSearch search)
		where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
	{
		// Leaves measure to the exact position, not the inflated bounds, so reported distances are
		// exact. Internal nodes use their box, which never overestimates the distance to anything
		// inside it.
		return node.IsLeaf
			? search.DistanceSquaredTo(node.Geo.Position)
			: search.DistanceSquaredTo(in node.Bounds);
	}

	/// <summary>
	/// Represents a single node in a <see cref="GeoTree{TObject, TPosition}"/>
	/// </summary>
	private class Node
	{
		/// <summary>
		/// The left (upper) child
		/// </summary>
		public Node? Child1;
		/// <summary>
		/// The right (lower) child
		/// </summary>
		public Node? Child2;
		/// <summary>
		/// The parent node
		/// </summary>
		public Node? Parent;

		/// <summary>
		/// The bounds of the node
		/// </summary>
		public Rect Bounds;
		/// <summary>
		/// The specified Geo of this node
		/// </summary>
		public Geo<TObj, TPos> Geo;
		/// <summary>
		/// The unique key of this node
		/// </summary>
		public int Key;
		/// <summary>
		/// The 32-bit layer mask of this node's Geo layer, e.g. (1 &lt;&lt; 2) == 0b0100, so LayerMask would be 0b0100
		/// </summary>
		public uint LayerMask;
		/// <summary>
		/// The height of the node
		/// </summary>
		public int Height;

		/// <summary>
		/// <see langword="true"/> if this node is a leaf, otherwise <see langword="false"/>
		/// </summary>
		[MemberNotNullWhen(false, nameof(Child1), nameof(Child2))]
		public bool IsLeaf => Child1 == null;

		/// <summary>
		/// Clear this node's references
		/// </summary>
		public void Clear()
		{
			// Bounds, Key, LayerMask and Height keep stale values. Set rewrites all of them before
			// the node is used again.
			Child1 = null;
			Child2 = null;
			Parent = null;
			// The Geo is reset so a pooled node does not keep the payload object alive.
			Geo = default;
		}

		/// <summary>
		/// Set this as a leaf node
		/// </summary>
		/// <param name="geo">The Geo to fill in</param>
		/// <param name="key">The unique key of this node</param>
		/// <param name="tree">The current tree this node belongs to</param>
		public void Set(Geo<TObj, TPos> geo, int key, GeoTree<TObj, TPos> tree)
		{
			Geo = geo;
			Key = key;
			Bounds = tree.GetLeafBounds(geo.Position);
			// The leaf mask has one bit for its Geo's layer. Internal masks are rebuilt from it by
			// OR.
			LayerMask = (1U << geo.Layer);
			// A leaf's height is always 0.
			Height = 0;
		}

		/// <summary>
		/// Set this as parent node
		/// </summary>
		/// <param name="child1">The first child</param>
		/// <param name="child2">The second child</param>
		public void Set(Node child1, Node child2)
		{
			Child1 = child1;
			Child2 = child2;
			// The parent's box covers both children. Inflated leaf bounds carry through to it.
			Bounds = Rect.BoundRects(in child1.Bounds, in child2.Bounds);
			LayerMask = child1.LayerMask | child2.LayerMask;
			// A leaf has height 0, so a parent of two leaves has height 1.
			Height = Mathx.Max(child1.Height, child2.Height) + 1;
			// The child links are set here, so callers only need to fix the grandparent side.
			child1.Parent = this;
			child2.Parent = this;
		}

		/// <summary>
		/// Check whether the Geo's layer mask matches the given bitmask
		/// <br/>e.g. ((<see cref="Geo{TObj, TPos}.Layer"/> &amp; <paramref name="layerMask"/>) != 0)
		/// </summary>
		/// <param name="layerMask">The bitmask that specifies what layers to search</param>
		/// <returns>Whether the result of the bitwise and operation is not 0</returns>
		public bool MatchesLayerMask(uint layerMask)
			=> (LayerMask & layerMask) != 0;

		/// <summary>
		/// Lazy walk over every leaf whose mask matches.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> GetAllGeos(uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			// IsLeaf reads only Child1, so every internal node must have both children set.
			if (IsLeaf)
			{
				if (condition?.Invoke(Geo) ?? true)
					yield return Geo;
			}
			else
			{
				// Child1 is fully yielded before Child2. Each level adds one nested iterator, so
				// deep trees cost more per item.
				foreach (var found in Child1!.GetAllGeos(layerMask, condition))
					yield return found;
				foreach (var found in Child2!.GetAllGeos(layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Lazy walk yielding objects.
		/// </summary>
		public IEnumerable<TObj> GetAllObjects(uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (IsLeaf)
			{
				if (condition?.Invoke(Geo) ?? true)
					yield return Geo.Object;
			}
			else
			{
				foreach (var found in Child1!.GetAllObjects(layerMask, condition))
					yield return found;
				foreach (var found in Child2!.GetAllObjects(layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Lazy walk yielding positions.
		/// </summary>
		public IEnumerable<TPos> GetAllPositions(uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (IsLeaf)
			{
				if (condition?.Invoke(Geo) ?? true)
					yield return Geo.Position;
			}
			else
			{
				foreach (var found in Child1!.GetAllPositions(layerMask, condition))
					yield return found;
				foreach (var found in Child2!.GetAllPositions(layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Lazy walk yielding keys.
		/// </summary>
		public IEnumerable<int> GetAllKeys(uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (IsLeaf)
			{
				if (condition?.Invoke(Geo) ?? true)
					yield return Key;
			}
			else
			{
				foreach (var key in Child1!.GetAllKeys(layerMask, condition))
					yield return key;
				foreach (var key in Child2!.GetAllKeys(layerMask, condition))
					yield return key;
			}
		}

		/// <summary>
		/// The search must fall inside this box before any child is visited.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindAt<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
		{
			// A search outside this node's box cannot equal any position in it.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// Exact equality is required.
				if (search.Equals(Geo.Position) && (condition?.Invoke(Geo) ?? true))
					yield return Geo;
			}
			else
			{
				foreach (var found in Child1!.FindAt(search, layerMask, condition))
					yield return found;
				foreach (var found in Child2!.FindAt(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Key form of the exact at-search.
		/// </summary>
		public IEnumerable<int> FindKeysAt<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IEquatable<TPos>
		{
			// A search outside the box cannot equal any position in it.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// Exact equality is required.
				if (search.Equals(Geo.Position) && (condition?.Invoke(Geo) ?? true))
					yield return Key;
			}
			else
			{
				foreach (int found in Child1!.FindKeysAt(search, layerMask, condition))
					yield return found;
				foreach (int found in Child2!.FindKeysAt(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Exact within-search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindWithin<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
		{
			if (!MatchesLayerMask(layerMask))
				yield break;
			// When the node's box lies inside the search, the whole subtree is returned without
			// exact position tests, in the same way as the stack version.
			if (search.Contains(in Bounds))
			{
				// The whole subtree is inside the search, so every leaf whose mask matches is
				// taken without position tests.
				foreach (var geo in GetAllGeos(layerMask, condition))
					yield return geo;
			}
			else if (search.IntersectsWith(in Bounds))
			{
				if (IsLeaf)
				{
					// Leaves reached by partial overlap need their exact position inside the
					// search.
					if (search.Contains(Geo.Position) && (condition?.Invoke(Geo) ?? true))
						yield return Geo;
				}
				else
				{
					foreach (var found in Child1!.FindWithin(search, layerMask, condition))
						yield return found;
					foreach (var found in Child2!.FindWithin(search, layerMask, condition))
						yield return found;
				}
			}
		}

		/// <summary>
		/// Key form of the exact within-search.
		/// </summary>
		public IEnumerable<int> FindKeysWithin<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields all keys whose mask matches.
				foreach (int key in GetAllKeys(layerMask, condition))
					yield return key;
			}
			else if (search.IntersectsWith(in Bounds))
			{
				if (IsLeaf)
				{
					// Leaves reached by partial overlap need their exact position inside the
					// search.
					if (search.Contains(Geo.Position) && (condition?.Invoke(Geo) ?? true))
						yield return Key;
				}
				else
				{
					foreach (int found in Child1!.FindKeysWithin(search, layerMask, condition))
						yield return found;
					foreach (int found in Child2!.FindKeysWithin(search, layerMask, condition))
						yield return found;
				}
			}
		}

		/// <summary>
		/// Exact contains-search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindContains<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
		{
			// Subtrees whose box does not hold the search are skipped.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// The search must lie inside the exact position.
				if (search.ContainedBy(Geo.Position) && (condition?.Invoke(Geo) ?? true))
					yield return Geo;
			}
			else
			{
				foreach (var found in Child1!.FindContains(search, layerMask, condition))
					yield return found;
				foreach (var found in Child2!.FindContains(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Key form of the exact contains-search.
		/// </summary>
		public IEnumerable<int> FindKeysContains<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
		{
			// Subtrees whose box does not hold the search are skipped.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// The search must fit inside the leaf's own position.
				if (search.ContainedBy(Geo.Position) && (condition?.Invoke(Geo) ?? true))
					yield return Key;
			}
			else
			{
				foreach (int key in Child1!.FindKeysContains(search, layerMask, condition))
					yield return key;
				foreach (int key in Child2!.FindKeysContains(search, layerMask, condition))
					yield return key;
			}
		}

		/// <summary>
		/// Exact intersection search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields everything whose mask matches.
				foreach (var geo in GetAllGeos(layerMask, condition))
					yield return geo;
			}
			else if (search.IntersectsWith(in Bounds))
			{
				if (IsLeaf)
				{
					// A partly overlapping leaf needs its exact position to intersect the search.
					if (search.IntersectsWith(Geo.Position) && (condition?.Invoke(Geo) ?? true))
						yield return Geo;
				}
				else
				{
					foreach (var found in Child1!.FindIntersectsWith(search, layerMask, condition))
						yield return found;
					foreach (var found in Child2!.FindIntersectsWith(search, layerMask, condition))
						yield return found;
				}
			}
		}

		/// <summary>
		/// Key form of the exact intersection search.
		/// </summary>
		public IEnumerable<int> FindKeysIntersectsWith<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>, IShapeMethods<TPos>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields all keys whose mask matches.
				foreach (int key in GetAllKeys(layerMask, condition))
					yield return key;
			}
			else if (search.IntersectsWith(in Bounds))
			{
				if (IsLeaf)
				{
					// Leaves reached by partial overlap need their exact position to intersect the
					// search.
					if (search.IntersectsWith(Geo.Position) && (condition?.Invoke(Geo) ?? true))
						yield return Key;
				}
				else
				{
					foreach (int found in Child1!.FindKeysIntersectsWith(search, layerMask, condition))
						yield return found;
					foreach (int found in Child2!.FindKeysIntersectsWith(search, layerMask, condition))
						yield return found;
				}
			}
		}

		/// <summary>
		/// Approximate at-search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindAtApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Only the node's inflated box is tested. Leaves are never checked against their exact
			// position.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// The box alone decides.
				if (condition?.Invoke(Geo) ?? true)
					yield return Geo;
			}
			else
			{
				foreach (var found in Child1!.FindAtApproximate(search, layerMask, condition))
					yield return found;
				foreach (var found in Child2!.FindAtApproximate(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Key form of the approximate at-search.
		/// </summary>
		public IEnumerable<int> FindKeysAtApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Only the box is tested, with no exact check.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// The box alone decides.
				if (condition?.Invoke(Geo) ?? true)
					yield return Key;
			}
			else
			{
				foreach (int found in Child1!.FindKeysAtApproximate(search, layerMask, condition))
					yield return found;
				foreach (int found in Child2!.FindKeysAtApproximate(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Approximate within-search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields everything whose mask matches.
				foreach (var geo in GetAllGeos(layerMask, condition))
					yield return geo;
			}
			else if (search.IntersectsWith(in Bounds) && !IsLeaf)
			{
				foreach (var found in Child1!.FindWithinApproximate(search, layerMask, condition))
					yield return found;
				foreach (var found in Child2!.FindWithinApproximate(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Key form of the approximate within-search.
		/// </summary>
		public IEnumerable<int> FindKeysWithinApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields all keys whose mask matches.
				foreach (int key in GetAllKeys(layerMask, condition))
					yield return key;
			}
			else if (search.IntersectsWith(in Bounds) && !IsLeaf)
			{
				foreach (int key in Child1!.FindKeysWithinApproximate(search, layerMask, condition))
					yield return key;
				foreach (int key in Child2!.FindKeysWithinApproximate(search, layerMask, condition))
					yield return key;
			}
		}

		/// <summary>
		/// Approximate contains-search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Only the box is tested, with no exact check.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// The box alone decides.
				if (condition?.Invoke(Geo) ?? true)
					yield return Geo;
			}
			else
			{
				foreach (var found in Child1!.FindContainsApproximate(search, layerMask, condition))
					yield return found;
				foreach (var found in Child2!.FindContainsApproximate(search, layerMask, condition))
					yield return found;
			}
		}

		/// <summary>
		/// Key form of the approximate contains-search.
		/// </summary>
		public IEnumerable<int> FindKeysContainsApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Only the box is tested, with no exact check.
			if (!MatchesLayerMask(layerMask) || !search.ContainedBy(in Bounds))
				yield break;
			if (IsLeaf)
			{
				// The box alone decides.
				if (condition?.Invoke(Geo) ?? true)
					yield return Key;
			}
			else
			{
				foreach (int key in Child1!.FindKeysContainsApproximate(search, layerMask, condition))
					yield return key;
				foreach (int key in Child2!.FindKeysContainsApproximate(search, layerMask, condition))
					yield return key;
			}
		}

		/// <summary>
		/// Approximate intersection search, walked recursively.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields everything whose mask matches.
				foreach (var geo in GetAllGeos(layerMask, condition))
					yield return geo;
			}
			else if (search.IntersectsWith(in Bounds))
			{
				if (IsLeaf)
				{
					// A leaf reached here overlaps only on its inflated box. It is still returned.
					if (condition?.Invoke(Geo) ?? true)
						yield return Geo;
				}
				else
				{
					foreach (var found in Child1!.FindIntersectsWithApproximate(search, layerMask, condition))
						yield return found;
					foreach (var found in Child2!.FindIntersectsWithApproximate(search, layerMask, condition))
						yield return found;
				}
			}
		}

		/// <summary>
		/// Key form of the approximate intersection search.
		/// </summary>
		public IEnumerable<int> FindKeysIntersectsWithApproximate<TSearch>(TSearch search, uint layerMask, Predicate<Geo<TObj, TPos>>? condition)
			where TSearch : IShapeMethods<Rect>
		{
			// Subtrees whose mask fails are skipped.
			if (!MatchesLayerMask(layerMask))
				yield break;
			if (search.Contains(in Bounds))
			{
				// A contained subtree yields all keys whose mask matches.
				foreach (int key in GetAllKeys(layerMask, condition))
					yield return key;
			}
			else if (search.IntersectsWith(in Bounds))
			{
				if (IsLeaf)
				{
					// A partly overlapping leaf is accepted on its box.
					if (condition?.Invoke(Geo) ?? true)
						yield return Key;
				}
				else
				{
					foreach (int found in Child1!.FindKeysIntersectsWithApproximate(search, layerMask, condition))
						yield return found;
					foreach (int found in Child2!.FindKeysIntersectsWithApproximate(search, layerMask, condition))
						yield return found;
				}
			}
		}
	}
}
