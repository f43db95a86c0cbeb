/*
 * Declares a parameterless delegate type that returns a value of type T.
 */
namespace Talrelor.IADBs
{
    public delegate T Generator<T>();
}
