namespace Talrelor.IADBs
{
    /// <summary>Produces a new value of the given type.</summary>
    public delegate T Generator<T>();
}
