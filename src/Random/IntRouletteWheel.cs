/*
 * Holds weighted items and draws one with probability proportional to its integer weight. The list
 * and _totalWeight are kept in step by every add, remove and clear. PickRandom and RemoveRandom
 * share FindRandomIndex. That method draws from rand.Int32(1, total) and walks the list,
 * subtracting weights until the value falls within one entry's weight.
 */
namespace Ixmeno.Random;

using System;
using System.Collections.Generic;
using Ixmeno.Collections;

public class IntRouletteWheel<T> : CollectionBase<WeightedObject<T, int>>
{
    // Functional Fields
    private readonly List<WeightedObject<T, int>> _objects;
    /// <summary>
    /// Running sum of all weights in _objects, which sets the upper bound of the draw.
    /// </summary>
    private int _totalWeight = 0;

    public override int Count => _objects.Count;

    public IntRouletteWheel()
    {
        _objects = new List<WeightedObject<T, int>>();
    }

    public IntRouletteWheel(IEnumerable<WeightedObject<T, int>> objects)
    {
        if(objects == null)
        {
            throw new ArgumentNullException(nameof(objects));
        }
        // Unlike Add, this copies every entry without checking its weight, and every weight goes
        // into the total.
        _objects = new List<WeightedObject<T, int>>(objects);
        foreach (var obj in _objects)
        {
            _totalWeight += obj.Weight;
        }
    }

    public WeightedObject<T, int> PickRandom(Rand rand)
    {
        var index = FindRandomIndex(rand);
        return _objects[index];
    }

    public WeightedObject<T, int> RemoveRandom(Rand rand)
    {
        var index = FindRandomIndex(rand);
        var ret = _objects[index];

        _objects.RemoveAt(index);
        _totalWeight -= ret.Weight;

        return ret;
    }

    #region Collection Methods

    public override IEnumerator<WeightedObject<T, int>> GetEnumerator()
    {
        return _objects.GetEnumerator();
    }

    public override void Add(WeightedObject<T, int> obj)
    {
        // Only positive weights are accepted, and any other entry is ignored without an error.
        if(obj.Weight > 0)
        {
            _totalWeight += obj.Weight;
            _objects.Add(obj);
        }
    }

    public void Add(T obj, int weight)
    {
        Add(new WeightedObject<T, int>(obj, weight));
    }

    public override void Clear()
    {
        _objects.Clear();
        _totalWeight = 0;
    }

    public bool Contains(T obj, int weight)
    {
        return Contains(new WeightedObject<T, int>(obj, weight));
    }

    public override bool Remove(WeightedObject<T, int> obj)
    {
        // Only the first equal entry is removed, and obj's weight is subtracted only when a
        // removal happened.
        if (_objects.Remove(obj))
        {
            _totalWeight -= obj.Weight;
            return true;
        }
        return false;
    }

    public bool Remove(T obj, int weight)
    {
        return Remove(new WeightedObject<T, int>(obj, weight));
    }

    #endregion

    #region Private Methods

    private int FindRandomIndex(Rand rand)
    {
        if (rand == null)
        {
            throw new ArgumentNullException(nameof(rand));
        }
        if (_objects.Count == 0)
        {
            throw new InvalidOperationException("The specified IntRouletteWheel is empty.");
        }

        // The draw starts at 1, so with the <= test below, weights 2 and 3 map draws 1–2 to index
        // 0 and draws 3–5 to index 1. For example, 4 exceeds 2, which leaves 2, and 2 is at most
        // 3, so index 1 is chosen.
        int randVal = rand.Int32(1, _totalWeight);

        for (int i = 0; i < _objects.Count; ++i)
        {
            if (randVal <= _objects[i].Weight)
            {
                return i;
            }
            else
            {
                randVal -= _objects[i].Weight;
            }
        }

        // Returns the last entry when the walk ends without any weight covering the draw.
        return _objects.Count - 1;
    }

    #endregion
}
