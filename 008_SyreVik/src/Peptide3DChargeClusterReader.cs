using System.Collections.Generic;
using TorneVex.BinaryFormat;

namespace SyreVik
{
    public struct ChargeCluster
    {
        public AmrtKey AmrtKey { get; }

        public double MHPlus { get; }

        public byte Charge { get; }

        public float RetentionTime { get; }

        public double Drift { get; }

        public ChargeCluster(AmrtKey amrtKey, double mhPlus, byte charge, float retentionTime, double drift)
        {
            AmrtKey = amrtKey;
            MHPlus = mhPlus;
            Charge = charge;
            RetentionTime = retentionTime;
            Drift = drift;
        }
    }

    /// <summary>
    /// This reader class helps to expose the drift time data in Peptide3D's ChargeCluster table.  Additional
    /// functionality could be added to expose all the rest of the data, if and when that becomes desirable.
    /// </summary>
    public class Peptide3DChargeClusterReader
    {
        private const string TableName = "ChargeCluster";

        /// <summary>
        /// Returns charge clusters from the reader, or null if the table or any of its required columns
        /// doesn't exist.
        /// </summary>
        /// <param name="reader">Open reader for a Peptide3D file</param>
        /// <param name="chargeClusterCount">
        /// If successful, contains the total number of charge clusters.  Otherwise, will be -1.
        /// </param>
        /// <returns>The charge clusters sequentially if found, otherwise null</returns>
        public static IEnumerable<ChargeCluster> ReadSequentially(BinaryFileReader reader, out int chargeClusterCount)
        {
            // A null reader or a table without a schema leads to a null result and a count of -1,
            // the same as a missing column.
            var tableSchema = reader?.GetRecordSchema(TableName);
            if (tableSchema != null)
            {
                int amrtIDColumnIndex;
                if ((amrtIDColumnIndex = tableSchema.Columns.IndexOfKey("AmrtID")) >= 0)
                {
                    int isPrecursorColumnIndex;
                    if ((isPrecursorColumnIndex = tableSchema.Columns.IndexOfKey("IsPrecursor")) >= 0)
                    {
                        int mhPlusColumnIndex;
                        if ((mhPlusColumnIndex = tableSchema.Columns.IndexOfKey("MHPlus")) >= 0)
                        {
                            int chargeColumnIndex;
                            if ((chargeColumnIndex = tableSchema.Columns.IndexOfKey("Charge")) >= 0)
                            {
                                int retentionTimeColumnIndex;
                                if ((retentionTimeColumnIndex = tableSchema.Columns.IndexOfKey("RetentionTime")) >= 0)
                                {
                                    int driftColumnIndex;
                                    if ((driftColumnIndex = tableSchema.Columns.IndexOfKey("Drift")) >= 0)
                                    {
                                        {
                                            // The count is taken from the schema before any record
                                            // is read, so callers get it even though the records
                                            // are streamed lazily.
                                            chargeClusterCount = (int) tableSchema.recordCount;
                                            return ReadSequentially(reader, amrtIDColumnIndex, isPrecursorColumnIndex, mhPlusColumnIndex, chargeColumnIndex, retentionTimeColumnIndex, driftColumnIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            chargeClusterCount = -1;
            return null;
        }

        /// <summary>
        /// Returns charge clusters from the reader, reading with all columns.
        /// </summary>
        /// <param name="reader">Non-null binary reader for a Peptide3D file</param>
        /// <param name="amrtIDColumnIndex">Column index of the AmrtID column</param>
        /// <param name="isPrecursorColumnIndex">Column index of the IsPrecursor column</param>
        /// <param name="mhPlusColumnIndex">Column index of the MHPlus column</param>
        /// <param name="chargeColumnIndex">Column index of the Charge column</param>
        /// <param name="retentionTimeColumnIndex">Column index of the RetentionTime column</param>
        /// <param name="driftColumnIndex">Column index of the Drift column</param>
        /// <returns>Sequential result set of charge clusters</returns>
        private static IEnumerable<ChargeCluster> ReadSequentially(BinaryFileReader reader, int amrtIDColumnIndex, int isPrecursorColumnIndex, int mhPlusColumnIndex, int chargeColumnIndex, int retentionTimeColumnIndex, int driftColumnIndex)
        {
            // This is an iterator, so nothing is read until enumeration starts, and the reader
            // must remain open until enumeration finishes.
            foreach (var record in reader.GetRecords(TableName))
            {
                // Each column is read with a fixed type, so the file's column types must match
                // int, bool, double, byte, float and double respectively.
                yield return new ChargeCluster(new AmrtKey(record.ReadValue<int>(amrtIDColumnIndex), record.ReadValue<bool>(isPrecursorColumnIndex)), record.ReadValue<double>(mhPlusColumnIndex), record.ReadValue<byte>(chargeColumnIndex), record.ReadValue<float>(retentionTimeColumnIndex), record.ReadValue<double>(driftColumnIndex));
            }
        }
    }
}
