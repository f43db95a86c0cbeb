/*
 * Gives keyed access to the records of the AMRT table in an open binary file. Initialise resolves
 * the position of every column it needs, then scans the table once to map each AMRT ID and
 * precursor flag pair to its record position. Read later looks up that position and fetches just
 * that record through the stored schema. The reader stays owned by the caller and must remain open
 * for as long as Read is called.
 */
using System.Collections.Generic;
using System.Linq;
using TorneVex.BinaryFormat;

namespace SyreVik
{
    /// <summary>
    /// Reads entries from the AMRT table of an opened Peptide3D.bin file. Most likely want to keep the open Reader as a member.
    /// </summary>
    public class Peptide3DAmrtReader
    {
        /// <summary>
        /// Used both to fetch the schema and to enumerate records, so both refer to the same table.
        /// </summary>
        private const string AmrtTableName = "AMRT";
        private readonly BinaryFileReader reader;
        /// <summary>
        /// Built once in Initialise from record order; the positions must match what
        /// GetRecordByIndex expects for the same schema.
        /// </summary>
        private readonly Dictionary<AmrtKey, int> recordIndexesByKey;
        private readonly RecordSchema amrtRecordSchema;
        /// <summary>
        /// Column positions are resolved once from the schema, so each Read addresses values by
        /// index.
        /// </summary>
        private readonly int mhPlusColumnIndex;
        private readonly int errMHPlusColumnIndex;
        private readonly int averageChargeColumnIndex;
        private readonly int fidChargeColumnIndex;
        private readonly int fidDriftColumnIndex;
        private readonly int countsColumnIndex;
        private readonly int responseColumnIndex;

        /// <summary>
        /// Private so that instances come only from Initialise, which has checked that every column
        /// index is non-negative.
        /// </summary>
        private Peptide3DAmrtReader(BinaryFileReader reader, Dictionary<AmrtKey, int> recordIndexesByKey,
            RecordSchema amrtRecordSchema, int mhPlusColumnIndex, int errMHPlusColumnIndex, int averageChargeColumnIndex,
            int fidChargeColumnIndex, int fidDriftColumnIndex, int countsColumnIndex, int responseColumnIndex)
        {
            this.reader = reader;
            this.recordIndexesByKey = recordIndexesByKey;
            this.amrtRecordSchema = amrtRecordSchema;
            this.mhPlusColumnIndex = mhPlusColumnIndex;
            this.errMHPlusColumnIndex = errMHPlusColumnIndex;
            this.averageChargeColumnIndex = averageChargeColumnIndex;
            this.fidChargeColumnIndex = fidChargeColumnIndex;
            this.fidDriftColumnIndex = fidDriftColumnIndex;
            this.countsColumnIndex = countsColumnIndex;
            this.responseColumnIndex = responseColumnIndex;
        }

        /// <summary>
        /// Reads data from the AMRT table of Peptide3D.bin for a specified entry.
        /// </summary>
        /// <param name="amrtID">The ID of the AMRT to read.</param>
        /// <param name="isPrecursor">Is the AMRT a precursor AMRT rather than a dynamically determined MSE AMRT.</param>
        /// <returns>An AMRT or null if no AMRT can be found.</returns>
        public Amrt? Read(int amrtID, bool isPrecursor)
        {
            // Builds the same composite key used in the index, so both overloads share one lookup.
            AmrtKey key = new AmrtKey(amrtID, isPrecursor);

            return Read(key);
        }

        /// <summary>
        /// Returns null when the key was not present when the table was scanned; otherwise it reads
        /// one record and converts each column with the type of the matching Amrt property.
        /// </summary>
        public Amrt? Read(AmrtKey key)
        {
            int index;
            if (recordIndexesByKey.TryGetValue(key, out index))
            {
                // The index is the position counted during Initialise, not the AMRT ID.
                var record = reader.GetRecordByIndex(amrtRecordSchema, index);

                // Read values from record.
                return new Amrt(key: key,
                    mhPlus: record.ReadValue<double>(mhPlusColumnIndex),
                    mhPlusError: record.ReadValue<double>(errMHPlusColumnIndex),
                    averageCharge: record.ReadValue<float>(averageChargeColumnIndex),
                    mostIntenseIonCharge: record.ReadValue<int>(fidChargeColumnIndex),
                    mostIntenseIonDriftTime: record.ReadValue<double>(fidDriftColumnIndex),
                    counts: record.ReadValue<float>(countsColumnIndex),
                    response: record.ReadValue<float>(responseColumnIndex));
            }

            return null;
        }

