namespace Talrelor.Select3D
{
    /// <summary>
    /// Values of -removeLeakies; any other non-zero value selects the hashed bins.
    /// </summary>
    public static class LeakyRemovalMethod
    {
        public const int None = 0;
        public const int ReplicatesInBin = 1;
    }
}
