/*
 * Stores SDF text under a compound id and returns the text for that id.
 */
namespace Nonlinear.Darlington.Parser
{
    public interface IRecordCompoundSdfs
    {
        void RecordSdf(string compoundId, string sdf);

        string SdfForCompound(string compoundId);
    }
}
