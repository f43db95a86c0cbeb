namespace Talrelor.Select3D
{
    /// <summary>
    /// Values of -function; 0 selects both functions.
    /// </summary>
    public static class KeyFunction
    {
        public const int LE = 1;
        public const int HE = 2;
    }
}
