/*
 * Writes precursor and product charge clusters to a plain-text peak list file, reporting progress
 * through the adapter as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Utilities;

namespace Talrelor.Select3D
{
    internal class PklWriter
    {
        private readonly StatusReporterAdapter _reporter;
        
        public PklWriter(StatusReporterAdapter reporter)
        {
            _reporter = reporter;
        }

        public void WritePklFile(string filename, List<PrecursorProduct<ChargeCluster>> precursorProducts)
        {
            _reporter.ReportDescription("Writing PKL File...");
            // StreamWriter overwrites any existing file, and the using block flushes and closes it
            // even if writing throws.
            using (TextWriter writer = new StreamWriter(filename))
            {
                _reporter.SetupProgressIteration(0.1f, precursorProducts.Count);
                foreach (PrecursorProduct<ChargeCluster> precursorProduct in precursorProducts)
                {
                    // Precursors with a null or empty product list are skipped and leave no block
                    // in the file.
                    if (precursorProduct.Products == null || precursorProduct.Products.Count == 0)
                        continue;

                    // Each block starts with a header holding the precursor m/z to four decimals,
                    // its counts and its charge, so 500.25 is written as 500.2500. One MH+ and
                    // counts line follows per product, then a blank separator line.
                    writer.WriteLine("{0:F4} {1} {2}", precursorProduct.Precursor.MonoIsotope.Ph.Peak.m_z, precursorProduct.Counts, precursorProduct.Precursor.Z);
                    foreach (ChargeCluster product in precursorProduct.Products)
                    {
                        writer.WriteLine("{0:F4} {1}", product.MHPlus, product.Counts);
                    }
                    writer.WriteLine();

                    _reporter.IncrementProgress();
                }
            }
        }
    }
}
