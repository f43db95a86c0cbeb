namespace DtCorrectWrap
{
  /// <summary>
  /// C# interface hides IMSC++ DriftTimeBin implementation from the 
  /// DtCorrection consumer.
  /// </summary>
  public interface IIndexedDriftTimeBin
  {
    /// <summary>
    /// Entries are positions in an m/z axis, not m/z values.
    /// </summary>
    int[] MzAxisIndexes { get; }

    float[] Intensities { get;  }

    int[] Flags { get; }
  }
}
