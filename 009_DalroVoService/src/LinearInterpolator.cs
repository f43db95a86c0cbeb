/*
 * Linear model through two samples. It returns the stored intensity exactly at either sample m/z
 * and gradient*mz+offset anywhere else, including outside the pair.
 */
namespace DalroVoService
{
    internal class LinearInterpolator : IInterpolator
    {
        readonly double gradient;
        readonly double offset;

        readonly double sample1MZ;
        readonly double sample2MZ;

        readonly double sample1Intensity;
        readonly double sample2Intensity;

        /// <summary>
        /// For example, samples (100, 10) and (102, 20) give a gradient of 5 and an offset of -490,
        /// so mz 101 gives 15. Equal x values divide by zero in double and leave only the
        /// exact-match branches usable.
        /// </summary>
        public LinearInterpolator(double sample1X, double sample1Y, double sample2X, double sample2Y)
        {
            this.gradient = (sample2Y - sample1Y) / (sample2X - sample1X);
            this.offset = sample1Y - (gradient * sample1X);
            this.sample1MZ = sample1X;
            this.sample1Intensity = sample1Y;
            this.sample2MZ = sample2X;
            this.sample2Intensity = sample2Y;
        }

        public double Intensity(double mz)
        {
            // Exact matches return the stored sample rather than a value rebuilt from gradient and
            // offset, which could differ by rounding.
            if (mz == this.sample1MZ)
            {
                return this.sample1Intensity;
            }

            if (mz == this.sample2MZ)
            {
                return this.sample2Intensity;
            }

            return (this.gradient * mz) + this.offset;
        }
    }
}
