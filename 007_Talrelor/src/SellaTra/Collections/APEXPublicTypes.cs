/*
 * Declares an ordered dictionary contract that joins the non-generic ordered and generic
 * dictionary interfaces with position-based insert and access, plus the Function enum and a
 * parameterless generator delegate.
 */
using System;
using System.Collections.Generic;

namespace SellaTra.Collections
{
    public interface IOrderedDictionary<TKey, TValue> : System.Collections.Specialized.IOrderedDictionary, System.Collections.Generic.IDictionary<TKey, TValue>
    {
        // New interface
        int Add(TKey key, TValue value);
        void Insert(int index, TKey key, TValue value);
        /// <summary>
        /// Indexes by position; lookup by key comes from IDictionary.
        /// </summary>
        TValue this[int index] { get; set; }
        int IndexOfKey(TKey key);
        IList<TKey> Keys { get; }
        IList<TValue> Values { get; }
    }
}

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Types of Function for 3D data
    /// </summary>
    public enum Function { LE = 1, HE = 2 };
    public delegate T Generator<T>();
}
