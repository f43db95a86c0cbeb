/*
 * Loads FASTA databases as a list and saves user databanks back.
 */
using System.Collections.Generic;

namespace SyreVik
{
    public interface IStoreDatabanks
    {
        List<FastaDatabase> Load();
        void Save(IEnumerable<FastaDatabase> userDatabanks);
    }
}
