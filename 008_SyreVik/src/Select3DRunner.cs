/*
 * Runs Select3D in-process on the given input file, passing the thresholds and folders as
 * command-line style name and value arguments.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Nonlinear.Rothbury.Core;
using Talrelor.Select3D;

namespace SyreVik
{
    public class Select3DRunner : ISelect3DRunner
    {
        public void Run(ThresholdPair thresholdPair, IFileInfo apex3DOutput, IDirectoryInfo outputFolder)
        {
            // Thresholds are formatted with the invariant culture, so the decimal separator does
            // not depend on the user's locale.
            var inputParams = new InputParams(new[]
            {
                "-inputFileName", apex3DOutput.FullName,
                "-outputDirName", outputFolder.FullName,
                "-outputIonsCSV", "0",
                "-leThresholdCounts", thresholdPair.LowEnergyThreshold.ToString(CultureInfo.InvariantCulture),
                "-heThresholdCounts", thresholdPair.ElevatedEnergyThreshold.ToString(CultureInfo.InvariantCulture),
                "-outputUserDirName", outputFolder.FullName
            });
            // The writer goes to an in-memory stream that is never read, so any text output from
            // Select3D is discarded.
            var nullWriter = new StreamWriter(new MemoryStream(), Encoding.ASCII) { AutoFlush = false };
            new Select3D(inputParams, nullWriter).Process();
        }
    }
}
