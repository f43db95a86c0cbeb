using System.Collections.Generic;

namespace Talrelor.Utilities
{
    /// <summary>
    /// A hash set that adds several items at once.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> items)
            : base(items)
        {
        }

        public void AddMany(IEnumerable<T> items)
        {
            UnionWith(items);
        }

        public void AddRange(IEnumerable<T> items)
        {
            UnionWith(items);
        }
    }
}
