/*
 * Writes precursors and their products as an MGF text file at the path in _params.MGFFile, from
 * either plain precursor-product pairs or precursors split into charge clusters. Both overloads
 * step progress once per input entry, open the file through CreateWriter, which writes the '#'
 * header lines, pass each kept precursor to WriteBlock, and log the block count after the writer
 * is closed. Numeric fields use the invariant culture, so decimals always carry a period.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Talrelor.Processing.Math.Models;
using Talrelor.Schema;
using AMRT = Talrelor.Processing.Math.Models.AMRT;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Writes the binned precursors and products as Mascot generic format: the processing
    /// programs as '#' lines, then one BEGIN IONS block per precursor with products. It selects
    /// the same bins as PKLFileWriter.
    /// </summary>
    internal class MGFFileWriter
    {
        private StatusReporterAdapter _reporter;
        private InputParams _params;
        private List<ProcessingProgram> _programs;

        public MGFFileWriter(StatusReporterAdapter reporter, InputParams inparams, List<ProcessingProgram> programs)
        {
            _reporter = reporter;
            _params = inparams;
            _programs = programs;
        }

        /// <summary>
        /// One block per AMRT precursor; as in the PKL file, the precursor is written as MH+ at
        /// charge 1.
        /// </summary>
        public void WriteMGFFile(List<PrecursorProducts> precursorProducts)
        {
            // Counts blocks written, not input entries; skipped precursors add nothing.
            int nBins = 0;
            _reporter.ReportDescription("Write MGF File");
            // One progress step per entry, skipped ones included, so progress reaches the full
            // count.
            _reporter.SetupProgressIteration(1.0f, precursorProducts.Count);

            // The using block flushes and closes the file even when writing throws, before the
            // count is logged.
            using (TextWriter writer = CreateWriter())
            {
                foreach (var pp in precursorProducts)
                {
                    _reporter.IncrementProgress();
                    // A block needs a good precursor with a non-negative AMRT id and at least one
                    // product, so no block is written without peak lines.
                    if (pp.Precursor.isGood && pp.Precursor.amrtID >= 0 && pp.Products.Length > 0)
                    {
                        ++nBins;
                        WriteBlock(writer, pp.Precursor, pp.Precursor.MHPlus, pp.Precursor.counts, 1,
                                   pp.Products.Select(p => Tuple.Create(p.MHPlus, (double)p.counts)));
                    }
                }
            }

            _reporter.LogOutputMessage(string.Format("Wrote {0} bins", nBins));
        }

        /// <summary>
        /// One block per precursor charge cluster with products that are not excluded; the
        /// precursor is written as m/z at the cluster's charge.
        /// </summary>
        public void WriteMGFFile(List<AmrtChargeClusterProducts> ppChargeClusters)
        {
            int nBins = 0;
            _reporter.ReportDescription("Write MGF File");
            _reporter.SetupProgressIteration(1.0f, ppChargeClusters.Count);

            using (TextWriter writer = CreateWriter())
            {
                foreach (var ppcc in ppChargeClusters)
                {
                    _reporter.IncrementProgress();
                    if (ppcc.Precursor.isGood && ppcc.Precursor.amrtID >= 0)
                    {
                        foreach (var cc in ppcc.CCProducts)
                        {
                            // Excluded products are dropped before the emptiness test, so a
                            // cluster whose products are all excluded writes no block.
                            var products = cc.Products.Where(p => !p.excludeProduct).ToList();
                            if (products.Count > 0)
                            {
                                nBins++;
                                int charge = cc.PrecursorCC.charge;
                                // Converts MH+ to m/z at charge z as (MH+ - proton) / z + proton;
                                // with MH+ 1001.0073, z 2 and a proton of 1.0073 this gives
                                // 501.0073.
                                double mz = (ppcc.Precursor.MHPlus - Constants.PROTON_MASS_AMU) / charge + Constants.PROTON_MASS_AMU;
                                WriteBlock(writer, ppcc.Precursor, mz, cc.PrecursorCC.intensity, charge,
                                           products.Select(p => Tuple.Create(p.Product.MHPlus, (double)p.Product.intensity)));
                            }
                        }
                    }
                }
            }

            _reporter.LogOutputMessage(string.Format("Wrote {0} bins", nBins));
        }

        private TextWriter CreateWriter()
        {
            // StreamWriter on a path creates the file or overwrites an existing one.
            TextWriter writer = new StreamWriter(_params.MGFFile);
            // A null program list only skips those lines; this program's own line is always
            // written.
            if (_programs != null)
            {
                foreach (ProcessingProgram program in _programs)
                {
                    writer.WriteLine("# {0} version {1}: {2}", program.program, program.version, program.cmdline);
                }
            }
            writer.WriteLine("# {0} version {1}: {2}", _params.ProgName, _params.Version, _params.CommandLine);
            // The blank line separates the header from the first block.
            writer.WriteLine();
            return writer;
        }

        private void WriteBlock(TextWriter writer, AMRT precursor, double pepMass, double intensity, int charge,
                                IEnumerable<Tuple<double, double>> products)
        {
            writer.WriteLine("BEGIN IONS");
            writer.WriteLine("TITLE={0} AMRT {1} (RT={2}min)", _params.AcquiredName, precursor.amrtID,
                             precursor.retTime.ToString("F4", CultureInfo.InvariantCulture));
            // Math.Round rounds halves to even, so an intensity of 2.5 is written as 2 and 3.5 as
            // 4.
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "PEPMASS={0:F4} {1:F0}", pepMass, System.Math.Round(intensity)));
            writer.WriteLine("CHARGE={0}+", charge);
            // Minutes times 60 give seconds: 12.3456 min is written as 740.7.
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "RTINSECONDS={0:F1}", precursor.retTime * 60.0));
            foreach (var product in products)
            {
                // Each product line is its MH+ and rounded intensity, with no charge conversion.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F0}", product.Item1, System.Math.Round(product.Item2)));
            }
            writer.WriteLine("END IONS");
            writer.WriteLine();
        }
    }
}
