namespace Talrelor.IADBs
{
    /// <summary>
    /// A product ion and every precursor whose bin holds it.
    /// </summary>
    public class ChildParent
    {
        public ChildParent(AmrtData child)
        {
            Child = child;
            Parents = new AmrtData[0];
        }

        public AmrtData Child { get; private set; }
        public AmrtData[] Parents { get; set; }
    }
}
