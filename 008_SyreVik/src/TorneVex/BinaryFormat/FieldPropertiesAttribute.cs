/*
 * Attribute for properties and fields that carries one FieldProperties value, given in the
 * constructor and settable afterwards.
 */
using System;
using BinaryFormat;

namespace TorneVex.BinaryFormat
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class FieldPropertiesAttribute : Attribute
    {
        public FieldPropertiesAttribute(FieldProperties props)
            => Properties = props;

        public FieldProperties Properties { get; set; }
    }
}
