using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A precursor and one of its product ions.
    /// </summary>
    [TableName("PrecursorProduct")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PrecursorProduct
    {
        [ColumnName("PrecursorAmrtID")]
        public int PrecursorAmrtID;
        [ColumnName("ProductAmrtID")]
        public int ProductAmrtID;
    }
}
