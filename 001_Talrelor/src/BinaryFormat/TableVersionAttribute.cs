/*
 * Sets a record type's major and minor version, which RecordSchema requires and copies into the
 * schema.
 */
using System;

namespace BinaryFormat
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TableVersionAttribute : Attribute
    {
        public uint Major { get; set; }
        public uint Minor { get; set; }

        public TableVersionAttribute(uint major, uint minor)
        {
            Major = major;
            Minor = minor;
        }
    }
}
