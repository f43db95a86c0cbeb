using System;

namespace DalroVoService
{
    public interface IDataAccessFunction : IDisposable
    {
        FunctionType FunctionType { get; }

        int ScanCount { get; }

        short FunctionNumber { get; }

        bool RealTimeLockMassCalibrationAlreadyApplied { get; }

        /// <summary>
        /// Spectrum numbers run from 1 to ScanCount.
        /// </summary>
        IDataAccessSpectrum Spectrum(int spectrumNumber);

        /// <summary>
        /// The function as the data access server reads it, without drift-time wrapping.
        /// </summary>
        IDataAccessFunction DacServerReader { get; }
    }
}
