/*
 * Keeps an array that grows on demand, so any non-negative index can be read or written; growth
 * copies the old items into a larger array.
 */
using System;

namespace Talrelor.Processing.Math.Isotope3D
{
public class CacheList<T>
{
    private T[] _items = new T[0];
    private object _syncObj = new object();
    
    public int Capacity
    {
        get { return _items.Length; }
        set
        {
            // Capacity only ever increases; smaller or zero values are ignored.
            if (value > _items.Length)
                if (value > 0) Grow(value);
        }
    }
    
    public CacheList(int capacity)
    {
        Grow(capacity);
    }
    
    public CacheList()
    {
    }
    
    public T this[int index]
    {
        get
        {
            // Reads also grow the array: reading index 9 of an empty list allocates ten slots and
            // returns the default value.
            EnsureCapacity(index + 1);
            return _items[index];
        }
        set
        {
            lock (_syncObj)
            {
                EnsureCapacity(index + 1);
                _items[index] = value;
            }
        }
    }
    
    private void EnsureCapacity(int min)
    {
        if (min > _items.Length)
        {
            // Example: with length 4 and index 7, min is 8 and doubling gives 8.
            int num = _items.Length == 0 ? 4 : 2 * _items.Length;
            if (num < min)
                num = min;
            Grow(num);
        }
    }
    
    private void Grow(int size)
    {
        lock (_syncObj)
        {
            // Checked inside the lock, so a smaller request never shrinks the array.
            if (size <= _items.Length)
                return;
            T[] objArray = new T[size];
            if (_items.Length > 0)
                Array.Copy(_items, 0, objArray, 0, _items.Length);
            _items = objArray;
        }
    }
}
}
