using System.Collections.Generic;
using System.Threading;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Isotope peaks of one ion at one charge state. Position values are those of the
    /// monoisotope, the first isotope of the list.
    /// </summary>
    public class ChargeCluster
    {
        private static int _lastId;

        /// <summary>
        /// Every cluster gets the next ID, starting at 1.
        /// </summary>
        public ChargeCluster()
        {
            Id = (uint)Interlocked.Increment(ref _lastId);
        }

        public uint Id { get; private set; }
        public int Z;
        public double MHPlus;
        public double Intensity;
        public uint Counts;
        public double MzFWHM;
        public double RetTimeFWHM;
        public double DriftFWHM;
        public List<Isotope> Isotopes;

        public Isotope MonoIsotope
        {
            get { return Isotopes[0]; }
        }

        public double Mz
        {
            get { return MonoIsotope.Ph.Peak.m_z; }
        }

        public float RetTime
        {
            get { return MonoIsotope.Ph.Peak.retTime; }
        }

        public double Drift
        {
            get { return MonoIsotope.Ph.Peak.drift; }
        }

        /// <summary>
        /// Orders by MH+ ascending.
        /// </summary>
        public static IComparer<ChargeCluster> SortByMassAscending()
        {
            return Comparer<ChargeCluster>.Create((x, y) => x.MHPlus.CompareTo(y.MHPlus));
        }
    }
}
