/*
 * A Modification row places a modification type, given by ModificationTypeID, at an integer
 * sequence position within the component named by ComponentID; its own ModificationID carries
 * fpKEY.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A modification of a matched peptide.
    /// </summary>
    [TableName("Modification")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Modification
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ModificationID")]
        public int ModificationID;
        [ColumnName("ComponentID")]
        public int ComponentID;
        [ColumnName("SequencePosition")]
        public int SequencePosition;
        [ColumnName("ModificationTypeID")]
        public int ModificationTypeID;
    }
}
