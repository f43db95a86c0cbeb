namespace Talrelor.Processing.Math.Isotope3D
{
    using System;

    /// <summary>
    /// A mass with its relative frequency.
    /// </summary>
    public class MassInfo
    {
        /// <summary>
        /// The mass.
        /// </summary>
        public double Mass;

        /// <summary>
        /// The relative frequency of the mass.
        /// </summary>
        public double Frequency;

        /// <summary>
        /// Initializes a new instance of the <see cref="MassInfo"/> class.
        /// </summary>
        /// <param name="m">the mass.</param>
        /// <param name="f">the frequency.</param>
        public MassInfo(double m, double f)
        {
            // No range is enforced; the frequency is stored as given and is only meaningful
            // relative to the other masses of the same distribution.
            this.Mass = m;
            this.Frequency = f;
        }
    }
}
