/*
 * Holds one PrecursorMatch row: a score, a match type, a PTM flag, an AmrtID and a
 * DeIsotopeResultID, mass, retention-time and RMS errors, and a fragment string. ToBinary turns
 * the row into bytes by concatenating the bytes of each field in declaration order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The precursor evidence of a peptide match.
    /// </summary>
    [TableName("PrecursorMatch")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PrecursorMatch
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("PrecursorMatchID")]
        public int PrecursorMatchID;
        [ColumnName("Score")]
        public float Score;
        [ColumnName("PepMatchType")]
        public byte PepMatchType;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsPTM")]
        public bool IsPTM;
        [ColumnName("CuratedType")]
        public int CuratedType;
        [ColumnName("AmrtID")]
        public int AmrtID;
        [ColumnName("DeIsotopeResultID")]
        public int DeIsotopeResultID;
        [ColumnName("MassErrorDa")]
        public double MassErrorDa;
        [ColumnName("MassErrorPPM")]
        public double MassErrorPPM;
        [ColumnName("RTError")]
        public float RTError;
        [ColumnName("RmsRTError")]
        public float RmsRTError;
        [ColumnName("RmsMassError")]
        public float RmsMassError;
        [ColumnName("RmsFWHMDelta")]
        public float RmsFWHMDelta;
        [ColumnName("PercentIntenProdPrec")]
        public float PercentIntenProdPrec;
        [ColumnName("FragmentString")]
        public string FragmentString;

        /// <summary>
        /// The output is 58 fixed bytes followed by the string's bytes. Four ints and six floats
        /// take 4 bytes each (40 bytes), two doubles take 8 each (16 bytes), and PepMatchType and
        /// IsPTM take 1 each, because BitConverter writes a bool as one byte. BitConverter uses the
        /// machine's byte order, so the byte layout follows the platform.
        /// </summary>
        public byte[] ToBinary()
        {
            // The order of this array is the byte order of the output, so adding or moving an
            // entry shifts every offset after it.
            return new[]
                {
                    BitConverter.GetBytes(PrecursorMatchID),
                    BitConverter.GetBytes(Score),
                    new[] { PepMatchType },
                    BitConverter.GetBytes(IsPTM),
                    BitConverter.GetBytes(CuratedType),
                    BitConverter.GetBytes(AmrtID),
                    BitConverter.GetBytes(DeIsotopeResultID),
                    BitConverter.GetBytes(MassErrorDa),
                    BitConverter.GetBytes(MassErrorPPM),
                    BitConverter.GetBytes(RTError),
                    BitConverter.GetBytes(RmsRTError),
                    BitConverter.GetBytes(RmsMassError),
                    BitConverter.GetBytes(RmsFWHMDelta),
                    BitConverter.GetBytes(PercentIntenProdPrec),
                    BinaryFileWriter.StringToVariableByteArray(FragmentString)
                }.SelectMany(bytes => bytes).ToArray();
        }
    }
}
