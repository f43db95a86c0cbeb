/*
 * Discards every SDF passed to RecordSdf, and SdfForCompound always throws NotSupportedException,
 * so nothing recorded through it can be read back.
 */
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class NullSdfRecorder : IRecordCompoundSdfs
    {
        public void RecordSdf(string compoundId, string sdf)
        {
        }

        public string SdfForCompound(string compoundId)
        {
            throw new System.NotSupportedException();
        }
    }
}
