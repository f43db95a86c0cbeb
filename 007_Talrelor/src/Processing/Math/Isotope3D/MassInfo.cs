/*
 * Holds a mass and its frequency, which the constructor sets together.
 */
using System;

namespace Talrelor.Processing.Math.Isotope3D
{
    public class MassInfo
    {
        public double Mass;
        public double Frequency;

        public MassInfo(double m, double f)
        {
            Mass = m;
            Frequency = f;
        }
    }
}
