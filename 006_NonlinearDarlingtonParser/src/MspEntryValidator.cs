/*
 * Decides whether a parsed MspEntry is usable. The entry needs exactly one peak count value across
 * the accepted keys, and that value must parse as an integer equal to the number of peaks read. It
 * also needs a Name field and, when an ionization mode is given, a POLARITY that does not clash
 * with it.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Nonlinear.Darlington.Parser
{
    public class MspEntryValidator
    {
        private readonly MspEntry mspEntry;
        private readonly int ionizationMode;

        public MspEntryValidator(MspEntry mspEntry, int ionizationMode = 0)
        {
            // Only -1, 0 and 1 equal their own sign, so any other mode throws; 0 turns the
            // polarity check off.
            if (ionizationMode != Math.Sign(ionizationMode)) throw new ArgumentOutOfRangeException("ionizationMode");
            this.mspEntry = mspEntry;
            this.ionizationMode = ionizationMode;
        }

        public bool IsValid
        {
            get
            {
                var peakCountFields = MspReader.PeakCountFieldKeys.SelectMany(x => mspEntry.GetField(x)).ToList();
                if (peakCountFields.Count != 1) return false;
                int peakCount;
                    if (!int.TryParse(peakCountFields.Single(), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out peakCount))
                    return false;
                if ((ionizationMode != 0) && PolarityWrong()) return false;
                return (peakCount == mspEntry.Peaks.Count()) && mspEntry.HasField(MspReader.NameFieldKey);
            }
        }

        /// <summary>
        /// Counts the POLARITY values and stops at the second, so count ends at 1 only when there
        /// is exactly one value; a missing or repeated polarity never makes the entry invalid. Mode
        /// -1 rejects a value ending in "+" and mode 1 rejects one ending in "-", so a value such
        /// as "Positive" passes in either mode.
        /// </summary>
        private bool PolarityWrong()
        {
            var possiblePolarities = mspEntry.GetField("POLARITY").GetEnumerator();
            int count = 0;
            string polarity = null;
            while (possiblePolarities.MoveNext())
            {
                if (count++ != 0) break;
                polarity = possiblePolarities.Current;
            }
            if (polarity != null && count == 1)
            {
                if (((ionizationMode == -1) && polarity.EndsWith("+", StringComparison.Ordinal)) || ((ionizationMode == 1) && polarity.EndsWith("-", StringComparison.Ordinal)))
                    return true;
            }
            return false;
        }
    }
}
