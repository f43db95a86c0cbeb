using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using Nonlinear.Darlington.Parser;
using Xunit;

namespace NonlinearDarlingtonParser.Tests
{
    public class CompoundFilesTests : IDisposable
    {
        private const double H = 1.00782503207;
        private const double N = 14.0030740048;
        private const double O = 15.99491461956;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "ndp-" + Guid.NewGuid().ToString("N"));

        public CompoundFilesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string Atom(string symbol, int chargeCode = 0)
        {
            return string.Format("    0.0000    0.0000    0.0000 {0,-3} 0{1,3}", symbol, chargeCode) + string.Concat(Enumerable.Repeat("  0", 10));
        }

        private static string Bond(int source, int destination, int type = 1)
        {
            return string.Format("{0,3}{1,3}{2,3}  0  0  0  0", source, destination, type);
        }

        private static string Molfile(string title, string[] atoms, string[] bonds, params string[] properties)
        {
            var lines = new List<string> {title, "  test", "", string.Format("{0,3}{1,3}  0  0  0  0  0  0  0  0999 V2000", atoms.Length, bonds.Length)};
            return string.Join("\n", lines.Concat(atoms).Concat(bonds).Concat(properties).Concat(new[] {"M  END", ""}));
        }

        private static readonly string fourRecords =
            Molfile("Ethanol", new[] {Atom("C"), Atom("C"), Atom("O")}, new[] {Bond(1, 2), Bond(2, 3)}) + "> <ID>\nCMPD001\n\n> <NAME>\nEthanol\n\n$$$$\n" +
            Molfile("Broken", new[] {Atom("C"), Atom("O")}, new[] {Bond(1, 5)}) + "> <ID>\nCMPD002\n\n$$$$\n" +
            "Truncated\n  test\n\n  3  2  0  0  0  0  0  0  0  0999 V2000\n" + Atom("C") + "\n$$$$\n" +
            Molfile("Acetate", new[] {Atom("C"), Atom("C"), Atom("O"), Atom("O")}, new[] {Bond(1, 2), Bond(2, 3, 2), Bond(2, 4)}, "M  CHG  1   4  -1") + "$$$$\n";

