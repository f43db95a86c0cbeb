/*
 * One SearchResult row: an fpKEY integer id, a processor given as a Guid, and a float response
 * factor; MassCal and HomologMatch rows carry a SearchResultID of the same integer type.
 */
using System;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One search run.
    /// </summary>
    [TableName("SearchResult")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SearchResult
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("SearchResultID")]
        public int SearchResultID;
        [ColumnName("ProcessorID")]
        public Guid ProcessorID;
        [ColumnName("AbsQuanResponseFactor")]
        public float AbsQuanResponseFactor;
    }
}
