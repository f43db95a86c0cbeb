/*
 * A LinearFit row holds an offset and a scale as doubles under an fpKEY integer id;
 * RTModelCalAdditiveLinear stores a LinearFitID of the same type.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Offset and scale of a linear correction.
    /// </summary>
    [TableName("LinearFit")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class LinearFit
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        [ColumnName("Offset")]
        public double Offset;
        [ColumnName("Scale")]
        public double Scale;
    }
}
