/*
 * Wraps a run reader so that functions with a drift time file are read through an ion mobility
 * layer. IonMobilityControl forwards run-level queries to the wrapped reader, and when a function
 * is requested it checks the raw folder for that function's drift time file. MS/MS functions and
 * functions with no file or an empty file come back unchanged. Otherwise
 * IonMobilityDataAccessFunction builds a drift time correction and an m/z calibration from the
 * folder and serves scan counts and spectra through a calibrated drift time reader. Disposing
 * either wrapper disposes the reader it wraps, but the finalizers skip that step.
 */
using System;
using System.Globalization;
using Extensions.SharedComponents;
using Nonlinear.Rothbury.Core;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class IonMobilityControl : IDataAccessRun, IDisposable
    {
        private readonly IDataAccessRun dacServer;
        private readonly IRawFolder rawFolder;

        public IonMobilityControl(IRawFolder rawFolder, IDataAccessRun dacServer)
        {
            this.dacServer = dacServer;
            this.rawFolder = rawFolder;
        }

        ~IonMobilityControl()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The wrapped reader is disposed only on an explicit Dispose call, since the finalizer
        /// passes false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dacServer.Dispose();
            }
        }

        #endregion

        #region IDataAccessRun Members

        public int NumberOfFunctions
        {
            get { return dacServer.NumberOfFunctions; }
        }

        public string ExperimentText
        {
            get { return dacServer.ExperimentText; }
        }

        /// <summary>
        /// For example, if function 3 has a .cdt file of length 0, a warning naming function 3 is
        /// added and the plain function is returned.
        /// </summary>
        public IDataAccessFunction Function(short functionNumber,
            ConversionDetailsSource conversionDetails)
        {
            var dacServerFunction = dacServer.Function(functionNumber, conversionDetails);

            IFileInfo driftTimeFile = rawFolder.GetDriftTimeFile(functionNumber);
            // MS/MS functions keep the plain reader even when a drift time file exists.
            if (driftTimeFile != null && dacServerFunction.FunctionType != FunctionType.Msms)
            {
                if (driftTimeFile.Length == 0)
                {
                    conversionDetails.AddWarning(
                        String.Format(CultureInfo.CurrentCulture,
                        "Function {0} has an empty drift time (.cdt) file, " +
                        "treating this function as non-drift time.",
                        functionNumber), true);
                    return dacServerFunction;
                }

                // The new wrapper takes over the plain function and disposes it with itself.
                return new IonMobilityDataAccessFunction(rawFolder, dacServerFunction,
                    conversionDetails);
            }
            return dacServerFunction;
        }

        #endregion
    }

    public class IonMobilityDataAccessFunction : IDataAccessFunction, IDisposable
    {
        private readonly IDataAccessFunction dacServerFunction;
        private readonly CalibratedDriftTimeReader calibratedDriftTimeReader;

        public IonMobilityDataAccessFunction(IRawFolder rawFolder,
            IDataAccessFunction dacServerFunction,
            ConversionDetailsSource conversionDetails)
        {
            this.dacServerFunction = dacServerFunction;

            // The drift time correction is keyed by the raw folder path and this function's
            // number.
            DtCorrectWrap.DriftTimeWrap dtCorrect = new DtCorrectWrap.DriftTimeWrap(rawFolder.FullName,
                dacServerFunction.FunctionNumber);

            IMassLynxMzCalibration calibration;
            try
            {
                calibration = MassLynxMzCalibration.FromHeaderFile(rawFolder,
                    dacServerFunction.FunctionNumber);
            }
            catch (MassLynxMzCalibrationException)
            {
                conversionDetails.AddWarning(
                    String.Format(CultureInfo.CurrentCulture,
                                  "Unable to perform mass calibration for function {0}. No calibration has been applied to this function.",
                                  dacServerFunction.FunctionNumber), false);
                calibration = MassLynxMzCalibration.NoCalibration();
            }

            // This single reader is shared by ScanCount and by every spectrum this function
            // creates.
            calibratedDriftTimeReader = new CalibratedDriftTimeReader(calibration, dtCorrect);
        }

        ~IonMobilityDataAccessFunction()
        {
            Dispose(false);
        }

        #region IDataAccessFunction Members

        public FunctionType FunctionType
        {
            get { return dacServerFunction.FunctionType; }
        }

        public int ScanCount
        {
            // The scan count comes from the drift time reader, not from the wrapped function, so
            // the two counts can differ.
            get { return calibratedDriftTimeReader.ScanCount; }
        }

        public short FunctionNumber
        {
            get { return dacServerFunction.FunctionNumber; }
        }

        public bool RealTimeLockMassCalibrationAlreadyApplied
        {
            get { return dacServerFunction.RealTimeLockMassCalibrationAlreadyApplied; }
        }

        /// <summary>
        /// Each call builds a new wrapper that pairs the shared reader with the wrapped function's
        /// spectrum at the same number.
        /// </summary>
        public IDataAccessSpectrum Spectrum(int spectrumNumber)
        {
            return new IonMobilityDataAccessSpectrum(calibratedDriftTimeReader,
                dacServerFunction.Spectrum(spectrumNumber), spectrumNumber);
        }

        #endregion

        /// <summary>
        /// Gives callers the unwrapped function, bypassing the drift time calibration.
        /// </summary>
        public IDataAccessFunction DacServerReader
        {
            get { return dacServerFunction; }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// The finalizer passes false here, so the wrapped function is disposed only through
        /// Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dacServerFunction.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
