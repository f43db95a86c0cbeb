/*
 * Checks the byte form of ProcessingParameters, read back through the byte[] constructor.
 * Serialize followed by that constructor must return every set value and leave unset ones unset. A
 * hand-written blob led by version 7 must read without an intensity threshold and still pick up
 * the flags that follow.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SyreVik.Tests
{
    public class ProcessingParametersTests
    {
        [Fact]
        public void Serialize_IsReadBackByTheByteConstructorAsTheServiceReadsIt()
        {
            // UserHasRequestedDeadTimeCorrection is read back as DoDeadTimeCorrection; Veff is
            // never set here.
            var deadTime = new DeadTimeCorrectionFolderParameters { UserHasRequestedDeadTimeCorrection = true };
            deadTime.Lteff.Value = 1800.5;
            deadTime.Resolution.Value = 20000;
            var lockMass = new LockMassCorrectionParameters { DoCorrection = true, ExpectedMz = 556.2771 };
            var apex = new ApexParameters { PerformMseWorkflow = true };
            // Only the elution start is set, so ElutionEnd must come back null.
            apex.ElutionParameters.ElutionStart = 2.5;
            apex.ThresholdParameters.ThresholdMode = ApexThresholdMode.Manual;
            apex.ThresholdParameters.LowEnergyThreshold = 150;
            apex.ThresholdParameters.ElevatedEnergyThreshold = 30;
            apex.ThresholdParameters.FastaFile = "/data/human.fasta";
            apex.ThresholdParameters.FastaParsingRules = FastaParsingRules.UniRef;
            apex.ThresholdParameters.DigestReagent = new DigestReagent("Asp-N", "-/D\\S", true);
            // TreatHdDdaAsTofDda is set outside the constructor and still has to survive the round
            // trip.
            var written = new ProcessingParameters(deadTime, lockMass, apex) { TreatHdDdaAsTofDda = true };

            var read = new ProcessingParameters(written.Serialize());

            Assert.True(read.DeadTimeCorrection.DoDeadTimeCorrection);
            Assert.Equal(1800.5, read.DeadTimeCorrection.Lteff.Value);
            // An unset value stays unset after reading, rather than being given a value.
            Assert.False(read.DeadTimeCorrection.Veff.IsSet);
            Assert.Equal(20000, read.DeadTimeCorrection.Resolution.Value);
            Assert.True(read.LockMassCorrection.DoCorrection);
            Assert.Equal(556.2771, read.LockMassCorrection.ExpectedMz);
            Assert.True(read.ApexParameters.PerformMseWorkflow);
            Assert.Equal(2.5, read.ApexParameters.ElutionParameters.ElutionStart);
            Assert.Null(read.ApexParameters.ElutionParameters.ElutionEnd);
            var thresholds = read.ApexParameters.ThresholdParameters;
            Assert.Equal(ApexThresholdMode.Manual, thresholds.ThresholdMode);
            Assert.Equal(150, thresholds.LowEnergyThreshold);
            Assert.Equal(30, thresholds.ElevatedEnergyThreshold);
            Assert.Null(thresholds.IntensityThreshold);
            Assert.Equal("/data/human.fasta", thresholds.FastaFile);
            // The parsing rules are restored as the shared UniRef instance, not a copy.
            Assert.Same(FastaParsingRules.UniRef, thresholds.FastaParsingRules);
            Assert.Equal("Asp-N", thresholds.DigestReagent.Name);
            // CleavingRules.ToString turns the parsed rules back into the text they were built
            // from.
            Assert.Equal("-/D\\S", CleavingRules.ToString(thresholds.DigestReagent.CleavingRules));
            Assert.True(read.TreatHdDdaAsTofDda);
        }

        [Fact]
        public void LegacyBlob_Version7_HasNoIntensityThresholdButReadsTheFlagsAfterIt()
        {
            // BinaryWriter writes each int as 4 bytes, each bool as 1 and each double as 8, all
            // little-endian. The order of these calls therefore fixes the blob's layout.
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                // The leading 7 is the blob version this test is named for.
                writer.Write(7);
                writer.Write(true);
                writer.Write(554.2615);
                writer.Write(false);
                writer.Write(true);
                writer.Write(true);
                writer.Write(1800.0);
                writer.Write(false);
                writer.Write(false);
                writer.Write(true);
                writer.Write(250);
                writer.Write(false);
                writer.Write(false);
                writer.Write(false);
                writer.Write(true);
                writer.Write(false);
                writer.Write(true);
            }

            // Disposing the writer closes the stream, but MemoryStream.ToArray still returns its
            // bytes afterwards.
            var read = new ProcessingParameters(stream.ToArray());

            Assert.True(read.LockMassCorrection.DoCorrection);
            Assert.Equal(554.2615, read.LockMassCorrection.ExpectedMz);
            Assert.True(read.DeadTimeCorrection.IsAdc);
            Assert.Equal(1800.0, read.DeadTimeCorrection.Lteff.Value);
            Assert.False(read.DeadTimeCorrection.Veff.IsSet);
            Assert.Equal(250, read.ApexParameters.ThresholdParameters.LowEnergyThreshold);
            // Version 7 has no intensity threshold, so it stays null while the values after it are
            // still read.
            Assert.Null(read.ApexParameters.ThresholdParameters.IntensityThreshold);
            Assert.Equal(ApexThresholdMode.Manual, read.ApexParameters.ThresholdParameters.ThresholdMode);
            Assert.True(read.ApexParameters.PerformMseWorkflow);
            Assert.True(read.TreatHdDdaAsTofDda);
        }
    }
}
