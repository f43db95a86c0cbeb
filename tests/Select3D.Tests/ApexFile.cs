/*
 * Builds a small Apex3D-style binary results file for the tests. Ion makes one Peak record for
 * either the low-energy set (function 1) or the elevated-energy set (function 2). Write registers
 * eight table schemas and then writes one header row each for the program, acquisition,
 * instrument, peak-detection, bin and function tables, followed by the peaks and one PeakEx row
 * per peak. hasIMS and isADC go into the acquisition row, and hasIMS also sets the drift channel
 * count. The returned path is the file that the Select3D tests pass to the program as its input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BinaryFormat;
using Talrelor.Schema;

namespace Select3D.Tests
{
    /// <summary>
    /// Writes a small Apex3D results file with the tables Select3D reads.
    /// </summary>
    internal static class ApexFile
    {
        /// <summary>
        /// The uncalibrated m/z is set equal to the calibrated one, and the peak widths are fixed
        /// at 0.2 chromatographic and 3 drift. sigmaAmu is m/z / 40000, for example 0.0125 at m/z
        /// 500.
        /// </summary>
        public static Peak Ion(int id, bool isLE, double mz, float retTime, double drift, float response)
        {
            return new Peak
            {
                PeakID = id, function = isLE ? 1 : 2, isLE = isLE, m_z = mz, m_zUnCal = mz, retTime = retTime,
                fwhm = 0.2f, drift = drift, driftFwhm = 3, response = response, sigmaAmu = mz / 40000
            };
        }

        /// <summary>
        /// The file name is fixed, so a second call with the same directory writes over the first
        /// file.
        /// </summary>
        public static string Write(string dir, IList<Peak> peaks, bool hasIMS = true, bool isADC = false)
        {
            var path = Path.Combine(dir, "run_Apex3D.bin");
            var schema = new DbSchema("ApexResults", 1, 0);
            // Every table written below has to be in the schema before the writer is opened with
            // it.
            foreach (var table in new[] { typeof(ProcessingProgram), typeof(AcquistionParameters), typeof(InstrumentInfo),
                                          typeof(PeakDetectResult), typeof(BinParameter), typeof(FunctionParameter),
                                          typeof(Peak), typeof(PeakEx) })
            {
                schema.AddTableSchema(table);
            }
            using (var writer = new BinaryFileWriter(path, schema))
            {
                var program = new ProcessingProgram
                {
                    ProcessorID = Guid.NewGuid(), program = "Apex3D", version = "3.1.0", cmdline = "-writeBinary 1",
                    compileTimeStamp = DateTime.UtcNow, processDateTime = DateTime.UtcNow
                };
                // ProcessingProgram and AcquistionParameters are stored through ToBinary and
                // AddTable, while the other header tables go through AddFixedTable, each with a
                // single row.
                writer.AddTable<ProcessingProgram>(new[] { program.ToBinary() }, 1);
                // ADCAveIonIntensity 2 and ADCCalMz 400 are the same numbers that appear in the
                // ADC count formula used by the threshold tests.
                var acquisition = new AcquistionParameters
                {
                    inputFile = "run.raw", sampleDescription = "test sample", acquiredName = "run",
                    acquiredDateTime = DateTime.UtcNow, hasIMS = hasIMS, isADC = isADC,
                    ADCAveIonIntensity = 2, ADCCalMz = 400, ADCCalZ = 1
                };
                writer.AddTable<AcquistionParameters>(new[] { acquisition.ToBinary() }, 1);
                writer.AddFixedTable(new[] { new InstrumentInfo { Model = "TOF", SerialNumber = "T1", isTOF = true } }, 1);
                writer.AddFixedTable(new[] { new PeakDetectResult { nominalChromFWHM = 0.2f, msResolution = 20000, driftFwhmStart = 3, driftFwhmEnd = 6 } }, 1);
                writer.AddFixedTable(new[] { new BinParameter() }, 1);
                // Without IMS the function has zero drift channels.
                writer.AddFixedTable(new[] { new FunctionParameter { scanTimeSeconds = 1, driftChannelCount = hasIMS ? 200 : 0 } }, 1);
                // Peaks are written in list order and keep their own PeakIDs, so low- and
                // elevated-energy ids can repeat, since both start at 1 in the tests.
                writer.AddFixedTable(peaks, (uint)peaks.Count);
                // Each PeakEx copies its peak's id, function and isLE, and sets both its filter
                // response and its center-sum response to the peak response. A center-sum
                // threshold therefore sees the same value as the plain response.
                writer.AddFixedTable(peaks.Select(p => new PeakEx
                {
                    PeakID = p.PeakID, function = p.function, isLE = p.isLE, filterResponse = p.response,
                    centerSumResponse = p.response, innerElementCount = 9, nonZeroElementCount = 9
                }), (uint)peaks.Count);
            }
            return path;
        }
    }
}
