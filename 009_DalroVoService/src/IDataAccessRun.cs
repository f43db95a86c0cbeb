using System;
using WcfRawDataReaderService;

namespace DalroVoService
{
    /// <summary>
    /// A raw folder opened for reading: its experiment text and its functions, numbered from 1.
    /// </summary>
    public interface IDataAccessRun : IDisposable
    {
        int NumberOfFunctions { get; }

        /// <summary>
        /// Null for ADC data.
        /// </summary>
        string ExperimentText { get; }

        IDataAccessFunction Function(short functionNumber, ConversionDetailsSource conversionDetails);
    }
}
