namespace Talrelor.Utilities
{
    /// <summary>
    /// Two values held together.
    /// </summary>
    public class Pair<T1, T2>
    {
        /// <summary>
        /// Leaves both values at their defaults.
        /// </summary>
        public Pair()
        {
        }

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; set; }

        public T2 Second { get; set; }
    }
}
