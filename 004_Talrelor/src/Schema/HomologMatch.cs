/*
 * One HomologMatch row tying a protein match to a search result through two integer ids; none of
 * its three integer columns carries the fpKEY property.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A protein in a homolog group.
    /// </summary>
    [TableName("HomologMatch")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class HomologMatch
    {
        [ColumnName("HomologMatchID")]
        public int HomologMatchID;
        [ColumnName("SearchResultID")]
        public int SearchResultID;
        [ColumnName("ProteinMatchID")]
        public int ProteinMatchID;
    }
}
