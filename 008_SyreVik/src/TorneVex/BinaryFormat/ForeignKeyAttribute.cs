using System;

namespace TorneVex.BinaryFormat
{
    /// <summary>
    /// Marks a column whose value refers to the named record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(string foreignRecord) => RecordName = foreignRecord;

        /// <summary>
        /// The name of the foreign record.
        /// </summary>
        public string RecordName { get; set; }
    }
}
