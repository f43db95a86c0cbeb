/*
 * Writes precursor/product groups as a Mascot Generic Format text file and reports progress
 * through the shared StatusReporterAdapter. The caller passes groups already built. The writer
 * does no sorting or filtering beyond skipping groups that have no products. One pass writes the
 * comment header and then each group's ion block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Utilities;

namespace Talrelor.Select3D
{
    internal class MgfWriter
    {
        private readonly StatusReporterAdapter _reporter;

        public MgfWriter(StatusReporterAdapter reporter)
        {
            _reporter = reporter;
        }

        /// <summary>
        /// Writes the comment as '#' lines, then one BEGIN IONS block per precursor that has
        /// products: the precursor m/z, counts, charge and retention time, then one line per
        /// product of MH+ and counts. Numbers are written in the invariant culture.
        /// </summary>
        public void WriteMgfFile(string filename, List<PrecursorProduct<ChargeCluster>> precursorProducts,
                                 string comment, string sampleDescription, string rawDataName)
        {
            _reporter.ReportDescription("Writing MGF File...");
            // StreamWriter replaces any existing file. The using block flushes and closes the file
            // even if a write throws.
            using (TextWriter writer = new StreamWriter(filename))
            {
                // TrimEnd drops trailing line breaks, so the header ends without empty '#' lines.
                // Blank lines inside the comment still come out as a bare '#'.
                foreach (var line in comment.TrimEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                {
                    writer.WriteLine("#" + line);
                }
                writer.WriteLine();

                // Sets the step count to the number of groups, counting those that will be
                // skipped.
                _reporter.SetupProgressIteration(0.1f, precursorProducts.Count);
                foreach (var precursorProduct in precursorProducts)
                {
                    if (precursorProduct.Products == null || precursorProduct.Products.Count == 0)
                        continue;

                    var precursor = precursorProduct.Precursor;
                    writer.WriteLine("BEGIN IONS");
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "TITLE={0} {1} (precursor={2} RT={3:F4}min drift={4:F2})",
                        rawDataName, sampleDescription, precursor.Id, precursor.RetTime, precursor.Drift));
                    // PEPMASS uses the monoisotope's m/z, which is the same as precursor.Mz, and
                    // the group's Counts rather than the precursor cluster's own Counts.
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "PEPMASS={0:F4} {1}",
                        precursor.MonoIsotope.Ph.Peak.m_z, precursorProduct.Counts));
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "CHARGE={0}+", precursor.Z));
                    // Retention times are in minutes, so 12.5 min is written as RTINSECONDS=750.0.
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "RTINSECONDS={0:F1}", precursor.RetTime * 60.0));
                    foreach (var product in precursorProduct.Products)
                    {
                        // Products are listed by MH+, not by m/z, in the order the list holds
                        // them.
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1}", product.MHPlus, product.Counts));
                    }
                    writer.WriteLine("END IONS");
                    writer.WriteLine();

                    // Runs only for groups that are written, because skipped groups continue
                    // before reaching it.
                    _reporter.IncrementProgress();
                }
            }
        }
    }
}
