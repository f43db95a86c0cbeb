/*
 * Builds a precursor calibrator from MS1 function information, also returning diagnostic
 * information.
 */
using SyreVik;

namespace DalroVoService
{
    public interface IPrecursorCalibrationParser
    {
        ICalibratePrecursors CreateCalibrator(IDataAccessFunction ms1FunctionInfo, out PrecursorCalibrationDiagnosticInfo diagnosticInfo);
    }
}
