/*
 * Writes the precursor and product peaks to the PKL file named in InputParams, and reports
 * progress through the status adapter. Each written bin is a precursor line, one line per product
 * and a blank line. Only precursors marked good with a non-negative amrtID are written. One
 * overload writes precursor MH+ with a constant third field, and the other writes one bin per
 * charge cluster with the precursor converted to m/z and its charge. Both log the number of bins
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Talrelor.IADBs;
using Talrelor.Utilities;
using Talrelor.Processing.Math.Models;

namespace Talrelor.Processing.Math.Isotope3D
{
  internal class PKLFileWriter
  {
    private StatusReporterAdapter _reporter;
    private InputParams _params;

    public PKLFileWriter(StatusReporterAdapter reporter, InputParams inparams)
    {
      _reporter = reporter;
      _params = inparams;
    }
    /// <summary>
    /// This function is for classic calculations w/o charge clusters.
    /// </summary>
    /// <param name="precursorProducts"></param>
    public void WritePKLFile(List<PrecursorProducts> precursorProducts)
    {
      int nBins = 0;
      _reporter.ReportDescription("Write PKL File");
      // Progress advances once per input entry, including entries that are skipped.
      _reporter.SetupProgressIteration(1.0f, precursorProducts.Count);

      // The file is overwritten, and the using block closes it even if writing throws.
      using (TextWriter writer = new StreamWriter(_params.PKLFile))
      {
        foreach (var pp in precursorProducts)
        {
          _reporter.IncrementProgress();
          if (pp.Precursor.isGood && pp.Precursor.amrtID >= 0)
          {
            // A precursor with no products adds no bin and nothing to the file.
            if (pp.Products.Length > 0)
            {
              ++nBins;
              // The third field is fixed at 1.0, in the place where the charge-cluster overload
              // writes the charge.
              writer.WriteLine("{0:F4} {1:F0} 1.0", pp.Precursor.MHPlus, System.Math.Round(pp.Precursor.counts));
              foreach (var p in pp.Products)
              {
                writer.WriteLine("{0:F4} {1:F0}", p.MHPlus, System.Math.Round(p.counts));
              }
              writer.WriteLine();
            }
          }
        }
      }

      _reporter.LogOutputMessage(string.Format("Wrote {0} bins", nBins));
    }

    private double MHPlusToMz(double mhPlus, int charge, int isotope)
    {
      // Removes one proton mass, adds the isotope shift, divides by the charge and adds a proton
      // back. For example, MH+ 1001.007276466 at charge 2 and isotope 0 gives 1000 / 2 +
      // 1.007276466 = 501.0073.
      return (mhPlus - 1.007276466 + Constants.C13_MINUS_C12_MASS_AMU * isotope) / charge + 1.007276466;
    }

    /// <summary>
    /// This version of WritePKLFile() is called when we have charge values.
    /// </summary>
    /// <param name="ppChargeClusters"></param>
    public void WritePKLFile(List<AmrtChargeClusterProducts> ppChargeClusters)
    {
      int nBins = 0;
      _reporter.ReportDescription("Write PKL File");
      _reporter.SetupProgressIteration(1.0f, ppChargeClusters.Count);

      using (TextWriter writer = new StreamWriter(_params.PKLFile))
      {
        foreach (var ppcc in ppChargeClusters)
        {
          _reporter.IncrementProgress();

          if (ppcc.Precursor.isGood && ppcc.Precursor.amrtID >= 0)
          {
            foreach (var cc in ppcc.CCProducts)
            {
              // Excluded products are dropped first, so a cluster left with no products writes no
              // bin.
              var products = cc.Products.Where(p => !p.excludeProduct).ToList();
              if (products.Count > 0)
              {
                nBins++;
                // The precursor is always converted at isotope 0, while product lines below keep
                // their MH+ values unconverted.
                writer.WriteLine("{0:F4} {1:F0} {2:F0}", MHPlusToMz(ppcc.Precursor.MHPlus, cc.PrecursorCC.charge, 0), System.Math.Round(cc.PrecursorCC.intensity), cc.PrecursorCC.charge);
                foreach (var p in products)
                {
                  writer.WriteLine("{0:F4} {1:F0}", p.Product.MHPlus, System.Math.Round(p.Product.intensity));
                }
                writer.WriteLine();
              }
            }
          }
        }
      }

      _reporter.LogOutputMessage(string.Format("Wrote {0} bins", nBins));
    }
  }
}
