/*
 * Keeps every shader constant in one of nine typed dictionaries, one per ShaderConstantType, and
 * presents them together as a single object-valued dictionary keyed by (ID, type). Each untyped
 * call switches on the type and forwards to the matching typed dictionary, unboxing values on the
 * way in and boxing them on the way out. The nested ShaderConstantDictionary<T> raises Added,
 * Modified and Removed events as its contents change. The outer events have no storage of their
 * own: they subscribe handlers directly to all nine inner dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Collections;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics
{
    /// <summary>
    /// The key must pair an ID with its type. IDs are numbered separately for each type, so an ID
    /// alone can name one constant in several of the typed dictionaries.
    /// </summary>
    public class ShaderConstantCollection : DictionaryBase<(ShaderConstantID constantID, ShaderConstantType constantType), object>
    {
        /// <summary>
        /// Adding a handler here subscribes it to all nine typed dictionaries. It is later invoked
        /// with the inner dictionary as sender, not this collection. Removing it unsubscribes it
        /// from all nine again.
        /// </summary>
        public event EventHandler<ShaderConstantEventArgs>? ConstantAdded
        {
            add
            {
                this.BoolConstants.ConstantAdded += value;
                this.IntConstants.ConstantAdded += value;
                this.FloatConstants.ConstantAdded += value;
                this.Vector2Constants.ConstantAdded += value;
                this.Vector3Constants.ConstantAdded += value;
                this.Vector4Constants.ConstantAdded += value;
                this.ColorConstants.ConstantAdded += value;
                this.MatrixConstants.ConstantAdded += value;
                this.TextureConstants.ConstantAdded += value;
            }
            remove
            {
                this.BoolConstants.ConstantAdded -= value;
                this.IntConstants.ConstantAdded -= value;
                this.FloatConstants.ConstantAdded -= value;
                this.Vector2Constants.ConstantAdded -= value;
                this.Vector3Constants.ConstantAdded -= value;
                this.Vector4Constants.ConstantAdded -= value;
                this.ColorConstants.ConstantAdded -= value;
                this.MatrixConstants.ConstantAdded -= value;
                this.TextureConstants.ConstantAdded -= value;
            }
        }

        /// <summary>
        /// Subscribes to and unsubscribes from all nine typed dictionaries, like ConstantAdded. The
        /// event fires once for each entry actually removed, including each entry dropped by Clear.
        /// </summary>
        public event EventHandler<ShaderConstantEventArgs>? ConstantRemoved
        {
            add
            {
                this.BoolConstants.ConstantRemoved += value;
                this.IntConstants.ConstantRemoved += value;
                this.FloatConstants.ConstantRemoved += value;
                this.Vector2Constants.ConstantRemoved += value;
                this.Vector3Constants.ConstantRemoved += value;
                this.Vector4Constants.ConstantRemoved += value;
                this.ColorConstants.ConstantRemoved += value;
                this.MatrixConstants.ConstantRemoved += value;
                this.TextureConstants.ConstantRemoved += value;
            }
            remove
            {
                this.BoolConstants.ConstantRemoved -= value;
                this.IntConstants.ConstantRemoved -= value;
                this.FloatConstants.ConstantRemoved -= value;
                this.Vector2Constants.ConstantRemoved -= value;
                this.Vector3Constants.ConstantRemoved -= value;
                this.Vector4Constants.ConstantRemoved -= value;
                this.ColorConstants.ConstantRemoved -= value;
                this.MatrixConstants.ConstantRemoved -= value;
                this.TextureConstants.ConstantRemoved -= value;
            }
        }

        /// <summary>
        /// Forwarded to all nine typed dictionaries. It fires only when the indexer stores a value
        /// that differs from the one already held under that key.
        /// </summary>
        public event EventHandler<ShaderConstantEventArgs>? ConstantModified
        {
            add
            {
                this.BoolConstants.ConstantModified += value;
                this.IntConstants.ConstantModified += value;
                this.FloatConstants.ConstantModified += value;
                this.Vector2Constants.ConstantModified += value;
                this.Vector3Constants.ConstantModified += value;
                this.Vector4Constants.ConstantModified += value;
                this.ColorConstants.ConstantModified += value;
                this.MatrixConstants.ConstantModified += value;
                this.TextureConstants.ConstantModified += value;
            }
            remove
            {
                this.BoolConstants.ConstantModified -= value;
                this.IntConstants.ConstantModified -= value;
                this.FloatConstants.ConstantModified -= value;
                this.Vector2Constants.ConstantModified -= value;
                this.Vector3Constants.ConstantModified -= value;
                this.Vector4Constants.ConstantModified -= value;
                this.ColorConstants.ConstantModified -= value;
                this.MatrixConstants.ConstantModified -= value;
                this.TextureConstants.ConstantModified -= value;
            }
        }

        /// <summary>
        /// Each typed dictionary is created with its own ShaderConstantType. That tag goes into the
        /// event args it raises, so handlers shared across all nine can tell the type apart.
        /// </summary>
        public ShaderConstantDictionary<bool> BoolConstants { get; } = new ShaderConstantDictionary<bool>(ShaderConstantType.Bool);
        public ShaderConstantDictionary<int> IntConstants { get; } = new ShaderConstantDictionary<int>(ShaderConstantType.Int);
        public ShaderConstantDictionary<float> FloatConstants { get; } = new ShaderConstantDictionary<float>(ShaderConstantType.Float);
        public ShaderConstantDictionary<Vector2> Vector2Constants { get; } = new ShaderConstantDictionary<Vector2>(ShaderConstantType.Vector2);
        public ShaderConstantDictionary<Vector3> Vector3Constants { get; } = new ShaderConstantDictionary<Vector3>(ShaderConstantType.Vector3);
        public ShaderConstantDictionary<Vector4> Vector4Constants { get; } = new ShaderConstantDictionary<Vector4>(ShaderConstantType.Vector4);
        public ShaderConstantDictionary<Color> ColorConstants { get; } = new ShaderConstantDictionary<Color>(ShaderConstantType.Color);
        public ShaderConstantDictionary<Matrix> MatrixConstants { get; } = new ShaderConstantDictionary<Matrix>(ShaderConstantType.Matrix);
        public ShaderConstantDictionary<Texture> TextureConstants { get; } = new ShaderConstantDictionary<Texture>(ShaderConstantType.Texture);

        /// <summary>
        /// Sums the nine inner counts. Example: 3 floats and 2 textures give 5.
        /// </summary>
        public override int Count => this.BoolConstants.Count +
                                     this.IntConstants.Count +
                                     this.FloatConstants.Count +
                                     this.Vector2Constants.Count +
                                     this.Vector3Constants.Count +
                                     this.Vector4Constants.Count +
                                     this.ColorConstants.Count +
                                     this.MatrixConstants.Count +
                                     this.TextureConstants.Count;

        /// <summary>
        /// Typed access by ID and type. Reading an ID that is missing from the chosen dictionary
        /// throws KeyNotFoundException from the inner Dictionary.
        /// </summary>
        public object this[ShaderConstantID id, ShaderConstantType type]
        {
            get
            {
                switch (type)
                {
                    case ShaderConstantType.Bool:
                        return this.BoolConstants[id];
                    case ShaderConstantType.Int:
                        return this.IntConstants[id];
                    case ShaderConstantType.Float:
                        return this.FloatConstants[id];
                    case ShaderConstantType.Vector2:
                        return this.Vector2Constants[id];
                    case ShaderConstantType.Vector3:
                        return this.Vector3Constants[id];
                    case ShaderConstantType.Vector4:
                        return this.Vector4Constants[id];
                    case ShaderConstantType.Color:
                        return this.ColorConstants[id];
                    case ShaderConstantType.Matrix:
                        return this.MatrixConstants[id];
                    case ShaderConstantType.Texture:
                        return this.TextureConstants[id];
                    default:
                        // Reached only for a ShaderConstantType value outside the nine cases
                        // handled here.
                        throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{type}'.", nameof(type));
                }
            }
            set
            {
                // The value is cast to the type the type argument selects. A value of another type
                // throws InvalidCastException, and no dictionary is changed. A new key raises
                // ConstantAdded, and a changed value raises ConstantModified.
                switch (type)
                {
                    case ShaderConstantType.Bool:
                        this.BoolConstants[id] = (bool)value;
                        break;
                    case ShaderConstantType.Int:
                        this.IntConstants[id] = (int)value;
                        break;
                    case ShaderConstantType.Float:
                        this.FloatConstants[id] = (float)value;
                        break;
                    case ShaderConstantType.Vector2:
                        this.Vector2Constants[id] = (Vector2)value;
                        break;
                    case ShaderConstantType.Vector3:
                        this.Vector3Constants[id] = (Vector3)value;
                        break;
                    case ShaderConstantType.Vector4:
                        this.Vector4Constants[id] = (Vector4)value;
                        break;
                    case ShaderConstantType.Color:
                        this.ColorConstants[id] = (Color)value;
                        break;
                    case ShaderConstantType.Matrix:
                        this.MatrixConstants[id] = (Matrix)value;
                        break;
                    case ShaderConstantType.Texture:
                        this.TextureConstants[id] = (Texture)value;
                        break;
                    default:
                        throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{type}'.", nameof(type));
                }
            }
        }

        /// <summary>
        /// The tuple form required by DictionaryBase simply splits the key and uses the
        /// two-argument indexer.
        /// </summary>
        public override object this[(ShaderConstantID constantID, ShaderConstantType constantType) key]
        {
            get => this[key.constantID, key.constantType];
            set => this[key.constantID, key.constantType] = value;
        }

        public ShaderConstantCollection()
        {
        }

        /// <summary>
        /// Fills the collection from existing (ID, type)/value pairs. Null is rejected up front,
        /// before any pair is added.
        /// </summary>
        public ShaderConstantCollection(IEnumerable<KeyValuePair<(ShaderConstantID constantID, ShaderConstantType constantType), object>> dictionary)
        {
            if (dictionary is null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            // AddRange comes from DictionaryBase. Each pair still has to carry a value whose
            // runtime type matches its ShaderConstantType.
            this.AddRange(dictionary);
        }

        /// <summary>
        /// Routes to the typed dictionary's Add after casting. As with the indexer, a value of the
        /// wrong runtime type fails the cast before anything is stored.
        /// </summary>
        public void Add(ShaderConstantID id, ShaderConstantType type, object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    this.BoolConstants.Add(id, (bool)value);
                    break;
                case ShaderConstantType.Int:
                    this.IntConstants.Add(id, (int)value);
                    break;
                case ShaderConstantType.Float:
                    this.FloatConstants.Add(id, (float)value);
                    break;
                case ShaderConstantType.Vector2:
                    this.Vector2Constants.Add(id, (Vector2)value);
                    break;
                case ShaderConstantType.Vector3:
                    this.Vector3Constants.Add(id, (Vector3)value);
                    break;
                case ShaderConstantType.Vector4:
                    this.Vector4Constants.Add(id, (Vector4)value);
                    break;
                case ShaderConstantType.Color:
                    this.ColorConstants.Add(id, (Color)value);
                    break;
                case ShaderConstantType.Matrix:
                    this.MatrixConstants.Add(id, (Matrix)value);
                    break;
                case ShaderConstantType.Texture:
                    this.TextureConstants.Add(id, (Texture)value);
                    break;
                default:
                    throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{type}'.", nameof(type));
            }
        }

        /// <summary>
        /// Returns false when the ID is not present for that type. Removing under a different type
        /// leaves the entry in place.
        /// </summary>
        public bool Remove(ShaderConstantID id, ShaderConstantType type)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    return this.BoolConstants.Remove(id);
                case ShaderConstantType.Int:
                    return this.IntConstants.Remove(id);
                case ShaderConstantType.Float:
                    return this.FloatConstants.Remove(id);
                case ShaderConstantType.Vector2:
                    return this.Vector2Constants.Remove(id);
                case ShaderConstantType.Vector3:
                    return this.Vector3Constants.Remove(id);
                case ShaderConstantType.Vector4:
                    return this.Vector4Constants.Remove(id);
                case ShaderConstantType.Color:
                    return this.ColorConstants.Remove(id);
                case ShaderConstantType.Matrix:
                    return this.MatrixConstants.Remove(id);
                case ShaderConstantType.Texture:
                    return this.TextureConstants.Remove(id);
                default:
                    throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{type}'.", nameof(type));
            }
        }

        /// <summary>
        /// Overrides the DictionaryBase tuple overload so removals also go through the typed
        /// dictionaries and raise their events.
        /// </summary>
        public override bool Remove((ShaderConstantID constantID, ShaderConstantType constantType) key)
        {
            return this.Remove(key.constantID, key.constantType);
        }

        /// <summary>
        /// Clears each typed dictionary in turn. Each inner Clear removes its entries one by one,
        /// so ConstantRemoved fires for every entry, in this type order.
        /// </summary>
        public override void Clear()
        {
            this.BoolConstants.Clear();
            this.IntConstants.Clear();
            this.FloatConstants.Clear();
            this.Vector2Constants.Clear();
            this.Vector3Constants.Clear();
            this.Vector4Constants.Clear();
            this.ColorConstants.Clear();
            this.MatrixConstants.Clear();
            this.TextureConstants.Clear();
        }

        /// <summary>
        /// Looks up the typed value and boxes it into object. On a miss, value holds the boxed
        /// default of that type, so callers must test the return value.
        /// </summary>
        public bool TryGetValue(ShaderConstantID id, ShaderConstantType type, [MaybeNullWhen(false)] out object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    {
                        var result = this.BoolConstants.TryGetValue(id, out var convertedValue);
                        // Boxes the typed value into object.
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Int:
                    {
                        var result = this.IntConstants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Float:
                    {
                        var result = this.FloatConstants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Vector2:
                    {
                        var result = this.Vector2Constants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Vector3:
                    {
                        var result = this.Vector3Constants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Vector4:
                    {
                        var result = this.Vector4Constants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Color:
                    {
                        var result = this.ColorConstants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Matrix:
                    {
                        var result = this.MatrixConstants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                case ShaderConstantType.Texture:
                    {
                        var result = this.TextureConstants.TryGetValue(id, out var convertedValue);
                        value = convertedValue;
                        return result;
                    }
                default:
                    throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{type}'.", nameof(type));
            }
        }

        public override bool TryGetValue((ShaderConstantID constantID, ShaderConstantType constantType) key, [MaybeNullWhen(false)] out object value)
        {
            return this.TryGetValue(key.constantID, key.constantType, out value);
        }

        /// <summary>
        /// Packs the arguments into the tuple key and uses the base ContainsKey.
        /// </summary>
        public bool ContainsKey(ShaderConstantID id, ShaderConstantType type)
        {
            return this.ContainsKey((id, type));
        }

        /// <summary>
        /// Builds the tuple-keyed pair and hands it to the base Contains.
        /// </summary>
        public bool Contains(ShaderConstantID id, ShaderConstantType type, object value)
        {
            return this.Contains(new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((id, type), value));
        }

        /// <summary>
        /// Yields every entry in a fixed type order, from Bool through Texture. Within one type the
        /// order is whatever the inner Dictionary yields. Each key is rebuilt as (ID, type) and
        /// each value is boxed.
        /// </summary>
        public override IEnumerator<KeyValuePair<(ShaderConstantID constantID, ShaderConstantType constantType), object>> GetEnumerator()
        {
            // FastEnumerable lets foreach use Dictionary's struct enumerator directly instead of
            // going through the IEnumerator interface.
            foreach (var kp in this.BoolConstants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Bool), kp.Value);
            }

            foreach (var kp in this.IntConstants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Int), kp.Value);
            }

            foreach (var kp in this.FloatConstants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Float), kp.Value);
            }

            foreach (var kp in this.Vector2Constants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Vector2), kp.Value);
            }

            foreach (var kp in this.Vector3Constants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Vector3), kp.Value);
            }

            foreach (var kp in this.Vector4Constants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Vector4), kp.Value);
            }

            foreach (var kp in this.ColorConstants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Color), kp.Value);
            }

            foreach (var kp in this.MatrixConstants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Matrix), kp.Value);
            }

            foreach (var kp in this.TextureConstants.FastEnumerable)
            {
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((kp.Key, ShaderConstantType.Texture), kp.Value);
            }
        }

        #region ShaderConstantDictionary<T>
        /// <summary>
        /// Holds the constants of one value type and raises change events. All storage is the
        /// wrapped Dictionary.
        /// </summary>
        public class ShaderConstantDictionary<T> : DictionaryBase<ShaderConstantID, T>
        {
            /// <summary>
            /// The type tag this dictionary was created for. It is only copied into event args.
            /// </summary>
            private readonly ShaderConstantType _type;
            /// <summary>
            /// Uses ShaderConstantID's comparer, which hashes and compares the raw ID number.
            /// </summary>
            private readonly Dictionary<ShaderConstantID, T> _dict;

            public override int Count => this._dict.Count;

            /// <summary>
            /// Setting a key that is absent adds it and raises ConstantAdded. Setting a different
            /// value updates it and raises ConstantModified. Setting an equal value does nothing
            /// and raises no event.
            /// </summary>
            public override T this[ShaderConstantID id]
            {
                get => this._dict[id];
                set
                {
                    if (this._dict.TryGetValue(id, out var current))
                    {
                        // Compares with EqualityComparer<T>.Default, so for T without its own
                        // equality a Modified event depends on reference or field-wise equality.
                        if (!EqualityComparer<T>.Default.Equals(value, current))
                        {
                            this._dict[id] = value;
                            // The event is raised after the store, so handlers reading the
                            // dictionary already see the new value.
                            this.ConstantModified?.Invoke(this, new ShaderConstantEventArgs(id, this._type));
                        }
                    }
                    else
                    {
                        this._dict.Add(id, value);
                        this.ConstantAdded?.Invoke(this, new ShaderConstantEventArgs(id, this._type));
                    }
                }
            }
            /// <summary>
            /// A readonly struct wrapper around the dictionary. Its public GetEnumerator returns
            /// Dictionary's struct Enumerator, which foreach picks up without boxing. The explicit
            /// interface members box it, for callers using LINQ or IEnumerable.
            /// </summary>
            public readonly struct FastEnumerableProxy : IEnumerable<KeyValuePair<ShaderConstantID, T>>
            {
                private readonly ShaderConstantDictionary<T> _scd;
                public FastEnumerableProxy(ShaderConstantDictionary<T> scd) => this._scd = scd;
                public Dictionary<ShaderConstantID, T>.Enumerator GetEnumerator() => this._scd._dict.GetEnumerator();
                IEnumerator<KeyValuePair<ShaderConstantID, T>> IEnumerable<KeyValuePair<ShaderConstantID, T>>.GetEnumerator() => this._scd._dict.GetEnumerator();
                IEnumerator IEnumerable.GetEnumerator() => this._scd._dict.GetEnumerator();
            }

            /// <summary>
            /// A new proxy on each access. It is a struct holding one reference, so creating it is
            /// cheap.
            /// </summary>
            public FastEnumerableProxy FastEnumerable => new(this);

            public event EventHandler<ShaderConstantEventArgs>? ConstantAdded;
            public event EventHandler<ShaderConstantEventArgs>? ConstantRemoved;
            public event EventHandler<ShaderConstantEventArgs>? ConstantModified;

            /// <summary>
            /// The ID comparer is fixed here and cannot be changed after construction.
            /// </summary>
            public ShaderConstantDictionary(ShaderConstantType type)
            {
                this._type = type;
                this._dict = new Dictionary<ShaderConstantID, T>(ShaderConstantID.EqualityComparer);
            }

            /// <summary>
            /// Raises ConstantRemoved only when an entry was actually removed; a missing ID returns
            /// false silently.
            /// </summary>
            public override bool Remove(ShaderConstantID id)
            {
                if (this._dict.Remove(id))
                {
                    this.ConstantRemoved?.Invoke(this, new ShaderConstantEventArgs(id, this._type));
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override void Clear()
            {
                // Copies the keys first so each entry can go through Remove, raising one event per
                // entry, while the loop iterates a list that the removals do not change.
                var activeConstants = new List<ShaderConstantID>(this._dict.Keys);

                foreach (var constantID in activeConstants)
                {
                    this.Remove(constantID);
                }
            }

            /// <summary>
            /// Plain pass-through. On a miss, value is default(T).
            /// </summary>
            public override bool TryGetValue(ShaderConstantID id, [MaybeNullWhen(false)] out T value)
            {
                return this._dict.TryGetValue(id, out value);
            }

            /// <summary>
            /// Returns Dictionary's enumerator boxed as the interface, unlike FastEnumerable.
            /// </summary>
            public override IEnumerator<KeyValuePair<ShaderConstantID, T>> GetEnumerator()
            {
                return this._dict.GetEnumerator();
            }
        }
        #endregion ShaderConstantDictionary<T>
    }
}
