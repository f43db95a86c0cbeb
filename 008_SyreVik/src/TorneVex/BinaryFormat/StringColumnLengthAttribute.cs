/*
 * Attribute for properties and fields that carries a length as a ushort, so at most 65535.
 */
using System;

namespace TorneVex.BinaryFormat
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class StringColumnLengthAttribute : Attribute
    {
        public StringColumnLengthAttribute(ushort length)
            => Length = length;

        public ushort Length { get; set; }
    }
}
