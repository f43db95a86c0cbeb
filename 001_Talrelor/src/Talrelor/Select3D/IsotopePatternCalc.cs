/*
 * Estimates peptide isotope distributions, either by looking up a precomputed table by rounded MH+
 * or by running an external Java program through java.exe and parsing its printed output. A
 * peptide mass is turned into an approximate chemical formula from average per-residue element
 * counts, and that formula (or an amino acid string) is passed as a command line argument together
 * with the permutation, resolution and charge settings. The program's output is split into lines
 * and columns, and one column, chosen by the normalization mode, is returned as an array. Two
 * generator methods loop over an MH+ range to write CSV rows or C# array initializers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Talrelor.Select3D
{
    internal class IsotopePatternCalc
    {
        public enum NormalizationMode
        {
            FractionalAbundance,
            RelativeAbundance
        }

        /// <summary>
        /// Reports the upper MH+ limit of the lookup table used by
        /// CalcIsotopicDistributionFromMHPlus.
        /// </summary>
        public double MaxMHPlus
        {
            get { return IsotopeDistributionTable.MaxMHPlus; }
        }

        public double MinMHPlus
        {
            get { return IsotopeDistributionTable.MinMHPlus; }
        }

        private const double ProtonMassAmu = 1.007276466812;
        private const double ElectronMassAmu = 0.00054857990946;
        private const double CarbonMassAmu = 12;
        private const double HydrogenMassAmu = 1.00782503207;
        private const double NitrogenMassAmu = 14.0030740048;
        private const double OxygenMassAmu = 15.99491461956;
        private const double SulfurMassAmu = 31.972071;

        /// <summary>
        /// Average element counts per amino acid residue; CalcPeptideElementalComposition
        /// multiplies these by the estimated residue count.
        /// </summary>
        private const double AveCarbonsPerAminoAcid = 5.35;
        private const double AveHydrogensPerAminoAcid = 7.85;
        private const double AveNitrogensPerAminoAcid = 1.45;
        private const double AveOxygensPerAminoAcid = 1.45;
        private const double AveSulfursPerAminoAcid = 0.1;

        private const double AveMonoisotopicMassPerAminoAcid = 118.805716;

        private readonly string _ipcFile;
        /// <summary>
        /// Set once the jar has been found, so later launches skip the file-system check.
        /// </summary>
        private bool _ipcFileExists;
        /// <summary>
        /// Maps each normalization mode to the zero-based column of a three-column output line that
        /// ParseIpcResult reads.
        /// </summary>
        private readonly Dictionary<NormalizationMode, int> _parseResultMapper;
        private readonly IsotopeDistributionTable _isoDistributionTable;

        public NormalizationMode Normalization { get; set; }
        public int Resolution { get; set; }
        public int MaxPermutations { get; set; }
        public bool FixCystene { get; set; }

        /// <summary>
        /// The loop variable is lowMhplus itself, so inc must be positive; with zero or a negative
        /// step and lowMhplus &lt;= highMhplus the loop never ends. Each row starts a new external
        /// process, once per step.
        /// </summary>
        public void GenerateIsoDistTableCSV(String filename, int lowMhplus, int highMhplus, int inc)
        {
            using (TextWriter writer = new StreamWriter(filename))
            {
                writer.WriteLine("MHPlus,Formula,A0Frac,A1Frac,A2Frac,A3Frac,A4Frac,A5Frac,A6Frac,A7Frac,A8Frac,A9Frac");
                for (; lowMhplus <= highMhplus; lowMhplus += inc)
                {
                    // Charge 1 makes the input be treated as MH+, so one proton mass is removed
                    // before the formula is estimated.
                    var chemForm = CalcPeptideElementalComposition(lowMhplus, 1, true);
                    var isoDist = CalcIsotopicDistributionFromChemFormula(chemForm, 1);
                    writer.Write("{0},{1}", lowMhplus, chemForm);
                    foreach (var value in isoDist)
                    {
                        writer.Write(",{0}", value);
                    }
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Writes one C# array initializer row per MH+ step, in a form suited to building a
        /// distribution table; the doubled braces in the format string print literal braces.
        /// </summary>
        public void GenerateIsoDistTableCS(String filename, int lowMhplus, int highMhplus, int inc)
        {
            using (TextWriter writer = new StreamWriter(filename))
            {
                for (; lowMhplus <= highMhplus; lowMhplus += inc)
                {
                    var chemForm = CalcPeptideElementalComposition(lowMhplus, 1, true);
                    var isoDist = CalcIsotopicDistributionFromChemFormula(chemForm, 1);
                    if (isoDist.Count() == 0)
                    {
                        throw new ApplicationException();
                    }
                    writer.Write("   new double[] {{ {0}", isoDist[0]);
                    for (var j = 1; j < isoDist.Count(); j++)
                    {
                        writer.Write(",{0}", isoDist[j]);
                    }
                    writer.WriteLine(" },");
                }
            }
        }

        public IsotopePatternCalc(String ipcPath)
        {
            // The jar is only checked for existence on the first launch, and its folder becomes
            // the child process working directory so the relative "-cp ipc.jar" resolves.
            _ipcFile = Path.Combine(ipcPath, "ipc.jar");
            
            // Set the default values for the generation settings
            Normalization = NormalizationMode.FractionalAbundance;
            Resolution = 20000;
            MaxPermutations = 100;
            FixCystene = false;
            
            _parseResultMapper = new Dictionary<NormalizationMode, int>() {
                {NormalizationMode.FractionalAbundance, 1},
                {NormalizationMode.RelativeAbundance, 2}};

            _isoDistributionTable = new IsotopeDistributionTable();
        }

        public double[] CalcIsotopicDistributionFromMHPlus(double mhplus)
        {
            // Math.Round rounds halves to even, so 1500.5 looks up 1500 and 1501.5 looks up 1502.
            var mhplusInt = (int)Math.Round(mhplus);
            return _isoDistributionTable.DistributionByMhplus(mhplusInt);
        }

        public double[] CalcIsotopicDistributionFromChemFormula(string chemFormula, int charge = 0)
        {
            var sb = new StringBuilder();
            sb.Append("-cp ipc.jar ipc.IPC");
            // Quoting keeps a formula or sequence containing spaces as a single argument.
            sb.AppendFormat(" -c {0}", QuoteArgument(chemFormula));
            sb.Append(" -t");
            sb.AppendFormat(" -f {0}", MaxPermutations);
            sb.AppendFormat(" -r {0}", Resolution);
            if (charge > 0)
                sb.AppendFormat(" -z {0}", charge);
            var result = LaunchCommandLineApp("java.exe", sb.ToString());
            return ParseIpcResult(result, Normalization);
        }

        public double[] CalcIsotopicDistributionFromAminoAcids(string aminoAcidString,
            int charge = 0)
        {
            var sb = new StringBuilder();
            sb.Append("-cp ipc.jar ipc.IPC");
            sb.AppendFormat(" -a {0}", QuoteArgument(aminoAcidString));
            sb.Append(" -t");
            sb.AppendFormat(" -f {0}", MaxPermutations);
            sb.AppendFormat(" -r {0}", Resolution);
            if (charge > 0)
                sb.AppendFormat(" -z {0}", charge);
            // The cysteine flag is only sent for amino acid input, not for a chemical formula.
            if (FixCystene)
                sb.Append(" -fc");
            var result = LaunchCommandLineApp("java.exe", sb.ToString());
            return ParseIpcResult(result, Normalization);
        }

        /// <summary>
        /// Embedded quotes are removed and trailing backslashes trimmed, since a trailing backslash
        /// would escape the closing quote and merge the following arguments. Null or empty input is
        /// returned unchanged and unquoted.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            return "\"" + value.Replace("\"", String.Empty).TrimEnd('\\') + "\"";
        }
        
        /// <summary>
        /// Calculate the chemical formula of a peptide based on its monoisotopic mass
        /// using the average chemical formula of amino acids
        /// </summary>
        /// <param name="mass">Monoisotopic mass of the peptide</param>
        /// <param name="charge">
        /// That total charge of the peptide used for the mass
        /// A charge of 0 implies mh+ (mass plus proton)
        /// </param>
        /// <param name="addWater">
        /// Whether to add H2O to the chemical formula due to 
        /// cleavages of amide bonds
        /// </param>
        /// <returns>
        /// A chemical formula as a string that is compatible with the 
        /// IPC program
        /// </returns>
        public static string CalcPeptideElementalComposition(double mass, int charge = 0, bool addWater = true)
        {
            // Determine how much mass there is w/o the mass of the protons
            double precursorMass;
            // With charge z the mass is read as m/z: each charge carries one proton, so the
            // neutral mass is z * (m/z - proton). For example, mass 1000 at charge 1 gives
            // 998.9927.
            if (charge > 0)
            {
                precursorMass = charge * (mass - ProtonMassAmu);
            }
            else
            {
                precursorMass = mass;
            }

            // Subtract the mass of water that will be added later to arrive at the peptide mass
            precursorMass -= (HydrogenMassAmu * 2 + OxygenMassAmu);
            
            // Calculate the number of amino acids
            var aminoAcids = precursorMass / AveMonoisotopicMassPerAminoAcid;

            var sb = new StringBuilder(32);
            
            // The leading "H" and the trailing "OH" together add the H2O that the step above
            // removed.
            if (addWater)
                sb.Append("H");

            var carbons = aminoAcids * AveCarbonsPerAminoAcid;
            // Carbons and sulfurs round down and hydrogens, nitrogens and oxygens round up. For
            // 8.257 residues this gives C44 (44.18), H65 (64.82), N12 (11.97), O12 (11.97) and no
            // sulfur (0.83 floors to 0), so the result is "HC44H65N12O12OH".
            var intCarbons = (int)Math.Floor(carbons);
            // Counts of zero or less are omitted, so very small or negative masses can leave only
            // the water atoms or an empty string.
            if (intCarbons > 0)
                sb.AppendFormat("C{0}", intCarbons);

            var hydrogens = aminoAcids * AveHydrogensPerAminoAcid;
            var intHydrogens = (int) Math.Ceiling(hydrogens);
            if (intHydrogens > 0)
                sb.AppendFormat("H{0}", intHydrogens);

            var nitrogens = aminoAcids * AveNitrogensPerAminoAcid;
            var intNitrogens = (int) Math.Ceiling(nitrogens);
            if (intNitrogens > 0)
                sb.AppendFormat("N{0}", intNitrogens);

            var oxygens = aminoAcids * AveOxygensPerAminoAcid;
            var intOxygens = (int) Math.Ceiling(oxygens);
            if (intOxygens > 0)
                sb.AppendFormat("O{0}", intOxygens);

            var sulfurs = aminoAcids * AveSulfursPerAminoAcid;
            var intSulfurs = (int) Math.Floor(sulfurs);
            if (intSulfurs > 0)
                sb.AppendFormat("S{0}", intSulfurs);

            if (addWater)
                sb.Append("OH");

            return sb.ToString();
        }

        /// <summary>
        /// Only lines with exactly three whitespace-separated tokens are considered, and tokens in
        /// the selected column that fail to parse as a number under the current culture are
        /// skipped. If nothing is collected, an exception is thrown rather than an empty array
        /// returned.
        /// </summary>
        private double[] ParseIpcResult(String result,
            NormalizationMode norm)
        {
            var mapper = _parseResultMapper[norm];
            var vals = new List<double>();
            // Splitting on each newline character with empties removed handles both CRLF and LF
            // output.
            var lines = result.Split(Environment.NewLine.ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length != 3)
                    continue;
                var stringVal = words[mapper];
                double doubleVal;
                if (double.TryParse(stringVal, out doubleVal))
                {
                    vals.Add(doubleVal);
                }
            }
            if (vals.Count == 0)
            {
                throw new ApplicationException("ParseIpcResult has no results");
            }
            return vals.ToArray();
        }

        private string LaunchCommandLineApp(String application,
            String args)
        {
            // An empty path or a missing jar raises an ApplicationException before any process is
            // started.
            if (!_ipcFileExists)
            {
                if (String.IsNullOrEmpty(_ipcFile))
                {
                    throw new ApplicationException("No path specified to Java application ipc.jar");
                }
                if (!File.Exists(_ipcFile))
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("Cannot find ipc.jar");
                    sb.AppendLine("  make sure ipc.jar application and lib folder are installed in folder:");
                    sb.AppendFormat("  {0}", _ipcFile);
                    throw new ApplicationException(sb.ToString());
                }
                _ipcFileExists = true;
            }
            // UseShellExecute must be false for RedirectStandardOutput to work, and java.exe is
            // then found through the PATH or the working directory. Standard error is not
            // redirected.
            var startInfo = new ProcessStartInfo
            {
                FileName = application,
                Arguments = args,
                WindowStyle = ProcessWindowStyle.Normal,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(_ipcFile) ?? ""
            };
            String strOutput;
            try
            {
                using (var proc = Process.Start(startInfo))
                {
                    using (var readStandardOutput = proc.StandardOutput)
                    {
                        // All of stdout is read before WaitForExit, because waiting first could
                        // block forever once the child fills the output pipe buffer.
                        strOutput = readStandardOutput.ReadToEnd();
                    }
                    proc.WaitForExit();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return strOutput;
        }
    }
}
