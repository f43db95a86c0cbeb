/*
 * Fixed-width row of binning settings, keyed by binParameterID; BinResult rows refer to it through
 * their BinParameterID foreign key.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    [TableName("BinParameter")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class BinParameter
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("BinParameterID")]
        public int binParameterID;
        [ColumnName("RtBinWindowFractionFWHM")]
        public float rtBinWindowFractionFWHM;
        [ColumnName("BinIntensityThreshold")]
        public float binIntensityThreshold;
    }
}
