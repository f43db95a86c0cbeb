/*
 * Holds one Fragment row: an fpKEY id, the ComponentID it belongs to, a DbMHPlus mass as a double,
 * one-byte LossType and FragmentType codes, and an unsigned 16-bit FragmentIndex ranging from 0 to
 * 65535.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A theoretical fragment ion matched to a product.
    /// </summary>
    [TableName("Fragment")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Fragment
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("FragmentID")]
        public int FragmentID;
        [ColumnName("ComponentID")]
        public int ComponentID;
        [ColumnName("DbMHPlus")]
        public double DbMHPlus;
        [ColumnName("LossType")]
        public byte LossType;
        [ColumnName("FragmentType")]
        public byte FragmentType;
        [ColumnName("FragmentIndex")]
        public ushort FragmentIndex;
    }
}
