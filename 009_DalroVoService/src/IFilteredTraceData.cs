using System;

namespace DalroVoService
{
    /// <summary>
    /// The points of a profile trace in ascending m/z, with the intensity that turning points are
    /// looked for on and a mask telling which points may make a peak.
    /// </summary>
    public interface IFilteredTraceData
    {
        int Count { get; }

        TimeSpan RetentionTime { get; }

        double Mass(int index);

        double Intensity(int index);

        double TurningPointIntensityIntensity(int index);

        bool Mask(int index);
    }
}
