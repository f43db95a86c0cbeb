/*
 * Holds the acquisition settings row and serialises it by hand in ToBinary, because its three
 * strings have no fixed width. ToBinary emits the columns in the order the fields are declared, so
 * reordering fields or array entries changes the file layout. The strings and the date are encoded
 * through BinaryFileWriter helpers, and each flag becomes one byte. The numeric columns go through
 * BitConverter, which writes in the machine's byte order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// How the raw data was acquired. The text and date columns make this a variable-length
    /// record, which is written through ToBinary.
    /// </summary>
    [TableName("AcquisitionParameter")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AcquistionParameters
    {
        [ColumnName("InputFile")]
        public string inputFile;
        [ColumnName("SampleDescription")]
        public string sampleDescription;
        [ColumnName("AcquiredName")]
        public string acquiredName;
        [ColumnName("AcquiredDateTime")]
        public DateTime acquiredDateTime;
        [ColumnName("HasIMS")]
        public bool hasIMS;
        [ColumnName("IsADC")]
        public bool isADC;
        [ColumnName("ADCAveIonIntensity")]
        public float ADCAveIonIntensity;
        [ColumnName("ADCIonOffset")]
        public float ADCIonOffset;
        [ColumnName("ADCCalMz")]
        public double ADCCalMz;
        [ColumnName("ADCCalZ")]
        public int ADCCalZ;
        [ColumnName("InterScanTimeMin")]
        public float interScanTimeMin;

        /// <summary>
        /// Each array entry holds the bytes of one column, and SelectMany joins them in array order
        /// into one record. The two flags share one two-byte entry, with hasIMS first.
        /// </summary>
        public byte[] ToBinary()
        {
            return new[]
                {
                    BinaryFileWriter.StringToVariableByteArray(inputFile),
                    BinaryFileWriter.StringToVariableByteArray(sampleDescription),
                    BinaryFileWriter.StringToVariableByteArray(acquiredName),
                    BitConverter.GetBytes(BinaryFileWriter.DateTimeToLong(acquiredDateTime)),
                    new[] { BinaryFileWriter.BoolToByte(hasIMS), BinaryFileWriter.BoolToByte(isADC) },
                    BitConverter.GetBytes(ADCAveIonIntensity),
                    BitConverter.GetBytes(ADCIonOffset),
                    BitConverter.GetBytes(ADCCalMz),
                    BitConverter.GetBytes(ADCCalZ),
                    BitConverter.GetBytes(interScanTimeMin)
                }.SelectMany(bytes => bytes).ToArray();
        }
    }
}
