namespace DalroVoService
{
    /// <summary>
    /// Estimates the ion counts of a detected peak from the scan it was found in.
    /// </summary>
    public interface IEstimateCounts
    {
        float EstimateCounts(float mz, float lowArea, float highArea, float intensity);

        float EstimateCounts(double mz, double intensity, float fullWidthAtHalfMaximumResolution);
    }
}
