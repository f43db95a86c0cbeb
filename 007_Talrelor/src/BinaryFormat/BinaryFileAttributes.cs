/*
 * Declares attributes that attach table and column metadata to record types and their members.
 * Table name and table version go on classes or structs. Column name, field properties, a fixed
 * string length or a foreign record name go on fields or properties. Each attribute only stores
 * its constructor argument in a settable property. The writer reads the table name to find the
 * schema entry for a record type.
 */
using System;

namespace BinaryFormat
{
    /// <summary>
    /// The name is the key the writer uses to look up the record schema. Because AllowMultiple
    /// keeps its default of false, a type carries at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TableNameAttribute : Attribute
    {
        public String Name { get; set; }
        public TableNameAttribute(string name)
        {
            this.Name = name;
        }
    }

    /// <summary>
    /// Holds a major and a minor version number for a record type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TableVersionAttribute : Attribute
    {
        public UInt32 Major { get; set; }
        public UInt32 Minor { get; set; }

        public TableVersionAttribute(UInt32 major, UInt32 minor)
        {
            this.Major = major;
            this.Minor = minor;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ColumnNameAttribute : Attribute
    {
        public string Name { get; set; }
        public ColumnNameAttribute(string name)
        {
            this.Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FieldPropertiesAttribute : Attribute
    {
        public FieldProperties Properties { get; set; }

        public FieldPropertiesAttribute(FieldProperties props)
        {
            Properties = props;
        }
    }

    /// <summary>
    /// Holds a string column's length as a 16-bit value, so it cannot exceed 65535.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class StringColumnLengthAttribute : Attribute
    {
        public UInt16 Length { get; set; }

        public StringColumnLengthAttribute(UInt16 length)
        {
            Length = length;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public string RecordName { get; set; }
        public ForeignKeyAttribute(string foreignRecord)
        {
            RecordName = foreignRecord;
        }
    }
}
