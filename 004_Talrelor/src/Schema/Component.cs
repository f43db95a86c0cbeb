/*
 * One row of the Component table, holding a peptide sequence under its key; ToBinary gives its
 * byte form.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The sequence of a matched peptide.
    /// </summary>
    [TableName("Component")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Component
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ComponentID")]
        public int ComponentID;
        [ColumnName("AASequence")]
        public string AASequence;

        public byte[] ToBinary()
        {
            // The four bytes of ComponentID, in the machine's byte order, come first, followed by
            // the encoded sequence.
            return new[]
                {
                    BitConverter.GetBytes(ComponentID),
                    BinaryFileWriter.StringToVariableByteArray(AASequence)
                }.SelectMany(bytes => bytes).ToArray();
        }
    }
}
