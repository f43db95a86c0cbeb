/*
 * Attribute for classes and structs that carries a major and minor version number, each an
 * unsigned 32-bit value.
 */
using System;

namespace TorneVex.BinaryFormat
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TableVersionAttribute : Attribute
    {
        public TableVersionAttribute(uint major, uint minor)
        {
            Major = major;
            Minor = minor;
        }

        public uint Major { get; set; }
        public uint Minor { get; set; }
    }
}
