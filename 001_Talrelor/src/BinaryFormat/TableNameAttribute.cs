using System;

namespace BinaryFormat
{
    /// <summary>
    /// Defines the name of the table that the record should be inserted into
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TableNameAttribute : Attribute
    {
        /// <summary>
        /// The table name read by RecordSchema.GetSchema; a record type without it cannot get a
        /// schema.
        /// </summary>
        public string Name { get; set; }

        public TableNameAttribute(string name)
        {
            Name = name;
        }
    }
}
