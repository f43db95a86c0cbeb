/*
 * Reads a binary table file from a seekable stream. The constructor parses a table of contents,
 * the per-table schemas and the data headers into an ordered map of RecordSchema entries keyed by
 * table name. Every later call seeks the same shared stream to pull records on demand. Records
 * come back as raw byte arrays, as RecordReader views that pair a record buffer with per-column
 * start offsets, or as typed objects filled through column-name attributes. The Get*FieldReader
 * family resolves a column once and returns a delegate that converts that column in any
 * RecordReader of the same table, and GetColumnConverter wraps those delegates to assign object
 * members.
 */
#define CODE_ANALYSIS
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using SellaTra.Collections;
using BinaryFormat;

namespace TorneVex.BinaryFormat
{
    /// <summary>
    /// Keeps only schema metadata in memory; record bytes stay in the stream until a read method
    /// seeks to them. Because Seek, Length and Position are used throughout, the stream must be
    /// seekable and must stay open for as long as the reader is used.
    /// </summary>
    public class BinaryFileReader
    {
        /// <summary>
        /// The single stream behind every read. Its position is shared state: every enumeration and
        /// lookup moves it, so one lazy enumeration should be drained before another read starts.
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// Table schemas keyed by table name, held in TOC order. ReadDbStructs depends on that
        /// insertion order when it addresses entries by position to copy in data-header values.
        /// </summary>
        private readonly OrderedDictionary<string, RecordSchema> _tableData = new OrderedDictionary<string, RecordSchema>();
        /// <summary>
        /// Maps the tableIndex of each TOC line to its table name; if an id repeats, the name
        /// written last wins.
        /// </summary>
        private Dictionary<uint, string> _nameByTableID = new Dictionary<uint, string>();

        /// <summary>
        /// All header parsing happens inside this constructor, so a malformed or truncated file
        /// throws here rather than on first use.
        /// </summary>
        public BinaryFileReader(Stream stream)
        {
            _stream = stream;
            // ReadDbStructs starts reading at the stream's current position without seeking first,
            // so the stream must already be positioned at the TOC header's descriptor when it is
            // passed in.
            Initialize();
        }

        /// <summary>
        /// Reads the count through _tableData's indexer directly. It has none of the TryGetValue
        /// fallback that GetRecordCount(string) uses, which yields zero for an unknown name.
        /// </summary>
        public uint RecordCount(string tableName)
        {
            return _tableData[tableName].recordCount;
        }

        /// <summary>
        /// Resolves T's TableNameAttribute through GetTableName, which throws if the attribute is
        /// absent, then delegates to RecordCount.
        /// </summary>
        public uint GetRecordCount<T>()
        {
            var type = typeof (T);
            var tableName = GetTableName(type);

            return RecordCount(tableName);
        }

        /// <summary>
        /// Signature shared by the per-column converters below. Each converter is built once per
        /// column and then called once per record with that record's RecordReader.
        /// </summary>
        public delegate T FieldReaderHandler<T>(RecordReader reader);

