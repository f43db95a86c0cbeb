namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Represents a single msms fragment with mass over charge and intensity as doubles.
    /// </summary>
    public abstract class MsmsFragment
    {
        private readonly double massOverCharge;
        private readonly double intensity;

        /// <summary>
        /// Initializes a new instance of the <see cref="MsmsFragment"/> class.
        /// </summary>
        public MsmsFragment(double massOverCharge, double intensity)
        {
            this.massOverCharge = massOverCharge;
            this.intensity = intensity;
        }

        /// <summary>
        /// The mass over charge.
        /// </summary>
        public double MassOverCharge { get { return massOverCharge; } }

        /// <summary>
        /// The intensity.
        /// </summary>
        public double Intensity { get { return intensity; } }
    }

    /// <summary>
    /// Represents a single msms fragment with mass over charge, intensity and an annotating string as doubles/string.
    /// </summary>
    public class DatabaseMsmsFragment : MsmsFragment
    {
        private readonly string annotation;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseMsmsFragment"/> class.
        /// </summary>
        public DatabaseMsmsFragment(double massOverCharge, double intensity, string annotation)
            : base(massOverCharge, intensity)
        {
            this.annotation = annotation;
        }

        /// <summary>
        /// The label associated with the peak - annotating string.
        /// </summary>
        public string Annotation { get { return annotation; } }
    }
}
