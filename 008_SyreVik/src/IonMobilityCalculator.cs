/*
 * Converts drift bins to drift times by scaling with the pusher frequency. It can also convert
 * bins to calibrated values, using the multiplier, exponent and time offset of the first matching
 * calibration set in the supplied XML elements. Without a calibration set, or with a non-positive
 * frequency, the conversions fall back to simpler results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;

namespace SyreVik
{
    public class IonMobilityCalculator : IIonMobilityCalculator
    {
        private readonly int pusherFrequency;
        private class Parameters
        {
            public double Multiplier { get; set; }
            public double Exponent { get; set; }
            public double TimeOffset { get; set; }
        }

        private readonly Parameters parameters;

        public IonMobilityCalculator(IEnumerable<XElement> parameters, int pusherFrequency)
        {
            // Only the first element whose setName is TalrelorIonMobilityCrossSectionCalibration is
            // used; if there is none, parameters stays null. Every element needs a setName
            // attribute, or .Value throws.
            this.parameters = parameters
                .Where(p => string.Equals("TalrelorIonMobilityCrossSectionCalibration", p.Attribute("setName").Value))
                .Select(element => new Parameters
                {
                    Multiplier = double.Parse(element.Element("multiplier").Value, CultureInfo.InvariantCulture),
                    Exponent = double.Parse(element.Element("exponent").Value, CultureInfo.InvariantCulture),
                    TimeOffset = double.Parse(element.Element("time_offset").Value, CultureInfo.InvariantCulture),
                })
                .FirstOrDefault();
            this.pusherFrequency = pusherFrequency;
        }

        public bool HasCalibration { get { return parameters != null; } }

        /// <summary>
        /// Multiplies by 1000 before dividing by the frequency, e.g. bin 100 at frequency 20000
        /// gives 5.0; a non-positive frequency returns the bin unchanged instead of dividing by it.
        /// </summary>
        public double ConvertBinToDriftTime(int bin)
        {
            if(pusherFrequency <= 0)
            {
                return bin;
            }
            return bin * 1000.0 / pusherFrequency;
        }

        public double ConvertBinToAlignedDriftTime(int bin, double mz)
        {
            return ConvertBinToDriftTime(bin);
        }

        /// <summary>
        /// Computes Multiplier * (driftTime + TimeOffset)^Exponent * charge / sqrt(reduced mass),
        /// where the reduced mass comes from mz*charge and 28.01. For example, mz 500 and charge 2
        /// give 1000*28.01/1028.01 ≈ 27.25. Retention time is not used.
        /// </summary>
        public double ConvertBinToCalibratedValue(int bin, double mz, int charge, TimeSpan retentionTime)
        {
            var driftTime = ConvertBinToDriftTime(bin);
            if (parameters == null)
                return driftTime;
            var mzXCharge = mz * charge;
            var reducedMass = (mzXCharge * 28.01) / (mzXCharge + 28.01);
            return parameters.Multiplier * Math.Pow(driftTime + parameters.TimeOffset, parameters.Exponent) * charge
                   / Math.Sqrt(reducedMass);
        }

        public int ConvertDriftTimeToBin(double driftTime)
        {
            if (pusherFrequency <= 0)
            {
                return (int) driftTime;
            }
            // Truncates toward zero, so 5.0 at frequency 20000 gives bin 100, and any value just
            // under a bin boundary falls to the bin below.
            return (int) ((pusherFrequency*driftTime)/1000.0);
        }
    }
}