        /// <summary>
        /// Initialises the reader assuming that the reader *is* opened to a file that's name terminates in Peptide3D.bin. Note that
        /// no checks are done on the name is incorrectly specified. The caller is responsible for that here. It is also the caller's
        /// responsibility to manage the opened reader.
        /// </summary>
        public static Peptide3DAmrtReader Initialise(BinaryFileReader reader)
        {
            // A null reader short-circuits to a null schema, which falls through to the final null
            // return.
            RecordSchema recordSchema = reader?.GetRecordSchema(AmrtTableName);

            if (recordSchema != null)
            {
                var recordIndexesByKey = new Dictionary<AmrtKey, int>();
                int amrtIDColumnIndex;

                // Each required column is looked up in turn; a negative index means the column is
                // absent, and any missing column skips to returning null instead of building a
                // partial reader.
                if ((amrtIDColumnIndex = recordSchema.Columns.IndexOfKey("AmrtID")) >= 0)
                {
                    int isPrecursorColumnIndex;

                    if ((isPrecursorColumnIndex = recordSchema.Columns.IndexOfKey("IsPrecursor")) >= 0)
                    {
                        int mhPlusColumnIndex;

                        if ((mhPlusColumnIndex = recordSchema.Columns.IndexOfKey("MHPlus")) >= 0)
                        {
                            int errMhPlusColumnIndex;

                            if ((errMhPlusColumnIndex = recordSchema.Columns.IndexOfKey("ErrMHPlus")) >= 0)
                            {
                                int averageChargeColumnIndex;

                                if ((averageChargeColumnIndex = recordSchema.Columns.IndexOfKey("AverageCharge")) >= 0)
                                {
                                    int fidChargeColumnIndex;

                                    if ((fidChargeColumnIndex = recordSchema.Columns.IndexOfKey("FidCharge")) >= 0)
                                    {
                                        int fidDriftColumnIndex;

                                        if ((fidDriftColumnIndex = recordSchema.Columns.IndexOfKey("FidDrift")) >= 0)
                                        {
                                            int countsColumnIndex;

                                            if ((countsColumnIndex = recordSchema.Columns.IndexOfKey("Counts")) >= 0)
                                            {
                                                int responseColumnIndex;

                                                if ((responseColumnIndex = recordSchema.Columns.IndexOfKey("Response")) >= 0)
                                                {
                                                    // Counts records in enumeration order, so the first
                                                    // record maps to 0, the second to 1 and so on.
                                                    int index = 0;

                                                    foreach (var record in reader.GetRecords(AmrtTableName))
                                                    {
                                                        // Only the ID and precursor flag are read during the
                                                        // scan; the remaining columns are read per Read
                                                        // call.
                                                        var key = new AmrtKey
                                                        (amrtID: record.ReadValue<int>(amrtIDColumnIndex),
                                                            isPrecursor: record.ReadValue<bool>(isPrecursorColumnIndex));

                                                        // Dictionary.Add throws ArgumentException if two
                                                        // records share the same ID and precursor flag, so a
                                                        // table with duplicate keys fails initialisation.
                                                        recordIndexesByKey.Add(key, index);
                                                        index++;
                                                    }

                                                    // The reader is stored, not disposed, so closing it
                                                    // stays with the caller.
                                                    return new Peptide3DAmrtReader(reader, recordIndexesByKey,
                                                        recordSchema, mhPlusColumnIndex,
                                                        errMhPlusColumnIndex, averageChargeColumnIndex,
                                                        fidChargeColumnIndex, fidDriftColumnIndex,
                                                        countsColumnIndex, responseColumnIndex);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Null signals a missing reader, table or column; callers must check it before use.
            return null;
        }
    }
}
