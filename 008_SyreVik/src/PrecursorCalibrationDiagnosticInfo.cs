using System.Collections.Generic;

namespace SyreVik
{
    /// <summary>
    /// What the service found out about precursor m/z calibration of a folder; it travels in the
    /// folder preview dictionary under the keys below.
    /// </summary>
    public struct PrecursorCalibrationDiagnosticInfo
    {
        public PrecursorCalibrationDiagnosticInfo(bool isDataRealTimeLockMassCorrected, bool isDataHD, bool isDataFastDda, bool? doPrecursorsNeedCalibration)
        {
            IsDataRealTimeLockMassCorrected = isDataRealTimeLockMassCorrected;
            IsDataHD = isDataHD;
            IsDataFastDda = isDataFastDda;
            DoPrecursorsNeedCalibration = doPrecursorsNeedCalibration;
        }

        public bool IsDataRealTimeLockMassCorrected { get; }
        public bool IsDataHD { get; }
        public bool IsDataFastDda { get; }

        /// <summary>
        /// Null when the software version leaves the answer open.
        /// </summary>
        public bool? DoPrecursorsNeedCalibration { get; }

        public void WriteTo(IDictionary<string, object> data)
        {
            data.Add(isDataRealTimeLockMassCorrected, IsDataRealTimeLockMassCorrected);
            data.Add(isDataHD, IsDataHD);
            data.Add(isDataFastDda, IsDataFastDda);
            data.Add(doPrecursorsNeedCalibration, DoPrecursorsNeedCalibration);
        }

        /// <summary>
        /// Null when the dictionary holds no diagnostic information.
        /// </summary>
        public static PrecursorCalibrationDiagnosticInfo? ReadFrom(IDictionary<string, object> data)
        {
            object realTimeLockMass, hd, fastDda, needCalibration;
            if (!data.TryGetValue(isDataRealTimeLockMassCorrected, out realTimeLockMass) ||
                !data.TryGetValue(isDataHD, out hd) ||
                !data.TryGetValue(isDataFastDda, out fastDda))
            {
                return null;
            }
            data.TryGetValue(doPrecursorsNeedCalibration, out needCalibration);
            return new PrecursorCalibrationDiagnosticInfo((bool)realTimeLockMass, (bool)hd, (bool)fastDda, (bool?)needCalibration);
        }

        private const string isDataRealTimeLockMassCorrected = "isDataRealTimeLockMassCorrected";
        private const string isDataHD = "isDataHD";
        private const string isDataFastDda = "isDataFastDda";
        private const string doPrecursorsNeedCalibration = "doPrecursorsNeedCalibration";
    }
}
