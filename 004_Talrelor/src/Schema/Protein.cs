/*
 * Describes one protein row of the "Protein" table through column attributes, and flattens it to
 * bytes with ToBinary. The fields are written in the same order as they are declared.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A protein of the database that has matches.
    /// </summary>
    [TableName("Protein")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Protein
    {
        /// <summary>
        /// ProteinID is the one field flagged as the table key.
        /// </summary>
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ProteinID")]
        public int ProteinID;
        [ColumnName("Header")]
        public string Header;
        [ColumnName("Sequence")]
        public string Sequence;
        [ColumnName("Accession")]
        public string Accession;
        [ColumnName("Entry")]
        public string Entry;
        [ColumnName("Description")]
        public string Description;
        /// <summary>
        /// Marshaled as one byte, which matches the single byte BitConverter gives for a bool.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsDistraction")]
        public bool IsDistraction;
        [ColumnName("MolecularWeight")]
        public double MolecularWeight;
        [ColumnName("Pi")]
        public float Pi;

        /// <summary>
        /// The fixed-size fields contribute 17 bytes in total: ProteinID 4, IsDistraction 1,
        /// MolecularWeight 8 and Pi 4. The five strings' encoded bytes come between them, and
        /// BitConverter uses the machine's byte order.
        /// </summary>
        public byte[] ToBinary()
        {
            return new[]
                {
                    BitConverter.GetBytes(ProteinID),
                    BinaryFileWriter.StringToVariableByteArray(Header),
                    BinaryFileWriter.StringToVariableByteArray(Sequence),
                    BinaryFileWriter.StringToVariableByteArray(Accession),
                    BinaryFileWriter.StringToVariableByteArray(Entry),
                    BinaryFileWriter.StringToVariableByteArray(Description),
                    BitConverter.GetBytes(IsDistraction),
                    BitConverter.GetBytes(MolecularWeight),
                    BitConverter.GetBytes(Pi)
                }.SelectMany(bytes => bytes).ToArray();
        }
    }
}
