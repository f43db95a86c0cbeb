/*
 * Carries what a folder preview reports: dead-time correction parameters, lock mass flags, a
 * background processing flag, optional precursor calibration diagnostics and two instrument
 * strings. It round-trips through a string-keyed dictionary. The dictionary constructor reads each
 * value under the private key constants, and ToDictionary writes them back under the same keys.
 * The three dead-time values are optional both ways: they are written only when set and read only
 * when present. The flags and strings are always written and must be present on read.
 */
using System.Collections.Generic;

namespace SyreVik
{
    public class TalrelorFolderPreviewInformation
    {
        public DeadTimeCorrectionFolderParameters DeadTimeParameters { get; private set; }
        public bool HasLockMassFunction { get; private set; }
        public bool LockMassCalibrationAlreadyApplied { get; private set; }
        public bool RequiresBackgroundProcessing { get; private set; }
        public PrecursorCalibrationDiagnosticInfo? PrecursorCalibrationDiagnosticInfo { get; private set; }
        public string InstrumentString { get; private set; }
        public string MassLynxScn { get; private set; }

        /// <summary>
        /// Required keys are read with the indexer and a direct cast, so a missing key throws
        /// KeyNotFoundException and a wrongly typed value throws InvalidCastException. The
        /// precursor info reads its own entries.
        /// </summary>
        public TalrelorFolderPreviewInformation(IDictionary<string, object> data) : this(
           Parse(data), (bool) data[hasLockMassFunction],
           (bool) data[lockMassCalibrationAlreadyApplied],
           (bool) data[requiresBackgroundProcessing],
           SyreVik.PrecursorCalibrationDiagnosticInfo.ReadFrom(data),
           (string) data[instrumentString],
           (string) data[massLynxScn])
        {
        }

        /// <summary>
        /// Flags default to false and the optional values to null, so a caller may pass only the
        /// dead-time parameters.
        /// </summary>
        public TalrelorFolderPreviewInformation(DeadTimeCorrectionFolderParameters deadTimeParameters, bool hasLockMassFunction = false, bool lockMassCalibrationAlreadyApplied = false, bool requiresBackgroundProcessing = false, PrecursorCalibrationDiagnosticInfo? precursorCalibrationDiagnosticInfo = null, string instrumentString = null, string massLynxScn = null)
        {
            DeadTimeParameters = deadTimeParameters;
            HasLockMassFunction = hasLockMassFunction;
            LockMassCalibrationAlreadyApplied = lockMassCalibrationAlreadyApplied;
            RequiresBackgroundProcessing = requiresBackgroundProcessing;
            PrecursorCalibrationDiagnosticInfo = precursorCalibrationDiagnosticInfo;
            InstrumentString = instrumentString;
            MassLynxScn = massLynxScn;
        }

        /// <summary>
        /// Starts from fresh parameters and fills only the dead-time keys that are present; IsADC
        /// is required.
        /// </summary>
        private static DeadTimeCorrectionFolderParameters Parse(IDictionary<string, object> data)
        {
            var deadTimeParameters = new DeadTimeCorrectionFolderParameters();
            SetIfPresent(deadTimeParameters.Lteff, lteff, data);
            SetIfPresent(deadTimeParameters.Veff, veff, data);
            SetIfPresent(deadTimeParameters.Resolution, resolution, data);
            deadTimeParameters.IsAdc = (bool) data[isADC];
            return deadTimeParameters;
        }

        /// <summary>
        /// An absent key leaves the parameter as constructed. A present value must be a boxed
        /// double, since unboxing a boxed int as double throws.
        /// </summary>
        private static void SetIfPresent(DeadTimeCorrectionParameter<double> parameter, string name, IDictionary<string, object> data)
        {
            object value;
            if (data.TryGetValue(name, out value))
                parameter.Value = (double)value;
        }

        public IDictionary<string, object> ToDictionary()
        {
            var ret = new Dictionary<string, object>();
            AddParameterIfSet(ret, lteff, DeadTimeParameters.Lteff);
            AddParameterIfSet(ret, veff, DeadTimeParameters.Veff);
            AddParameterIfSet(ret, resolution, DeadTimeParameters.Resolution);
            ret.Add(isADC, DeadTimeParameters.IsAdc);
            ret.Add(hasLockMassFunction, HasLockMassFunction);
            ret.Add(lockMassCalibrationAlreadyApplied, LockMassCalibrationAlreadyApplied);
            ret.Add(requiresBackgroundProcessing, RequiresBackgroundProcessing);
            // Precursor info is written only when present. Its WriteTo adds entries to the same
            // dictionary, and Add throws on a duplicate, so its keys must differ from the ones
            // added here.
            if (PrecursorCalibrationDiagnosticInfo != null)
                PrecursorCalibrationDiagnosticInfo.Value.WriteTo(ret);
            // Null strings are still added as entries, and the dictionary constructor reads them
            // back as null.
            ret.Add(instrumentString, InstrumentString);
            ret.Add(massLynxScn, MassLynxScn);
            return ret;
        }

        private static void AddParameterIfSet<T>(IDictionary<string, object> data, string name, DeadTimeCorrectionParameter<T> parameter)
        {
            // An unset parameter leaves no key, which matches SetIfPresent on the way back.
            if (parameter.IsSet)
                data.Add(name, parameter.Value);
        }

        /// <summary>
        /// Keys shared by the reading and writing paths, so changing one changes both sides at
        /// once.
        /// </summary>
        private const string lteff = "Lteff";
        private const string veff = "Veff";
        private const string resolution = "Resolution";
        private const string isADC = "IsADC";
        private const string hasLockMassFunction = "hasLockMassFunction";
        private const string lockMassCalibrationAlreadyApplied = "lockMassCalibrationAlreadyApplied";
        private const string requiresBackgroundProcessing = "requiresBackgroundProcessing";
        private const string instrumentString = "instrumentString";
        private const string massLynxScn = "massLynxScn";
    }
}
