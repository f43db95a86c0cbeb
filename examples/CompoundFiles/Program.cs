/*
 * Command-line tool over the compound file parsers: it reads SD or mol records and prints each
 * compound, rewrites records through the SD writer, lists MSP entries with their validity, or
 * names the formatter chosen for a file name. Main dispatches on the first argument, and read and
 * write both go through ReadRecords, which collects every record before the reader is disposed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Nonlinear.Darlington.Parser;

namespace CompoundFiles
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The invariant culture keeps the 0.0000 mass format and the int.Parse of the
            // ionization mode on '.' whatever the machine's settings are.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // With fewer than two arguments the command is the empty string, which matches no
            // case, so usage is printed with exit code 2.
            switch (args.Length > 1 ? args[0] : string.Empty)
            {
                case "read":
                    return Read(args[1]);
                case "write":
                    // write needs both an input and an output; with only two arguments it breaks
                    // out to the usage text.
                    if (args.Length < 3)
                        break;
                    return Write(args[1], args[2]);
                case "msp":
                    // The ionization mode defaults to 0 when it is absent; a non-numeric third
                    // argument makes int.Parse throw, and nothing here catches it.
                    return Msp(args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
                case "formatter":
                    Console.WriteLine(SdfFormatters.ChooseAppropriateDefault(Path.GetFileName(args[1])).FormatterName);
                    return 0;
            }
            Console.Error.WriteLine("usage: CompoundFiles read FILE.sdf|FILE.mol | write IN.sdf OUT.sdf | msp FILE.msp [-1|0|1] | formatter FILE");
            return 2;
        }

        private static SdRecord[] ReadRecords(string file)
        {
            // The formatter is picked from the file name alone, not from the file's contents.
            var formatter = SdfFormatters.ChooseAppropriateDefault(Path.GetFileName(file));
            using (var reader = new ReaderFactory().CreateReader(file, formatter))
            {
                // The records are gathered into an array inside the using block, so the whole
                // stream is read before the reader is disposed.
                return reader.CompoundsPlusData(false, CancellationToken.None, true).ToEnumerable().ToArray();
            }
        }

        private static int Read(string file)
        {
            var records = ReadRecords(file);
            foreach (var record in records)
            {
                if (record.Problem != null)
                {
                    Console.WriteLine("line {0}: problem in {1}: {2}", record.Problem.Line, record.Problem.CompoundId, record.Problem.Message);
                    continue;
                }
                // A record without a Problem is taken to hold a StructuredCompound; any other
                // identification type makes this cast throw.
                var compound = (StructuredCompound)record.Identification;
                Console.WriteLine("{0}\t{1}\t{2:0.0000}\t{3}\t{4}", compound.CompoundId, compound.Formula, compound.NeutralMass, compound.Description,
                    MolfileHasher.Hash(MolfileHasher.DescribeMolecule(compound.Atoms, compound.Bonds)));
                foreach (var warning in record.Warnings)
                    Console.WriteLine("  warning: {0}", warning);
            }
            // Exit code 1 when at least one record had a problem, although every record is still
            // printed.
            return records.Any(r => r.Problem != null) ? 1 : 0;
        }

        private static int Write(string input, string output)
        {
            var records = ReadRecords(input);
            var writer = new SdFileWriter(records);
            // Export yields an observable, and ToEnumerable().ToList() blocks until it completes;
            // the count printed next is the number of records read.
            writer.Export(new StreamWriter(output), CancellationToken.None, true).ToEnumerable().ToList();
            Console.WriteLine("{0} records written to {1}", records.Length, output);
            return 0;
        }

        private static int Msp(string file, int ionizationMode)
        {
            foreach (var entry in new MspReader(file).ReadMspEntries(CancellationToken.None))
            {
                Console.WriteLine("{0}\t{1} peaks\t{2}\t{3}", entry.GetField(MspReader.NameFieldKey).FirstOrDefault(), entry.Peaks.Count(),
                    new MspEntryValidator(entry, ionizationMode).IsValid ? "valid" : "invalid", entry.Adduct);
            }
            return 0;
        }
    }
}
