/*
 * A ProteinPeptides row links a protein match to a peptide and records where that peptide starts
 * within the protein; none of its three integer columns carries fpKEY.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A peptide match of a protein.
    /// </summary>
    [TableName("ProteinPeptides")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProteinPeptides
    {
        [ColumnName("ProteinMatchID")]
        public int ProteinMatchID;
        [ColumnName("PeptideID")]
        public int PeptideID;
        [ColumnName("PepStartIndexInProtein")]
        public int PepStartIndexInProtein;
    }
}
