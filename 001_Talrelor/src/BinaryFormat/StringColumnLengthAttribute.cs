/*
 * Gives a string column a fixed byte length; without this attribute RecordSchema marks the column
 * as variable length.
 */
using System;

namespace BinaryFormat
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class StringColumnLengthAttribute : Attribute
    {
        public UInt16 Length { get; set; }

        public StringColumnLengthAttribute(UInt16 length)
        {
            Length = length;
        }
    }
}
