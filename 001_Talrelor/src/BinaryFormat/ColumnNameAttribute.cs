using System;

namespace BinaryFormat
{
    /// <summary>
    /// Defines the name of a data column
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnNameAttribute : Attribute
    {
        /// <summary>
        /// Members without this attribute are ignored by GetSchema; the name is limited to 32
        /// bytes.
        /// </summary>
        public string Name { get; set; }

        public ColumnNameAttribute(string name)
        {
            Name = name;
        }
    }
}
