/*
 * Adds nothing to MsmsFragment; mass-over-charge and intensity go straight to its constructor.
 */
namespace Nonlinear.Darlington.Parser
{
    public class ExperimentMsmsFragment : MsmsFragment
    {
        public ExperimentMsmsFragment(double massOverCharge, double intensity) : base(massOverCharge, intensity) { }
    }
}
