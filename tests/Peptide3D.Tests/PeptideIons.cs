using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Schema;
using static Select3D.Tests.ApexFile;

namespace Peptide3D.Tests
{
    /// <summary>
    /// Ion peaks of a few co-eluting tryptic peptides: the isotope clusters of each precursor at
    /// charges 1 to 3 in the low-energy function, and its singly charged b and y fragments (two
    /// isotopes each) in the elevated-energy function at the same retention time and drift.
    /// </summary>
    internal static class PeptideIons
    {
        public const double Proton = 1.007276466;
        public const double C13 = 1.0033548378;

        private static readonly Dictionary<char, double> Residues = new Dictionary<char, double>
        {
            { 'A', 71.03711 }, { 'D', 115.02694 }, { 'E', 129.04259 }, { 'G', 57.02146 }, { 'H', 137.05891 },
            { 'I', 113.08406 }, { 'K', 128.09496 }, { 'L', 113.08406 }, { 'N', 114.04293 }, { 'P', 97.05276 },
            { 'Q', 128.05858 }, { 'R', 156.10111 }, { 'S', 87.03203 }, { 'T', 101.04768 }, { 'V', 99.06841 },
            { 'Y', 163.06333 }
        };

        /// <summary>
        /// Sequence, retention time (min), drift bin of the most abundant charge, and the share of
        /// the signal at charges 1, 2 and 3.
        /// </summary>
        public static readonly Tuple<string, float, double, double[]>[] Peptides =
        {
            Tuple.Create("ESTLHLVLR", 12f, 90.0, new[] { 0.2, 1.0, 0.4 }),
            Tuple.Create("TLSDYNIQK", 18f, 80.0, new[] { 1.0, 0.5, 0.0 }),
            Tuple.Create("TITLEVEPSDTIENVK", 24f, 60.0, new[] { 0.0, 0.6, 1.0 })
        };

        public static double MHPlus(string sequence)
        {
            return sequence.Sum(r => Residues[r]) + 18.0105647 + Proton;
        }

        /// <summary>
        /// Abundances of isotopes 0..count-1 relative to the monoisotope, as a Poisson spread of
        /// heavy atoms with a mean of 0.00053 per Da.
        /// </summary>
        public static double[] Isotopes(double mass, int count)
        {
            double lambda = mass * 0.00053;
            var result = new double[count];
            double term = 1;
            for (int k = 0; k < count; k++)
            {
                result[k] = term;
                term *= lambda / (k + 1);
            }
            return result;
        }

        public static List<Peak> Peaks(bool hasIMS)
        {
            var peaks = new List<Peak>();
            int le = 0, he = 0;
            foreach (var peptide in Peptides)
            {
                string sequence = peptide.Item1;
                double mh = MHPlus(sequence);
                int mainCharge = Array.IndexOf(peptide.Item4, 1.0) + 1;
                for (int z = 1; z <= 3; z++)
                {
                    double share = peptide.Item4[z - 1];
                    if (share == 0)
                    {
                        continue;
                    }
                    double drift = hasIMS ? peptide.Item3 * mainCharge / z : 0;
                    double[] isotopes = Isotopes(mh, 4);
                    for (int k = 0; k < isotopes.Length; k++)
                    {
                        double mz = (mh - Proton + k * C13) / z + Proton;
                        peaks.Add(Ion(++le, true, mz, peptide.Item2, drift, (float)(200000 * share * isotopes[k])));
                    }
                }
                double fragmentDrift = hasIMS ? peptide.Item3 : 0;
                for (int i = 2; i < sequence.Length - 1; i++)
                {
                    double b = MHPlus(sequence.Substring(0, i)) - 18.0105647;
                    double y = MHPlus(sequence.Substring(i));
                    foreach (double fragment in new[] { b, y })
                    {
                        double[] isotopes = Isotopes(fragment, 2);
                        for (int k = 0; k < isotopes.Length; k++)
                        {
                            peaks.Add(Ion(++he, false, fragment + k * C13, peptide.Item2, fragmentDrift, (float)(20000 * isotopes[k])));
                        }
                    }
                }
            }
            return peaks;
        }
    }
}
