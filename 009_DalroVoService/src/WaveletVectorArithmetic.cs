using System;

namespace DalroVoService
{
    /// <summary>
    /// Element-wise vector operations of the wavelet filter.
    /// </summary>
    internal static class WaveletVectorArithmetic
    {
        /// <summary>
        /// A new vector of minuend minus subtrahend, element by element.
        /// </summary>
        public static double[] Subtract(double[] minuend, double[] subtrahend)
        {
            var difference = new double[minuend.Length];
            for (var i = 0; i < difference.Length; i++)
            {
                difference[i] = minuend[i] - subtrahend[i];
            }
            return difference;
        }

        /// <summary>
        /// Adds source to destination in place.
        /// </summary>
        public static void AddTo(double[] source, double[] destination)
        {
            for (var i = 0; i < source.Length; i++)
            {
                destination[i] += source[i];
            }
        }

        /// <summary>
        /// Smooths with the B3-spline kernel 1/16, 1/4, 3/8, 1/4, 1/16 of the first wavelet level;
        /// the ends are mirrored, so x[-1] is x[1].
        /// </summary>
        public static double[] Blur(double[] input)
        {
            var kernel = new[] { 0.0625, 0.25, 0.375, 0.25, 0.0625 };
            var output = new double[input.Length];
            var last = input.Length - 1;
            for (var i = 0; i <= last; i++)
            {
                for (var k = -2; k <= 2; k++)
                {
                    var j = Math.Abs(i + k);
                    if (j > last)
                    {
                        j = Math.Max(0, 2 * last - j);
                    }
                    output[i] += kernel[k + 2] * input[j];
                }
            }
            return output;
        }

        /// <summary>
        /// Copies count values backwards from source[sourceStart], i.e. source[sourceStart],
        /// source[sourceStart - 1], ..., to destination from destinationStart on.
        /// </summary>
        public static void ReverseCopy(double[] source, int sourceStart, int count, double[] destination, int destinationStart)
        {
            for (var i = 0; i < count; i++)
            {
                destination[destinationStart + i] = source[sourceStart - i];
            }
        }
    }
}
