using MathNet.Numerics.LinearAlgebra;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Linear least-squares fit through the singular value decomposition of the design matrix.
    /// </summary>
    public static class LsqFit
    {
        /// <summary>
        /// Singular values below this fraction of the largest are treated as zero.
        /// </summary>
        private const double Tolerance = 1.0e-5;

        /// <summary>
        /// Fits y[i] = sum over j of a[i, j] * coef[j] for the y.Length rows and coef.Length columns
        /// of a. The fitted values go to fit and the sum of squared residuals to chisq.
        /// </summary>
        public static void svdfit2(double[,] a, double[] y, double[] coef, double[] fit, out double chisq)
        {
            int rows = y.Length;
            int cols = coef.Length;
            var design = Matrix<double>.Build.Dense(rows, cols, (i, j) => a[i, j]);
            var svd = design.Svd(true);
            double maxW = svd.S.Count > 0 ? svd.S.AbsoluteMaximum() : 0;
            var uty = svd.U.TransposeThisAndMultiply(Vector<double>.Build.DenseOfArray(y));
            var tmp = Vector<double>.Build.Dense(cols);
            for (int j = 0; j < svd.S.Count; j++)
            {
                if (svd.S[j] > Tolerance * maxW)
                {
                    tmp[j] = uty[j] / svd.S[j];
                }
            }
            var solution = svd.VT.TransposeThisAndMultiply(tmp);
            for (int j = 0; j < cols; j++)
            {
                coef[j] = solution[j];
            }

            chisq = 0;
            for (int i = 0; i < rows; i++)
            {
                double value = 0;
                for (int j = 0; j < cols; j++)
                {
                    value += a[i, j] * coef[j];
                }
                if (i < fit.Length)
                {
                    fit[i] = value;
                }
                chisq += (y[i] - value) * (y[i] - value);
            }
        }
    }
}
