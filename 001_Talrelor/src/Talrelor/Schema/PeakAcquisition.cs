/*
 * Maps rows of the binary "PeakAcquisition" table into objects that link one new peak ID and an
 * isLE flag to arrays of old peak IDs and acquisition IDs. The ForeignKey attributes mark these
 * IDs as references to the Peak and AcquisitionParameter tables.
 */
using System;
using System.Collections.Generic;
using BinaryFormat;
using System.Runtime.InteropServices;

namespace Talrelor.Schema
{
    [TableName("PeakAcquisition")]
    [TableVersion(2, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PeakAcquisition
    {
        [ColumnName("NewPeakID")]
        [ForeignKey("Peak")]
        public Int32 newPeakID;

        /// <summary>
        /// MarshalAs I1 makes the bool marshal as one byte in the packed sequential layout, rather
        /// than the default four-byte Win32 BOOL.
        /// </summary>
        [ColumnName("isLE")]
        [MarshalAs(UnmanagedType.I1)]
        public bool isLE;

        [ColumnName("OldPeakIDs")]
        [ForeignKey("Peak")]
        public Int32[] oldPeakIDs;

        [ColumnName("AcquisitionIDs")]
        [ForeignKey("AcquisitionParameter")]
        public Int32[] AcquisitionIDs;

        public static IEnumerable<PeakAcquisition> ReadFromBinary(BinaryFileReader reader)
        {
            // Each column's reader is looked up once by table and column name, before the loop,
            // and then reused for every record.
            BinaryFileReader.FieldReaderHandler<int> newPeakIDReader =
                    reader.GetIntFieldReader("PeakAcquisition", "NewPeakID");
            BinaryFileReader.FieldReaderHandler<bool> isLeReader =
                    reader.GetBoolFieldReader("PeakAcquisition", "isLE");
            BinaryFileReader.FieldReaderHandler<int[]> oldPeakIDReader =
                    reader.GetIntArrayFieldReader("PeakAcquisition", "OldPeakIDs");
            BinaryFileReader.FieldReaderHandler<int[]> acqIDReader =
                    reader.GetIntArrayFieldReader("PeakAcquisition", "AcquisitionIDs");

            foreach (BinaryFileReader.RecordReader record in reader.GetRecords("PeakAcquisition"))
            {
                PeakAcquisition curRelation = new PeakAcquisition();
                curRelation.newPeakID = newPeakIDReader(record);
                curRelation.isLE = isLeReader(record);
                curRelation.oldPeakIDs = oldPeakIDReader(record);
                curRelation.AcquisitionIDs = acqIDReader(record);
                // Since this is an iterator, records are read only as the caller enumerates, so
                // the reader must stay usable until enumeration ends.
                yield return curRelation;
            }
        }
    }
}
