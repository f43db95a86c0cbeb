namespace DtCorrectWrap 
{
  /// <summary>
  /// Implementations provide post-acquisition correction of ion detector dead time behavior 
  /// in GC, LC, and IMS MS experiments.  Proper implementations can correct based on dead time 
  /// constants calculated from one of these sources:  a) instrumention status (.sts) files, 
  /// b) user entered values in the <see cref="ConfigurationParams"/> C# class, c) default values 
  /// which are specified in the correction plugin dll.  

  /// </summary>
  public interface IDeadTimeCorrection
  {
    /// <summary>
    /// As input, implementations accept a possibly saturated high resolution mass spectrum or 
    /// in the case of IMS a single drift time bin.  Peak intensities are corrected in place 
    /// (in the method input arguments) for the effects of ion detector dead time.  In addition, 
    /// each corrected peak also has an accurate [true / false] flag.  Peaks which are too intense 
    /// to be accurately corrected are flagged as not accurate.

    /// </summary>
    /// <param name="massChargeRatios">ion detector m/z values</param>
    /// <param name="intensities">ion abundances measured by detector</param>
    /// <param name="accurate">one bool flag per peak, for background reduction, etc</param>
    void CorrectPeaks(float[] massChargeRatios, float[] intensities, ref bool[] accurate);
  }
}
