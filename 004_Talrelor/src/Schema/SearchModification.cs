/*
 * A SearchModification row ties a modification type, by ModificationTypeID, to search settings by
 * SearchParamID. Its own name sits in a 64-character marshalled buffer, the same width as
 * ModificationType.Name.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A modification used by the search.
    /// </summary>
    [TableName("SearchModification")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SearchModification
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("SearchModificationID")]
        public int SearchModificationID;
        [ColumnName("ModificationTypeID")]
        public int ModificationTypeID;
        [StringColumnLength(64)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        [ColumnName("Name")]
        public string Name;
        [ColumnName("SearchParamID")]
        public int SearchParamID;
    }
}
