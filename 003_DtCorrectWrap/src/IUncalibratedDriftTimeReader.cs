namespace DtCorrectWrap
{
  /// <summary>
  /// C# Interface describes the important parts of IMSC++ DT_Reader 
  /// for memory based DtCorrection of ion detector dead times.
  /// </summary>
  public interface IUncalibratedDriftTimeReader
  {
    int ScanCount { get; }

    int DriftTimeBinCount { get; }
    
    /// <summary>
    /// Axis values are not yet calibrated; bin MzAxisIndexes refer to positions in it.
    /// </summary>
    float[] UncalibratedMzAxis { get; }

    double RetentionTimeInMinutes(int scanIndex);

    IIndexedDriftTimeBin ReadSpectrum(int scanIndex, int driftTimeBinIndex);
  }
}
