/*
 * Attaches FieldProperties flags, such as key or index markers, to a column member, and
 * RecordSchema copies them into that column's bit flags.
 */
using System;

namespace BinaryFormat
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class FieldPropertiesAttribute : Attribute
    {
        public FieldProperties Properties { get; set; }

        public FieldPropertiesAttribute(FieldProperties props)
        {
            Properties = props;
        }
    }
}
