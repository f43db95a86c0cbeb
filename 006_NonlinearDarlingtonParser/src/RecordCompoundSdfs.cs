/*
 * Keeps each compound's SDF text in memory by compound id. Recording an id again overwrites the
 * earlier text, and asking for an id that was never recorded throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class RecordCompoundSdfs : IRecordCompoundSdfs
    {
        public void RecordSdf(string compoundId, string sdf)
        {
            cache[compoundId] = sdf;
        }

        public string SdfForCompound(string compoundId)
        {
            return cache[compoundId];
        }

        private readonly IDictionary<string, string> cache=new Dictionary<string, string>();
    }
}
