/*
 * Reads tables back from a binary file laid out as a table of contents, per-table schema blocks,
 * per-table data headers and the record data these point to. The constructor parses all the
 * headers once into _tableData, an ordered map from table name to RecordSchema, and fills DbName,
 * TableNames and ColumnNames. Records are then streamed lazily, with the file reopened for each
 * enumeration, as raw byte arrays, as RecordReader objects (one record buffer plus the byte offset
 * of each column) or as objects of an attributed type T. Fixed-length tables are read back to back
 * from their data offset. Variable-length tables are found through an index of 64-bit start
 * positions, and the last record ends where the index begins. The Get...FieldReader methods check
 * a column's schema once and return a delegate that decodes that column from any RecordReader of
 * the table; GetColumnConverter and ReadTable combine these with reflection to fill object
 * members.
 */
namespace BinaryFormat
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Reads data back from structures incoding using BinaryFileWriter
    /// </summary>
    public class BinaryFileReader
    {
        /// <summary>
        /// Maps each table name to its RecordSchema in the order the table of contents lists the
        /// tables. The order matters: ReadDbStructs first adds entries by name and then sets record
        /// length, count and offsets by integer position i, so entry i must be the table from TOC
        /// line i. Every public read method looks tables up here, and nothing else in the class
        /// records which tables exist.
        /// </summary>
        private readonly SellaTra.Collections.OrderedDictionary<string, RecordSchema> _tableData = new SellaTra.Collections.OrderedDictionary<string, RecordSchema>();
        /// <summary>
        /// Only the path is kept, never an open stream. ReadTable, GetRecordData and GetRecords
        /// each open their own read-only FileStream when enumeration starts and close it when the
        /// enumeration ends or is disposed, so several enumerations can run side by side without
        /// sharing a file position.
        /// </summary>
        private readonly string _pathname;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pathname">Pathname of binary file</param>
        public BinaryFileReader(string pathname)
        {
            // The path has to be stored before Initialize runs, because the header parse opens the
            // file by this path.
            _pathname = pathname;
            // All headers and schemas are parsed eagerly here. A missing file, a truncated header
            // or a file written with a newer major version therefore throws from the constructor
            // itself rather than on the first read.
            Initialize();
        }

        /// <summary>
        /// Get the number of records in the file for a table
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Record count</returns>
        public uint RecordCount(string tableName)
        {
            // There is no existence check here, unlike GetRecordCount(string), which returns 0 for
            // an unknown table; an unknown name is left to the dictionary indexer.
            var recordSchema = _tableData[tableName];
            return recordSchema.recordCount;
        }

        /// <summary>
        /// Get the number of records in the file for a table specified by type T
        /// </summary>
        /// <typeparam name="T">Table type</typeparam>
        /// <returns>Record count</returns>
        public uint GetRecordCount<T>()
        {
            var type = typeof(T);
            // GetTableName throws ArgumentException when T carries no TableNameAttribute, so a
            // missing attribute fails before any table lookup.
            var recordName = GetTableName(type);
            return RecordCount(recordName);
        }

        /// <summary>
        /// Return a function that can be used to read bool values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<bool> GetBoolFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            // The column position is resolved once, here, and captured by the returned delegate,
            // which later reads reader._columnOffsets[colIndex]. The delegate is therefore only
            // meaningful for RecordReaders of this same table, whose offset list follows the same
            // schema column order.
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            // A variable-length column starts with a two-byte length prefix instead of a value, so
            // reading a scalar at its offset would decode the prefix; such columns are refused
            // outright.
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        // Any nonzero stored number maps to true and zero maps to false. For
                        // example, an INTEGER column holding 5 reads as true.
                        return (reader) => (BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]) == 0) ? false : true;

                    case FieldType.ftSHORTINT:
                        return (reader) => (BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]) == 0) ? false : true;

                    case FieldType.ftTINYINT:
                        return (reader) => (reader._buffer[reader._columnOffsets[colIndex]] == 0) ? false : true;

                    case FieldType.ftFLOAT:
                        // Floating-point comparison follows IEEE rules: -0.0 equals 0 and reads as
                        // false, while NaN is unequal to 0 and reads as true.
                        return (reader) => (BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]) == 0) ? false : true;

                    case FieldType.ftDOUBLE:
                        return (reader) => (BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]) == 0) ? false : true;

                    case FieldType.ftBOOLEAN:
                        // BitConverter.ToBoolean looks at a single byte and returns true for any
                        // nonzero value, which matches the one-byte booleans the array readers
                        // assume.
                        return (reader) => BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]);
                    
                    default:
                        // CHAR_N, DATETIME, LONGINTEGER and GUID columns, and any other type, end
                        // up here because none of them has a boolean reading.
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to bool from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read bool array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<bool[]> GetBoolArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            // The column's shape comes from the file's schema, not from what the caller expects,
            // so this one array reader serves both scalar and array columns.
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read boolean 
                var unpackBool = GetBoolFieldReader(recordName, columnName);

                // A scalar column comes back as a one-element array, so array-expecting callers
                // can still read scalar data. The scalar reader called above repeats the
                // variable-length and type checks.
                return (reader) => new bool[] { unpackBool(reader) };
            }

            // columnLength is the byte size of one element of an array column. Each
            // element-copying branch below copies count times this size. For example, an INTEGER
            // array of 3 elements with columnLength 4 copies 12 bytes, starting two bytes past the
            // column offset.
            int minLength = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            // Array columns are laid out as a 16-bit element count followed by the
                            // packed elements, so element data starts at offset + 2. The count is
                            // read signed here, and a negative count makes the array allocation
                            // throw OverflowException.
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new int[numElements];
                            // Buffer.BlockCopy copies raw bytes into the typed array, so element
                            // values follow the machine's byte order. It throws ArgumentException
                            // if the byte count runs past either the record buffer or the
                            // destination array.
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            bool[] buff = florr.Select(input => input == 0 ? false : true).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftSHORTINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            bool[] buff = florr.Select(input => input == 0 ? false : true).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            // Single-byte elements are taken straight from the record with Skip
                            // and Take, so columnLength is not used here. Take stops quietly at
                            // the end of the buffer instead of throwing.
                            bool[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => input == 0 ? false : true).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftFLOAT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new float[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            bool[] buff = florr.Select(input => input == 0 ? false : true).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftDOUBLE:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new double[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            bool[] buff = florr.Select(input => input == 0 ? false : true).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            // Stored booleans are one byte per element, and any nonzero byte
                            // becomes true.
                            bool[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => input == 0 ? false : true).ToArray();
                            return buff;
                        }; ;

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to bool array from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read int values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<int> GetIntFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        // An INTEGER column already holds a 32-bit value, so it is returned
                        // unchanged.
                        return (reader) => BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftSHORTINT:
                        // The 16-bit value is sign-extended, so a stored -1 stays -1.
                        return (reader) => BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftTINYINT:
                        // A TINYINT byte widens as an unsigned value in the range 0 to 255, so a
                        // stored 0xFF reads as 255, not -1.
                        return (reader) => (int)reader._buffer[reader._columnOffsets[colIndex]];

                    case FieldType.ftFLOAT:
                        // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
                        return (reader) => (int)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftDOUBLE:
                        return (reader) => (int)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftBOOLEAN:
                        // A stored boolean becomes 1 or 0.
                        return (reader) => (BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0);

                    default:
                        // Strings, dates, 64-bit integers and GUIDs cannot be read as int through
                        // this reader.
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to int from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read int array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<int[]> GetIntArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read int as array of 1 int.
                var unpackInt = GetIntFieldReader(recordName, columnName);

                // This is the same fallback as in the other array readers: a scalar column is read
                // by the int scalar reader and wrapped as a one-element array.
                return (reader) => new int[] { unpackInt(reader) };
            }

            int minLength = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            // In this branch and the SHORTINT branch the count is read unsigned,
                            // so a prefix with the top bit set gives a count up to 65535 rather
                            // than a negative number.
                            var numElements = BitConverter.ToUInt16(reader._buffer, offset);
                            var florr = new int[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // When the stored element type already matches the requested one, the
                            // copied array is returned without a conversion pass.
                            return florr;
                        }; ;

                    case FieldType.ftSHORTINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToUInt16(reader._buffer, offset);
                            var florr = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each 16-bit element is sign-extended to int.
                            int[] buff = florr.Select(input => (int)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            // Each stored byte widens to an int from 0 to 255.
                            int[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (int)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftFLOAT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new float[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each float element is truncated toward zero.
                            int[] buff = florr.Select(input => (int)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftDOUBLE:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new double[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each double element is truncated toward zero, so 7.99 becomes 7.
                            int[] buff = florr.Select(input => (int)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            // Each boolean byte is copied as its numeric value, so a stored 1
                            // becomes 1.
                            int[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (int)input).ToArray();
                            return buff;
                        }; ;

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to int[] from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read short values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<short> GetShortFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        // Narrowing in the default unchecked context keeps the low 16 bits, so a
                        // stored 70000 reads as 4464.
                        return (reader) => (short)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftSHORTINT:
                        return (reader) => BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftTINYINT:
                        // A byte from 0 to 255 always fits in a short, so this widening never
                        // loses information.
                        return (reader) => (short)reader._buffer[reader._columnOffsets[colIndex]];

                    case FieldType.ftFLOAT:
                        return (reader) => (short)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftDOUBLE:
                        // The cast truncates toward zero, so 12.7 becomes 12.
                        return (reader) => (short)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftBOOLEAN:
                        // A stored boolean becomes 1 or 0.
                        return (reader) => (short)(BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0);

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to short from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read short array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<short[]> GetShortArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read off short
                var unpackToShort = GetShortFieldReader(recordName, columnName);

                // The scalar short reader is wrapped in a one-element array.
                return (reader) => new short[] { unpackToShort(reader) };
            }

            int minLength = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            // The count is widened to int so that the byte-count product below is
                            // computed in int.
                            var numElements = (int)BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new int[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each int element is narrowed by keeping its low 16 bits.
                            short[] buff = florr.Select(input => (short)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftSHORTINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = (int)BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // SHORTINT arrays match the requested type and are returned exactly as
                            // copied.
                            return florr;
                        }; ;

                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = (int)BitConverter.ToInt16(reader._buffer, offset);
                            // Each stored byte widens to a short from 0 to 255.
                            short[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (short)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftFLOAT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = (int)BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new float[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each float element is truncated toward zero into a short.
                            short[] buff = florr.Select(input => (short)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftDOUBLE:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = (int)BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new double[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            short[] buff = florr.Select(input => (short)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = (int)BitConverter.ToInt16(reader._buffer, offset);
                            short[] buff = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, buff, 0, numElements * minLength);
                            // The result is built from single stored bytes, one per element, each
                            // widened to short with its stored value.
                            buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (short)input).ToArray();
                            return buff;
                        }; ;

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to short[] from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read long values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<long> GetLongFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        // int to long is an exact widening.
                        return (reader) => (long)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftSHORTINT:
                        return (reader) => (long)BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftTINYINT:
                        return (reader) => (long)reader._buffer[reader._columnOffsets[colIndex]];

                    case FieldType.ftFLOAT:
                        return (reader) => (long)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftDOUBLE:
                        return (reader) => (long)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftBOOLEAN:
                        // The conditional produces an int 1 or 0, which is then widened to long.
                        return (reader) => BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0;

                    case FieldType.ftDATETIME:
                    case FieldType.ftLONGINTEGER:
                        // DATETIME and LONGINTEGER both occupy eight bytes. For DATETIME this
                        // returns the raw stored seconds count; GetColumnConverter turns it into a
                        // DateTime with ConvertToDateTime.
                        return (reader) => BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]);

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to int from int64 length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read long array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<long[]> GetLongArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read off long
                var converter = GetLongFieldReader(recordName, columnName);

                // A scalar column is wrapped as a one-element long array.
                return (reader) => new long[] { converter(reader) };
            }

            int minLength = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new int[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each int element widens exactly to long.
                            long[] buff = florr.Select(input => (long)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftSHORTINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            long[] buff = florr.Select(input => (long)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            // Each stored byte widens to a long from 0 to 255.
                            long[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (long)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftFLOAT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new float[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each float element is truncated toward zero.
                            long[] buff = florr.Select(input => (long)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftDOUBLE:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new double[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            long[] buff = florr.Select(input => (long)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            long[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (long)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftDATETIME:
                    case FieldType.ftLONGINTEGER:
                        // DATETIME arrays come back as raw seconds counts, just like LONGINTEGER.
                        // Conversion to DateTime is left to the caller, as GetColumnConverter does
                        // for array targets.
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new long[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Eight-byte elements already match long, so the copied array is
                            // returned directly.
                            return florr;
                        };

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to long[] from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read float values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<float> GetFloatFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        // int to float rounds once values pass 2^24 in magnitude; for example,
                        // 16777217 becomes 16777216.
                        return (reader) => (float)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftSHORTINT:
                        return (reader) => (float)BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftTINYINT:
                        return (reader) => (float)reader._buffer[reader._columnOffsets[colIndex]];

                    case FieldType.ftFLOAT:
                        return (reader) => (float)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftDOUBLE:
                        return (reader) => (float)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftLONGINTEGER:
                        // long to float rounds in the same way; only integers up to 2^24 in
                        // magnitude are guaranteed to be exact.
                        return (reader) => (float)BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]);

                    // BOOLEAN, CHAR_N, DATETIME and GUID columns have no float reading and end up
                    // here.
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to float from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read float array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<float[]> GetFloatArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read off float
                var converter = GetFloatFieldReader(recordName, columnName);

                // A scalar column is wrapped as a one-element float array.
                return (reader) => new float[] { converter(reader) };
            }

            int minLength = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new int[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            float[] buff = florr.Select(input => (float)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftSHORTINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            float[] buff = florr.Select(input => (float)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            float[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (float)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftFLOAT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            float[] buff = new float[numElements];
                            // Stored floats already match the requested type, so the bytes are
                            // copied straight into the result.
                            Buffer.BlockCopy(reader._buffer, offset + 2, buff, 0, numElements * minLength);
                            return buff;
                        }; ;

                    case FieldType.ftDOUBLE:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new double[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each double is rounded to the nearest float, and values beyond
                            // float's range become infinity.
                            float[] buff = florr.Select(input => (float)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftLONGINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new long[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each long element is rounded to the nearest float.
                            float[] buff = florr.Select(input => (float)input).ToArray();
                            return buff;
                        }; ;

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to float[] from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read double values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<double> GetDoubleFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        // int to double is exact for every int value.
                        return (reader) => (double)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftSHORTINT:
                        return (reader) => (double)BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftTINYINT:
                        return (reader) => (double)reader._buffer[reader._columnOffsets[colIndex]];

                    case FieldType.ftFLOAT:
                        return (reader) => (double)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftDOUBLE:
                        return (reader) => (double)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);

                    case FieldType.ftLONGINTEGER:
                        // long to double is exact only up to 2^53 in magnitude; for example,
                        // 9007199254740993 becomes 9007199254740992.
                        return (reader) => (double)BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]);

                    default:
                        // BOOLEAN, CHAR_N, DATETIME and GUID columns have no double reading and
                        // end up here.
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to double from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read double array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<double[]> GetDoubleArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read off float
                var converter = GetDoubleFieldReader(recordName, columnName);

                // A scalar column is read by the double scalar reader and wrapped as a one-element
                // array.
                return (reader) => new double[] { converter(reader) };
            }

            int minLength = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new int[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each int element converts exactly to double.
                            double[] buff = florr.Select(input => (double)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftSHORTINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new short[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            double[] buff = florr.Select(input => (double)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            double[] buff = reader._buffer.Skip(offset + 2).Take(numElements).Select(input => (double)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftFLOAT:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new float[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            double[] buff = florr.Select(input => (double)input).ToArray();
                            return buff;
                        }; ;

                    case FieldType.ftDOUBLE:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new double[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Stored doubles already match the requested type, so the copied array
                            // is returned directly.
                            return florr;
                        }; ;

                    case FieldType.ftLONGINTEGER:
                        return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            var florr = new long[numElements];
                            Buffer.BlockCopy(reader._buffer, offset + 2, florr, 0, numElements * minLength);
                            // Each long element is converted to double and rounds beyond 2^53 in
                            // magnitude.
                            double[] buff = florr.Select(input => (double)input).ToArray();
                            return buff;
                        }; ;

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to double[] from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read Guid values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<Guid> GetGuidFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftGUID:
                        return (reader) =>
                        {
                            // The Guid(byte[]) constructor needs an array of exactly 16 bytes, so
                            // the bytes are copied out of the record first. The byte order within
                            // the GUID follows that constructor's layout.
                            byte[] buff = new byte[16];
                            Array.Copy(reader._buffer, reader._columnOffsets[colIndex], buff, 0, 16);
                            return new Guid(buff);
                        };

                    default:
                        // Only GUID columns can be read as Guid.
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to guid from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read guid array values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<Guid[]> GetGuidArrayFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];
            var isArray = (colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0;
            if (!isArray)
            {
                // read off float
                var converter = GetGuidFieldReader(recordName, columnName);

                return (reader) => new Guid[] { converter(reader) };
            }

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftGUID:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            var numElements = BitConverter.ToInt16(reader._buffer, offset);
                            // This skips the 16-bit element count, after which the GUIDs follow
                            // back to back.
                            offset += 2;
                            // One scratch array is reused for every element. This works because
                            // each Guid copies the bytes into its own value, so later overwrites
                            // do not change earlier results.
                            byte[] asBuff = new byte[16];
                            Guid[] buff = new Guid[numElements];
                            for (int i = 0; i < numElements; i++)
                            {
                                Array.Copy(reader._buffer, offset, asBuff, 0, 16);
                                buff[i] = new Guid(asBuff);
                                // Elements are stepped by a fixed 16 bytes here, not by
                                // columnLength.
                                offset += 16;
                            }

                            return buff;
                        };

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot assign to guid[] from variable length field");
            }
        }

        /// <summary>
        /// Return a function that can be used to read string values for the specified column from the file
        /// </summary>
        /// <param name="recordName">Record name in file</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Delegate</returns>
        public FieldReaderHandler<string> GetStringFieldReader(string recordName, string columnName)
        {
            var recordSchema = _tableData[recordName];
            var colIndex = recordSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }

            var colDesc = recordSchema.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                {
                    // A fixed-width string occupies exactly columnLength bytes in the record,
                    // padded at the end with NULs.
                    int length = colDesc.columnLength;
                    switch (colDesc.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            // The bytes are decoded as ASCII, with bytes above 0x7F becoming '?',
                            // and trailing NULs are trimmed. For example, a width-8 column holding
                            // "abc" plus five NULs reads as "abc". NULs followed by other
                            // characters are kept.
                            return (reader) => Encoding.ASCII.GetString(reader._buffer, reader._columnOffsets[colIndex], length).TrimEnd(new char[] { '\0' });

                        default:
                            // Only CHAR_N columns can be read as strings; numbers are not
                            // formatted into text here.
                            throw new ArgumentOutOfRangeException("Cannot assign to string");
                    }
                }
            }
            else
            {
                {
                    switch (colDesc.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            return (reader) =>
                            {
                                var offset = reader._columnOffsets[colIndex];
                                // A variable-length string carries a 16-bit byte count in front of
                                // its text.
                                var len = BitConverter.ToInt16(reader._buffer, offset);
                                // No NUL trimming is done here; the prefix decides exactly how
                                // many bytes belong to the string. A negative prefix makes
                                // GetString throw ArgumentOutOfRangeException.
                                return Encoding.ASCII.GetString(reader._buffer, offset + 2, len);
                            };

                        default:
                            throw new ArgumentOutOfRangeException("Cannot assign to string");
                    }
                }

            }
        }

        /// <summary>
        /// The 'ColumnConverter' type can be invoked to retrieve data from a record reader. 
        /// </summary>
        /// <param name="reader">RecordReader containing data</param>
        /// <param name="outObj">Object to put data into</param>
        /// <typeparam name="T">Record type</typeparam>
        private delegate void ColumnConverter<T>(RecordReader reader, T outObj);

        /// <summary>
        /// Gets a function that can be called with a RecordReader and will fill in a struct with the contents of one record
        /// </summary>
        /// <typeparam name="T">Structure to put data into</typeparam>
        /// <param name="properties">Property reflections (so don't waste time recomputing for each record)</param>
        /// <param name="fields">Field reflections (so don't waste time recomputing for each record)</param>
        /// <param name="recordName">Record name</param>
        /// <param name="columnName">Column name</param>
        /// <param name="outputSchema">Output destination schema</param>
        /// <returns>Column converter</returns>
        private ColumnConverter<T> GetColumnConverter<T>(Dictionary<string, System.Reflection.PropertyInfo> properties, Dictionary<string, System.Reflection.FieldInfo> fields, string recordName, string columnName, SchemaColumnDescription outputSchema)
        {
            System.Reflection.FieldInfo curField;
            // Converters are chosen by member, and fields are checked first. If a field and a
            // property carry the same column name, only the field is written.
            if (fields.TryGetValue(columnName, out curField))
            {
                // The branch is chosen from outputSchema, the target type's own description of the
                // column, while the chosen reader checks the file's description and converts. So a
                // file column stored as SHORTINT can still fill an int member if the target schema
                // says INTEGER.
                if ((outputSchema.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            {
                                var fieldReader = GetStringFieldReader(recordName, columnName);
                                // Each returned lambda closes over the reader delegate and the
                                // FieldInfo. The schema lookup and switch therefore run once per
                                // column, and only the decode and SetValue run per record.
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                // Dates are stored as seconds, and the outer ConvertToDateTime
                                // returns local time. For example, 86400 becomes midnight of
                                // 0001-01-02 UTC, expressed in the machine's time zone.
                                return (reader, outObj) => { var secondsSince = fieldReader(reader); var val = ConvertToDateTime(secondsSince); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntFieldReader(recordName, columnName);
                                // FieldInfo.SetValue does not convert a boxed int into a uint
                                // field; it throws ArgumentException. uint members therefore get
                                // an explicit cast, and in the default unchecked context a stored
                                // -1 becomes 4294967295.
                                if (curField.FieldType == typeof(uint))
                                {
                                    return (reader, outObj) => { var val = (uint)fieldReader(reader); curField.SetValue(outObj, val); };
                                }

                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftTINYINT:
                            {
                                  var fieldReader = GetShortFieldReader(recordName, columnName);
                                  // TINYINT targets are read through the short reader and narrowed
                                  // to byte, so the member must be byte-typed. A value of 300
                                  // coming from a wider file column keeps only its low byte, 44.
                                  return (reader, outObj) => { var val = (byte)fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftUNKNOWN:
                        default:
                            // Target types outside the listed cases, including ftUNKNOWN, throw
                            // ArgumentOutOfRangeException without a message.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // Array targets use the array readers, which also accept scalar file columns
                    // by wrapping them in one-element arrays.
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                // Each stored seconds value is converted separately, giving a
                                // DateTime[] in local time.
                                return (reader, outObj) => { var val = fieldReader(reader).Select(secondsSince => ConvertToDateTime(secondsSince)).ToArray(); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftTINYINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                // Elements come from the short array reader and are narrowed to
                                // byte so they can fill a byte[] member.
                                return (reader, outObj) => { var val = fieldReader(reader).Select(s => (byte)s).ToArray(); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curField.SetValue(outObj, val); };
                            }

                        case FieldType.ftUNKNOWN:
                        default:
                            // CHAR_N array targets have no case of their own and end up here as
                            // well.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            System.Reflection.PropertyInfo curProperty;
            // Properties are consulted only when no field claimed the column name. This half
            // mirrors the field half, and SetValue receives null index arguments because the
            // mapped members are plain, non-indexed properties.
            if (properties.TryGetValue(columnName, out curProperty))
            {
                if ((outputSchema.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {

                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            {
                                var fieldReader = GetStringFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return (reader, outObj) => { var secondsSince = fieldReader(reader); var val = ConvertToDateTime(secondsSince); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntFieldReader(recordName, columnName);
                                if (curProperty.PropertyType == typeof(uint))
                                {
                                    // uint properties need the same explicit cast as uint fields,
                                    // because reflection will not convert a boxed int into a uint.
                                    return (reader, outObj) => { var val = (uint)fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                                }

                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftTINYINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                // As with fields, the short value is narrowed to byte for TINYINT
                                // targets.
                                return (reader, outObj) => { var val = (byte)fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftUNKNOWN:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                // Each element is converted to a local-time DateTime before the
                                // array is assigned.
                                return (reader, outObj) => { var val = fieldReader(reader).Select(secondsSince => ConvertToDateTime(secondsSince)).ToArray(); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftTINYINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                // The short elements are narrowed to fill a byte[] property.
                                return (reader, outObj) => { var val = fieldReader(reader).Select(s => (byte)s).ToArray(); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidArrayFieldReader(recordName, columnName);
                                return (reader, outObj) => { var val = fieldReader(reader); curProperty.SetValue(outObj, val, null); };
                            }

                        case FieldType.ftUNKNOWN:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // A column that no public field or property maps gives null. ReadTable skips null
            // converters, so such columns are simply not read.
            return null;
        }

        /// <summary>
        /// Convert from seconds since 1/0/0 to a Datetime
        /// </summary>
        /// <param name="secondsSince">Seconds since 1/0/0</param>
        /// <returns>Datetime</returns>
        public static DateTime ConvertToDateTime(long secondsSince)
        {
            // Stored dates count whole seconds from midnight of 0001-01-01 UTC; for example, 3600
            // gives 01:00 on that day. AddSeconds throws ArgumentOutOfRangeException when the
            // result falls outside DateTime's range, which includes every negative count.
            var start = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToLocalTime shifts the value into the machine's time zone and marks it Local.
            // RecordReader's own ConvertToDateTime keeps UTC, so the same stored date differs
            // between ReadTable's converter path and GetRecords<T> or RecordReader.ReadValue.
            return start.AddSeconds(secondsSince).ToLocalTime();
        }

        /// <summary>
        /// Read all records from the reader as an IEnumerable of T
        /// Not efficient: calls reflection for each record.
        /// </summary>
        /// <typeparam name="T">Table type</typeparam>
        /// <returns>The table</returns>
        public IEnumerable<T> ReadTable<T>() where T : new()
        {
            // ReadTable is an iterator, so nothing here, including the attribute checks, runs
            // until the caller starts enumerating. A missing attribute therefore surfaces on the
            // first MoveNext, not at the call.
            Type tType = typeof(T);

            // Get the table name and version from attributes
            var attributes = tType.GetCustomAttributes(false);
            // Only attributes declared directly on T are searched, since inherited ones are
            // excluded, and the first TableNameAttribute found supplies the table name.
            string tableName = attributes.Select(attr => new { ob = attr, tn = attr as TableNameAttribute }).Where(d => d.tn != null).Select(d => d.tn.Name).FirstOrDefault();
            if (tableName == null)
            {
                throw new ArgumentException("ReadTable called for class with no TableName", tType.Name);
            }

            // TableVersionAttribute is required as well, because its Major and Minor values decide
            // below whether the direct struct read can be used.
            var tableVersion = attributes.Select(attr => new { ob = attr, tn = attr as TableVersionAttribute }).Where(d => d.tn != null).Select(d => d.tn).FirstOrDefault();
            if (tableVersion == null)
            {
                throw new ArgumentException("TableVersionAttribute not found", tType.Name);
            }

            // Find the record
            var recordSchema = this.GetRecordSchema(tableName);
            // An unknown table gives null here, and the sequence then ends empty without any
            // error.
            if (recordSchema != null)
            {
                // outputSchema describes the columns of the target type; it drives which
                // converters are built on the slower path.
                var outputSchema = RecordSchema.GetSchema(tType);
                // The direct read below needs all of the following: matching major and minor
                // versions, a file record length equal to this marshalled size, and fixed-length
                // layouts on both sides. Each record is then marshalled straight into T, so T's
                // unmanaged layout must match the stored bytes exactly; otherwise the per-column
                // path runs.
                var recordLength = Marshal.SizeOf(tType);

                // Check versions match and whether they are simple
                if (recordSchema.majorVersion == tableVersion.Major && recordSchema.minorVersion == tableVersion.Minor && recordSchema.recordLength == recordLength && !recordSchema.isVariable && !outputSchema.isVariable)
                {
                    // perform simple read
                    using (var inFile = new FileStream(this._pathname, FileMode.Open, FileAccess.Read))
                    {
                        if (!recordSchema.isVariable)
                        {
                            // Fixed-length records lie back to back starting at dataTableOffset.
                            inFile.Seek(recordSchema.dataTableOffset, SeekOrigin.Begin);
                            for (int i = 0; i < recordSchema.recordCount; i++)
                            {
                                T curRecord;
                                // Each call reads exactly Marshal.SizeOf(T) bytes, which equals
                                // recordLength here, so successive calls step from one record to
                                // the next. A file shorter than its record count claims makes
                                // ReadStruct throw InvalidDataException.
                                ReadStruct(inFile, out curRecord);
                                // Yielding inside the using block keeps the file open until the
                                // enumeration finishes or its enumerator is disposed.
                                yield return curRecord;
                            }
                        }
                    }
                }
                else
                {
                    // Find out what readers we need
                    // Get property/field info
                    var properties = tType.GetProperties().SelectMany(prop => prop.GetCustomAttributes(typeof(ColumnNameAttribute), false).Select(attr => new { prop = prop, attr = attr })).Select(d => new { prop = d.prop, colAttr = d.attr as ColumnNameAttribute }).Select(t => new System.Tuple<string, System.Reflection.PropertyInfo>(t.colAttr.Name, t.prop)).ToDictionary(t => t.Item1, t => t.Item2);
                    // Only public fields and properties that carry ColumnNameAttribute are mapped,
                    // keyed by the attribute's Name. ToDictionary throws ArgumentException if two
                    // fields, or two properties, claim the same column name.
                    var fields = tType.GetFields().SelectMany(field => field.GetCustomAttributes(typeof(ColumnNameAttribute), false).Select(attr => new { field = field, attr = attr })).Select(d => new { field = d.field, colAttr = d.attr as ColumnNameAttribute }).Select(t => new Tuple<string, System.Reflection.FieldInfo>(t.colAttr.Name, t.field)).ToDictionary(t => t.Item1, t => t.Item2);

                    // Get column readers
                    var columnConverters = new List<ColumnConverter<object>>();
                    // The loop follows the target type's columns. Columns that the file schema
                    // lacks are skipped, so their members keep whatever T's parameterless
                    // constructor set.
                    foreach (var columnInfo in outputSchema.Columns)
                    {
                        if (recordSchema.HasColumn(columnInfo.Key))
                        {
                            // Converters are built once per enumeration; per record only the
                            // decode and the reflection SetValue run.
                            var reader = GetColumnConverter<object>(properties, fields, tableName, columnInfo.Key, columnInfo.Value);
                            if (reader != null)
                            {
                                columnConverters.Add(reader);
                            }
                        }
                    }

                    // read table row by row, column by column applying conversions as we go
                    foreach (var bufferReader in GetRecords(tableName)) 
                    {
                    	// The record is boxed once and every converter writes into that same box.
                    	// For a struct T, SetValue on a variable of type T would act on a
                    	// temporary boxed copy and lose the writes, so the box is what keeps them.
                    	object val = new T();

                        foreach (var conv in columnConverters)
                        {
                            // Converters run in the target schema's column order, and each one
                            // writes a different member.
                            conv(bufferReader, val);
                        }

                        // Unboxing hands back the filled-in record, which for a struct is a copy
                        // of the box's contents.
                        yield return (T)val;
                    }
                }
            }
        }

        /// <summary>
        /// Obtains the schema that defines the format of the table
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Schema</returns>
        public RecordSchema GetRecordSchema(string tableName)
        {
            RecordSchema r;
            // TryGetValue leaves r null for an unknown table, so this method returns null instead
            // of throwing.
            _tableData.TryGetValue(tableName, out r);
            return r;
        }

        /// <summary>
        /// Obtains the schema that defines the format of the table specified by type T
        /// </summary>
        /// <typeparam name="T">Table type</typeparam>
        /// <returns>Schema</returns>
        public RecordSchema GetRecordSchema<T>()
        {
            var type = typeof(T);
            var recordName = GetTableName(type);
            return GetRecordSchema(recordName);
        }

        /// <summary>
        /// Returns true if a table with the specified name is present in the file
        /// </summary>
        /// <param name="tableName">Table name to check for</param>
        /// <returns>True if table can be read</returns>
        public bool HasTable(string tableName)
        {
            return _tableData.ContainsKey(tableName);
        }

        /// <summary>
        /// Returns the schema for a specified table
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Map from column name to schema description</returns>
        public SellaTra.Collections.OrderedDictionary<string, SchemaColumnDescription> GetColumnSchema(string tableName)
        {
            RecordSchema r;
            if (_tableData.TryGetValue(tableName, out r))
            {
                // This returns the schema's own Columns collection, not a copy, so changes made
                // through it affect every later reader of the table.
                return r.Columns;
            }

            return null;
        }

        /// <summary>
        /// Set from the TOC header's fixed-width name, with trailing NULs removed.
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// Table names in TOC order; TableNames[i] names the table whose columns are listed in
        /// ColumnNames[i].
        /// </summary>
        public string[] TableNames { get; set; }

        /// <summary>
        /// For each table, its column names in the order the columns are stored within a record.
        /// </summary>
        public string[][] ColumnNames { get; set; }

        /// <summary>
        /// Reads a struct that begins with a descriptor
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="inFile">File stream</param>
        /// <param name="structToRead">Structure that is read</param>
        /// <param name="majorVersion">Expected major version (for version checking)</param>
        private void ReadStructByDescriptor<T>(FileStream inFile, out T structToRead, int majorVersion)
        {
            // Each descriptor-prefixed section starts with a StructDescriptor that gives the
            // writer's major version and the byte length of the struct that follows.
            StructDescriptor tocSecHeader;
            this.ReadStruct(inFile, out tocSecHeader);

            // Only a newer major version is refused; equal or older versions are read with this
            // program's layout.
            if (tocSecHeader.majorVersion > majorVersion)
            {
                throw new ArgumentException(" Cannot read binary file: it  is generated by a newer program. ");
            }

            // Reading structLen bytes rather than Marshal.SizeOf(T) keeps the stream aligned with
            // what was written. If structLen is 24 and T marshals to 32 bytes, T's last 8 bytes
            // stay zero. If structLen is 40, all 40 bytes are consumed and the extra 8 are
            // ignored.
            this.ReadStruct(inFile, out structToRead, (int)tocSecHeader.structLen);
        }

        /// <summary>
        /// Reads the database information into more useable sturctures
        /// </summary>
        private void Initialize()
        {
            // Read in the database structs

            ReadDbStructs();
        }

        /// <summary>
        /// Convert from recordset data type to c# type
        /// </summary>
        /// <param name="colDesc">Column Description</param>
        /// <returns>C# type</returns>
        private Type GetColumnType(SchemaColumnDescription colDesc)
        {
            switch (colDesc.columnFieldType)
            {
                case FieldType.ftINTEGER:
                    return typeof(int);

                case FieldType.ftSHORTINT:
                    return typeof(Int16);

                case FieldType.ftTINYINT:
                    return typeof(sbyte);

                case FieldType.ftFLOAT:
                    return typeof(float);

                case FieldType.ftDOUBLE:
                    return typeof(double);

                case FieldType.ftBOOLEAN:
                    return typeof(bool);

                case FieldType.ftCHAR_N:
                    return typeof(string);

                case FieldType.ftDATETIME:
                    return typeof(System.DateTime);

                case FieldType.ftLONGINTEGER:
                    return typeof(Int64);

                default:
                    throw new ArgumentOutOfRangeException("Bad field type");
            }
        }

        /// <summary>
        /// Get the table name specified by the attribute on T
        /// </summary>
        /// <param name="type">Type to check for attribute</param>
        /// <returns>Name from attribute</returns>
        public string GetTableName(Type type)
        {
            // Only attributes declared directly on the type are searched.
            var attributes = type.GetCustomAttributes(typeof(TableNameAttribute), false);
            string tableName = attributes.Select(attr => new { ob = attr, tn = attr as TableNameAttribute }).Where(d => d.tn != null).Select(d => d.tn.Name).FirstOrDefault();
            if (tableName == null)
            {
                // Callers such as GetRecordCount<T>, GetRecordSchema<T> and GetRecords<T> all fail
                // here when the attribute is absent.
                throw new ArgumentException("TableName attribute not found", "type");
            }

            return tableName;
        }

        /// <summary>
        /// Read all records from the reader as an IEnumerable of T
        /// </summary>
        /// <typeparam name="T">Record data type</typeparam>
        /// <returns>Records</returns>
        public IEnumerable<T> GetRecords<T>() where T : new()
        {
            // GetRecords<T> is also an iterator, so the attribute check below runs only on the
            // first MoveNext.
            var type = typeof(T);

            var tableName = GetTableName(type);
            RecordSchema recordSchema;
            // An unknown table name makes the sequence end empty.
            if (_tableData.TryGetValue(tableName, out recordSchema))
            {
                // Unlike ReadTable, members are found through GetMembers, which includes
                // non-public instance members. Only members whose ColumnNameAttribute names a
                // column present in the file are kept, each paired with the file's description of
                // that column. The list is built once per enumeration.
                var mapping = type.GetMembers(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                    .SelectMany(memberInfo => memberInfo.GetCustomAttributes(typeof(ColumnNameAttribute), false).Select(attr => new { memberInfo = memberInfo, attr = attr }))
                    .Select(d => new { member = d, colAttr = d.attr as ColumnNameAttribute })
                    .Where(d => d.colAttr != null && recordSchema.Columns.ContainsKey(d.colAttr.Name))
                    .Select(d => new { Name = d.colAttr.Name, memberInfo = d.member.memberInfo, ColumnDescription = recordSchema.Columns[d.colAttr.Name] })
                    .ToList();

                // Each RecordReader brings its own offset list, which differs from record to
                // record in variable-length tables.
                foreach (var buffer in GetRecords(tableName))
                {
                    // The record is boxed so that reflection writes land in one object, even when
                    // T is a struct.
                    object obj = new T();
                    for (int i = 0; i < mapping.Count; ++i)
                    {
                        var mapInfo = mapping[i];
                        // ReadField converts the decoded value with Convert.ChangeType, so an
                        // INTEGER column can fill a long or string member. The offset is looked up
                        // by name for each member of each record.
                        buffer.ReadField(obj, mapInfo.ColumnDescription, buffer.ColOffset(mapInfo.Name), mapInfo.memberInfo);
                    }

                    yield return (T)obj;
                }
            }
        }

        /// <summary>
        /// Get the number of records in the file
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Record count</returns>
        public uint GetRecordCount(string tableName)
        {
            // An unknown table reports 0, the same as an empty table; HasTable tells the two
            // apart.
            uint recordCnt = 0;
            RecordSchema recordSchema;
            if (_tableData.TryGetValue(tableName, out recordSchema))
            {
                recordCnt = recordSchema.recordCount;
            }

            return recordCnt;
        }

        /// <summary>
        /// Read in all record data as raw byte arrays
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Enumerable of byte arrays (one per record)</returns>
        public IEnumerable<byte[]> GetRecordData(string tableName)
        {
            // The file is opened only when enumeration begins. The using block closes it when the
            // loop ends, when it throws, or when the enumerator is disposed early, for example by
            // breaking out of a foreach.
            using (var infile = new FileStream(this._pathname, FileMode.Open, FileAccess.Read))
            {
                RecordSchema schema;
                // An unknown table yields nothing.
                if (_tableData.TryGetValue(tableName, out schema))
                {
                    // If file is fixed-record length recordset, then simply step throigh and return each record as a 
                    // byte array
                    if (!schema.isVariable)
                    {
                        // Fixed-length records lie back to back starting at dataTableOffset.
                        infile.Seek(schema.dataTableOffset, SeekOrigin.Begin);
                        // Checking before the loop means a corrupt record count throws
                        // InvalidDataException up front. For example, with 1000 bytes left after
                        // the seek and recordLength 100, up to 10 records pass and 11 throw.
                        EnsureWithinFile(infile, schema.recordCount, schema.recordLength);

                        for (int i = 0; i < schema.recordCount; i++)
                        {
                            // A new buffer is made for every record, so arrays already handed out
                            // are never overwritten.
                            var buffer = new byte[schema.recordLength];

                            infile.Read(buffer, 0, buffer.Length);

                            yield return buffer;
                        }
                    }
                    else
                    {
                        // File is variable-record length, so need to first read in index for record locations

                        // Read in index
                        infile.Seek(schema.indexTableOffset, SeekOrigin.Begin);
                        IndexTableHeader indexTableHeader;
                        // The index section starts at indexTableOffset with a descriptor-prefixed
                        // IndexTableHeader of major version 1 or lower, and the index lines follow
                        // it directly.
                        this.ReadStructByDescriptor(infile, out indexTableHeader, 1);

                        // Each index line must be at least eight bytes long, because its first
                        // eight bytes hold the record's start position in the file.
                        if (indexTableHeader.indexLineLength < sizeof(long))
                        {
                            throw new InvalidDataException("Bad index line length");
                        }

                        // All index lines are checked to fit in the file before the buffer is
                        // allocated. The long cast below keeps the size product from overflowing
                        // int.
                        EnsureWithinFile(infile, schema.recordCount, indexTableHeader.indexLineLength);

                        // Read in the index table in one go
                        var buffer = new byte[(long)indexTableHeader.indexLineLength * schema.recordCount];
                        infile.Read(buffer, 0, buffer.Length);

                        var indexTable = new long[schema.recordCount];

                        int bufOffset = 0;
                        for (int i = 0; i < indexTable.Length; ++i)
                        {
                            // Only the first eight bytes of each line are used, while bufOffset
                            // steps by the full line length. With a line length of 16, positions
                            // are read at bytes 0, 16, 32 and so on.
                            indexTable[i] = BitConverter.ToInt64(buffer, bufOffset);
                            bufOffset += (int)indexTableHeader.indexLineLength;
                        }

                        // Read records, using buffer sizes from index information
                        for (int i = 0; i < schema.recordCount; i++)
                        {
                            // Records are visited in index order, each one by an absolute seek.
                            infile.Seek(indexTable[i], SeekOrigin.Begin);
                            int length = 0;
                            if (i < schema.recordCount - 1)
                            {
                                // A record's length is the gap to the next record's start, so
                                // records must be stored in the same order as the index.
                                length = (int)(indexTable[i + 1] - indexTable[i]);
                            }
                            else
                            {
                                // At end of table, need to know end position - in index table header
                                length = (int)(schema.indexTableOffset - indexTable[i]);
                            }

                            // Index entries that go backwards, point before the start of the file
                            // or run past its end are rejected with InvalidDataException before
                            // any buffer is allocated.
                            if (length < 0 || indexTable[i] < 0 || indexTable[i] + length > infile.Length)
                            {
                                throw new InvalidDataException("Record extends beyond end of file");
                            }

                            // A new buffer is made per record, so earlier results stay intact.
                            buffer = new byte[length];
                            infile.Read(buffer, 0, buffer.Length);

                            yield return buffer;
                        }
                    } // close is variable
                }
            }
        }

        /// <summary>
        /// Read all records from the file, one by one, returning a RecordReader through which they can be read
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>IEnumerable allowing application to iterate through results</returns>
        public IEnumerable<RecordReader> GetRecords(string tableName)
        {
            // The stream has the same lifetime as in GetRecordData: it opens on the first MoveNext
            // and closes when the enumeration ends or is disposed.
            using (var infile = new FileStream(this._pathname, FileMode.Open, FileAccess.Read))
            {
                RecordSchema schema;
                if (_tableData.TryGetValue(tableName, out schema))
                {
                    if (!schema.isVariable)
                    {
                        // Calculate column offsets
                        var columnOffsets = new List<int>(schema.Columns.Count);
                        int offset = 0;
                        foreach (var colDesc in schema.Columns.Values)
                        {
                            columnOffsets.Add(offset);
                            offset += colDesc.columnLength;
                        }

                        // If file is fixed-record length recordset, then simply step through and return each record as a 
                        // RecordReader with column offsets calculated
                        infile.Seek(schema.dataTableOffset, SeekOrigin.Begin);
                        // A corrupt record count throws here, before any record is yielded.
                        EnsureWithinFile(infile, schema.recordCount, schema.recordLength);

                        for (int i = 0; i < schema.recordCount; i++)
                        {
                            // Each record gets a fresh buffer, so a RecordReader stays valid after
                            // the enumeration moves on.
                            var buffer = new byte[schema.recordLength];

                            infile.Read(buffer, 0, buffer.Length);

                            yield return new RecordReader(buffer, schema.Columns, columnOffsets);
                        }
                    }
                    else
                    {
                        // File is variable-record length, so need to first read in index for record locations

                        // Read in index
                        infile.Seek(schema.indexTableOffset, SeekOrigin.Begin);
                        IndexTableHeader indexTableHeader;
                        // The index is read exactly as in GetRecordData: a descriptor-prefixed
                        // header, then fixed-length lines whose first eight bytes are record start
                        // positions.
                        this.ReadStructByDescriptor(infile, out indexTableHeader, 1);

                        if (indexTableHeader.indexLineLength < sizeof(long))
                        {
                            throw new InvalidDataException("Bad index line length");
                        }

                        EnsureWithinFile(infile, schema.recordCount, indexTableHeader.indexLineLength);

                        // Read in the index table in one go
                        var buffer = new byte[(long)indexTableHeader.indexLineLength * schema.recordCount];
                        infile.Read(buffer, 0, buffer.Length);

                        var indexTable = new long[schema.recordCount];

                        int bufOffset = 0;
                        for (int i = 0; i < indexTable.Length; ++i)
                        {
                            indexTable[i] = BitConverter.ToInt64(buffer, bufOffset);
                            bufOffset += (int)indexTableHeader.indexLineLength;
                        }

                        // Read table row by row
                        for (int i = 0; i < schema.recordCount; i++)
                        {
                            infile.Seek(indexTable[i], SeekOrigin.Begin);
                            int length = 0;
                            if (i < schema.recordCount - 1)
                            {
                                // The length is the gap to the next indexed start; the last record
                                // ends at indexTableOffset.
                                length = (int)(indexTable[i + 1] - indexTable[i]);
                            }
                            else
                            {
                                // At end of table, need to know end position - in index table header
                                length = (int)(schema.indexTableOffset - indexTable[i]);
                            }

                            // Corrupt index entries throw InvalidDataException before the buffer
                            // is allocated.
                            if (length < 0 || indexTable[i] < 0 || indexTable[i] + length > infile.Length)
                            {
                                throw new InvalidDataException("Record extends beyond end of file");
                            }

                            buffer = new byte[length];
                            infile.Read(buffer, 0, buffer.Length);

                            // Variable-length records need their offsets worked out per record,
                            // because array counts and string lengths inside the record move every
                            // later column.
                            var columnOffsets = new List<int>(schema.Columns.Count);
                            int offset = 0;
                            foreach (var colDesc in schema.Columns.Values)
                            {
                                columnOffsets.Add(offset);

                                // An array column holds a 16-bit element count followed by that
                                // many elements of columnLength bytes. For example, an INTEGER
                                // array of 3 elements with columnLength 4 takes 2 + 12 = 14 bytes.
                                // The array flag is tested first, so a column carrying both flags
                                // is sized as an array.
                                if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0)
                                {
                                    var numElements = BitConverter.ToInt16(buffer, offset);
                                    offset += 2;
                                    offset += colDesc.columnLength * numElements;
                                }
                                else if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                                {
                                    // A variable-length column holds a 16-bit byte count followed
                                    // by that many bytes, so a 5-byte string takes 7 bytes in all.
                                    offset += BitConverter.ToInt16(buffer, offset);
                                    offset += 2;
                                }
                                else
                                {
                                    // A plain column takes exactly its schema width.
                                    offset += colDesc.columnLength;
                                }
                            }

                            // Each RecordReader here gets its own offset list, matching its own
                            // record's layout.
                            yield return new RecordReader(buffer, schema.Columns, columnOffsets);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads in the database structures from the start of the file and converts 
        /// them into more user friendly forms
        /// </summary>
        private void ReadDbStructs()
        {
            using (var infile = new FileStream(this._pathname, FileMode.Open, FileAccess.Read))
            {
                TocHeader tocHeader;
                // The TOC header sits at the start of the file and must have major version 1 or
                // lower.
                this.ReadStructByDescriptor(infile, out tocHeader, 1);
                // The database name is fixed-width ASCII, padded at the end with NULs, which are
                // trimmed.
                this.DbName = System.Text.Encoding.ASCII.GetString(tocHeader.dbName).TrimEnd('\0');

                // The table count is checked against the remaining file size before any array is
                // sized from it, so a corrupt count throws InvalidDataException instead of
                // allocating huge arrays.
                EnsureWithinFile(infile, tocHeader.numberOfTables, tocHeader.tocLineLength);
                var tocLines = new TocLine[tocHeader.numberOfTables];
                TableNames = new string[tocLines.Length];
                ColumnNames = new string[tocLines.Length][];
                for (int i = 0; i < tocLines.Length; ++i)
                {
                    // TOC lines follow the header back to back, each tocLineLength bytes long,
                    // which may differ from the marshalled size of TocLine; shorter lines leave
                    // trailing fields zero.
                    this.ReadStruct(infile, out tocLines[i], (int)tocHeader.tocLineLength);
                    // The trimmed name becomes both the public table name and the key in
                    // _tableData.
                    TableNames[i] = System.Text.Encoding.ASCII.GetString(tocLines[i].tableName).TrimEnd('\0');
                }

                // Seek to next section
                infile.Seek(tocHeader.schemaSectionOffset, SeekOrigin.Begin);

                // Read schema 
                var schemaDescriptions = new SchemaColumnDescription[tocLines.Length][];
                SchemaHeader schemaHeader;
                // The schema header supplies the byte sizes of the table descriptions and column
                // descriptions used below.
                this.ReadStructByDescriptor(infile, out schemaHeader, 1);
                for (int i = 0; i < tocLines.Length; ++i)
                {
                    // Each table's schema block is found through its own TOC line, so the blocks
                    // need not be contiguous or in TOC order.
                    infile.Seek(tocLines[i].schemaOffset, SeekOrigin.Begin);
                    SchemaTableDescription schemaTableDescr;
                    this.ReadStruct(infile, out schemaTableDescr, (int)schemaHeader.schemaTableDescLength);

                    var recordSchema = new RecordSchema();
                    recordSchema.majorVersion = schemaTableDescr.tableMajorVersion;
                    recordSchema.minorVersion = schemaTableDescr.tableMinorVersion;
                    // The table id comes from the TOC line, not from the schema block.
                    recordSchema.tableId = tocLines[i].tableIndex;

                    // The column count is checked against the remaining bytes before the column
                    // arrays are sized from it.
                    EnsureWithinFile(infile, schemaTableDescr.numberOfColumns, schemaHeader.schemaColumnDescLength);
                    schemaDescriptions[i] = new SchemaColumnDescription[schemaTableDescr.numberOfColumns];
                    ColumnNames[i] = new string[schemaTableDescr.numberOfColumns];
                    for (int j = 0; j < schemaTableDescr.numberOfColumns; ++j)
                    {
                        this.ReadStruct(infile, out schemaDescriptions[i][j], (int)schemaHeader.schemaColumnDescLength);

                        var colName = System.Text.Encoding.ASCII.GetString(schemaDescriptions[i][j].columnName).TrimEnd('\0');
                        ColumnNames[i][j] = colName;
                        // Columns are added in stored order. That order drives the offset
                        // calculation in GetRecords and the column index captured by every field
                        // reader.
                        recordSchema.Columns.Add(colName, schemaDescriptions[i][j]);
                    }

                    // Entries are added by name in TOC order, which the positional updates below
                    // depend on.
                    _tableData[TableNames[i]] = recordSchema;
                }

                // Read in data header
                DataHeader[] dataHeaders = new DataHeader[tocLines.Length];
                for (int i = 0; i < tocLines.Length; ++i)
                {
                    // In a second pass, each table's data header is located through its TOC line's
                    // dataOffset.
                    infile.Seek(tocLines[i].dataOffset, SeekOrigin.Begin);
                    this.ReadStructByDescriptor(infile, out dataHeaders[i], 1);

                    // The update goes by position i, which is the entry added for TOC line i in
                    // the first pass. The writes reach the stored schema because RecordSchema is a
                    // class; a struct returned from an indexer could not be modified this way.
                    _tableData[i].recordLength = dataHeaders[i].recordLength;
                    _tableData[i].recordCount = dataHeaders[i].numberOfRecords;
                    _tableData[i].indexTableOffset = dataHeaders[i].indexTableOffset;
                    _tableData[i].dataTableOffset = dataHeaders[i].dataTableOffset;
                    // A positive index table offset marks a table read through an index as
                    // variable-length; an offset of zero means fixed-length records at
                    // dataTableOffset.
                    _tableData[i].isVariable = dataHeaders[i].indexTableOffset > 0;
                }
            }
        }

        /// <summary>
        /// Reads a struct from where the file pointer is in the stream
        /// </summary>
        /// <typeparam name="T">Structure type</typeparam>
        /// <param name="infile">Input file</param>
        /// <param name="data">Output data</param>
        private void ReadStruct<T>(System.IO.FileStream infile, out T data)
        {
            // Without an explicit length the marshalled size is used, so the stream advances by
            // exactly one T.
            int lineLength = Marshal.SizeOf(typeof(T));
            this.ReadStruct(infile, out data, lineLength);
        }

        /// <summary>
        /// Reads a struct from where the file pointer is at in the stream
        /// </summary>
        /// <typeparam name="T">Structure type</typeparam>
        /// <param name="infile">Input file</param>
        /// <param name="data">Output data</param>
        /// <param name="lineLength">Length of the structure</param>
        private void ReadStruct<T>(System.IO.FileStream infile, out T data, int lineLength)
        {
            // Negative lengths and lengths past the end of the file are refused before anything is
            // read.
            if (lineLength < 0 || lineLength > infile.Length - infile.Position)
            {
                throw new InvalidDataException("Structure extends beyond end of file");
            }

            // The buffer is at least Marshal.SizeOf(T), so PtrToStructure never reads beyond it
            // even when lineLength is shorter. The unread tail stays zero, which leaves T's
            // trailing fields zero or default.
            var structBuf = new byte[Math.Max(lineLength, Marshal.SizeOf(typeof(T)))];
            infile.Read(structBuf, 0, lineLength);

            // Pinning keeps the garbage collector from moving the array while its address is being
            // used.
            GCHandle gcHandle = GCHandle.Alloc(structBuf, GCHandleType.Pinned);
            try
            {
                data = (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                // The handle is freed in the finally block, so a marshalling exception does not
                // leave the array pinned.
                gcHandle.Free();
            }
        }

        /// <summary>
        /// Throws if the given number of items of the given length cannot fit in the rest of the file
        /// </summary>
        /// <param name="infile">Input file</param>
        /// <param name="count">Number of items</param>
        /// <param name="itemLength">Length of each item</param>
        private static void EnsureWithinFile(System.IO.FileStream infile, long count, long itemLength)
        {
            // The count is compared with the remaining bytes divided by the item length instead of
            // multiplying, so huge counts cannot overflow. An item length of 0 is treated as 1,
            // and a count of 0 always passes. With 100 bytes left and 30-byte items, 3 items pass
            // and 4 throw.
            if (count < 0 || itemLength < 0 || (count > 0 && count > (infile.Length - infile.Position) / Math.Max(itemLength, 1)))
            {
                throw new InvalidDataException("Binary file is truncated or corrupt");
            }
        }

        /// <summary>
        /// Delegate that can be returned as a reader of field data of a particular type
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="reader">RecordReader</param>
        /// <returns>Value at column</returns>
        public delegate T FieldReaderHandler<T>(RecordReader reader);

        /// <summary>
        /// Class that represents a retrieved record
        /// </summary>
        public class RecordReader
        {
            /// <summary>
            /// Holds one whole record. It is public so the delegates returned by the outer
            /// Get...FieldReader methods can decode straight from it.
            /// </summary>
            public byte[] _buffer;
            /// <summary>
            /// This is the table schema's column collection, so position i here matches position i
            /// in the offset list.
            /// </summary>
            private SellaTra.Collections.OrderedDictionary<string, SchemaColumnDescription> _columns;
            /// <summary>
            /// The byte offset of each column within _buffer, by schema position. For fixed-length
            /// tables this list is shared by all records of one enumeration.
            /// </summary>
            public List<int> _columnOffsets;

            /// <summary>
            /// Returns the offset of the specified column in the record
            /// </summary>
            /// <param name="colIndex">Column index</param>
            /// <returns>Offset in bytes</returns>
            public int ColOffset(int colIndex)
            {
                if (colIndex < 0 || colIndex > _columnOffsets.Count)
                {
                    throw new ArgumentException("Bad column index");
                }

                return _columnOffsets[colIndex];
            }

            /// <summary>
            /// Returns the column index for a named column
            /// </summary>
            /// <param name="colName">Column name</param>
            /// <returns>Column index</returns>
            public int ColIndex(string colName)
            {
                // IndexOfKey returns -1 for an unknown name, which is rejected here.
                int colIndex = _columns.IndexOfKey(colName);
                if (colIndex < 0 || colIndex > _columnOffsets.Count)
                {
                    throw new ArgumentException("Bad column name", colName);
                }

                return colIndex;
            }

            /// <summary>
            /// Returns the offset of the specified named column in the record
            /// </summary>
            /// <param name="colName">Column name</param>
            /// <returns>Column offset</returns>
            public int ColOffset(string colName)
            {
                int colIndex = ColIndex(colName);

                return _columnOffsets[colIndex];
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="buffer">Buffer containing record data</param>
            /// <param name="columns">Ordered dictionary mapping column names to schema</param>
            /// <param name="columnOffsets">Map of column index to byte offset in buffer</param>
            public RecordReader(byte[] buffer, SellaTra.Collections.OrderedDictionary<string, SchemaColumnDescription> columns, List<int> columnOffsets)
            {
                // The references are stored as given, so changing the buffer or the offset list
                // afterwards changes what this reader returns.
                _buffer = buffer;
                _columns = columns;
                _columnOffsets = columnOffsets;
            }

            /// <summary>
            /// Determine if a column is present in the record
            /// </summary>
            /// <param name="colName">Column name</param>
            /// <returns>True if column present</returns>
            public bool HasColumn(string colName)
            {
                return _columns.ContainsKey(colName);
            }

            /// <summary>
            /// Gets a string representation of a column value
            /// </summary>
            /// <returns>String representation</returns>
            public IEnumerable<string> GetValuesAsStrings()
            {
                // Yields one string per column, lazily and in schema order. Scalars use ToString,
                // so floating-point values are formatted in the current culture.
                for (int i = 0; i < _columns.Values.Count; ++i)
                {
                    var colDesc = _columns[i];
                    var offset = _columnOffsets[i];

                    if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
                    {
                        yield return ReadValue(colDesc, offset).ToString();
                    }
                    else
                    {
                        // The elements of an array column are joined into a single quoted field.
                        yield return ArrayToCSV(ReadValue(colDesc, offset));
                    }
                }
            }

            /// <summary>
            /// Converts an array into a csv string
            /// </summary>
            /// <param name="obj">Array of values in buffer</param>
            /// <returns>String representation of a an array of values</returns>
            private string ArrayToCSV(object obj)
            {
                Array buf = obj as Array;
                if (buf == null)
                {
                    throw new ArgumentException("Bad type");
                }

                // An empty array gives an empty string with no quotes.
                if (buf.Length == 0)
                {
                    return "";
                }

                var sb = new StringBuilder();
                IEnumerator enumer = buf.GetEnumerator();
                // The first element is written without a leading comma, and each later element is
                // preceded by one. Elements 1, 2 and 3 give "1,2,3", including the surrounding
                // double quotes.
                enumer.MoveNext();
                sb.Append('"');
                sb.Append(enumer.Current.ToString());
                while (enumer.MoveNext())
                {
                    sb.Append(',');
                    sb.Append(enumer.Current.ToString());
                }

                sb.Append('"');

                return sb.ToString();
            }

            /// <summary>
            /// Read a value from a buffer
            /// </summary>
            /// <param name="colDesc">Column Description</param>
            /// <param name="offset">Buffer offset</param>
            /// <returns>Value</returns>
            private object ReadValue(SchemaColumnDescription colDesc, int offset)
            {
                // length starts as the per-element width from the schema.
                int length = colDesc.columnLength;
                if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                {
                    // For variable-length columns the 16-bit prefix replaces the width and the
                    // data start moves past it. For a CHAR_N column this is the string's byte
                    // count.
                    length = BitConverter.ToUInt16(_buffer, offset);
                    offset += 2;
                }

                FieldType outType = colDesc.columnFieldType;
                if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {
                    // Scalars go to ExtractField once the offset and length are settled.
                    return ExtractField(outType, offset, length);
                }

                // Array columns carry a 16-bit element count, read unsigned here, so counts can
                // reach 65535.
                int elems = BitConverter.ToUInt16(_buffer, offset);
                offset += 2;

                switch (outType)
                {
                    case FieldType.ftINTEGER:
                        {
                            int[] buff = new int[elems];
                            // elems times the element width bytes are copied; for example, 4
                            // elements of width 4 copy 16 bytes.
                            Buffer.BlockCopy(_buffer, offset, buff, 0, elems * length);
                            return buff;
                        }

                    case FieldType.ftSHORTINT:
                        {
                            short[] buff = new short[elems];
                            Buffer.BlockCopy(_buffer, offset, buff, 0, elems * length);
                            return buff;
                        }

                    case FieldType.ftTINYINT:
                        {
                            byte[] buff = new byte[elems];
                            Buffer.BlockCopy(_buffer, offset, buff, 0, elems * length);
                            return buff;
                        }

                    case FieldType.ftFLOAT:
                        {
                            float[] buff = new float[elems];
                            Buffer.BlockCopy(_buffer, offset, buff, 0, elems * length);
                            return buff;
                        }

                    case FieldType.ftDOUBLE:
                        {
                            double[] buff = new double[elems];
                            Buffer.BlockCopy(_buffer, offset, buff, 0, elems * length);
                            return buff;
                        }

                    case FieldType.ftBOOLEAN:
                        // bool in c++ is 1 byte so just copy that
                        bool[] bbuff = _buffer.Skip(offset).Take(elems).Select(elem => elem == 0 ? false : true).ToArray();
                        return bbuff;

                    case FieldType.ftCHAR_N:
                        {
                            string[] buff = new string[elems];
                            for (int i = 0; i < elems; i++)
                            {
                                // Each string element is wrapped in double quotes and keeps any
                                // NUL padding. Elements are spaced by the column width.
                                buff[i] = '"' + Encoding.ASCII.GetString(_buffer, offset, length) + '"';
                                offset += length;
                            }

                            return buff;
                        }

                    case FieldType.ftDATETIME:
                        {
                            DateTime[] buff = new DateTime[elems];
                            for (int i = 0; i < elems; i++)
                            {
                                // Each element reads eight bytes of seconds and then steps on by
                                // the column width.
                                buff[i] = ConvertToDateTime(BitConverter.ToInt64(_buffer, offset));
                                offset += length;
                            }

                            return buff;
                        }

                    case FieldType.ftLONGINTEGER:
                        {
                            long[] buff = new long[elems];
                            Buffer.BlockCopy(_buffer, offset, buff, 0, elems * length);
                            return buff;
                        }

                    case FieldType.ftGUID:
                        {
                            byte[] asBuf = new byte[16];
                            Guid[] buff = new Guid[elems];
                            for (int i = 0; i < elems; i++)
                            {
                                // Each Guid reads 16 bytes and then steps on by the column width.
                                Array.Copy(_buffer, offset, asBuf, 0, 16);
                                buff[i] = new Guid(asBuf);
                                offset += length;
                            }

                            return buff;
                        }

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            /// <summary>
            /// Convert from seconds since 1/0/0 to a Datetime
            /// NOTE: This now returns the time as UTC, not adjusted to local time
            /// </summary>
            /// <param name="secondsSince">Seconds since 1/0/0</param>
            /// <returns>Datetime</returns>
            private DateTime ConvertToDateTime(long secondsSince)
            {
                // Unlike the outer static ConvertToDateTime, this one keeps UTC; for example, 90
                // seconds gives 00:01:30 on 0001-01-01, UTC.
                var start = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var result = start.AddSeconds(secondsSince);
                return result;
            }

            /// <summary>
            /// Read a column value from the buffer based on offset into column vector
            /// </summary>
            /// <typeparam name="T">Desired C# data type for output</typeparam>
            /// <param name="colIndex">Column number</param>
            /// <param name="val">Value read from file</param>
            public void ReadValue<T>(int colIndex, out T val)
            {
                // Lookup by position, with no name search; the index must be within the schema's
                // columns.
                this.ReadValue<T>(_columns[colIndex], _columnOffsets[colIndex], out val);
            }

            /// <summary>
            /// Read a column value from the buffer based on name
            /// </summary>
            /// <typeparam name="T">Desired C# data type for output</typeparam>
            /// <param name="colName">Column name</param>
            /// <param name="val">Value read</param>
            public void ReadValue<T>(string colName, out T val)
            {
                // An unknown name gives -1, which is reported with the column name.
                int colIndex = _columns.IndexOfKey(colName);
                if (colIndex == -1)
                {
                    throw new ArgumentException("Unknown Column", colName);
                }

                this.ReadValue<T>(_columns[colIndex], _columnOffsets[colIndex], out val);
            }

            /// <summary>
            /// Read a column value from the buffer based on schema description and offset
            /// </summary>
            /// <typeparam name="T">Desired C# data type for output</typeparam>
            /// <param name="colDesc">Column description</param>
            /// <param name="offset">Column data offset</param>
            /// <param name="val">Value read</param>
            private void ReadValue<T>(SchemaColumnDescription colDesc, int offset, out T val)
            {
                object o = this.ReadValue(colDesc, offset);
                // This is an unboxing cast, so T must match the decoded type exactly. A SHORTINT
                // column read with T as int throws InvalidCastException, and TINYINT values come
                // back as byte, not sbyte.
                val = (T)o;
            }

            /// <summary>
            /// Extract a typed value from the buffer
            /// </summary>
            /// <param name="typeIn">Type in the file</param>
            /// <param name="offset">Offset into the buffer</param>
            /// <param name="length">Length of component of the data type</param>
            /// <returns>Extracted value (boxed)</returns>
            private object ExtractField(FieldType typeIn, int offset, int length)
            {
                switch (typeIn)
                {
                    case FieldType.ftINTEGER:
                        // Each case decodes at offset using BitConverter and the machine's byte
                        // order.
                        return BitConverter.ToInt32(_buffer, offset);

                    case FieldType.ftSHORTINT:
                        return BitConverter.ToInt16(_buffer, offset);

                    case FieldType.ftTINYINT:
                        // TINYINT comes back as an unsigned byte from 0 to 255.
                        return _buffer[offset];

                    case FieldType.ftFLOAT:
                        return BitConverter.ToSingle(_buffer, offset);

                    case FieldType.ftDOUBLE:
                        return BitConverter.ToDouble(_buffer, offset);

                    case FieldType.ftBOOLEAN:
                        // A boolean takes one byte, and any nonzero value is true.
                        return BitConverter.ToBoolean(_buffer, offset);

                    case FieldType.ftCHAR_N:
                        // For fixed-width columns length is the schema width; for variable-length
                        // ones it is the prefix read by ReadValue. Trailing NULs are trimmed
                        // either way.
                        return Encoding.ASCII.GetString(_buffer, offset, length).TrimEnd(new char[] { '\0' });

                    case FieldType.ftDATETIME:
                        // The eight stored bytes are seconds, returned here as a UTC DateTime.
                        return ConvertToDateTime(BitConverter.ToInt64(_buffer, offset));

                    case FieldType.ftLONGINTEGER:
                        return BitConverter.ToInt64(_buffer, offset);

                    case FieldType.ftGUID:
                        // The Guid constructor needs exactly 16 bytes, so they are copied out
                        // first.
                        byte[] buff = new byte[16];
                        Array.Copy(_buffer, offset, buff, 0, 16);
                        return new Guid(buff);

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            /// <summary>
            /// Get a column value
            /// </summary>
            /// <param name="typeOut">Desired type of column value</param>
            /// <param name="colDes">Column properties</param>
            /// <param name="offset">Column offset within record</param>
            /// <returns>Field value</returns>
            private object GetValue(Type typeOut, SchemaColumnDescription colDes, int offset)
            {
                object outVal = null;
                var typeIn = GetColumnType(colDes);

                // The value is first decoded in its stored type and then converted.
                object val = this.ReadValue(colDes, offset);
                // Convert.ChangeType converts between IConvertible types and rounds to even, so a
                // stored 2.5 written to an int member becomes 2 and 3.5 becomes 4. Array values
                // pass only when they already have the target type. Nullable target types throw
                // InvalidCastException.
                outVal = Convert.ChangeType(val, typeOut);
                // Trimming again means string members never end in NUL characters, whatever the
                // source type was.
                if (typeOut == typeof(string) && outVal != null)
                {
                    string s = (string)outVal;
                    outVal = s.TrimEnd(new char[] { '\0' });
                }

                return outVal;
            }

            /// <summary>
            /// Convert from record schema representation to c# type
            /// </summary>
            /// <param name="colDesc">Column properties</param>
            /// <returns>C# type</returns>
            private Type GetColumnType(SchemaColumnDescription colDesc)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return typeof(int);

                    case FieldType.ftSHORTINT:
                        return typeof(Int16);

                    case FieldType.ftTINYINT:
                        return typeof(sbyte);

                    case FieldType.ftFLOAT:
                        return typeof(float);

                    case FieldType.ftDOUBLE:
                        return typeof(double);

                    case FieldType.ftBOOLEAN:
                        return typeof(bool);

                    case FieldType.ftCHAR_N:
                        return typeof(string);

                    case FieldType.ftDATETIME:
                        return typeof(System.DateTime);

                    case FieldType.ftLONGINTEGER:
                        return typeof(Int64);

                    case FieldType.ftGUID:
                        return typeof(Guid);

                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            /// <summary>
            /// Reads the value of a column into the specified object field or property by Reflection
            /// </summary>
            /// <typeparam name="T">Type containing field or property</typeparam>
            /// <param name="record">Object to populate</param>
            /// <param name="colDes">Column properties</param>
            /// <param name="offset">Column offset within record</param>
            /// <param name="memInfo">Memberinfo representing property or field</param>
            public void ReadField<T>(T record, SchemaColumnDescription colDes, int offset, System.Reflection.MemberInfo memInfo)
            {
                System.Type outType;
                // Properties are tried first, then fields, and the member's declared type is the
                // conversion target.
                var prop = memInfo as System.Reflection.PropertyInfo;
                if (prop != null)
                {
                    outType = prop.PropertyType;
                    var outVal = this.GetValue(outType, colDes, offset);
                    // The null index arguments suit ordinary, non-indexed properties.
                    prop.SetValue(record, outVal, null);
                }
                else
                {
                    var field = memInfo as System.Reflection.FieldInfo;
                    if (field != null)
                    {
                        outType = field.FieldType;
                        object outVal = this.GetValue(outType, colDes, offset);
                        // FieldInfo.SetValue writes into the object passed in, which is why
                        // callers hand over the boxed record.
                        field.SetValue(record, outVal);
                    }
                    else
                    {
                        // Other member kinds, such as methods carrying ColumnNameAttribute, cannot
                        // be written and throw.
                        throw new ArgumentException("Unknown MemberInfo type");
                    }
                }
            }

            /// <summary>
            /// Obtains the columnn properties for the specified column
            /// </summary>
            /// <param name="colName">Column name</param>
            /// <returns>Column properties</returns>
            public FieldProperties GetColProperties(string colName)
            {
                SchemaColumnDescription colDesc;
                if (_columns.TryGetValue(colName, out colDesc))
                {
                    // Returns the column's flag bits, such as whether it is an array or has
                    // variable length.
                    return colDesc.columnBitFlags;
                }

                // An unknown column name throws instead of returning empty flags.
                throw new ArgumentException("Unknown Field");
            }
        }
    }
}
