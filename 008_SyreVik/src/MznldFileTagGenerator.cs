/*
 * Builds a short tag that identifies how a sample was imported. A text key records lock-mass and
 * dead-time correction, the acquisition type, the binning mode, CCS calibration and the reader's
 * identifier tag, and is then replaced by its hash code. Within one process, imports with the same
 * settings get the same tag. Changing a setting that enters the key, including the reader tag or
 * the drift-time multiplier given to the constructor, almost always changes the tag.
 */
using System.Globalization;
using System.Text;
using Nonlinear.RawDataReader.Interfaces;

namespace SyreVik
{
    public class MznldFileTagGenerator
    {
        private readonly string readerIdentifierTag;
        private readonly double driftTimeScanFilterStrengthMultiplier;

        public MznldFileTagGenerator(string readerIdentifierTag, double driftTimeScanFilterStrengthMultiplier)
        {
            this.readerIdentifierTag = readerIdentifierTag;
            this.driftTimeScanFilterStrengthMultiplier = driftTimeScanFilterStrengthMultiplier;
        }

        public string ImportProcessingTag(LockMassCorrectionParameters lockMassParameters, DeadTimeCorrectionFolderParameters deadTimeParameters, ImportingProduct importingProduct, bool isMseData, bool hasCcsCalibration, bool isDataBinned, bool treatHdDdaAsTofDda, bool areBinsQuadTime)
        {
            var builder = new StringBuilder();
            if (lockMassParameters.DoCorrection)
            {
                // The expected lock mass is written into the key, so different lock masses give
                // different tags.
                builder.AppendFormat(CultureInfo.InvariantCulture, ".LM_factor_withOutlierRejection_{0}", lockMassParameters.ExpectedMz);
            }

            if (deadTimeParameters.DoDeadTimeCorrection)
            {
                // Uses invariant culture so that decimal separators, and hence the hash, do not
                // vary with locale.
                builder.AppendFormat(CultureInfo.InvariantCulture, ".DeadTimeCorrectedAfterCase6901{0},{1},{2}", deadTimeParameters.Lteff.Value, deadTimeParameters.Veff.Value, deadTimeParameters.Resolution.Value);
            }

            if (isMseData)
            {
                builder.Append(".MS^E");
                if (importingProduct == ImportingProduct.QuantitativeIonPathways)
                {
                    builder.Append(".QIP");
                }
            }
            else
            {
                builder.Append(".DDA");
            }

            // Binned data gets at most one suffix, chosen in order: quad-time bins give SONAR,
            // otherwise MS^E gives HD, otherwise DDA gives HD-DDA unless it is treated as TOF DDA,
            // which adds nothing. With multiplier 0.25, MS^E data adds ".HD0.25".
            if (isDataBinned)
            {
                if (areBinsQuadTime)
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ".SONAR v2 {0}", driftTimeScanFilterStrengthMultiplier);
                }
                else if (isMseData)
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ".HD{0}", driftTimeScanFilterStrengthMultiplier);
                }
                else if (!treatHdDdaAsTofDda)
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ".HD-DDA{0}", driftTimeScanFilterStrengthMultiplier);
                }
            }

            if (hasCcsCalibration)
            {
                builder.Append(".CcsCal");
            }

            builder.Append(".Saturation");
            builder.Append(readerIdentifierTag);

            var tag = builder.ToString();
            if (tag.Length > 0)
            {
                // The readable key is discarded: the tag is a dot followed by the key's hash code
                // in invariant digits, which may be negative.
                tag = "." + tag.GetHashCode().ToString(CultureInfo.InvariantCulture);
            }
            return tag;
        }
    }
}