        private string Save(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static MolAndSdFileReader Open(string path)
        {
            return new ReaderFactory().CreateReader(path, SdfFormatters.ChooseAppropriateDefault(Path.GetFileName(path)));
        }

        private static SdRecord[] Read(string path)
        {
            using (var reader = Open(path))
            {
                return reader.CompoundsPlusData(false, CancellationToken.None, true).ToEnumerable().ToArray();
            }
        }

        private static StructuredCompound Compound(SdRecord record)
        {
            return (StructuredCompound)record.Identification;
        }

        [Fact]
        public void ReadSdf_GivesEachRecordAndReportsBrokenOnesWithoutLosingTheNext()
        {
            var path = Save("compounds.sdf", fourRecords);

            var records = Read(path);

            Assert.Equal(4, records.Length);
            Assert.Null(records[0].Problem);
            Assert.Empty(records[0].Warnings);
            Assert.Equal("CMPD001", records[0].Identification.CompoundId);
            Assert.Equal("Ethanol", records[0].Data["NAME"]);
            Assert.Null(records[1].Identification);
            Assert.Equal("Destination atom number must be between 1 and 2.", records[1].Problem.Message);
            Assert.Equal(24, records[1].Problem.Line);
            Assert.Equal("Unknown", records[1].Problem.CompoundId);
            Assert.Equal("Unexpected SDF separator.", records[2].Problem.Message);
            Assert.Equal("Acetate", records[3].Identification.CompoundId);
            Assert.Equal("C2H3O2-", Compound(records[3]).Formula);

            using (var reader = Open(path))
            {
                var good = reader.Compounds(false, CancellationToken.None).ToEnumerable().Select(c => c.CompoundId);
                Assert.Equal(new[] {"CMPD001", "Acetate"}, good);
            }
        }

        [Fact]
        public void ReadSdf_ShortLinesAndBadPropertyLinesAreReportedWithTheirText()
        {
            var path = Save("short.sdf",
                Molfile("Short", new[] {Atom("C").Substring(0, 50)}, new string[0], "M  CHG  1   7   1") + "$$$$\n" +
                Molfile("Short bond", new[] {Atom("C"), Atom("C")}, new[] {"  1  2  1"}) + "$$$$\n");

            var records = Read(path);

            Assert.Equal("Atom block should be 69 characters long, but it is 50.", records[0].Warnings.Single().ShortMessage);
            Assert.Equal("Expected the atom number between 1 and 1, but it was 7.", records[0].Problem.Message);
            Assert.Equal("Bonds block is too short: it should be at least 12 characters long, but it is 9.", records[1].Problem.Message);
        }

        [Fact]
        public void ReadMol_GivesOneCompoundNamedAfterTheFile()
        {
            var path = Save("ethanol13c.mol",
                Molfile("[1-13C]ethanol", new[] {Atom("C"), Atom("C"), Atom("O")}, new[] {Bond(1, 2), Bond(2, 3)}, "M  ISO  1   1  13", "A    3", "OH"));

            var record = Read(path).Single();

            var compound = Compound(record);
            Assert.Equal("ethanol13c", compound.CompoundId);
            Assert.Equal("ethanol13c", record.Data["ID"]);
            Assert.Equal("[1-13C]ethanol", compound.Description);
            Assert.Equal("OH", ((StructuredAtomModel)compound.Atoms[2]).Alias);
            Assert.Equal("C[13]C[12]H6O", compound.Formula);
            Assert.Equal(13.0033548 + 12 + 6 * H + O, compound.NeutralMass, 6);
            Assert.Equal("C3C2O1:0,1,01;1,2,01;", MolfileHasher.DescribeMolecule(compound.Atoms, compound.Bonds));
        }

        [Fact]
        public void Formula_CountsHydrogensFromValenceChargeAndRadicalAndMarksRGroups()
        {
            var path = Save("aminium.mol",
                Molfile("aminium", new[] {Atom("R"), Atom("N", 3), Atom("C", 4)}, new[] {Bond(1, 2), Bond(2, 3)}));

            var compound = Compound(Read(path).Single());

            Assert.Equal("CH4N?+", compound.Formula);
            Assert.Equal(new[] {0, 2, 2}, compound.Atoms.Select(a => a.ImplicitHydrogen));
            Assert.Equal(12 + 4 * H + N, compound.NeutralMass, 6);
        }

        [Fact]
        public void WriteSdf_WritesRecordsThatReadBackTheSameWithEdits()
        {
            var records = Read(Save("compounds.sdf", fourRecords));
            Compound(records[0]).Description = "Ethyl alcohol";
            var text = new StringWriter();

            new SdFileWriter(records).Export(text, CancellationToken.None, true).ToEnumerable().ToList();

            var output = text.ToString();
            Assert.DoesNotContain("{name}", output);
            Assert.Single(output.Split('\n'), line => line.StartsWith("M  CHG", StringComparison.Ordinal));
            var again = Read(Save("again.sdf", output));
            Assert.Equal(records.Select(r => r.Identification?.CompoundId), again.Select(r => r.Identification?.CompoundId));
            Assert.Equal(records.Select(r => r.Problem?.Message), again.Select(r => r.Problem?.Message));
            Assert.Equal("Ethyl alcohol", again[0].Identification.Description);
            Assert.Equal("C2H6O", Compound(again[0]).Formula);
            Assert.Equal("C2H3O2-", Compound(again[3]).Formula);
            Assert.Equal(5, SdFileWriter.ChargeForExport(-1, 0));
        }

        [Fact]
        public void ReadMsp_ValidatesEntriesAndGuessesAdducts()
        {
            const string msp = "Name: Caffeine\nPrecursor_type: [M+H]+\nPOLARITY: +\nNum Peaks: 3\n138.0662 100 \"C6H8N3O+\"\n110.0713 25; 195.0877 50\n\n" +
                               "Name: Glycine\nComments: \"adduct=[M-H]-\"\nPOLARITY: -\nNumPeaks: 1\n74.0248 100\n\n" +
                               "Name: Adenosine [M+Na]+\nNum Peaks: 2\n290.0860 100\n\n" +
                               "Name: Water\nNum Peaks: 0\n";

            var entries = new MspReader(new MemoryStream(Encoding.UTF8.GetBytes(msp))).ReadMspEntries(CancellationToken.None).ToList();

            Assert.Equal(new[] {"Caffeine", "Glycine", "Adenosine [M+Na]+", "Water"}, entries.Select(e => e.GetField("name").Single()));
            var peaks = entries[0].Peaks.ToList();
            Assert.Equal(new[] {138.0662, 110.0713, 195.0877}, peaks.Select(p => p.MassOverCharge));
            Assert.Equal(new[] {100.0, 25, 50}, peaks.Select(p => p.Intensity));
            Assert.Equal(new[] {"C6H8N3O+", "", ""}, peaks.Select(p => p.Annotation));
            Assert.Equal(new[] {true, false, false, true}, entries.Select(e => new MspEntryValidator(e, 1).IsValid));
            Assert.Equal(new[] {true, true, false, true}, entries.Select(e => new MspEntryValidator(e).IsValid));
            Assert.Equal(new[] {"[M+H]+", "[M-H]-", "[M+Na]+", ""}, entries.Select(e => e.Adduct));
        }

        [Fact]
        public void Formatter_McardFileNamesGetTheMcardFormatter()
        {
            Assert.IsType<McardFormatter>(SdfFormatters.ChooseAppropriateDefault("MCARD_HMDB.SDF"));
            Assert.Same(SdfFormatters.DefaultFormatter, SdfFormatters.ChooseAppropriateDefault("hmdb.sdf"));
            var path = Save("mcard_hmdb.sdf",
                Molfile("Beginning of SDF File of HMDB00123 Glycine", new[] {Atom("N"), Atom("C"), Atom("C"), Atom("O"), Atom("O")},
                    new[] {Bond(1, 2), Bond(2, 3), Bond(3, 4), Bond(3, 5, 2)}) + "> <RETENTION_TIME_MINS>\n1.5\n\n$$$$\n");

            var compound = Compound(Read(path).Single());

            Assert.Equal("HMDB00123", compound.CompoundId);
            Assert.Equal("Glycine", compound.Description);
            Assert.Equal("C2H5NO2", compound.Formula);
            Assert.EndsWith("?p=hmdb&param=HMDB00123", compound.Url);
            Assert.Equal(TimeSpan.FromMinutes(1.5), compound.TheoreticalRetentionTime);
        }
    }
}
