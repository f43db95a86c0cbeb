/*
 * Exposes an entry's fragment peaks and adduct, plus its compound ids for a given id field name.
 */
using System.Collections.Generic;

namespace Nonlinear.Darlington.Parser
{
    public interface IMspEntry
    {
        IEnumerable<DatabaseMsmsFragment> Peaks { get; }

        string Adduct { get; }
        IEnumerable<string> CompoundIds(string candidateIdFieldName);
    }
}
