using System.Collections.Generic;
using TorneVex.BinaryFormat;
using System;

namespace SyreVik
{
    /// <summary>
    /// This is a minimal reader to get precursor - product mapping information from the ProductSpectrum
    /// table in a Peptide3D-generated Apex track file, while having low memory consumption.
    /// </summary>
    public class Peptide3DProductSpectrumReader
    {
        /// <summary>
        /// Reads ProductSpectrum object IDs from the given Peptide3D Apex track file, indexed by the ID of
        /// the precursor.
        /// </summary>
        /// <param name="reader">Binary reader for an open Peptide3D Apex track file</param>
        /// <returns>Dictionary keyed from precursor AmrtIDs to the IDs of the matching products.</returns>
        public static Dictionary<Int32, Int32[]> ReadAllIndexed(BinaryFileReader reader)
        {
            const string productSpectrumTable = "ProductSpectrum";
            const string precursorAmrtIDColumn = "PrecursorAmrtID";
            const string productAmrtIDColumn = "ProductIDs";

            // Returns null if the reader is null, the table is missing or either column is
            // missing, so callers must distinguish null from an empty dictionary.
            var tableSchema = reader?.GetRecordSchema(productSpectrumTable);
            if (tableSchema != null)
            {
                var precursorIdColumnIndex = tableSchema.Columns.IndexOfKey(precursorAmrtIDColumn);
                var productIdColumnIndex = tableSchema.Columns.IndexOfKey(productAmrtIDColumn);
                if (precursorIdColumnIndex >= 0 && productIdColumnIndex >= 0)
                {
                    var results = new Dictionary<Int32, Int32[]>();
                    foreach (var record in reader.GetRecords(productSpectrumTable))
                    {
                        int amrtId;
                        record.ReadValue<int>(precursorIdColumnIndex, out amrtId);
                        int[] productIds;
                        record.ReadValue<int[]>(productIdColumnIndex, out productIds);
                        // Dictionary.Add throws if a precursor ID repeats, so each precursor must
                        // appear in only one record.
                        results.Add(amrtId, productIds);
                    }

                    return results;
                }
            }

            return null;
        }
    }
}
