using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class StructuredBondModel : IStructuredBondModel
    {
        public IStructuredAtomModel Source { get; set; }
        public IStructuredAtomModel Destination { get; set; }
        public BondType Type { get; set; }
        public BondStereo Stereo { get; set; }

        /// <summary>
        /// Set for a bond to a hydrogen that is counted on its atom rather than drawn.
        /// </summary>
        public bool IsImplicit { get; set; }
    }
}