        /// <summary>
        /// Resolves the column position once and returns a closure that reads at
        /// reader._columnOffsets[colIndex]. The closure therefore assumes every RecordReader passed
        /// to it was built from this same table's column list. Numeric columns give true when
        /// non-zero, so a float of 0.5 gives true and -0.0 gives false.
        /// </summary>
        public FieldReaderHandler<bool> GetBoolFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            // IndexOfKey returns the column's position in schema order, which is also its slot in
            // every RecordReader's offset list; -1 means the name is not in the schema.
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            // Only fixed-width columns are accepted. A column flagged fpVAR_LENGTH skips the
            // switch and reaches the exception after it.
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) => BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]) != 0;
                    case FieldType.ftSHORTINT:
                        return (reader) => BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]) != 0;
                    case FieldType.ftTINYINT:
                        // A tiny int occupies one byte, so it is read directly from the buffer
                        // instead of through BitConverter.
                        return (reader) => reader._buffer[reader._columnOffsets[colIndex]] != 0;
                    case FieldType.ftFLOAT:
                        return (reader) => BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]) != 0.0f;
                    case FieldType.ftDOUBLE:
                        return (reader) => BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]) != 0.0;
                    case FieldType.ftBOOLEAN:
                        // BitConverter.ToBoolean reads a single byte and treats any non-zero byte
                        // as true.
                        return (reader) => BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to bool from variable length field");
        } 

        /// <summary>
        /// Array columns are stored as a 2-byte element count followed by the elements. A non-array
        /// column is wrapped into a one-element array through the scalar reader, so callers can
        /// always ask for an array whatever the stored shape.
        /// </summary>
        public FieldReaderHandler<bool[]> GetBoolArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                // The scalar reader repeats the column lookup and the variable-length check before
                // producing its delegate.
                var converter = GetBoolFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            // In the array readers, columnLength is the byte width of one element; it becomes the
            // stride for the block copies below.
            var length = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                // The count prefix is read as a signed 16-bit value, so usable
                                // counts run from 0 to 32767.
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                int[] values = new int[elems];
                                // Example: a count of 3 with 4-byte elements copies 12 bytes,
                                // starting two bytes past the column offset, into an int[3]; each
                                // value is then mapped to value != 0.
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => input != 0).ToArray();
                            };
                    case FieldType.ftSHORTINT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => input != 0).ToArray();
                            };
                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            // Single-byte elements need no block copy. The bytes after the count
                            // are enumerated in place, one element per byte, and columnLength is
                            // not consulted.
                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => input != 0).ToArray();
                        };
                   case FieldType.ftFLOAT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                float[] values = new float[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => input != 0.0).ToArray();
                            };
                    case FieldType.ftDOUBLE:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                double[] values = new double[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => input != 0.0).ToArray();
                            };
                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                // Boolean arrays also use one byte per element, so the count alone
                                // bounds the Take.
                                return reader._buffer.Skip(offset + 2).Take(elems).Select(input => input != 0).ToArray();
                            };
                       
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to bool array from variable length field");
        }

        /// <summary>
        /// Converts every fixed-width numeric column to int. Float and double casts drop the
        /// fraction toward zero, so 3.9 becomes 3 and -3.9 becomes -3, and booleans become 1 or 0.
        /// ftLONGINTEGER, ftDATETIME, ftGUID and ftCHAR_N have no case and throw Bad field type.
        /// </summary>
        public FieldReaderHandler<int> GetIntFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) => BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftSHORTINT:
                        return (reader) => BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftTINYINT:
                        // The tiny-int byte converts unsigned, so a stored 0xFF gives 255 and not
                        // -1.
                        return (reader) => reader._buffer[reader._columnOffsets[colIndex]];
                    case FieldType.ftFLOAT:
                        return (reader) => (int) BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftDOUBLE:
                        return (reader) => (int) BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftBOOLEAN:
                        // A boolean byte maps to 1 when non-zero and to 0 otherwise.
                        return (reader) => BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0;
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to int from variable length field");
        }

        /// <summary>
        /// Produces int[] for any fixed numeric array column. Like the other array readers, it
        /// falls back to a one-element array when the column has no fpARRAY flag.
        /// </summary>
        public FieldReaderHandler<int[]> GetIntArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                var converter = GetIntFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            var length = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                // The INTEGER and SHORTINT branches read the element count
                                // unsigned, accepting up to 65535. The remaining branches in this
                                // method read it signed.
                                int elems = BitConverter.ToUInt16(reader._buffer, offset);

                                int[] values = new int[elems];
                                // Source and destination are both int here, so the copied array is
                                // returned without any per-element conversion. BlockCopy counts
                                // bytes, hence the byte count is elems * length.
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values;
                            };
                    case FieldType.ftSHORTINT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToUInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // Each short widens to int exactly.
                                return values.Select(input => (int) input).ToArray();
                            };
                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => (int)input).ToArray();
                        };
                   case FieldType.ftFLOAT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                float[] values = new float[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // Float elements are truncated toward zero when cast to int.
                                return values.Select(input => (int) input).ToArray();
                            };
                    case FieldType.ftDOUBLE:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                double[] values = new double[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (int) input).ToArray();
                            };
                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                return reader._buffer.Skip(offset + 2).Take(elems).Select(input => (int) input).ToArray();
                            };
                       
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to int[] from variable length field");
        }

        /// <summary>
        /// Narrows each type to short. An int value keeps only its low 16 bits under the default
        /// unchecked context, so 70000 becomes 4464. Booleans become 1 or 0.
        /// </summary>
        public FieldReaderHandler<short> GetShortFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) => (short)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftSHORTINT:
                        return (reader) => BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftTINYINT:
                        // The tiny-int byte converts implicitly to short, giving values from 0 to
                        // 255.
                        return (reader) => reader._buffer[reader._columnOffsets[colIndex]];
                    case FieldType.ftFLOAT:
                        return (reader) => (short)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftDOUBLE:
                        return (reader) => (short)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftBOOLEAN:
                        return (reader) => (short)(BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to short from variable length field");
        }

        /// <summary>
        /// Returns short[] for array columns. GetColumnConverter also uses it for ftTINYINT array
        /// members and narrows the result to byte afterwards.
        /// </summary>
        public FieldReaderHandler<short[]> GetShortArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                var converter = GetShortFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            var length = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                int[] values = new int[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // Each int element is narrowed to short, keeping its low 16 bits.
                                return values.Select(input => (short) input).ToArray();
                            };
                    case FieldType.ftSHORTINT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // The stored type already matches, so the copied short[] is
                                // returned as it is.
                                return values;
                            };
                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => (short)input).ToArray();
                        };
                   case FieldType.ftFLOAT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                float[] values = new float[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (short) input).ToArray();
                            };
                    case FieldType.ftDOUBLE:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                double[] values = new double[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (short) input).ToArray();
                            };
                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // The returned values come from the bytes after the count, one
                                // byte per element, each widened to short.
                                return reader._buffer.Skip(offset + 2).Take(elems).Select(input => (short) input).ToArray();
                            };
                       
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to short[] from variable length field");
        }

        /// <summary>
        /// The only scalar reader that accepts ftDATETIME. It returns the stored 8-byte second
        /// count as is, and GetColumnConverter later turns that count into a DateTime through
        /// ConvertToDateTime.
        /// </summary>
        public FieldReaderHandler<long> GetLongFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) => BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftSHORTINT:
                        return reader => BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftTINYINT:
                        return reader => reader._buffer[reader._columnOffsets[colIndex]];
                    case FieldType.ftFLOAT:
                        return reader => (long) BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftDOUBLE:
                        return reader => (long) BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftBOOLEAN:
                        return reader => BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0;
                    case FieldType.ftDATETIME:
                    case FieldType.ftLONGINTEGER:
                        // ftDATETIME and ftLONGINTEGER share one 8-byte read through BitConverter,
                        // which uses the machine's byte order.
                        return reader => BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to int from int64 length field");
        }

        /// <summary>
        /// Serves both long arrays and datetime arrays. For datetime arrays it returns raw second
        /// counts, and GetColumnConverter converts each one separately.
        /// </summary>
        public FieldReaderHandler<long[]> GetLongArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                var converter = GetLongFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            var length = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                int[] values = new int[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // Each int element widens to long exactly.
                                return values.Select(input => (long) input).ToArray();
                            };
                    case FieldType.ftSHORTINT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (long) input).ToArray();
                            };
                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => ((long)input)).ToArray();
                        };
                   case FieldType.ftFLOAT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                float[] values = new float[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (long) input).ToArray();
                            };
                    case FieldType.ftDOUBLE:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                double[] values = new double[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (long) input).ToArray();
                            };
                    case FieldType.ftBOOLEAN:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => (long)input).ToArray();
                        };
                    case FieldType.ftDATETIME:
                    case FieldType.ftLONGINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                long[] values = new long[elems];
                                // Example: a count of 2 with 8-byte elements copies 16 bytes into
                                // a long[2], which is returned without further conversion.
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values;
                            };
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to long[] from variable length field");
        }

        /// <summary>
        /// Accepts integer, tiny, float, double and ftLONGINTEGER columns; ftBOOLEAN and ftDATETIME
        /// have no case here and throw. Large integers lose precision: an int of 16777217 becomes
        /// 16777216 as a float.
        /// </summary>
        public FieldReaderHandler<float> GetFloatFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) => (float) BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftSHORTINT:
                        return reader => (float) BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftTINYINT:
                        return reader => (float) reader._buffer[reader._columnOffsets[colIndex]];
                    case FieldType.ftFLOAT:
                        return reader => BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftDOUBLE:
                        // A double beyond float range becomes infinity on the explicit cast.
                        return reader => (float) BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftLONGINTEGER:
                        // A long converts to the nearest float, so values above 2^24 lose their
                        // low-order digits.
                        return reader => (float) BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to float from variable length field");
        }

        /// <summary>
        /// Array form of the float reader. It accepts the same element types as the scalar reader
        /// and converts element by element after the block copy.
        /// </summary>
        public FieldReaderHandler<float[]> GetFloatArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                var converter = GetFloatFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            var length = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                int[] values = new int[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (float) input).ToArray();
                            };
                    case FieldType.ftSHORTINT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (float) input).ToArray();
                            };
                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => ((float)input)).ToArray();
                        };
                   case FieldType.ftFLOAT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                float[] values = new float[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // Float elements need no conversion, so the copied array is
                                // returned as it is.
                                return values;
                            };
                    case FieldType.ftDOUBLE:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                double[] values = new double[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (float) input).ToArray();
                            };
                    case FieldType.ftLONGINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                long[] values = new long[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (float) input).ToArray();
                            };
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to float[] from variable length field");
        }

        /// <summary>
        /// Integer types convert exactly, except long values beyond 2^53, which round to the
        /// nearest double. Booleans and dates are not accepted here.
        /// </summary>
        public FieldReaderHandler<double> GetDoubleFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) => (double) BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftSHORTINT:
                        return reader => (double) BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftTINYINT:
                        return reader => (double) reader._buffer[reader._columnOffsets[colIndex]];
                    case FieldType.ftFLOAT:
                        // Widening float to double keeps the float's exact value.
                        return reader => (double) BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftDOUBLE:
                        return reader => BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]);
                    case FieldType.ftLONGINTEGER:
                        return reader => (double) BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to double from variable length field");
        }

        /// <summary>
        /// Array form of the double reader, built on the same count-plus-elements layout and
        /// block-copy stride as the other array readers.
        /// </summary>
        public FieldReaderHandler<double[]> GetDoubleArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                var converter = GetDoubleFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            var length = colDesc.columnLength;
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                int[] values = new int[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (double) input).ToArray();
                            };
                    case FieldType.ftSHORTINT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                short[] values = new short[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (double) input).ToArray();
                            };
                    case FieldType.ftTINYINT:
                        return (reader) =>
                        {
                            int offset = reader._columnOffsets[colIndex];
                            int elems = BitConverter.ToInt16(reader._buffer, offset);

                            return reader._buffer.Skip(offset + 2).Take(elems).Select(input => ((double)input)).ToArray();
                        };
                   case FieldType.ftFLOAT:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                float[] values = new float[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (double) input).ToArray();
                            };
                    case FieldType.ftDOUBLE:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                double[] values = new double[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                // Double elements already match, so the copied array is returned
                                // directly.
                                return values;
                            };
                    case FieldType.ftLONGINTEGER:
                        return (reader) =>
                            {
                                int offset = reader._columnOffsets[colIndex];
                                int elems = BitConverter.ToInt16(reader._buffer, offset);

                                long[] values = new long[elems];
                                Buffer.BlockCopy(reader._buffer, offset + 2, values, 0, elems * length);

                                return values.Select(input => (double) input).ToArray();
                            };
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to double[] from variable length field");
        }

        /// <summary>
        /// Accepts only a fixed-width ftGUID column. The reader copies 16 bytes at the column
        /// offset into the Guid(byte[]) constructor, which reads the first three groups in
        /// little-endian order.
        /// </summary>
        public FieldReaderHandler<Guid> GetGuidFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftGUID:
                        return (reader) =>
                            {
                                var guidBytes = new byte[16];
                                // A fresh 16-byte array is built for each call, so the delegate
                                // keeps no state between records.
                                Array.Copy(reader._buffer, reader._columnOffsets[colIndex], guidBytes, 0, 16);

                                return new Guid(guidBytes);
                            };
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            throw new ArgumentOutOfRangeException("Cannot assign to guid from variable length field");
        }

        /// <summary>
        /// Guid arrays are decoded element by element because Guid is not a primitive type that
        /// BlockCopy can fill.
        /// </summary>
        public FieldReaderHandler<Guid[]> GetGuidArrayFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
            {   // not an array
                var converter = GetGuidFieldReader(recordName, columnName);
                return reader => new[] { converter(reader) };
            }
            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftGUID:
                        return (reader) =>
                            {
                                // This offset is local to one call and is advanced through the
                                // elements as the loop runs.
                                var offset = reader._columnOffsets[colIndex];

                                var elems = BitConverter.ToInt16(reader._buffer, offset);
                                // Skips the 2-byte count so the loop starts at the first element.
                                offset += 2;

                                var guidBytes = new byte[16];
                                var values = new Guid[elems];
                                for (int i = 0; i < elems; ++i)
                                {
                                    Array.Copy(reader._buffer, offset, guidBytes, 0, 16);
                                    values[i] = new Guid(guidBytes);

                                    // Elements are stepped at a fixed 16 bytes and do not use
                                    // columnLength.
                                    offset += 16;
                                }

                                return values;
                            };
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                } 
            }

            throw new ArgumentOutOfRangeException("Cannot assign to guid[] from variable length field");
        }

        /// <summary>
        /// Handles only ftCHAR_N, in two layouts. Fixed-width columns decode exactly columnLength
        /// ASCII bytes and strip trailing NULs, so "AB" padded to 4 bytes gives "AB".
        /// Variable-length columns read a 2-byte byte count and decode that many bytes, with no
        /// trimming.
        /// </summary>
        public FieldReaderHandler<string> GetStringFieldReader(string recordName, string columnName)
        {
            var rs = _tableData[recordName];
            var colIndex = rs.Columns.IndexOfKey(columnName);

            if (colIndex == -1)
                throw new ArgumentException("Unknown Column", columnName);

            var colDesc = rs.Columns.Values[colIndex];

            if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
            {
                var length = colDesc.columnLength;
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftCHAR_N:
                        return (reader) =>
                            {
                                // Encoding.ASCII turns any byte above 0x7F into '?'.
                                return Encoding.ASCII.GetString(reader._buffer, reader._columnOffsets[colIndex],
                                                                length).TrimEnd('\0');
                            };
                }

                // A fixed-width column of any other type is rejected here rather than converted to
                // text.
                throw new ArgumentOutOfRangeException("Cannot assign to string");
            }
            switch (colDesc.columnFieldType)
            {
                case FieldType.ftCHAR_N:
                    return (reader) =>
                        {
                            var offset = reader._columnOffsets[colIndex];
                            // The prefix counts bytes and is read signed, so the usable range is 0
                            // to 32767. The text then starts two bytes past the column offset.
                            var length = BitConverter.ToInt16(reader._buffer, offset);

                            return Encoding.ASCII.GetString(reader._buffer, offset + 2, length);
                        };

            }
            throw new ArgumentOutOfRangeException("Cannot assign to string");
        }
        /// <summary>
        /// Assigns one column of a record onto a target object. ReadTable builds one such converter
        /// per mapped column and runs them in target-schema order for each record.
        /// </summary>
        delegate void ColumnConverter<T>(RecordReader reader, T outObj);
        /// <summary>
        /// Picks a typed field reader from the target schema's declared type and wraps it in a
        /// reflection assignment. Fields win over properties that carry the same name, and null is
        /// returned when neither has it. The field reader checks the file's own column type, so a
        /// file ftSHORTINT column mapped to a target ftINTEGER member goes through
        /// GetIntFieldReader's ToInt16 branch.
        /// </summary>
        private ColumnConverter<T> GetColumnConverter<T>(Dictionary<string, PropertyInfo> properties,
                                                         Dictionary<string, FieldInfo> fields, string recordName,
                                                         string columnName,
                                                         SchemaColumnDescription outputSchema)
        {
            FieldInfo curField;
            PropertyInfo curProperty;

            // curField is captured by each closure returned below, so the member lookup happens
            // once per column, not once per record.
            if (fields.TryGetValue(columnName, out curField))
            {
                // The array flag comes from the target schema. A scalar file column mapped to an
                // array member is therefore read through an array reader's one-element fallback.
                if ((outputSchema.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {   // not an array
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            {
                                var fieldReader = GetStringFieldReader(recordName, columnName);
                                return
                                    (RecordReader reader, T outObj) =>
                                    {
                                        var val = fieldReader(reader);
                                        curField.SetValue(outObj, val);
                                    };
                            }
                        case FieldType.ftDATETIME:
                            {
                                // Dates are stored as second counts. The long reader fetches the
                                // count, and ConvertToDateTime turns it into a local-time
                                // DateTime.
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return
                                    (RecordReader reader, T outObj) =>
                                    {
                                        var val = ConvertToDateTime(fieldReader(reader));
                                        curField.SetValue(outObj, val);
                                    };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntFieldReader(recordName, columnName);
// NOTE: FieldType.ftINTEGER can be assigned to uint values we need to take care of this
                                if (curField.FieldType == typeof(uint))
                                {
                                    return
                                        (RecordReader reader, T outObj) =>
                                            {
                                                // The cast reinterprets the int's bits under the
                                                // default unchecked context, so a stored -1 becomes
                                                // 4294967295.
                                                var val = (uint) fieldReader(reader);
                                                curField.SetValue(outObj, val);
                                            };
                                }
                                else
                                {
                                    return
                                        (RecordReader reader, T outObj) =>
                                            {
                                                var val = fieldReader(reader);
                                                curField.SetValue(outObj, val);
                                            };
                                }
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftTINYINT:
                            {
                                // Tiny ints go through the short reader and are narrowed to byte,
                                // keeping the low 8 bits. If the file column is wider, a short of
                                // 300 lands as 44.
                                var fieldReader = GetShortFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = (byte) fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        // ftUNKNOWN and every type without a case throw here rather than returning
                        // null. ReadTable builds all converters before yielding, so it fails
                        // before producing any record.
                        case FieldType.ftUNKNOWN:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {   // an array
                    switch (outputSchema.columnFieldType)
                    {
                        // Each raw second count is converted separately, giving a DateTime[] for
                        // the member.
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return
                                    (RecordReader reader, T outObj) =>
                                    {
                                        var val = fieldReader(reader).Select(seconds => ConvertToDateTime(seconds)).ToArray();
                                        curField.SetValue(outObj, val);
                                    };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        // Byte-array members are filled by reading the column as short[] and
                        // narrowing each element to byte.
                        case FieldType.ftTINYINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            // The element values keep their low 8 bits in the
                                            // narrowing.
                                            var val = fieldReader(reader).Select(s => (byte)s).ToArray();
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curField.SetValue(outObj, val);
                                        };
                            }
                        case FieldType.ftUNKNOWN:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    
                }
            }
            else if (properties.TryGetValue(columnName, out curProperty))
            {
                // The property branch mirrors the field branch case for case. It differs only in
                // using PropertyInfo.SetValue with a null index argument.
                if ((outputSchema.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {   // not an array
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            {
                                var fieldReader = GetStringFieldReader(recordName, columnName);
                                return
                                    (RecordReader reader, T outObj) =>
                                    {
                                        var val = fieldReader(reader);
                                        curProperty.SetValue(outObj, val, null);
                                    };
                            }
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return
                                    (RecordReader reader, T outObj) =>
                                    {
                                        var val = ConvertToDateTime(fieldReader(reader));
                                        curProperty.SetValue(outObj, val, null);
                                    };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntFieldReader(recordName, columnName);
// NOTE: FieldType.ftINTEGER can be assigned to uint values we need to take care of this
                                if (curProperty.PropertyType == typeof (uint))
                                {
                                    return
                                        (RecordReader reader, T outObj) =>
                                            {
                                                var val = (uint) fieldReader(reader);
                                                curProperty.SetValue(outObj, val, null);
                                            };
                                }
                                else
                                {
                                    return
                                        (RecordReader reader, T outObj) =>
                                            {
                                                var val = fieldReader(reader);
                                                curProperty.SetValue(outObj, val, null);
                                            };
                                }
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftTINYINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = (byte) fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftUNKNOWN:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {   // an array
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return
                                    (RecordReader reader, T outObj) =>
                                    {
                                        var val = fieldReader(reader).Select(seconds => ConvertToDateTime(seconds)).ToArray();
                                        curProperty.SetValue(outObj, val, null);
                                    };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftTINYINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            // As in the field branch, each element keeps only its
                                            // low 8 bits.
                                            var val = fieldReader(reader).Select(s => (byte)s).ToArray();
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidArrayFieldReader(recordName, columnName);

                                return
                                    (RecordReader reader, T outObj) =>
                                        {
                                            var val = fieldReader(reader);
                                            curProperty.SetValue(outObj, val, null);
                                        };
                            }
                        case FieldType.ftUNKNOWN:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            // Reached only when the column name matches neither an attributed field nor an
            // attributed property of the target type.
            return null;
        }

        /// <summary>
        /// Treats the value as whole seconds counted from DateTime.MinValue's instant taken as UTC,
        /// then converts to the machine's local zone. Example: 86400 gives one day after that
        /// start, shifted by the local offset. Negative counts, or counts that pass
        /// DateTime.MaxValue, make AddSeconds throw ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ConvertToDateTime(long secondsSince)
        {
            var origDate = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return origDate.AddSeconds(secondsSince).ToLocalTime();
        }

        /// <summary>
        /// Yields typed records for T, which must carry TableNameAttribute and
        /// TableVersionAttribute. As an iterator it runs nothing, not even the attribute checks,
        /// until enumeration begins. When the file table matches T exactly, each record is
        /// marshalled straight into T; otherwise members are filled column by column through
        /// GetColumnConverter. A table missing from the file yields an empty sequence.
        /// </summary>
        public IEnumerable<T> ReadTable<T>() where T : new()
        {
            var tableType = typeof(T);
            var c = tableType.GetCustomAttributes(false);
            // Takes the first TableNameAttribute among T's own attributes, not inherited ones, the
            // same lookup GetTableName performs.
            var tableName = (c.Select(attr => new {attr, tn = attr as TableNameAttribute}).Where(a => a.tn != null).Select(a => a.tn.Name)).FirstOrDefault();

            if (tableName == null)
            {
                throw new ArgumentException("ReadTable called for class with no TableName", tableType.Name);
            }

            // The version attribute is required even when the column-by-column path ends up being
            // used.
            var tableVersion = (c.Select(attr => new { attr, tn = attr as TableVersionAttribute }).Where(a => a.tn != null).Select(a => a.tn)).FirstOrDefault();
            if (tableVersion == null)
            {
                throw new ArgumentException("TableVersionAttribute not found", tableType.Name);
            }

            var inputSchema = GetRecordSchema(tableName);

            // A table absent from the file is treated as empty, not as an error.
            if (inputSchema == null)
            {
                yield break;
            }

            // RecordSchema.GetSchema derives the target-side layout from T. Its columns decide
            // which converters get built and which array flags and types they use.
            var outputSchema = RecordSchema.GetSchema(tableType);

            // Marshal.SizeOf gives T's unmanaged size, which must equal the stored record length
            // for the direct path.
            var recordSize = Marshal.SizeOf(tableType);
            // Direct marshalling needs matching major and minor versions, a stored record length
            // equal to T's unmanaged size, and no variable-length data on either side. Example:
            // file at 2.1, T at 2.1, both 48 bytes and fixed gives the fast path. A file at 2.0
            // forces the column path even when the sizes agree.
            var isSubset = (inputSchema.majorVersion == tableVersion.Major) &&
                            (inputSchema.minorVersion == tableVersion.Minor) &&
                            (inputSchema.recordLength == recordSize) && (!inputSchema.isVariable) &&
                            (!outputSchema.isVariable);

            var infile = _stream;
            if (isSubset && !inputSchema.isVariable)
            {
                // Records lie back to back from dataTableOffset, so one seek is enough and each
                // ReadStruct continues where the previous one stopped. Any other read on the
                // stream between yields shifts that position.
                infile.Seek(inputSchema.dataTableOffset, SeekOrigin.Begin);
                for (var lineCounter = 0; lineCounter < inputSchema.recordCount; ++lineCounter)
                {
                    T data;
                    ReadStruct(out data);

                    yield return data;
                }
            }
            else
            {
                // Maps column names to public properties that carry ColumnNameAttribute.
                // ToDictionary throws ArgumentException if two properties claim the same name.
                var properties =
                    tableType.GetProperties().SelectMany(prop => prop.GetCustomAttributes(typeof (ColumnNameAttribute),
                                                                                          false),
                                                         (prop, attr) => new {prop, attr}).Select(
                                                             a => new {a, colAttr = a.attr as ColumnNameAttribute}).
                        Select(a => new Tuple<string, PropertyInfo>(a.colAttr.Name, a.a.prop)).ToDictionary(
                            t => t.Item1, t => t.Item2);

                // The same map for public fields. A field and a property may share a name;
                // GetColumnConverter then uses the field.
                var fields =
                    tableType.GetFields().SelectMany(prop => prop.GetCustomAttributes(typeof (ColumnNameAttribute),
                                                                                          false),
                                                         (field, attr) => new {field, attr}).Select(
                                                             a => new {a, colAttr = a.attr as ColumnNameAttribute}).
                        Select(a => new Tuple<string, FieldInfo>(a.colAttr.Name, a.a.field)).ToDictionary(
                            t => t.Item1, t => t.Item2);

                // Typed as ColumnConverter<object> because each record is created as a boxed
                // object. Reflection setters can then write into struct records too, and the
                // result is unboxed on yield.
                var columnConverters = new List<ColumnConverter<object>>();
                foreach (var columnItem in outputSchema.Columns)
                {
                    // Only columns present in both schemas get a converter. Target members without
                    // a file column keep their default values.
                    if (inputSchema.HasColumn(columnItem.Key))
                    {
                        var converter = GetColumnConverter<object>(properties, fields,
                                                           tableName,
                                                           columnItem.Key, columnItem.Value);
                        // A null converter means the target has no attributed member for this
                        // column, so the column is simply skipped.
                        if (converter != null)
                        {
                            columnConverters.Add(converter);
                        }
                    }
                }

                foreach (var reader in GetRecords(tableName))
                {
                    // new T() is boxed once here, so for a value-type T every converter updates
                    // the same boxed copy before it is unboxed below.
                    object outObj = new T();

                    foreach (var converter in columnConverters)
                    {
                        converter(reader, outObj);
                    }

                    yield return (T)outObj;
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the table is absent; ReadTable relies on this to
        /// yield nothing.
        /// </summary>
        public RecordSchema GetRecordSchema(string tableName)
        {
            RecordSchema schema;
            _tableData.TryGetValue(tableName, out schema);

            return schema;
        }

        /// <summary>
        /// Throws through GetTableName when T lacks TableNameAttribute, but returns null for a
        /// named table that the file does not contain.
        /// </summary>
        public RecordSchema GetRecordSchema<T>()
        {
            var type = typeof (T);
            var tableName = GetTableName(type);

            return GetRecordSchema(tableName);
        }

        public bool HasTable(string tableName)
        {
            // True only for names registered from the file's TOC and schema sections.
            return _tableData.ContainsKey(tableName);
        }

        /// <summary>
        /// Gives the stored column descriptions for a table in schema order, or null for an unknown
        /// name.
        /// </summary>
        public OrderedDictionary<string, SchemaColumnDescription> GetColumnSchema(string tableName)
        {
            RecordSchema schema;
            return _tableData.TryGetValue(tableName, out schema) ? schema.Columns : null;
        }

        /// <summary>
        /// Set during construction from the TOC header, with trailing NULs removed.
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// Looks up the id recorded from the TOC lines; null for an id the file does not contain.
        /// </summary>
        public string GetTableNameByTableID(uint tableID)
        {
            string retVal;
            return _nameByTableID.TryGetValue(tableID, out retVal) ? retVal : null;
        }

        /// <summary>
        /// Parallel arrays in TOC order. TableNames[i] and ColumnNames[i] describe the i-th TOC
        /// entry, and ColumnNames[i] lists that table's columns in schema order.
        /// </summary>
        public string[] TableNames { get; set; }
        public string[][] ColumnNames { get; set; }

        /// <summary>
        /// Each versioned structure is preceded by a StructDescriptor giving its major version and
        /// on-disk length. That length, not the local struct size, decides how many bytes are
        /// consumed, so a longer stored structure is stepped over fully and a shorter one leaves
        /// trailing fields zero.
        /// </summary>
        private void ReadStructByDescriptor<T>(out T structToRead, int majorVersion)
        {
            StructDescriptor structDesc;
            ReadStruct(out structDesc);

            // Only newer major versions are rejected. Example: supported 1 with stored 2 throws,
            // while stored 1 or 0 proceeds.
            if (structDesc.majorVersion > majorVersion)
                throw new ArgumentException(" Cannot read binary file: it  is generated by a newer program. ");

            ReadStruct(out structToRead, (int)structDesc.structLen);
        }

        private void Initialize()
        {
            // Reads the header structures only; record data stays in the stream until a read
            // method asks for it.
            ReadDbStructs();
        }

        /// <summary>
        /// Maps a stored field type to its CLR type, with tiny ints as sbyte. ftGUID has no case
        /// here and reaches the exception, while RecordReader's own copy of this mapping lists it.
        /// </summary>
        private Type GetColumnType(SchemaColumnDescription colDesc)
        {
            switch (colDesc.columnFieldType)
            {
                case FieldType.ftINTEGER:
                    return typeof(int);
                case FieldType.ftSHORTINT:
                    return typeof(short);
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
                    return typeof(DateTime);
                case FieldType.ftLONGINTEGER:
                    return typeof(long);
                default:
                    throw new ArgumentOutOfRangeException("Bad field type");
            }
        }

        /// <summary>
        /// Throws ArgumentException when the type has no TableNameAttribute. The false argument
        /// means inherited attributes are not searched.
        /// </summary>
        public string GetTableName(Type type)
        {
            var tableName = (type.GetCustomAttributes(typeof(TableNameAttribute), false).Select(attr => new {attr, tn = attr as TableNameAttribute}).Where(a => a.tn != null).Select(a => a.tn.Name)).FirstOrDefault();

            if (tableName == null)
            {
                throw new ArgumentException("TableName attribute not found", "type");
            }
            return tableName;
        }
        /// <summary>
        /// Unlike ReadTable, this needs no version attribute, includes non-public instance members,
        /// and converts values through RecordReader.ReadField and Convert.ChangeType rather than
        /// the typed field readers. Members whose column is missing from the file schema are
        /// dropped before any record is read, so those members keep their defaults.
        /// </summary>
        public IEnumerable<T> GetRecords<T>()
            where T: new()
        {
            RecordSchema schema;

            var type = typeof(T);
            var tableName = GetTableName(type);

            // An absent table yields nothing. GetTableName has already thrown if T has no table
            // name.
            if (!_tableData.TryGetValue(tableName, out schema))
            {
                yield break;
            }

            // convert attributes to list of triples:
            // (columnName, memberInfo, columnSchema)
            // and remove any that are missing from the record schema
            var fieldsAndTypes = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).
                SelectMany(memberInfo => memberInfo.GetCustomAttributes(typeof(ColumnNameAttribute), false),
                           (memberInfo, attr) => new { memberInfo, attr}).
                    Select(a => new { a, colAttr = a.attr as ColumnNameAttribute }).
                Where(a => a.colAttr != null && schema.Columns.ContainsKey(a.colAttr.Name)).
                Select(a => new {a, name = a.colAttr.Name}).
                Select(a => new { a, columnSchema = schema.Columns[a.name] }).
                Select(a => new { name = a.a.a.colAttr.Name, memberInfo = a.a.a.a.memberInfo,  a.columnSchema}).
                ToList();

            foreach (var reader in GetRecords(tableName))
            {
                // Boxing here lets ReadField set members of a value-type T inside one box, which
                // is unboxed when yielded.
                object outObj = new T();

                for (var cIx = 0; cIx < fieldsAndTypes.Count; ++cIx)
                {
                    var attrPair = fieldsAndTypes[cIx];
                    // Resolving the offset by name per record matters for variable-length tables,
                    // where the same column starts at a different position in each record.
                    reader.ReadField(outObj, attrPair.columnSchema, reader.ColOffset(attrPair.name), attrPair.memberInfo);
                }
                yield return (T)outObj;
            }
        }

        /// <summary>
        /// Returns zero both for an empty table and for a name the file does not contain.
        /// </summary>
        public uint GetRecordCount(string tableName)
        {
            uint count = 0;

            RecordSchema schema;
            if (_tableData.TryGetValue(tableName, out schema))
            {
                count = schema.recordCount;
            }

            return count;
        }

        /// <summary>
        /// Walks records the same way as GetRecords(string) but yields each record's raw bytes and
        /// builds no column offsets.
        /// </summary>
        public IEnumerable<byte[]> GetRecordData(string tableName)
        {
            var infile = _stream;

            RecordSchema schema;
            if (_tableData.TryGetValue(tableName, out schema))
            {
                // section doesn't contain a table index
                if (!schema.isVariable)
                {    
                    infile.Seek(schema.dataTableOffset, SeekOrigin.Begin);
                    // Checks that every record fits in the rest of the stream before reading any.
                    // The product is formed in long so large counts do not wrap. Example: 1000
                    // records of 64 bytes need 64000 bytes after dataTableOffset.
                    CheckAvailable((long)schema.recordCount * schema.recordLength);

                    for (var lineCounter = 0; lineCounter < schema.recordCount; ++lineCounter)
                    {
                        var data = new byte[schema.recordLength];
                        infile.Read(data, 0, data.Length);

                        yield return data;
                    }
                }
                else 
                {
                    // Variable-length tables carry an index table of record start positions. It is
                    // read in full before any record.
                    infile.Seek(schema.indexTableOffset, SeekOrigin.Begin);

                    IndexTableHeader indexTableDesc;
                    ReadStructByDescriptor(out indexTableDesc, 1);

                    // Each index line must hold at least one 64-bit offset. Wider lines are
                    // allowed, and their extra bytes are skipped by the stride.
                    if (schema.recordCount > 0 && indexTableDesc.indexLineLength < sizeof(long))
                    {
                        throw new InvalidDataException("Bad index table line length");
                    }
                    var indexTableLength = (long)schema.recordCount * indexTableDesc.indexLineLength;
                    CheckAvailable(indexTableLength);

                    var indexTableData = new byte[indexTableLength];
                    infile.Read(indexTableData, 0, indexTableData.Length);

                    var indexTable = new long[schema.recordCount];
                    int count = 0;
                    for (var i = 0; i < indexTable.Length; ++i)
                    {
                        indexTable[i] = BitConverter.ToInt64(indexTableData, count); //read it littleendian 64bit.
                        // Advancing by indexLineLength rather than 8 skips any extra bytes in each
                        // line. Example: a line length of 12 reads offsets at 0, 12 and 24.
                        count += (int)indexTableDesc.indexLineLength;
                    }

                    for (var lineCounter = 0; lineCounter < schema.recordCount; ++lineCounter)
                    {
                        // Each record gets its own seek from the index.
                        infile.Seek(indexTable[lineCounter], SeekOrigin.Begin);
                        var recordLength = 0;
                        if (lineCounter < schema.recordCount - 1)
                        {
                            // A record's length is the gap to the next start. Example: starts at
                            // 100, 140 and 200 with indexTableOffset 260 give lengths 40, 60 and
                            // 60.
                            recordLength = (int)(indexTable[lineCounter+1] - indexTable[lineCounter]);
                        }
                        else
                        {
                            // The last record is measured up to indexTableOffset, which places the
                            // record data directly in front of the index table.
                            recordLength = (int)(schema.indexTableOffset - indexTable[lineCounter]);
                        }
                        // A negative length, from start positions out of order, is caught here
                        // before any allocation.
                        CheckAvailable(recordLength);
                        
                        var data = new byte[recordLength];
                        infile.Read(data, 0, data.Length);

                        yield return data;
                    }
                }
            }
        }

        /// <summary>
        /// Yields one RecordReader per record. Fixed tables compute column offsets once as running
        /// sums of column widths and share them across readers. Variable tables recompute them from
        /// each record's own length and count prefixes. Nothing is read until enumeration starts,
        /// and the stream position moves as each record is yielded.
        /// </summary>
        public IEnumerable<RecordReader> GetRecords(string tableName)
        {
            var infile = _stream;

            RecordSchema schema;
            if (_tableData.TryGetValue(tableName, out schema))
            {
                // section doesn't contain a table index
                if (!schema.isVariable)
                {    
                    //first, set the offset column,because column is fix length;
                    //so it can be set once and used as many time as you want;
                    var columnOffsets = new List<int>(schema.Columns.Count);
                    {
                        var offset = 0;
                        // Example: column widths 4, 2 and 8 give offsets 0, 4 and 6.
                        foreach (var colDesc in schema.Columns.Values)
                        {
                            columnOffsets.Add(offset);
                            offset += colDesc.columnLength;
                        }
                    }


                    // A fixed table's records are contiguous, so after this single seek the loop
                    // reads them in sequence.
                    infile.Seek(schema.dataTableOffset, SeekOrigin.Begin);
                    CheckAvailable((long)schema.recordCount * schema.recordLength);

                    for (var lineCounter = 0; lineCounter < schema.recordCount; ++lineCounter)
                    {
                        var data = new byte[schema.recordLength];
                        infile.Read(data, 0, data.Length);

                        // Every reader built in this loop refers to the same columnOffsets list
                        // instance.
                        yield return new RecordReader(data, schema.Columns, columnOffsets);
                    }
                }
                else 
                {
                    infile.Seek(schema.indexTableOffset, SeekOrigin.Begin);

                    IndexTableHeader indexTableDesc;
                    ReadStructByDescriptor(out indexTableDesc, 1);

                    if (schema.recordCount > 0 && indexTableDesc.indexLineLength < sizeof(long))
                    {
                        throw new InvalidDataException("Bad index table line length");
                    }
                    // Formed in long so a large record count times the line length cannot wrap
                    // before the range check.
                    var indexTableLength = (long)schema.recordCount * indexTableDesc.indexLineLength;
                    CheckAvailable(indexTableLength);

                    var indexTableData = new byte[indexTableLength];
                    infile.Read(indexTableData, 0, indexTableData.Length);

                    var indexTable = new long[schema.recordCount];
                    int count = 0;
                    for (var i = 0; i < indexTable.Length; ++i)
                    {
                        indexTable[i] = BitConverter.ToInt64(indexTableData, count); //read it littleendian 64bit.
                        count += (int)indexTableDesc.indexLineLength;
                    }

                    for (var lineCounter = 0; lineCounter < schema.recordCount; ++lineCounter)
                    {
                        infile.Seek(indexTable[lineCounter], SeekOrigin.Begin);
                        var recordLength = 0;
                        if (lineCounter < schema.recordCount - 1)
                        {
                            recordLength = (int)(indexTable[lineCounter+1] - indexTable[lineCounter]);
                        }
                        else
                        {
                            recordLength = (int)(schema.indexTableOffset - indexTable[lineCounter]);
                        }
                        CheckAvailable(recordLength);
                        
                        var data = new byte[recordLength];
                        infile.Read(data, 0, data.Length);
                        // Offsets are rebuilt for each record because array counts and string
                        // lengths vary from record to record.
                        var columnOffsets = new List<int>(schema.Columns.Count);
                        int offset = 0;
                        foreach (var colDesc in schema.Columns.Values)
                        {
                            columnOffsets.Add(offset);
                            if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) != 0) //from format manual,we know this is variable array
                            {
                                // Example: columnLength 4 with a count of 3 advances 2 + 12 = 14
                                // bytes to the next column.
                                var elems = BitConverter.ToInt16(data, offset);
                                offset += 2;
                                offset += colDesc.columnLength * elems;
                            }
                            else if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0) //this is varchar
                            {
                                // Example: a prefix of 5 advances 2 + 5 = 7 bytes. The recorded
                                // offset still points at the prefix, which the string and value
                                // readers skip themselves.
                                var length = BitConverter.ToInt16(data, offset);
                                offset += 2;
                                offset += length;
                            }
                            else  //this is fix length
                            {
                                // Fixed columns inside a variable record advance by their declared
                                // width.
                                offset += colDesc.columnLength;
                            }
                        }
                        // In this branch each reader gets its own offset list, sized to the record
                        // it was computed from.
                        yield return new RecordReader(data, schema.Columns, columnOffsets);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the header in a fixed order. The TOC header is read at the current position, the
        /// TOC lines right after it, the schema header at schemaSectionOffset, each table's schema
        /// at its TOC schemaOffset, and each table's data header at its TOC dataOffset. Schemas are
        /// registered first; the data headers then fill in counts and offsets.
        /// </summary>
        private void ReadDbStructs()
        {
            var infile = _stream;
            TocHeader tocHeader;
            ReadStructByDescriptor(out tocHeader, 1);

            // dbName is a fixed byte field; the ASCII text has its trailing NUL padding trimmed.
            DbName = Encoding.ASCII.GetString(tocHeader.dbName).TrimEnd('\0');

            //read the TOClines
            CheckAvailable((long)tocHeader.numberOfTables * tocHeader.tocLineLength);
            // TOC lines are read with tocLineLength as their stride, so lines longer than TocLine
            // are consumed in full.
            var tocLines = new TocLine[tocHeader.numberOfTables];
            TableNames = new string[tocLines.Length];
            ColumnNames = new string[tocLines.Length][];
            for (var i = 0; i < tocLines.Length; i++)
            {
                ReadStruct(out tocLines[i], (int)tocHeader.tocLineLength);
                // Table names are fixed-width ASCII fields padded with NULs, trimmed the same way
                // as the database name.
                TableNames[i] = Encoding.ASCII.GetString(tocLines[i].tableName).TrimEnd('\0');
            }

            //read the schema sections
            infile.Seek(tocHeader.schemaSectionOffset, SeekOrigin.Begin);

            var schemaColDesc = new SchemaColumnDescription[tocLines.Length][];
            SchemaHeader schemaHeader;
            // The schema header supplies the byte lengths of table and column descriptions, used
            // as strides for every table below.
            ReadStructByDescriptor(out schemaHeader, 1);

            for (int i = 0; i < tocLines.Length; i++)
            {
                // Each table's schema is found through its own TOC offset, so schemas need not be
                // adjacent.
                infile.Seek(tocLines[i].schemaOffset, SeekOrigin.Begin);

                SchemaTableDescription schemaTableDesc;
                ReadStruct(out schemaTableDesc, (int)schemaHeader.schemaTableDescLength);
                // Verifies that all column descriptions of this table fit in the stream before
                // reading them.
                CheckAvailable((long)schemaTableDesc.numberOfColumns * schemaHeader.schemaColumnDescLength);

                var schema = new RecordSchema();
                schema.majorVersion = schemaTableDesc.tableMajorVersion;
                schema.minorVersion = schemaTableDesc.tableMinorVersion;
                schema.tableId = tocLines[i].tableIndex;
                // Records the table id to name mapping used by GetTableNameByTableID.
                _nameByTableID[schema.tableId] = TableNames[i];

                schemaColDesc[i] = new SchemaColumnDescription[schemaTableDesc.numberOfColumns];
                ColumnNames[i] = new string[schemaTableDesc.numberOfColumns];

                for (uint j = 0; j < schemaTableDesc.numberOfColumns; ++j)
                {
                    ReadStruct(out schemaColDesc[i][j], (int)schemaHeader.schemaColumnDescLength);

                    // read the column name
                    var columnName = Encoding.ASCII.GetString(schemaColDesc[i][j].columnName).TrimEnd('\0');
                    ColumnNames[i][j] = columnName;

                    // Columns are added in file order, which fixes each column's index and its
                    // slot in every RecordReader's offset list.
                    schema.Columns.Add(columnName, schemaColDesc[i][j]);
                }

                // Stored under the table name. A repeated name replaces the earlier schema,
                // leaving fewer entries than TOC lines.
                _tableData[TableNames[i]] = schema;
            }

            //read the record sections
            DataHeader[] data = new DataHeader[tocLines.Length];
            for (int i = 0; i < tocLines.Length; i++)
            {
                infile.Seek(tocLines[i].dataOffset, SeekOrigin.Begin);

                ReadStructByDescriptor(out data[i], 1);
                // Entries are addressed by position i, which lines up with TOC entry i as long as
                // every table name is distinct, so that schemas were appended in TOC order. The
                // entries are updated in place through the indexer.
                _tableData[i].recordLength = data[i].recordLength;
                _tableData[i].recordCount = data[i].numberOfRecords;
                _tableData[i].indexTableOffset = data[i].indexTableOffset;
                // Data offsets are absolute stream positions, used directly by later Seek calls.
                _tableData[i].dataTableOffset = data[i].dataTableOffset;
                //if index table offset great than 0,it means this section have a  index table
                _tableData[i].isVariable = data[i].indexTableOffset > 0;
            }
        }

        /// <summary>
        /// Reads exactly T's unmanaged size, for structures stored without a descriptor such as
        /// StructDescriptor itself and direct-path records.
        /// </summary>
        private void ReadStruct<T>(out T data)
        {
            var len = Marshal.SizeOf(typeof (T ));

            ReadStruct(out data, len);
        }

        /// <summary>
        /// Reads lineLength bytes into a buffer at least as large as T, then marshals T from it.
        /// Example: an on-disk length of 40 with a 48-byte T leaves the last 8 bytes zero. A length
        /// of 56 reads all 56 bytes while T takes the first 48, so the stream still moves past the
        /// whole structure.
        /// </summary>
        private void ReadStruct<T>(out T data, int lineLength)
        {
            var infile = _stream;
            CheckAvailable(lineLength);
            //allocate a fixed block of memory:
            var buffer = new byte[Math.Max(lineLength, Marshal.SizeOf(typeof(T)))];

            //tell the gc not to panic and relocate it:
            infile.Read(buffer, 0, lineLength);
            // The pinned handle keeps the buffer at a fixed address while PtrToStructure copies
            // from the raw pointer, and it is released right after.
            var dataHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            data = (T)Marshal.PtrToStructure(dataHandle.AddrOfPinnedObject(), typeof(T));
            dataHandle.Free();
        }

        /// <summary>
        /// Throws InvalidDataException for a negative count or for more bytes than remain after the
        /// current position. Example: with length 1000 and position 900, a request of 150 throws
        /// and a request of 100 passes.
        /// </summary>
        private void CheckAvailable(long byteCount)
        {
            if (byteCount < 0 || byteCount > _stream.Length - _stream.Position)
            {
                throw new InvalidDataException("Data extends beyond the end of the file");
            }
        }

        /// <summary>
        /// Random access for fixed tables: the record starts at dataTableOffset + recordIndex *
        /// recordLength. Example: offset 1024, length 32 and index 5 seek to 1184. Variable tables
        /// throw NotSupportedException.
        /// </summary>
        public RecordReader GetRecordByIndex(RecordSchema schema, int recordIndex)
        {
            // Valid indexes run from 0 to recordCount - 1.
            if (recordIndex < 0 || recordIndex >= schema.recordCount)
            {
                throw new ArgumentOutOfRangeException("recordIndex");
            }

            if (!schema.isVariable)
            {
                //first, set the offset column,because column is fix length;
                //so it can be set once and used as many time as you want;
                var columnOffsets = new List<int>(schema.Columns.Count);
                {
                    var offset = 0;
                    foreach (var colDesc in schema.Columns.Values)
                    {
                        columnOffsets.Add(offset);
                        offset += colDesc.columnLength;
                    }
                }

                //fix length , so the offset is the same as index.
                _stream.Seek(schema.dataTableOffset + recordIndex * schema.recordLength, SeekOrigin.Begin);
                // The check runs after the seek, so it measures the bytes left from this record's
                // start.
                CheckAvailable(schema.recordLength);

                var data = new byte[schema.recordLength];
                _stream.Read(data, 0, data.Length);

                return new RecordReader(data, schema.Columns, columnOffsets);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A view over one record's bytes. _buffer holds the record, _columns the table's column
        /// descriptions in schema order, and _columnOffsets each column's start inside _buffer,
        /// aligned by index with _columns. The outer field-reader delegates read _buffer and
        /// _columnOffsets directly.
        /// </summary>
        public class RecordReader
        {
            /// <summary>
            /// The record's bytes, shared with the outer reader's delegates, which index into it by
            /// column offset.
            /// </summary>
            public byte[] _buffer;

            // table columns
            private OrderedDictionary<string, SchemaColumnDescription> _columns;
            /// <summary>
            /// Start of each column inside _buffer, by schema position. For variable columns the
            /// start points at the 2-byte prefix, not at the data.
            /// </summary>
            public List<int> _columnOffsets;

            /// <summary>
            /// Negative indexes raise ArgumentException rather than an indexing exception.
            /// </summary>
            public int ColOffset(int colIndex)
            {
                if ((colIndex < 0) || (colIndex > _columnOffsets.Count))
                {
                    throw new ArgumentException("Bad column index");
                }

                return _columnOffsets[colIndex];
            }

            /// <summary>
            /// The position of the name in the column map, which doubles as the index into
            /// _columnOffsets. Unknown names give ArgumentException because IndexOfKey returns -1.
            /// </summary>
            public int ColIndex(string colName)
            {
                var index = _columns.IndexOfKey(colName);
                if ((index < 0) || (index > _columnOffsets.Count))
                {
                    throw new ArgumentException("Bad column name", colName);
                }

                return index;
            }

            public int ColOffset(string colName)
            {
                var index = ColIndex(colName);
                return _columnOffsets[index];
            }

            /// <summary>
            /// Stores the given references without copying them. In the fixed-table path the
            /// offsets list is the one shared by every reader of that enumeration.
            /// </summary>
            public RecordReader(byte[] buffer, OrderedDictionary<string, SchemaColumnDescription> columns, List<int> columnOffsets)
            {
                _buffer = buffer;
                _columns = columns;
                _columnOffsets = columnOffsets;
            }

            public bool HasColumn(string colName)
            {
                return _columns.ContainsKey(colName);
            }

            /// <summary>
            /// Yields one string per column in schema order, for text export. Scalars go through
            /// ToString, and arrays become one quoted, comma-joined value, so an int array of 1, 2,
            /// 3 yields "1,2,3" with the quotes.
            /// </summary>
            public IEnumerable<string> GetValuesAsStrings()
            {
                for (var i = 0; i < _columns.Values.Count; ++i)
                {
                    // _columns[i] is positional indexing into the ordered map, matching
                    // _columnOffsets[i].
                    var colDesc = _columns[i];
                    var offset = _columnOffsets[i];
                    if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
                    {   // not an array type
                        yield return ReadValue(colDesc, offset).ToString();
                    }
                    else
                    {   // is an array type
                        yield return ArrayToCSV(ReadValue(colDesc, offset));
                    }
                }
            }

            /// <summary>
            /// An empty array gives an empty string with no quotes. Otherwise the whole list is
            /// wrapped in one pair of double quotes, and text elements arrive already quoted from
            /// ReadValue.
            /// </summary>
            private string ArrayToCSV(object obj)
            {
                var array = obj as Array;
                if (array == null)
                {
                    throw new ArgumentException("Bad type");
                }

                if(array.Length == 0)
                {
                    return "";
                }

                var sb = new StringBuilder();
                // Walking the enumerator by hand lets the first element go in without a leading
                // comma. The finally disposes the enumerator if it implements IDisposable.
                var item = array.GetEnumerator();
                try
                {
                    item.MoveNext();
                    sb.Append('\"');
                    sb.Append(item.Current.ToString());
                    while (item.MoveNext())
                    {
                        sb.Append(',');
                        sb.Append(item.Current.ToString());
                    }
                }
                finally
                {
                    var disposable = item as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                sb.Append('\"');
                return sb.ToString();
            }

            /// <summary>
            /// Decodes the column at offset into a boxed value. A variable-length column first
            /// replaces columnLength with its 2-byte prefix. Scalars then go to ExtractField, while
            /// arrays read a further 2-byte count and decode that many elements spaced length bytes
            /// apart.
            /// </summary>
            private object ReadValue(SchemaColumnDescription colDesc, int offset)
            {
                var length = colDesc.columnLength;

                if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                {
                    // Example: a variable-length string with prefix 5 decodes 5 bytes starting 2
                    // bytes past the column offset.
                    length = BitConverter.ToUInt16(_buffer, offset);
                    offset += 2;
                }

                var typeIn = colDesc.columnFieldType;
                if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {   // not an array type
                    return ExtractField(typeIn, offset, length);
                }
                // Array counts are read unsigned here, up to 65535.
                var elems = BitConverter.ToUInt16(_buffer, offset);
                offset += 2;

                switch (typeIn)
                {
                    case FieldType.ftINTEGER:
                    {
                        var values = new int[elems];
                        // BlockCopy counts bytes, so elems * length must equal the element size
                        // times the count. For example, 3 ints of 4 bytes copy 12 bytes.
                        Buffer.BlockCopy(_buffer, offset, values, 0, elems * length);

                        return values;
                    }
                    case FieldType.ftSHORTINT:
                    {
                        var values = new short[elems];
                        Buffer.BlockCopy(_buffer, offset, values, 0, elems * length);

                        return values;
                    }
                    case FieldType.ftTINYINT:
                    {
                        var values = new byte[elems];
                        Buffer.BlockCopy(_buffer, offset, values, 0, elems * length);

                        return values;
                    }
                    case FieldType.ftFLOAT:
                    {
                        var values = new float[elems];
                        Buffer.BlockCopy(_buffer, offset, values, 0, elems * length);

                        return values;
                    }
                    case FieldType.ftDOUBLE:
                    {
                        var values = new double[elems];
                        Buffer.BlockCopy(_buffer, offset, values, 0, elems * length);

                        return values;
                    }
                    case FieldType.ftBOOLEAN:
                        // Booleans are one byte each, so the count drives the Take and length is
                        // not used.
                        return _buffer.Skip(offset).Take(elems).Select(elem => elem != 0).ToArray();
                    case FieldType.ftCHAR_N:
                    {
                        var values = new string[elems];
                        for (var i = 0; i < elems; ++i)
                        {
                            // Each text element is wrapped in double quotes for the CSV output and
                            // keeps any NUL padding.
                            values[i] = "\"" + Encoding.ASCII.GetString(_buffer, offset, length) + "\"";
                            offset += length;
                        }

                        return values;
                    }
                    case FieldType.ftDATETIME:
                    {
                        var values = new DateTime[elems];
                        for (var i = 0; i < elems; ++i)
                        {
                            // Date elements are decoded one by one at a stride of length bytes.
                            values[i] = ConvertToDateTime(BitConverter.ToInt64(_buffer, offset));
                            offset += length;
                        }

                        return values;
                    }
                    case FieldType.ftLONGINTEGER:
                    {
                        var values = new long[elems];
                        Buffer.BlockCopy(_buffer, offset, values, 0, elems * length);

                        return values;
                    }
                    case FieldType.ftGUID:
                    {
                        var guidBytes = new byte[16];
                        var values = new Guid[elems];
                        for (var i = 0; i < elems; ++i)
                        {
                            // Each Guid takes 16 bytes from the current offset, while the loop
                            // advances by length.
                            Array.Copy(_buffer, offset, guidBytes, 0, 16);
                            values[i] = new Guid(guidBytes);

                            offset += length;
                        }

                        return values;
                    }
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            /// <summary>
            /// The same seconds-from-start conversion as the outer static method, but the result
            /// keeps DateTimeKind.Utc. DateTime values from RecordReader are therefore UTC, while
            /// those from GetColumnConverter are local.
            /// </summary>
            private DateTime ConvertToDateTime(long secondsSince)
            {
                var origDate = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return origDate.AddSeconds(secondsSince);
            }

            /// <summary>
            /// The cast to T is an unboxing cast, so T must be the exact type ReadValue produces,
            /// such as int for ftINTEGER or byte for ftTINYINT. Asking for long on an int column
            /// throws InvalidCastException.
            /// </summary>
            public void ReadValue<T>(int colIndex, out T val)
            {
                this.ReadValue<T>(_columns[colIndex], _columnOffsets[colIndex], out val);
            }

            /// <summary>
            /// Convenience form that returns the value instead of using an out parameter, with the
            /// same exact-type rule for T.
            /// </summary>
            public T ReadValue<T>(int colIndex)
            {
                T val;
                ReadValue<T>(colIndex, out val);

                return val;
            }

            /// <summary>
            /// Name lookup goes through IndexOfKey; an unknown name throws ArgumentException before
            /// any bytes are touched.
            /// </summary>
            public void ReadValue<T>(string colName, out T val)
            {
                var colIndex = _columns.IndexOfKey(colName);

                if (colIndex == -1)
                    throw new ArgumentException("Unknown Column", colName);

                this.ReadValue<T>(_columns[colIndex], _columnOffsets[colIndex], out val);
            }

            private void ReadValue<T>(SchemaColumnDescription colDesc, int offset, out T val)
            {
                val = (T)ReadValue(colDesc, offset);
            }

            
            /// <summary>
            /// Decodes one scalar. The numeric widths follow from the type, and length matters only
            /// for ftCHAR_N, whose trailing NULs are trimmed.
            /// </summary>
            private object ExtractField(FieldType typeIn, int offset, int length)
            {
                switch (typeIn)
                {
                    case FieldType.ftINTEGER:
                        return BitConverter.ToInt32(_buffer, offset);
                    case FieldType.ftSHORTINT:
                        return BitConverter.ToInt16(_buffer, offset);
                    case FieldType.ftTINYINT:
                        // Tiny ints come back as an unsigned byte.
                        return _buffer[offset];
                    case FieldType.ftFLOAT:
                        return BitConverter.ToSingle(_buffer, offset);
                    case FieldType.ftDOUBLE:
                        return BitConverter.ToDouble(_buffer, offset);
                    case FieldType.ftBOOLEAN:
                        return BitConverter.ToBoolean(_buffer, offset);
                    case FieldType.ftCHAR_N:
                        return Encoding.ASCII.GetString(_buffer, offset, length).TrimEnd('\0');
                    case FieldType.ftDATETIME:
                        // Dates use the UTC conversion defined in this class.
                        return ConvertToDateTime(BitConverter.ToInt64(_buffer, offset));
                    case FieldType.ftLONGINTEGER:
                        return BitConverter.ToInt64(_buffer, offset);
                    case FieldType.ftGUID:
                        byte[] guidBytes = new byte[16];
                        Array.Copy(_buffer, offset, guidBytes, 0, 16);

                        return new Guid(guidBytes);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

            /// <summary>
            /// GetValue converts one column into the member type typeOut. This attribute is kept in
            /// metadata only because CODE_ANALYSIS is defined at the top, since
            /// SuppressMessageAttribute is conditional on that symbol.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Convert.ChangeType(System.Object,System.Type)")]
            private object GetValue(Type typeOut, SchemaColumnDescription colDes, int offset)
            {
                object val = null;

                // A DateTime column assigned to a long member keeps the raw stored seconds rather
                // than a converted date. Array columns are excluded from this shortcut.
                if ((GetColumnType(colDes) == typeof(DateTime)) &&
                         (typeOut == typeof(long)) &&
                         ((colDes.columnBitFlags & FieldProperties.fpARRAY) == 0)) // will not handle array type
                {
                    if ((colDes.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                    {
                        // Skips a variable-length prefix so the 8-byte read starts at the value
                        // itself.
                        offset += 2;
                    }

                    val = BitConverter.ToInt64(_buffer, offset);
                } 
                else
                {
                    // Convert.ChangeType handles numeric, bool, string and DateTime targets; a
                    // value of 7 from an ftSHORTINT column becomes int 7. A value that is not
                    // IConvertible, such as an array or a Guid, passes only when typeOut is
                    // already its exact type; otherwise InvalidCastException is thrown.
                    val = Convert.ChangeType(ReadValue(colDes, offset), typeOut);
                }

                if (typeOut == typeof(string) && val != null)
                {
                    // Strips NUL padding from any string result, including text from
                    // variable-length columns.
                    val = ((string) val).TrimEnd('\0');
                }

                return val;
            }

            /// <summary>
            /// The RecordReader copy of the type mapping, which also maps ftGUID; GetValue uses it
            /// only to detect DateTime columns.
            /// </summary>
            private Type GetColumnType(SchemaColumnDescription colDesc)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return typeof(int);
                    case FieldType.ftSHORTINT:
                        return typeof(short);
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
                        return typeof(DateTime);
                    case FieldType.ftLONGINTEGER:
                        return typeof(long);
                    case FieldType.ftGUID:
                        return typeof(Guid);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }
            /// <summary>
            /// Sets one member of record from the column at offset, converting to the member's
            /// declared type through GetValue. Only properties and fields are supported; any other
            /// MemberInfo throws ArgumentException.
            /// </summary>
            public void ReadField<T>(T record, SchemaColumnDescription colDes, int offset, MemberInfo memInfo)
            {
                var info = memInfo as PropertyInfo;
                Type colType;
                object val;

                if (info != null)
                {
                    colType = info.PropertyType;

                    val = GetValue(colType, colDes, offset);

                    // GetRecords<T> passes the record as a boxed object, so a struct record is
                    // updated inside its box.
                    info.SetValue(record, val, null);
                }
                else if (memInfo as FieldInfo != null)
                {
                    colType = ((FieldInfo)memInfo).FieldType;
                    var fieldVal = GetValue(colType, colDes, offset);
                    ((FieldInfo)memInfo).SetValue(record, fieldVal);
                }
                else
                {
                    throw new ArgumentException("Unknown MemberInfo type");
                }
            }

            /// <summary>
            /// Returns a column's raw bit flags, such as fpARRAY and fpVAR_LENGTH, or throws
            /// ArgumentException for an unknown name.
            /// </summary>
            public FieldProperties GetColProperties(string colName)
            {
                SchemaColumnDescription schemaColumnDescription;
                if(_columns.TryGetValue(colName, out schemaColumnDescription))
                {
                    return schemaColumnDescription.columnBitFlags;
                }
                throw new ArgumentException("Unknown Field");
            }

        }
    }
}
