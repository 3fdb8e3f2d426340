/*
 * Holds weighted items and draws one with probability proportional to its float weight. The list
 * and the running total _totalWeight are updated together by every add, remove and clear, and
 * RemoveRandom uses the same index search as PickRandom before removing. FindRandomIndex draws a
 * value from rand.Single(0, total). It walks the list and subtracts each weight until the value
 * fits inside one.
 */
namespace Ixmeno.Random;

using System;
using System.Collections.Generic;
using Ixmeno.Collections;

public class FloatRouletteWheel<T> : CollectionBase<WeightedObject<T, float>>
{
    // Functional Fields
    private readonly List<WeightedObject<T, float>> _objects;
    /// <summary>
    /// Sum of the weights in _objects, which FindRandomIndex needs as the top of the draw range.
    /// </summary>
    private float _totalWeight = 0;

    public override int Count => _objects.Count;

    public FloatRouletteWheel()
    {
        _objects = new List<WeightedObject<T, float>>();
    }

    public FloatRouletteWheel(IEnumerable<WeightedObject<T, float>> objects)
    {
        if(objects == null)
        {
            throw new ArgumentNullException("objects");
        }
        // Unlike Add, this copies every entry, including entries whose weight is zero or negative,
        // and adds each weight to the total.
        _objects = new List<WeightedObject<T, float>>(objects);
        foreach (var obj in _objects)
        {
            _totalWeight += obj.Weight;
        }
    }

    public WeightedObject<T, float> PickRandom(Rand rand)
    {
        var index = FindRandomIndex(rand);
        return _objects[index];
    }

    public WeightedObject<T, float> RemoveRandom(Rand rand)
    {
        var index = FindRandomIndex(rand);
        var ret = _objects[index];

        _objects.RemoveAt(index);
        _totalWeight -= ret.Weight;

        return ret;
    }

    #region Collection Methods

    public override IEnumerator<WeightedObject<T, float>> GetEnumerator()
    {
        return _objects.GetEnumerator();
    }

    public override void Add(WeightedObject<T, float> obj)
    {
        // Entries with a weight of zero or less are dropped without notice and never enter the
        // list.
        if (obj.Weight > 0)
        {
            _totalWeight += obj.Weight;
            _objects.Add(obj);
        }
    }

    public void Add(T obj, float weight)
    {
        Add(new WeightedObject<T, float>(obj, weight));
    }

    public override void Clear()
    {
        _objects.Clear();
        _totalWeight = 0;
    }

    public bool Contains(T obj, float weight)
    {
        return Contains(new WeightedObject<T, float>(obj, weight));
    }

    public override bool Remove(WeightedObject<T, float> obj)
    {
        // Only the first entry equal to obj is removed, and the weight subtracted is obj's weight.
        if(_objects.Remove(obj))
        {
            _totalWeight -= obj.Weight;
            return true;
        }
        return false;
    }

    public bool Remove(T obj, float weight)
    {
        return Remove(new WeightedObject<T, float>(obj, weight));
    }

    #endregion

    #region Private Methods

    private int FindRandomIndex(Rand rand)
    {
        if(rand == null)
        {
            throw new ArgumentNullException(nameof(rand));
        }
        // An empty wheel cannot be drawn from, so PickRandom and RemoveRandom both throw here.
        if (_objects.Count == 0)
        {
            throw new InvalidOperationException("The specified FloatRouletteWheel is empty.");
        }

        var randVal = rand.Single(0, _totalWeight);
        for (int i = 0; i < _objects.Count; ++i)
        {
            // Weights 2 and 3 give a total of 5. A draw of 4 exceeds 2, which leaves 2, and 2 is
            // at most 3, so index 1 is chosen. Because the test is <=, a draw of exactly 2 picks
            // index 0.
            if (randVal <= _objects[i].Weight)
            {
                return i;
            }
            else
            {
                randVal -= _objects[i].Weight;
            }
        }

        // This line is reached when float rounding leaves the remainder above the last weight, and
        // it then returns the final entry instead of failing.
        return _objects.Count - 1;
    }

    #endregion
}
