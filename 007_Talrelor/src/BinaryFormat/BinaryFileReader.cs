/*
 * Reads a self-describing binary database file. The constructor parses a table of contents,
 * per-table schemas and data headers into RecordSchema objects keyed by table name; later calls
 * reopen the file to stream each table's records. Records come out in one of three forms: raw byte
 * arrays, RecordReader views that pair a record's bytes with the start offset of each column, or
 * objects of a user type whose members are matched to columns by ColumnNameAttribute. Fixed-length
 * tables are read one record after another from the data section. Variable-length tables are found
 * through an index table of 64-bit record offsets. Typed field-reader delegates resolve a column's
 * position once and then convert its bytes for each record, and GetColumnConverter builds on them
 * to set fields and properties by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using SellaTra.Collections;

namespace BinaryFormat
{
    /// <summary>
    /// Holds the parsed layout for one path. Every reading method opens its own read-only
    /// FileStream on that path, so the file must still exist, with the same layout, whenever a
    /// sequence is enumerated.
    /// </summary>
    public class BinaryFileReader
    {
        /// <summary>
        /// Path opened by ReadDbStructs, ReadTable, GetRecordData and GetRecords; each of them
        /// opens it with FileAccess.Read only.
        /// </summary>
        private readonly string _pathname;
        /// <summary>
        /// Schemas in table-of-contents order, keyed by table name. ReadDbStructs first inserts
        /// entries by name and then patches them by integer position, so insertion order has to
        /// match the order of the TOC lines.
        /// </summary>
        private readonly OrderedDictionary<string, RecordSchema> _tableData = new OrderedDictionary<string, RecordSchema>();
        /// <summary>
        /// Maps the table index stored in each TOC line to its table name, for
        /// GetTableNameByTableID.
        /// </summary>
        private Dictionary<uint, string> _nameByTableID = new Dictionary<uint, string>();


        /// <summary>
        /// Signature of the typed readers returned by the Get...FieldReader methods: each takes one
        /// record and returns that record's value for a column fixed when the reader was built.
        /// </summary>
        public delegate T FieldReaderHandler<T>(RecordReader reader);

        /// <summary>
        /// A view over one record: a byte buffer plus the start offset of every column in schema
        /// order. For fixed tables the offsets are running sums of column lengths. For variable
        /// tables GetRecords computes them anew for each record, so a reader only makes sense
        /// together with the column list it was built from.
        /// </summary>
        public class RecordReader
        {
            /// <summary>
            /// Bytes of one record. The field is public so the outer class's reader delegates can
            /// index it directly rather than going through ReadValue.
            /// </summary>
            public byte[] _buffer;

            /// <summary>
            /// Column descriptions in schema order. A column's position here is also its index into
            /// _columnOffsets.
            /// </summary>
            OrderedDictionary<string, SchemaColumnDescription> _columns;
            /// <summary>
            /// Start of each column within _buffer, with the same order and count as _columns. For
            /// variable-length or array columns the offset points at the 2-byte length or count
            /// prefix, not at the data itself.
            /// </summary>
            public List<int> _columnOffsets;

            /// <summary>
            /// Returns a column's buffer offset by position. Negative indices are rejected with
            /// ArgumentException before the list is touched.
            /// </summary>
            public int ColOffset(int colIndex)
            {
                if (colIndex < 0 || colIndex > _columnOffsets.Count)
                {
                    throw new ArgumentException("Bad column index");
                }
                return _columnOffsets[colIndex];
            }

            /// <summary>
            /// Translates a column name to its position. IndexOfKey gives -1 for a name the schema
            /// lacks, which becomes an ArgumentException carrying that name.
            /// </summary>
            public int ColIndex(string colName)
            {
                int colIndex = _columns.IndexOfKey(colName);
                if(colIndex < 0 || colIndex > _columnOffsets.Count)
                {
                    throw new ArgumentException("Bad column name", colName);
                }
                return colIndex;
            }

            /// <summary>
            /// Name-based lookup used by GetRecords&lt;T&gt;: ColIndex for the position, then the
            /// offset list.
            /// </summary>
            public int ColOffset(string colName)
            {
                int colIndex = ColIndex(colName);
                return _columnOffsets[colIndex];
            }

            /// <summary>
            /// Stores references, not copies. In the fixed-length path of GetRecords, every reader
            /// from one enumeration shares the same column dictionary and offset list, while each
            /// reader gets its own buffer.
            /// </summary>
            public RecordReader(byte[] buffer, OrderedDictionary<string, SchemaColumnDescription> columns, List<int> columnOffsets)
            {
                _buffer = buffer;
                _columns = columns;
                _columnOffsets = columnOffsets;
            }

            /// <summary>
            /// Consults the schema only; it does not tell whether this record's bytes hold data for
            /// that column.
            /// </summary>
            public bool HasColumn(string colName)
            {
                return _columns.ContainsKey(colName);
            }
            
            /// <summary>
            /// Yields one string per column in schema order, for a delimited export line. Scalars
            /// use the value's ToString, so numbers and dates follow the current culture. Array
            /// columns are collapsed by ArrayToCSV into a single quoted cell.
            /// </summary>
            public IEnumerable<string> GetValuesAsStrings()
            {
                for (int colIndex = 0; colIndex < _columns.Values.Count; ++colIndex)
                {
                    // Integer indexing into the ordered dictionary, so desc and offset below
                    // describe the same column.
                    SchemaColumnDescription desc = _columns[colIndex];

                    // For variable tables this offset may include a length or count prefix, which
                    // ReadValue skips itself.
                    int offset = _columnOffsets[colIndex];
                    if ((desc.columnBitFlags & FieldProperties.fpARRAY) == 0)
                    {
                        yield return ReadValue(desc, offset).ToString();
                    }
                    else
                    {
                        // Arrays must be joined explicitly; ToString on an array only gives its
                        // type name, such as System.Int32[].
                        yield return ArrayToCSV(ReadValue(desc, offset));
                    }
                }
            }
            
            /// <summary>
            /// Joins array elements into one double-quoted, comma-separated cell. An int array of
            /// 1, 2 and 3 becomes "1,2,3" including the quotes, and an empty array becomes an empty
            /// string with no quotes. Text arrays arrive from ReadValue already quoted per element,
            /// so elements ab and cd give ""ab","cd"".
            /// </summary>
            private string ArrayToCSV(object obj)
            {
                // Anything that is not an array, null included, is rejected with
                // ArgumentException.
                Array arr = obj as Array;
                if(arr == null)
                {
                    throw new ArgumentException("Bad type");
                }

                // Tested first because the code below assumes at least one element: the result of
                // the first MoveNext is not looked at.
                if (arr.Length == 0)
                {
                    return "";
                }

                // Sized by default; the builder grows as elements are appended.
                StringBuilder sb = new StringBuilder();

                // A non-generic enumerator because the element type depends on the column type.
                // The finally block disposes it only if it implements IDisposable, the same
                // pattern foreach follows.
                IEnumerator enumerator = arr.GetEnumerator();
                try
                {
                    // Positions on the first element, which is written without a leading comma.
                    enumerator.MoveNext();
                    // Opening quote before the first element; the closing quote is appended after
                    // the loop, so a single pair wraps the whole list.
                    sb.Append('"');
                    sb.Append(enumerator.Current.ToString());
                    // Every later element is preceded by a comma, giving n-1 commas for n
                    // elements.
                    while (enumerator.MoveNext())
                    {
                        sb.Append(',');
                        sb.Append(enumerator.Current.ToString());
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                sb.Append('"');

                return sb.ToString();
            }

            /// <summary>
            /// Decodes one column into a boxed value. At offset there is an optional 2-byte length
            /// prefix when the column is variable-length. After that comes either the scalar value
            /// or, for arrays, a 2-byte element count followed by that many elements of
            /// columnLength bytes each.
            /// </summary>
            private object ReadValue(SchemaColumnDescription colDesc, int offset)
            {
                // Fixed columns use the schema length; for variable-length columns the prefix
                // below replaces it.
                int colLength = colDesc.columnLength;
                if ((colDesc.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                {
                    // This is a variable length field. The length of the item will be pre-pended to the column.
                    colLength = BitConverter.ToUInt16(_buffer, offset);
                    // Moves past the prefix so offset now addresses the value bytes.
                    offset += 2;
                }

                FieldType colType = colDesc.columnFieldType;
                if ((colDesc.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {
                    // Scalars go through ExtractField, which trims text and converts dates to UTC
                    // DateTime values.
                    return ExtractField(colType, offset, colLength);
                }
                else
                {
                    // The element count is unsigned 16-bit, so an array holds at most 65535
                    // elements. The count itself occupies 2 bytes before the first element.
                    int elems = BitConverter.ToUInt16(_buffer, offset);
                    offset += 2;
                    switch (colType)
                    {
                        // The numeric cases copy raw bytes with Buffer.BlockCopy, whose length
                        // argument counts bytes, so elems * colLength must be the byte size of the
                        // destination array. Three integers of length 4 copy 12 bytes. BlockCopy
                        // throws if the count exceeds the destination, and leaves trailing zeros
                        // if the count is smaller.
                        case FieldType.ftINTEGER:
                            {
                                int[] ary = new int[elems];
                                Buffer.BlockCopy(_buffer, offset, ary, 0, elems * colLength);
                                return ary;
                            }
                        case FieldType.ftSHORTINT:
                            {
                                short[] ary = new short[elems];
                                Buffer.BlockCopy(_buffer, offset, ary, 0, elems * colLength);
                                return ary;
                            }
                        // Tiny ints produce a byte array, matching ExtractField's unsigned byte
                        // for scalars.
                        case FieldType.ftTINYINT:
                            {
                                byte[] ary = new byte[elems];
                                Buffer.BlockCopy(_buffer, offset, ary, 0, elems * colLength);
                                return ary;
                            }
                        case FieldType.ftFLOAT:
                            {
                                float[] ary = new float[elems];
                                Buffer.BlockCopy(_buffer, offset, ary, 0, elems * colLength);
                                return ary;
                            }
                        case FieldType.ftDOUBLE:
                            {
                                double[] ary = new double[elems];
                                Buffer.BlockCopy(_buffer, offset, ary, 0, elems * colLength);
                                return ary;
                            }
                        // Booleans are taken as one byte each whatever colLength says, with any
                        // nonzero byte counting as true. Take stops early if the buffer ends
                        // first, which gives a shorter array.
                        case FieldType.ftBOOLEAN:
                            {
                                bool[] ary = _buffer.Skip(offset).Take(elems).Select((elem) => (elem != 0)).ToArray();
                                return ary;
                            }
                        // Each text element occupies exactly colLength bytes and is wrapped in
                        // double quotes for ArrayToCSV. Unlike the scalar case, trailing NUL
                        // padding stays inside the quotes.
                        case FieldType.ftCHAR_N:
                            {
                                string[] ary = new string[elems];
                                for (int i = 0; i < elems; ++i)
                                {
                                    ary[i] = '"' + Encoding.ASCII.GetString(_buffer, offset, colLength) + '"';
                                    offset += colLength;
                                }
                                return ary;
                            }
                        // Each element is a signed 64-bit count of seconds. Elements are stepped
                        // by colLength and converted by this class's ConvertToDateTime, so the
                        // results stay in UTC.
                        case FieldType.ftDATETIME:
                            {
                                DateTime[] ret = new DateTime[elems];
                                for (int i = 0; i < elems; ++i)
                                {
                                    // Only the first 8 bytes of each element are read; a colLength
                                    // above 8 skips the rest.
                                    ret[i] = ConvertToDateTime(BitConverter.ToInt64(_buffer, offset));
                                    offset += colLength;
                                }
                                return ret;
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                long[] ary = new long[elems];
                                Buffer.BlockCopy(_buffer, offset, ary, 0, elems * colLength);
                                return ary;
                            }
                        // GUIDs are rebuilt from 16 bytes per element in the order Guid's
                        // byte-array constructor expects. The stride is colLength, so a wider
                        // column skips the bytes between elements.
                        case FieldType.ftGUID:
                            {
                                byte[] tmp = new byte[16];
                                Guid[] ret = new Guid[elems];
                                for (int i = 0; i < elems; ++i)
                                {
                                    // The scratch array is reused across iterations; the Guid
                                    // constructor copies the bytes into the new value, so earlier
                                    // elements are unaffected.
                                    Array.Copy(_buffer, offset, tmp, 0, 16);
                                    ret[i] = new Guid(tmp);
                                    offset += colLength;
                                }
                                return ret;
                            }
                            
                        // Any other field type, including codes this switch does not know, fails
                        // with ArgumentOutOfRangeException.
                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
            }

            /// <summary>
            /// Reads a value as whole seconds after midnight on 1 January of year 1, UTC, and
            /// returns a UTC DateTime; 86400 gives 2 January of year 1. Inside RecordReader this
            /// method hides the outer static one, which converts to local time instead. Values
            /// outside the DateTime range make AddSeconds throw.
            /// </summary>
            DateTime ConvertToDateTime(long secondsSince)
            {
                DateTime baseTime = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime retVal = baseTime.AddSeconds(secondsSince);
                return retVal;
            }

            /// <summary>
            /// Positional read. The boxed value is unboxed straight to T, so T must be the exact
            /// CLR type ReadValue produces: int for an integer column, byte for a tiny int, int[]
            /// for an integer array. Asking for long on an integer column throws
            /// InvalidCastException.
            /// </summary>
            public void ReadValue<T>(int colIndex, out T val)
            {
                ReadValue<T>(_columns[colIndex], _columnOffsets[colIndex], out val);
            }
            /// <summary>
            /// Same as the positional overload, but looked up by name. An unknown name throws
            /// ArgumentException before any bytes are read.
            /// </summary>
            public void ReadValue<T>(string colName, out T val)
            {
                int colIndex = _columns.IndexOfKey(colName);
                if (colIndex == -1)
                {
                    throw new ArgumentException("Unknown Column", colName);
                }
                ReadValue<T>(_columns[colIndex], _columnOffsets[colIndex], out val);
            }
            /// <summary>
            /// Shared tail of both public overloads: decode, then cast.
            /// </summary>
            private void ReadValue<T>(SchemaColumnDescription colDesc, int offset, out T val)
            {
                object obj = ReadValue(colDesc, offset);
                val = (T)obj;
            }
			
			/// <summary>
			/// Decodes a single scalar at offset. length matters only for text; every other type
			/// has a fixed size and is read through BitConverter in the machine's byte order.
			/// </summary>
			private object ExtractField(FieldType typeIn, int offset, int length)
            {
                switch (typeIn)
                {
                    case FieldType.ftINTEGER:
                        // Four bytes, signed.
                        return BitConverter.ToInt32(_buffer, offset);
                    case FieldType.ftSHORTINT:
                        return BitConverter.ToInt16(_buffer, offset);
                    case FieldType.ftTINYINT:
                        // Tiny ints come back as an unsigned byte from 0 to 255; no sign extension
                        // takes place.
                        return _buffer[offset];
                    case FieldType.ftFLOAT:
                        return BitConverter.ToSingle(_buffer, offset);
                    case FieldType.ftDOUBLE:
                        return BitConverter.ToDouble(_buffer, offset);
                    case FieldType.ftBOOLEAN:
                        // True for any nonzero byte, false only for zero.
                        return BitConverter.ToBoolean(_buffer, offset);
                    case FieldType.ftCHAR_N:
                        // Fixed-width ASCII text with NUL padding removed from the end only;
                        // embedded NULs remain.
                        return Encoding.ASCII.GetString(_buffer, offset, length).TrimEnd(new[] { '\0' });
                    case FieldType.ftDATETIME:
                        // Eight-byte seconds count, turned into a UTC DateTime by this class's
                        // converter.
                        return ConvertToDateTime(BitConverter.ToInt64(_buffer, offset));
                    case FieldType.ftLONGINTEGER:
                        return BitConverter.ToInt64(_buffer, offset);
                    case FieldType.ftGUID:
                        byte[] tmp = new byte[16];
                        Array.Copy(_buffer, offset, tmp, 0, 16);
                        // Sixteen bytes copied out first, because the Guid constructor takes a
                        // whole array rather than a slice.
                        return new Guid(tmp);
                    default:
                        throw new ArgumentOutOfRangeException("Bad field type");
                }
            }

			/// <summary>
			/// Reads a column for assignment to a member of type typeOut. A non-array date column
			/// assigned to a long member gets the raw seconds count, because Convert.ChangeType
			/// cannot turn a DateTime into a long. Every other case decodes with ReadValue and
			/// converts with Convert.ChangeType, so, for example, a short column read into an int
			/// member is widened.
			/// </summary>
			private object GetValue(Type typeOut, SchemaColumnDescription colDes, int offset)
            {
                object ret = null;
                // Only compared with DateTime below, to spot the date-to-long case.
                Type curType = GetColumnType(colDes);
                if ( (curType == typeof(DateTime)) &&
                     (typeOut == typeof(long)) &&
                     ((colDes.columnBitFlags & FieldProperties.fpARRAY) == 0) )
                {
                    // If it's a datetime, we know we want the long value
                    if ((colDes.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                    {
                        // Skips a length prefix so the 8 bytes read next are the value itself.
                        offset += 2;
                    }
                    // The stored seconds, with no conversion to DateTime and no time-zone shift.
                    ret = BitConverter.ToInt64(_buffer, offset);
                }
                else
                {
                    object val = ReadValue(colDes, offset);
                    // ChangeType works on IConvertible values such as numbers, strings and
                    // DateTime; an incompatible pair, such as a Guid into an int, throws.
                    ret = Convert.ChangeType(val, typeOut);
                }
                // A second trim for string targets. Text already trimmed by ExtractField is
                // unchanged by it.
                if(typeOut == typeof(String)  && ret != null)
                {
                    ret = ((string)ret).TrimEnd(new[] {'\0'});
                }
                return ret;

            }

			/// <summary>
			/// Maps a field type to a CLR type. Within RecordReader, only GetValue uses the result,
			/// and only to compare it with DateTime.
			/// </summary>
			private Type GetColumnType(SchemaColumnDescription colDesc)
            {
                switch (colDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        return typeof(Int32);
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
            /// Sets one member of record from this record's bytes, taking the target type from the
            /// member itself. GetRecords&lt;T&gt; passes record as object, so a struct T is changed
            /// inside its box and the change survives until the box is unboxed. Members that are
            /// neither properties nor fields are rejected with ArgumentException.
            /// </summary>
            public void ReadField<T>(T record, SchemaColumnDescription colDes, int offset, MemberInfo memInfo)
            {
                Type typeOut;
                // Properties are tried first, then fields.
                var propInfo = memInfo as PropertyInfo;
                if (propInfo != null)
                {
                    typeOut = propInfo.PropertyType;
                    object outObj = GetValue(typeOut, colDes, offset);
                    // The null index argument marks a non-indexed property.
                    propInfo.SetValue(record, outObj, null);
                    return;
                }
                
                var fieldInfo = memInfo as FieldInfo;
                if (fieldInfo != null)
                {
                    typeOut = fieldInfo.FieldType;
                    object outObj = GetValue(typeOut, colDes, offset);
                    // FieldInfo.SetValue on a boxed struct changes the box itself, which is why
                    // callers pass the boxed object.
                    fieldInfo.SetValue(record, outObj );
                    return;
                }
                throw new ArgumentException("Unknown MemberInfo type");
            }

            /// <summary>
            /// Returns the bit flags of a named column, such as the array and variable-length
            /// flags. An unknown name throws ArgumentException.
            /// </summary>
            public FieldProperties GetColProperties(string colName)
            {
                SchemaColumnDescription colDesc;
                if (_columns.TryGetValue(colName, out colDesc))
                {
                    return colDesc.columnBitFlags;   
                }
                else
                {
                    throw new ArgumentException("Unknown Field");
                }
            }
        }

        /// <summary>
        /// All schema parsing happens here, so a missing file or malformed headers fail at
        /// construction rather than on the first read.
        /// </summary>
        public BinaryFileReader(string pathname)
        {
            _pathname = pathname;
            // Must run before any other member is used, because every lookup relies on _tableData
            // being filled.
            Initialize();

        }

        /// <summary>
        /// Record count from the table's data header. Unlike GetRecordCount(string), which returns
        /// 0 for an unknown table, this uses the dictionary indexer.
        /// </summary>
        public uint RecordCount(string tableName)
        {
            RecordSchema outSchema = _tableData[tableName];
            return outSchema.recordCount;
        }

        /// <summary>
        /// Picks the table by T's TableNameAttribute; GetTableName throws if T has none.
        /// </summary>
        public uint GetRecordCount<T>()
        {
            Type uType = typeof(T);
            string tableName = GetTableName(uType);
            return RecordCount(tableName);
        }
        /// <summary>
        /// Builds a reader that returns a column as bool: numbers are true when nonzero, booleans
        /// when their byte is nonzero. The column position is resolved once, here, so the delegate
        /// must only be given RecordReaders of the same table. Variable-length columns and text,
        /// date, long and GUID columns are refused when the reader is built, not when it runs.
        /// </summary>
        public FieldReaderHandler<bool> GetBoolFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            // Position in the file's ordered column list; it doubles as the index into each
            // RecordReader's offset list.
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                // Only fixed-width columns can be read this way; for a variable-length column the
                // offset would point at its length prefix.
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            // The delegate captures only colIndex and takes the offset from each
                            // reader, so one delegate serves every record, including variable
                            // records whose offsets differ.
                            return delegate(RecordReader reader) { return BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]) != 0; };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) {return BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]) != 0; };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) { return reader._buffer[reader._columnOffsets[colIndex]] != 0; };
                        case FieldType.ftFLOAT:
                            // Float and double columns give false only for exactly zero; 0.5 reads
                            // as true.
                            return delegate(RecordReader reader) { return BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]) != 0; };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { return BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]) != 0; };
                        case FieldType.ftBOOLEAN:
                            return delegate(RecordReader reader) { return BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]); };
                        default:
                            // Text, dates, long integers and GUIDs have no bool mapping here.
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to bool from variable length field");
                }
            }
        }
        
        /// <summary>
        /// Builds a bool[] reader. A scalar column yields a one-element array from the scalar
        /// reader. An array column reads its 2-byte count at the column offset and the elements
        /// that follow it.
        /// </summary>
        public FieldReaderHandler<bool[]> GetBoolArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                // Tested before the variable-length check, so scalar columns are handled entirely
                // by GetBoolFieldReader and its rules.
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                if (!isArray)
                {
                    // The scalar reader does its own checks and can throw for unsupported types
                    // when this array reader is built.
                    FieldReaderHandler<bool> converter = GetBoolFieldReader(recordName, columnName);
                    return delegate(RecordReader reader) { return new bool[] { converter(reader) }; };
                }
                // Element size from the schema, captured by the delegates for the BlockCopy byte
                // counts.
                int length = colOut.columnLength;
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                // The count sits at the column offset and the elements start 2
                                // bytes later; three integers of length 4 occupy bytes pos+2
                                // through pos+13.
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                int[] outAry = new int[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                // Each element maps to true when nonzero, as in the scalar reader.
                                bool[] ret = outAry.Select(input => (input != 0)).ToArray();
                                return ret;
                            };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                short[] outAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                bool[] ret = outAry.Select(input => (input != 0)).ToArray();
                                return ret;
                            };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int len = BitConverter.ToInt16(reader._buffer, pos);
                                // Tiny ints are one byte each, so Skip and Take read them directly
                                // without a byte count.
                                bool[] ret = reader._buffer.Skip(pos + 2).Take(len).Select((input) => (input != 0)).ToArray();
                                return ret;
                            };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] outAry = new float[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                bool[] ret = outAry.Select((input) => (input != 0)).ToArray();
                                return ret;
                            };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] outAry = new double[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                bool[] ret = outAry.Select((input) => (input != 0)).ToArray();
                                return ret;
                            };
                        case FieldType.ftBOOLEAN:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                // Boolean elements are single bytes, read the same way as tiny
                                // ints.
                                bool[] ret = reader._buffer.Skip(pos + 2).Take(nrRecs).Select(input => input != 0).ToArray();
                                return ret; 
                            };
                        
                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to bool array from variable length field");
                }
            }
        }

        /// <summary>
        /// Builds an int reader. Floating values are cast with truncation toward zero, so 2.9
        /// becomes 2 and -2.9 becomes -2. Tiny ints widen from an unsigned byte to 0 to 255, and
        /// booleans become 1 or 0.
        /// </summary>
        public FieldReaderHandler<int> GetIntFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            // Column position in the file's schema for recordName; -1 means the name is absent.
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) { return BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) { return BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) { return reader._buffer[reader._columnOffsets[colIndex]]; };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) { return (int)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { return (int)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftBOOLEAN:
                            // Booleans map to exactly 1 or 0 rather than the stored byte value.
                            return delegate(RecordReader reader) { return BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0; };

                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    // Variable-length columns have a prefix at their offset, so they cannot be
                    // read as a plain int.
                    throw new ArgumentOutOfRangeException("Cannot assign to int from variable length field");
                }
            }
        }

        /// <summary>
        /// Builds an int[] reader along the same lines as GetBoolArrayFieldReader. Short and tiny
        /// int elements widen, and floating elements truncate toward zero.
        /// </summary>
        public FieldReaderHandler<int[]> GetIntArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                if (!isArray)
                {
                    FieldReaderHandler<int> converter = GetIntFieldReader(recordName, columnName);
                    // A non-array column becomes a one-element array, so callers can treat every
                    // column as an array.
                    return delegate(RecordReader reader) { return new int[] { converter(reader) }; };
                }
                int length = colOut.columnLength;
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToUInt16(reader._buffer, pos);
                                int[] outAry = new int[nrRecs];
                                // Integer elements need no conversion; the copied array is
                                // returned as it is.
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                return outAry;
                            };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) 
                            {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToUInt16(reader._buffer, pos);
                                short[] outAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos+2, outAry, 0, nrRecs * length);
                                // Each short widens to int with its sign kept: -5 stays -5.
                                int[] retAry = outAry.Select(input => (int)input).ToArray();
                                return retAry;
                            };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                // Each byte becomes an int from 0 to 255.
                                int[] retAry = reader._buffer.Skip(pos + 2).Take(nrRecs).Select(input => (int)input).ToArray();
                                return retAry;
                            };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] outAry = new float[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                // Truncates each float toward zero, the same as the scalar reader.
                                int[] retAry = outAry.Select(input => (int)input).ToArray();
                                return retAry;
                            };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] outAry = new double[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                int[] retAry = outAry.Select(input => (int)input).ToArray();
                                return retAry;
                            };
                        case FieldType.ftBOOLEAN:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                // Boolean bytes are returned as their raw values rather than
                                // normalised to 1, so a stored 2 stays 2.
                                int[] retAry = reader._buffer.Skip(pos + 2).Take(nrRecs).Select(input => (int)input).ToArray();
                                return retAry;
                            };
                        
                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to int[] from variable length field");
                }
            }
        }

        /// <summary>
        /// Builds a short reader. Integer values are narrowed by cast, which in the default
        /// unchecked context keeps the low 16 bits, so an integer of 70000 becomes 4464.
        /// </summary>
        public FieldReaderHandler<short> GetShortFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) { return (short)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) { return BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftTINYINT:
                            // A byte widens implicitly to short, so 255 stays 255.
                            return delegate(RecordReader reader) { return reader._buffer[reader._columnOffsets[colIndex]]; };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) { return (short)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { return (short)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftBOOLEAN:
                            // Booleans map to exactly 1 or 0.
                            return delegate(RecordReader reader) { return BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? (short)1 : (short)0; };

                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to short from variable length field");
                }
            }
        }
        
        /// <summary>
        /// Builds a short[] reader. As in the scalar version, wider integer and floating elements
        /// are narrowed by casts.
        /// </summary>
        public FieldReaderHandler<short[]> GetShortArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                if (!isArray)
                {
                    // Scalar columns are wrapped in a one-element array from the scalar reader.
                    FieldReaderHandler<short> converter = GetShortFieldReader(recordName, columnName);
                    return delegate(RecordReader reader) { return new short[] { converter(reader) }; };
                }
                int length = colOut.columnLength;
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                int[] outAry = new int[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                // Each integer keeps only its low 16 bits after the cast.
                                short[] ret = outAry.Select(input => (short)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftSHORTINT:
                           return delegate(RecordReader reader) 
                            {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                short[] outAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos+2, outAry, 0, nrRecs * length);
                                // Short elements need no conversion after the copy.
                                return outAry;
                            };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                // Each byte widens to a short from 0 to 255.
                                short[] ret = reader._buffer.Skip(pos + 2).Take(nrRecs).Select((input) => (short)input).ToArray();
                                return ret; 
                            };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] outAry = new float[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                short[] ret = outAry.Select((input) => (short)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] outAry = new double[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                short[] ret = outAry.Select(input => (short)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftBOOLEAN:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                short[] retAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, retAry, 0, nrRecs * length);
                                // The result comes from the raw bytes, one byte per element.
                                short[] ret = reader._buffer.Skip(pos + 2).Take(nrRecs).Select(input => (short)input).ToArray();
                                return ret;
                            };
                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to short[] from variable length field");
                }
            }
        }

        /// <summary>
        /// Builds a long reader. Date columns give their stored seconds count unchanged, which
        /// GetColumnConverter then turns into a DateTime. Narrower integers widen, and floating
        /// values truncate toward zero.
        /// </summary>
        public FieldReaderHandler<long> GetLongFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) { return (long)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) { return (long)BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftTINYINT:
                            // A tiny int widens from its unsigned byte, so the result lies between
                            // 0 and 255.
                            return delegate(RecordReader reader) { return (long)reader._buffer[reader._columnOffsets[colIndex]]; };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) { return (long)BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { return (long)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftBOOLEAN:
                            return delegate(RecordReader reader) { return (long)(BitConverter.ToBoolean(reader._buffer, reader._columnOffsets[colIndex]) ? 1 : 0); };
                        // Dates and long integers share the 8-byte layout, so both read the raw
                        // Int64.
                        case FieldType.ftDATETIME:
                        case FieldType.ftLONGINTEGER:
                            return delegate(RecordReader reader) { return BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]); };

                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to int from int64 length field");
                }
            }
        }
        
        /// <summary>
        /// Builds a long[] reader. Date and long arrays are copied straight as 8-byte elements;
        /// other numeric elements are widened or truncated one at a time.
        /// </summary>
        public FieldReaderHandler<long[]> GetLongArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                if (!isArray)
                {
                    FieldReaderHandler<long> converter = GetLongFieldReader(recordName, columnName);
                    // A non-array column becomes a one-element array from the scalar reader.
                    return delegate(RecordReader reader) { return new long[] { converter(reader) }; };
                }
                int length = colOut.columnLength;
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                int[] outAry = new int[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                long[] ret = outAry.Select(input => (long)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) 
                            {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                short[] outAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos+2, outAry, 0, nrRecs * length);
                                long[] ret = outAry.Select(input => (long)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                long[] ret = reader._buffer.Skip(pos + 2).Take(nrRecs).Select(input => (long)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] outAry = new float[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                long[] ret = outAry.Select(input => (long)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] outAry = new double[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                long[] ret = outAry.Select(input => (long)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftBOOLEAN:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                long[] ret = reader._buffer.Skip(pos + 2).Take(nrRecs).Select((input) => (long)input).ToArray();
                                return ret; 
                            };
                        case FieldType.ftDATETIME:
                        case FieldType.ftLONGINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                long[] retAry = new long[nrRecs];
                                // Dates come back as raw seconds here; the converters map them to
                                // DateTime afterwards.
                                Buffer.BlockCopy(reader._buffer, pos+2, retAry, 0, nrRecs * length);
                                return retAry;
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
        }
        
        /// <summary>
        /// Builds a float reader. Integer and long columns convert with possible rounding, because
        /// float keeps about 24 bits of precision, so 16777217 reads as 16777216. Boolean, date,
        /// text and GUID columns are refused.
        /// </summary>
        public FieldReaderHandler<float> GetFloatFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) { return (float)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) { return (float)BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) { return (float)reader._buffer[reader._columnOffsets[colIndex]]; };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) { return BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { return (float)BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftLONGINTEGER:
                            // Large long values lose low-order digits in the conversion.
                            return delegate(RecordReader reader) { return (float)BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]); };

                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to float from variable length field");
                }
            }
        }
        
        /// <summary>
        /// Builds a float[] reader. Elements of each numeric type are converted one at a time to
        /// float; float arrays are returned directly after the copy.
        /// </summary>
        public FieldReaderHandler<float[]> GetFloatArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                if (!isArray)
                {
                    // Scalar columns are wrapped through the scalar float reader.
                    FieldReaderHandler<float> converter = GetFloatFieldReader(recordName, columnName);
                    return delegate(RecordReader reader) { return new float[] { converter(reader) }; };
                }
                int length = colOut.columnLength;
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                int[] outAry = new int[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                float[] ret = outAry.Select(input => (float)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) 
                            {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                short[] outAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos+2, outAry, 0, nrRecs * length);
                                float[] ret = outAry.Select(input => (float)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] ret = reader._buffer.Skip( pos + 2 ).Take( nrRecs ).Select( input => (float)input ).ToArray();
                                return ret;
                            };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] outAry = new float[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                // Float elements need no conversion.
                                return outAry;
                            };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] outAry = new double[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                float[] ret = outAry.Select(input => (float)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftLONGINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                long[] outAry = new long[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                // Each long is rounded to the nearest float.
                                float[] ret = outAry.Select(input => (float)input).ToArray();
                                return ret;
                            };
                        
                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to float[] from variable length field");
                }
            }
        }

        /// <summary>
        /// Builds a double reader. Every listed numeric type converts to double, and long values
        /// above 2^53 may lose their lowest bits.
        /// </summary>
        public FieldReaderHandler<double> GetDoubleFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) { return (double)BitConverter.ToInt32(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) { return (double)BitConverter.ToInt16(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) { return (double)reader._buffer[reader._columnOffsets[colIndex]]; };
                        case FieldType.ftFLOAT:
                            // The float widens implicitly and exactly to double.
                            return delegate(RecordReader reader) { return BitConverter.ToSingle(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { return BitConverter.ToDouble(reader._buffer, reader._columnOffsets[colIndex]); };
                        case FieldType.ftLONGINTEGER:
                            return delegate(RecordReader reader) { return (double)BitConverter.ToInt64(reader._buffer, reader._columnOffsets[colIndex]); };

                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to double from variable length field");
                }
            }
        }
        
        /// <summary>
        /// Builds a double[] reader that follows the same count-then-elements layout as the other
        /// array readers.
        /// </summary>
        public FieldReaderHandler<double[]> GetDoubleArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                if (!isArray)
                {
                    // Scalar columns become a one-element array.
                    FieldReaderHandler<double> converter = GetDoubleFieldReader(recordName, columnName);
                    return delegate(RecordReader reader) { return new double[] { converter(reader) }; };
                }
                int length = colOut.columnLength;
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                int[] outAry = new int[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                double[] ret = outAry.Select(input => (double)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftSHORTINT:
                            return delegate(RecordReader reader) 
                            {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                short[] outAry = new short[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos+2, outAry, 0, nrRecs * length);
                                double[] ret = outAry.Select(input => (double)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftTINYINT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] ret = reader._buffer.Skip(pos + 2).Take(nrRecs).Select((input) => (double)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftFLOAT:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                float[] outAry = new float[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                double[] ret = outAry.Select(input => (double)input).ToArray();
                                return ret;
                            };
                        case FieldType.ftDOUBLE:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                double[] outAry = new double[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                // Double elements are returned as copied.
                                return outAry;
                            };
                        case FieldType.ftLONGINTEGER:
                            return delegate(RecordReader reader) {
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                long[] outAry = new long[nrRecs];
                                Buffer.BlockCopy(reader._buffer, pos + 2, outAry, 0, nrRecs * length);
                                double[] ret = outAry.Select(input => (double)input).ToArray();
                                return ret;
                            };
                        
                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to double[] from variable length field");
                }
            }
        }

        /// <summary>
        /// Builds a Guid reader from the 16 bytes at the column offset. Any field type other than
        /// GUID is refused.
        /// </summary>
        public FieldReaderHandler<Guid> GetGuidFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftGUID:
						{
							return delegate(RecordReader reader) { 
								// A new scratch array for each record.
								byte[] tmp = new byte[16];
								Array.Copy(reader._buffer, reader._columnOffsets[colIndex], tmp, 0, 16);
								return new Guid(tmp); 
							};
						}

                        default:
                            throw new ArgumentOutOfRangeException("Bad field type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot assign to guid from variable length field");
                }
            }
        }
        
        /// <summary>
        /// Builds a Guid[] reader. Elements sit back to back, 16 bytes each, after the 2-byte
        /// count, so two GUIDs span pos+2 through pos+33.
        /// </summary>
        public FieldReaderHandler<Guid[]> GetGuidArrayFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                bool isArray = ((colOut.columnBitFlags & FieldProperties.fpARRAY) != 0);
                // A non-array GUID column becomes a one-element array.
                if (!isArray)
                {
                    FieldReaderHandler<Guid> converter = GetGuidFieldReader(recordName, columnName);
                    return delegate(RecordReader reader) { return new Guid[] { converter(reader) }; };
                }
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftGUID:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                int nrRecs = BitConverter.ToInt16(reader._buffer, pos);
                                // Moves past the count to the first element.
                                pos += 2;
                                byte[] tmp = new byte[16];
                                Guid[] retAry = new Guid[nrRecs];
                                for (int i = 0; i < nrRecs; ++i)
                                {
                                    Array.Copy(reader._buffer, pos, tmp, 0, 16);
                                    retAry[i] = new Guid(tmp);
                                    // A fixed stride of 16 bytes, independent of the schema column
                                    // length.
                                    pos += 16;
                                }
                            
                                return retAry;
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
        }

        /// <summary>
        /// Builds a string reader. Fixed text columns take columnLength bytes and drop trailing
        /// NULs. Variable-length text reads its 2-byte length prefix and then exactly that many
        /// bytes, without trimming. Non-text columns are refused, so numbers are never formatted as
        /// strings here.
        /// </summary>
        public FieldReaderHandler<string> GetStringFieldReader(string recordName, string columnName)
        {
            RecordSchema outSchema = _tableData[recordName];
            int colIndex = outSchema.Columns.IndexOfKey(columnName);
            if (colIndex == -1)
            {
                throw new ArgumentException("Unknown Column", columnName);
            }
            else
            {
                SchemaColumnDescription colOut = outSchema.Columns.Values[colIndex];
                if ((colOut.columnBitFlags & FieldProperties.fpVAR_LENGTH) == 0)
                {
                    // Captured so each call reads the full fixed width of the column.
                    int length = colOut.columnLength;
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            // ASCII decoding; bytes above 127 do not map to their Latin-1
                            // characters.
                            return delegate(RecordReader reader) { return Encoding.ASCII.GetString(reader._buffer, reader._columnOffsets[colIndex], length).TrimEnd(new[] { '\0' }); };
                        default:
                            throw new ArgumentOutOfRangeException("Cannot assign to string");
                    }
                }
                else
                {
                    switch (colOut.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            return delegate(RecordReader reader) { 
                                int pos = reader._columnOffsets[colIndex];
                                // With a prefix of 5, bytes pos+2 through pos+6 are decoded.
                                int len = BitConverter.ToInt16(reader._buffer, pos);
                                return Encoding.ASCII.GetString(reader._buffer, pos + 2, len); 
                            };
                        default:
                            throw new ArgumentOutOfRangeException("Cannot assign to string");
                    }
                }
            }
        }

        /// <summary>
        /// Action that reads one column from a record and stores it into the output object by
        /// reflection.
        /// </summary>
        delegate void ColumnConverter<T>(RecordReader reader, T outObj);
        
        /// <summary>
        /// Picks a converter for one column that writes into the matching field or property of the
        /// output object. The switch keys on the field type and array flag of the supplied column
        /// description, while the value itself is read through the typed field readers, which look
        /// the column up in the file's schema for recordName. A field with the column's name takes
        /// precedence over a property. Null is returned when neither exists, and unsupported types
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private ColumnConverter<T> GetColumnConverter<T>(
            Dictionary<string, PropertyInfo> properties, 
            Dictionary<string, FieldInfo> fields,
            string recordName,
            string columnName, 
            SchemaColumnDescription outputSchema
            )
        {
            FieldInfo curField;
            if (fields.TryGetValue(columnName, out curField))
            {
                // Scalar column: each type reads through the reader whose result type matches the
                // member, so SetValue receives a value of the right boxed type.
                if ((outputSchema.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            {
                                // The field reader is built once, here, and only invoked per
                                // record inside the delegate.
                                var fieldReader = GetStringFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        // Dates are stored as seconds, read as a long and converted with the outer
                        // ConvertToDateTime, which returns local time.
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    DateTime dt = ConvertToDateTime(val);
                                    curField.SetValue(outObj, dt); 
                                };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntFieldReader(recordName, columnName);
                                // A uint member cannot take a boxed int through SetValue, so the
                                // value is cast first; in an unchecked context -1 becomes
                                // 4294967295.
                                if(curField.FieldType == typeof(UInt32))
                                {
                                    return delegate(RecordReader reader, T outObj) { 
                                        uint val = (uint)fieldReader(reader);
                                        curField.SetValue(outObj, val); 
                                    };
                                }
                                else
                                {
                                    return delegate(RecordReader reader, T outObj) { 
                                        int val = fieldReader(reader);
                                        curField.SetValue(outObj, val); 
                                    };
                                }
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftTINYINT:
                            {
                                // Tiny ints go through the short reader and are then cast to byte,
                                // so the member must be a byte.
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = (byte)fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        
                        default:
                            // Date-free types outside the cases above, such as unknown codes, end
                            // here.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // Right now, we are only supporting converting arrays to other arrays. 
                    switch (outputSchema.columnFieldType)
                    {

                        // Date arrays are read as longs and converted element by element to local
                        // DateTime values.
                        case FieldType.ftDATETIME:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    long[] val = fieldReader(reader);
                                    DateTime[] valOut = val.Select(x => ConvertToDateTime(x)).ToArray();
                                    curField.SetValue(outObj, valOut); 
                                };
                            }
                        case FieldType.ftINTEGER:
                            {
                                // Integer arrays arrive as int[], matching an int[] member
                                // exactly.
                                var fieldReader = GetIntArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    int[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    short[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftTINYINT:
                            {
                                // Tiny int arrays widen to short through the short array reader
                                // and then narrow back to byte, one element at a time.
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    short[] val = fieldReader(reader);
                                    byte[] valOut = val.Select((s) => (byte)s).ToArray();
                                    curField.SetValue(outObj, valOut); 
                                };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    float[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    double[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    bool[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    long[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    Guid[] val = fieldReader(reader);
                                    curField.SetValue(outObj, val); 
                                };
                            }
                        
                        default:
                            // No array mapping exists for the remaining types, text arrays
                            // included.
                            throw new ArgumentOutOfRangeException();
                    }

                }
            }
            // Reached only when no field has the column's name. The property branch mirrors the
            // field branch.
            PropertyInfo curProperty = null;
            if (properties.TryGetValue(columnName, out curProperty))
            {
                if ((outputSchema.columnBitFlags & FieldProperties.fpARRAY) == 0)
                {
                    switch (outputSchema.columnFieldType)
                    {
                        case FieldType.ftCHAR_N:
                            {
                                var fieldReader = GetStringFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    // The null third argument marks a non-indexed property.
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftDATETIME:
                            {
                                // Same seconds-to-local-DateTime conversion as for fields.
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    DateTime dt = ConvertToDateTime(val);
                                    curProperty.SetValue(outObj, dt, null); 
                                };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntFieldReader(recordName, columnName);
                                // Same uint handling as for fields.
                                if(curProperty.PropertyType == typeof(UInt32))
                                {
                                    return delegate(RecordReader reader, T outObj) { 
                                        uint val = (uint)fieldReader(reader);
                                        curProperty.SetValue(outObj, val, null); 
                                    };
                                }
                                else
                                {
                                    return delegate(RecordReader reader, T outObj) { 
                                        int val = fieldReader(reader);
                                        curProperty.SetValue(outObj, val, null); 
                                    };
                                }
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftTINYINT:
                            {
                                // Tiny ints again pass through the short reader and are narrowed
                                // to byte.
                                var fieldReader = GetShortFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = (byte)fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    var val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // Right now, we are only supporting converting arrays to other arrays. 
                    switch (outputSchema.columnFieldType)
                    {

                        case FieldType.ftDATETIME:
                            {
                                // Date arrays become local DateTime arrays, as in the field
                                // branch.
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    long[] val = fieldReader(reader);
                                    DateTime[] valOut = val.Select(x => ConvertToDateTime(x)).ToArray();
                                    curProperty.SetValue(outObj, valOut, null); 
                                };
                            }
                        case FieldType.ftINTEGER:
                            {
                                var fieldReader = GetIntArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    int[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftSHORTINT:
                            {
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    short[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftTINYINT:
                            {
                                // Short array narrowed to byte elements for a byte[] property.
                                var fieldReader = GetShortArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    short[] val = fieldReader(reader);
                                    byte[] valOut = val.Select((s) => (byte)s).ToArray();
                                    curProperty.SetValue(outObj, valOut, null); 
                                };
                            }
                        case FieldType.ftFLOAT:
                            {
                                var fieldReader = GetFloatArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    float[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftDOUBLE:
                            {
                                var fieldReader = GetDoubleArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    double[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftBOOLEAN:
                            {
                                var fieldReader = GetBoolArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    bool[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftLONGINTEGER:
                            {
                                var fieldReader = GetLongArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    long[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        case FieldType.ftGUID:
                            {
                                var fieldReader = GetGuidArrayFieldReader(recordName, columnName);
                                return delegate(RecordReader reader, T outObj) { 
                                    Guid[] val = fieldReader(reader);
                                    curProperty.SetValue(outObj, val, null); 
                                };
                            }
                        
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            // No member carries this column's name; ReadTable drops null converters.
            return null;
        }
        /// <summary>
        /// Static counterpart used by the outer class: seconds after midnight on 1 January of year
        /// 1, UTC, then converted to the machine's local time zone.
        /// </summary>
        public static DateTime ConvertToDateTime(long secondsSince)
        {
            DateTime baseTime = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime retVal = baseTime.AddSeconds(secondsSince);
            // ToLocalTime applies the machine's current time-zone rules, so the same file can give
            // different DateTime values on machines in different zones.
            DateTime localVal = retVal.ToLocalTime();
            return localVal;
        }
		/// <summary>
		/// Reads every record of the table named by T's TableNameAttribute into new T objects.
		/// Because this is an iterator, nothing runs until the first MoveNext, not even the
		/// attribute checks. If the file's table matches T's TableVersionAttribute in major and
		/// minor version, has a record length equal to Marshal.SizeOf(T), and neither side is
		/// variable-length, records are marshalled straight from the file. Otherwise the columns
		/// present in both T and the file are copied one by one through converters, and a table
		/// absent from the file yields an empty sequence.
		/// </summary>
		public IEnumerable<T> ReadTable<T>() where T : new()
        {
            
            var tType = typeof(T);
            var attrs = tType.GetCustomAttributes(false);

            // First TableNameAttribute on T, or null when T has none.
            var tablename = attrs.Select(attr => new {attr, tn = attr as TableNameAttribute})
                                 .Where(a => a.tn != null)
                                 .Select(a => a.tn.Name)
                                 .FirstOrDefault();
            if (tablename == null)
            {
                throw new ArgumentException("ReadTable called for class with no TableName", tType.Name);
            }
            // The version attribute, compared below with the version recorded in the file's
            // schema.
            var tableVer = attrs.Select(attr => new {attr, tn = attr as TableVersionAttribute})
                                .Where(a => a.tn != null)
                                .Select(a => a.tn)
                                .FirstOrDefault();
            if (tableVer == null)
            {
                throw new ArgumentException("TableVersionAttribute not found", tType.Name);
            }
            // This is the version that is contained in the file. It must match that of the object
            RecordSchema rdrSchema = GetRecordSchema(tablename);
            // A null schema means the file has no such table; control then falls to the final
            // yield break.
            if (rdrSchema != null)
            {
                // Schema derived from T itself, used to decide which columns T can receive.
                RecordSchema outSchema = RecordSchema.GetSchema(tType);
                // Size of T's unmanaged layout. Only when it equals the file's record length can
                // each record be marshalled directly.
                int structSize = Marshal.SizeOf(tType);
                // All five conditions must hold. A version mismatch alone sends even a
                // fixed-length table down the slower reflection path.
                if (rdrSchema.majorVersion == tableVer.Major && 
                    rdrSchema.minorVersion == tableVer.Minor && 
                    rdrSchema.recordLength == structSize &&
                    !rdrSchema.isVariable &&
                    !outSchema.isVariable)
                {
                    // Fast path: records lie back to back from dataTableOffset, each exactly
                    // structSize bytes long.
                    using (var inFile = new FileStream(_pathname, FileMode.Open, FileAccess.Read))
                    {
                        if (!rdrSchema.isVariable)
                        {
                            inFile.Seek(rdrSchema.dataTableOffset, SeekOrigin.Begin);
                            for (int j = 0; j < rdrSchema.recordCount; ++j)
                            {
                                T data;
                                // ReadStruct consumes Marshal.SizeOf(T) bytes, equal to the record
                                // length checked above, so the stream ends up at the start of the
                                // next record.
                                ReadStruct<T>(inFile, out data);
                                yield return data;
                            }

                            // Stops here so the reflection path below does not run again after a
                            // successful fast read.
                            yield break;
                        }
                    }
                }


                // Public properties with a ColumnNameAttribute, keyed by column name. Two
                // properties naming the same column make ToDictionary throw.
                var props = tType.GetProperties()
                                  .SelectMany(prop => prop.GetCustomAttributes(typeof(ColumnNameAttribute), false), (prop, attr) => new { prop, attr })
                                  .Select(a => new { a.prop, colAttr = a.attr as ColumnNameAttribute })
                                  .Select(a => new Tuple<string, PropertyInfo>(a.colAttr.Name, a.prop))
                                  .ToDictionary(t => t.Item1, t => t.Item2);
                // Public fields with a ColumnNameAttribute, keyed the same way. A name used by
                // both a field and a property resolves to the field in GetColumnConverter.
                var fields = tType.GetFields()
                                  .SelectMany(field => field.GetCustomAttributes(typeof(ColumnNameAttribute), false),
                                              (field, attr) => new {field, attr})
                                  .Select(a => new {a.field, colAttr = a.attr as ColumnNameAttribute})
                                  .Select(a => new Tuple<string, FieldInfo>(a.colAttr.Name, a.field))
                                  .ToDictionary(t => t.Item1, t => t.Item2);
                // Find all the columns that are in both our output record and in the table that we're reading

                 var converters =
                    outSchema.Columns.Where(
                        incCol => rdrSchema.HasColumn(incCol.Key))
                        .Select(incCol => GetColumnConverter<object>(props, fields, tablename, incCol.Key, incCol.Value))
                        .Where(converter => converter != null)
                        .ToList();
                
                    // Converters are built once per call, so the reflection lookups above are not
                    // repeated for each record.
                    RecordReader reader;
                    object outObj;
                    // The using block disposes the record enumerator, which also closes the
                    // FileStream inside GetRecords when the caller stops early.
                    using (IEnumerator<RecordReader> tableItr = this.GetRecords(tablename).GetEnumerator())
                    {
                        while (tableItr.MoveNext())
                        {
                            reader = tableItr.Current;
                            // A fresh T for each record, boxed in outObj. For a value type, the
                            // converters' SetValue calls change the box, which is unboxed on
                            // yield; setting members on an unboxed copy would lose them.
                            outObj = new T();
                            foreach (var curConverter in converters)
                            {
                                // Each converter sets one member; columns without a matching
                                // member have no converter and leave the member at its default.
                                curConverter(reader, outObj);
                            }
                            yield return (T)outObj;
                            
                        }
                    }
            }
            yield break; // An empty list is returned if we can't find this table.
        }
        
        /// <summary>
        /// Returns null for an unknown table instead of throwing.
        /// </summary>
        public RecordSchema GetRecordSchema(string tableName)
        {
            RecordSchema rsOut = null;
            _tableData.TryGetValue(tableName, out rsOut);
            return rsOut;
        }

        /// <summary>
        /// Table chosen by T's TableNameAttribute; throws when T has none.
        /// </summary>
        public RecordSchema GetRecordSchema<T>()
        {
            Type uType = typeof(T);
            string tableName = GetTableName(uType);
            return GetRecordSchema(tableName);
        }

        /// <summary>
        /// Membership test on the table names read from the TOC.
        /// </summary>
        public bool HasTable(string tableName)
        {
            return _tableData.ContainsKey( tableName );
        }
        /// <summary>
        /// Returns the schema's own ordered column dictionary rather than a copy, so changes made
        /// by a caller affect later reads. Null for an unknown table.
        /// </summary>
        public OrderedDictionary<string, SchemaColumnDescription> GetColumnSchema(string tableName)
        {
            RecordSchema rs;
            if (this._tableData.TryGetValue(tableName, out rs))
            {
                return rs.Columns;	
            }
            return null;
        }
        /// <summary>
        /// Database name from the TOC header, set once during construction with trailing NULs
        /// removed.
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// Null when no TOC line carried this table index.
        /// </summary>
        public string GetTableNameByTableID(uint tableID)
        {
            string retVal;
            if (_nameByTableID.TryGetValue(tableID, out retVal))
            {
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Table names in TOC order, filled by ReadDbStructs; ColumnNames[i] holds the column names
        /// of TableNames[i] in schema order.
        /// </summary>
        public string[] TableNames { get; set; }
        public string[][] ColumnNames { get; set; }
        /// <summary>
        /// Reads a StructDescriptor followed by a T whose on-disk length is the descriptor's
        /// structLen.
        /// </summary>
        void ReadStructByDescriptor<T>(FileStream inFile, out T structToRead, int majorVersion)
        {
            StructDescriptor sd;
            this.ReadStruct(inFile, out sd);
            // Greater-than test: older and equal major versions are accepted, relying on
            // ReadStruct to zero-fill fields that a shorter struct lacks.
            if(sd.majorVersion > majorVersion)
            {
                throw new ArgumentException( " Cannot read binary file: it  is generated by a newer program. " );
            }
            // structLen from the file, not the size of T, decides how many bytes are consumed,
            // which keeps the stream aligned with the next entry.
            this.ReadStruct(inFile, out structToRead, (int)sd.structLen);
        }
        
        /// <summary>
        /// Called only from the constructor, before any table is read.
        /// </summary>
        private void Initialize()
        {
          ReadDbStructs();  
        }
        /// <summary>
        /// Maps field types to CLR types like the RecordReader version, but has no GUID case, so a
        /// GUID column throws here.
        /// </summary>
        private Type GetColumnType(SchemaColumnDescription colDesc)
        {
            switch (colDesc.columnFieldType)
            {
                case FieldType.ftINTEGER:
                    return typeof(Int32);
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
                    return typeof(DateTime);
                case FieldType.ftLONGINTEGER:
                    return typeof(long);
                default:
                    throw new ArgumentOutOfRangeException("Bad field type");
            }
        }

        /// <summary>
        /// Returns the Name of the first TableNameAttribute declared on the type itself; inherit is
        /// false, so base types are not searched. Throws ArgumentException when the attribute is
        /// absent.
        /// </summary>
        public string GetTableName(Type type)
        {
            var tablename = type.GetCustomAttributes(typeof(TableNameAttribute), false)
                                 .Select(attr => new { attr, tn = attr as TableNameAttribute })
                                 .Where(a => a.tn != null)
                                 .Select(a => a.tn.Name)
                                 .FirstOrDefault();
            if (tablename == null)
            {
                throw new ArgumentException("TableName attribute not found", "type");
            }
            return tablename;
        }

        /// <summary>
        /// Fills new T objects from every record of T's table through ReadField, which converts
        /// each value to the member's own type with Convert.ChangeType. Members of any visibility
        /// are matched by ColumnNameAttribute; columns the file lacks are skipped, and members
        /// without the attribute keep their defaults. Unlike ReadTable, no version or length check
        /// is made, and an unknown table yields nothing.
        /// </summary>
        public IEnumerable<T> GetRecords<T>() where T : new()
        {
            // This is the version that is contained in the file.
            RecordSchema rdrSchema;
            Type tType = typeof(T);
            string tableName = GetTableName(tType);
            // For an absent table the body never runs and the sequence is empty.
            if (_tableData.TryGetValue(tableName, out rdrSchema))
            {
                // Each member is paired with its file column description once, before any record
                // is read; members whose column the file lacks are filtered out here.
                var columns = tType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                   .SelectMany(memberInfo => memberInfo.GetCustomAttributes(typeof(ColumnNameAttribute), false),
                                               (memberInfo, attr) => new { memberInfo, attr })
                                   .Select(a => new { a.memberInfo, colAttr = a.attr as ColumnNameAttribute })
                                   .Where(a => a.colAttr != null && rdrSchema.Columns.ContainsKey(a.colAttr.Name))
                                   .Select(a => new { Name = a.colAttr.Name, a.memberInfo, ColumnDescription = rdrSchema.Columns[a.colAttr.Name] })
                                   .ToList();

                // Every RecordReader carries its own offsets, so the same loop serves fixed and
                // variable tables.
                foreach (var rdr in this.GetRecords(tableName))
                {
                    // Boxed as object so that a value-type T is updated in place by reflection and
                    // then unboxed.
                    object outObj = new T();
                    for (int i = 0; i < columns.Count; ++i)
                    {
                        var col = columns[i];
                        // Offsets come from the record itself, which matters for variable tables,
                        // where they differ between records.
                        rdr.ReadField(outObj, col.ColumnDescription, rdr.ColOffset(col.Name), col.memberInfo);
                    }

                    yield return (T)outObj;
                }
            }
        }

        /// <summary>
        /// Returns 0 for an unknown table.
        /// </summary>
        public uint GetRecordCount(string tableName)
        {
            uint retVal = 0;
            RecordSchema inSchema;
            if (_tableData.TryGetValue(tableName, out inSchema))
            {
                retVal = inSchema.recordCount;
            }
            return retVal;
        }

        /// <summary>
        /// Yields each record of a table as a newly allocated byte array, without decoding any
        /// columns. The file stays open until enumeration finishes or the enumerator is disposed,
        /// and an unknown table yields nothing.
        /// </summary>
        public IEnumerable<byte[]> GetRecordData(string tableName)
        {
            // Opened before the table lookup, so even an unknown table requires the file to exist.
            using (FileStream inFile = new FileStream(_pathname, FileMode.Open, FileAccess.Read))
            {
                RecordSchema inSchema;
                if (_tableData.TryGetValue(tableName, out inSchema))
                {
                    if (!inSchema.isVariable)
                    {
                        // Fixed tables: records follow one another from dataTableOffset, each
                        // recordLength bytes, so no index is needed.
                        inFile.Seek(inSchema.dataTableOffset, SeekOrigin.Begin);
                        for (int j = 0; j < inSchema.recordCount; ++j)
                        {
                            byte[] dataBuf = new byte[inSchema.recordLength];
                            inFile.Read(dataBuf, 0, dataBuf.Length);
                            yield return dataBuf;
                        }
                    }
                    else
                    {
                        // Read Index Table Header
                        inFile.Seek(inSchema.indexTableOffset, SeekOrigin.Begin);
                        IndexTableHeader itHeader;
                        // The index header gives the length of each index line; only the first 8
                        // bytes of each line are used.
                        ReadStructByDescriptor(inFile, out itHeader, BinaryFormat.INDEX_MAJOR);
                        // All index lines are read at once: recordCount lines of indexLineLength
                        // bytes each.
                        byte[] indexTable = new byte[itHeader.indexLineLength * inSchema.recordCount];
                        inFile.Read(indexTable, 0, indexTable.Length);
                        long[] recordOffsets = new long[inSchema.recordCount];
                        int offset = 0;
                        for (int i = 0; i < recordOffsets.Length; ++i)
                        {
                            // The first 8 bytes of each line hold the absolute file offset of a
                            // record.
                            recordOffsets[i] = BitConverter.ToInt64(indexTable, offset);
                            offset += (int)itHeader.indexLineLength;
                        }
                        for (int j = 0; j < inSchema.recordCount; ++j)
                        {
                            // Absolute seek to the record's start as listed in the index.
                            inFile.Seek(recordOffsets[j], SeekOrigin.Begin);
                            int dataBufLen;
                            // Record sizes come from the gap to the next record's offset. With
                            // offsets 100, 140 and 200 and the index table at 260, the records are
                            // 40, 60 and 60 bytes. This relies on records being stored in offset
                            // order and ending where the index table begins.
                            if (j < inSchema.recordCount - 1)
                                dataBufLen = (int)(recordOffsets[j + 1] - recordOffsets[j]);
                            else // last record includes everything to the end of data
                                dataBufLen = (int)(inSchema.indexTableOffset - recordOffsets[j]);
                            // A new array for each record; only the variable name is reused, so
                            // arrays already yielded are not overwritten.
                            indexTable = new byte[dataBufLen];
                            inFile.Read(indexTable, 0, indexTable.Length);


                            yield return indexTable;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Yields a RecordReader for each record of a table, with buffers read as in GetRecordData
        /// and column offsets attached. An unknown table yields nothing, although the file is still
        /// opened first.
        /// </summary>
        public IEnumerable<RecordReader> GetRecords(string tableName)
        {
            using (FileStream inFile = new FileStream(_pathname, FileMode.Open, FileAccess.Read))
            {
                RecordSchema inSchema;
                if (_tableData.TryGetValue(tableName, out inSchema))
                {
                    if (!inSchema.isVariable)
                    {
                        // Fixed layout: column offsets are running sums of column lengths,
                        // computed once and shared by every reader. Lengths 4, 8 and 2 give
                        // offsets 0, 4 and 12.
                        List<int> columnOffsets = new List<int>(inSchema.Columns.Count);
                        int offset = 0;
                        foreach (var val in inSchema.Columns.Values)
                        {
                            columnOffsets.Add(offset);
                            offset += val.columnLength;
                        }
                        // Seeks once to the first record; later records are read sequentially.
                        inFile.Seek(inSchema.dataTableOffset, SeekOrigin.Begin);
                        for (int j = 0; j < inSchema.recordCount; ++j)
                        {
                            byte[] dataBuf = new byte[inSchema.recordLength];
                            inFile.Read(dataBuf, 0, dataBuf.Length);

                            // Each reader gets its own buffer, so a caller may keep earlier
                            // readers while enumeration continues.
                            yield return new RecordReader(dataBuf, inSchema.Columns, columnOffsets);
                        }
                    }
                    else
                    {
                        // Read Index Table Header
                        inFile.Seek(inSchema.indexTableOffset, SeekOrigin.Begin);
                        IndexTableHeader itHeader;
                        // Index header checked against the supported index major version, exactly
                        // as in GetRecordData.
                        ReadStructByDescriptor(inFile, out itHeader, BinaryFormat.INDEX_MAJOR);
                        byte[] indexTable = new byte[itHeader.indexLineLength * inSchema.recordCount];
                        inFile.Read(indexTable, 0, indexTable.Length);
                        long[] recordOffsets = new long[inSchema.recordCount];
                        int offset = 0;
                        for (int i = 0; i < recordOffsets.Length; ++i)
                        {
                            recordOffsets[i] = BitConverter.ToInt64(indexTable, offset);
                            offset += (int)itHeader.indexLineLength;
                        }
                        for (int j = 0; j < inSchema.recordCount; ++j)
                        {
                            inFile.Seek(recordOffsets[j], SeekOrigin.Begin);
                            int dataBufLen;
                            if (j < inSchema.recordCount - 1)
                                dataBufLen = (int)(recordOffsets[j + 1] - recordOffsets[j]);
                            else // last record includes everything to the end of data
                                dataBufLen = (int)(inSchema.indexTableOffset - recordOffsets[j]);
                            indexTable = new byte[dataBufLen];
                            inFile.Read(indexTable, 0, indexTable.Length);
                            // Variable layout: offsets depend on each record's own prefixes, so
                            // they are recomputed for every record by walking the columns in
                            // order.
                            List<int> columnOffsets = new List<int>(inSchema.Columns.Count);
                            int currOffset = 0;
                            foreach (var val in inSchema.Columns.Values)
                            {
                                columnOffsets.Add(currOffset);
                                // The array flag is tested before the variable-length flag, so a
                                // column marked as both is sized as an array.
                                if((val.columnBitFlags & FieldProperties.fpARRAY) != 0)
                                {
                                    // This is an array
                                    int elems = BitConverter.ToInt16(indexTable, currOffset);
                                    // An array takes its 2-byte count plus count elements of
                                    // columnLength bytes; three integers of length 4 take 14
                                    // bytes.
                                    currOffset += 2;
                                    currOffset += val.columnLength * elems;
                                }
                                else if((val.columnBitFlags & FieldProperties.fpVAR_LENGTH) != 0)
                                {
                                    // This is a variable length field
                                    currOffset += BitConverter.ToInt16(indexTable, currOffset);
                                    // Together with the prefix value just added, a prefix of 5
                                    // moves the offset 7 bytes.
                                    currOffset += 2;
                                }
                                else
                                {
                                    // Fixed-size columns inside a variable record still take their
                                    // schema length.
                                    currOffset += val.columnLength;
                                }
                            }
                            yield return new RecordReader( indexTable, inSchema.Columns, columnOffsets );
                            
                        }
                    }
                }
            }
            // Reached after the using block has closed the file.
            yield break;
        }

        /// <summary>
        /// Parses the file's metadata in four steps: the TOC header and its lines, the schema
        /// header, each table's schema and columns at the offset its TOC line gives, and each
        /// table's data header. Every struct is read with the length the file declares for it, so
        /// entries from a different format version still leave the stream correctly aligned.
        /// </summary>
        void ReadDbStructs()
        {
            using (FileStream inFile = new FileStream(_pathname, FileMode.Open, FileAccess.Read))
            {

// Read TOC Header
				TocHeader th;
                // The TOC header sits at the start of the file, and its major version is checked
                // against the supported TOC version.
                ReadStructByDescriptor(inFile, out th, BinaryFormat.TOC_MAJOR);
                // Fixed-size ASCII name padded with NULs, trimmed before being stored in DbName.
                string bufferStr = Encoding.ASCII.GetString(th.dbName);
                DbName = bufferStr.TrimEnd(new[]{'\0'});

                // One TOC line per table, as counted by the header.
                TocLine[] tocLines = new TocLine[th.numberOfTables];

                TableNames = new string[tocLines.Length];
                // Jagged array; each row is sized once that table's column count is known.
                ColumnNames = new string[tocLines.Length][];

                for (int i = 0; i < tocLines.Length; ++i)
                {
                    // TOC lines follow the header back to back, each tocLineLength bytes as stated
                    // by the header.
                    ReadStruct(inFile, out tocLines[i], (int)th.tocLineLength);
                    // The NUL-trimmed name becomes the key into _tableData.
                    TableNames[i] = Encoding.ASCII.GetString(tocLines[i].tableName).TrimEnd(new char[] { '\0' });
                }
                // The schema section is located through the offset stored in the TOC header.
                inFile.Seek(th.schemaSectionOffset, SeekOrigin.Begin);
                // Read Schema table headers
                SchemaColumnDescription[][] schemas = new SchemaColumnDescription[tocLines.Length][];

                SchemaHeader sh;
                // The schema header supplies the entry lengths for table and column descriptions,
                // used for every table below.
                ReadStructByDescriptor(inFile, out sh, BinaryFormat.SCHEMA_MAJOR);
                for (int i = 0; i < tocLines.Length; ++i)
                {
                    // Each table's schema is reached through its own absolute offset rather than
                    // by reading on after the header.
                    inFile.Seek(tocLines[i].schemaOffset, SeekOrigin.Begin);
                    SchemaTableDescription std;
                    ReadStruct(inFile, out std, (int)sh.schemaTableDescLength);
                    // Record length, count and offsets stay unset until the data headers are read
                    // below.
                    RecordSchema rs = new RecordSchema();
                    rs.majorVersion = std.tableMajorVersion;
                    rs.minorVersion = std.tableMinorVersion;
                    rs.tableId = tocLines[i].tableIndex;
                    // A repeated table index overwrites the earlier name.
                    _nameByTableID[rs.tableId] = TableNames[i];
                    schemas[i] = new SchemaColumnDescription[std.numberOfColumns];
                    ColumnNames[i] = new string[std.numberOfColumns];

                    for (int j = 0; j < std.numberOfColumns; ++j)
                    {
                        // Column descriptions follow the table description directly, each
                        // schemaColumnDescLength bytes. The ordered dictionary keeps them in file
                        // order, which fixes the column positions used everywhere else.
                        ReadStruct(inFile, out schemas[i][j], (int)sh.schemaColumnDescLength);
                        var colName = Encoding.ASCII.GetString(schemas[i][j].columnName).TrimEnd(new char[] { '\0' });
                        ColumnNames[i][j] = colName;
                        rs.Columns.Add(colName, schemas[i][j]);
                    }
                    // Inserted by name. Position i here must equal TOC position i for the
                    // data-header loop below, which holds while table names are distinct.
                    this._tableData[TableNames[i]] = rs;
                }

                DataHeader[] dataHeaders = new DataHeader[tocLines.Length];
                for (int i = 0; i < tocLines.Length; ++i)
                {
                    inFile.Seek(tocLines[i].dataOffset, SeekOrigin.Begin);
                    // Data header found through the TOC line's data offset and version-checked
                    // like the other headers.
                    ReadStructByDescriptor(inFile, out dataHeaders[i], BinaryFormat.DATA_MAJOR);
                    // Entries are updated by integer position, relying on the insertion order
                    // established above.
                    this._tableData[i].recordLength = dataHeaders[i].recordLength;
                    this._tableData[i].recordCount = dataHeaders[i].numberOfRecords;
                    this._tableData[i].indexTableOffset = dataHeaders[i].indexTableOffset;
                    this._tableData[i].dataTableOffset = dataHeaders[i].dataTableOffset;
                    // A table counts as variable-length exactly when its data header has a nonzero
                    // index table offset.
                    this._tableData[i].isVariable = dataHeaders[i].indexTableOffset > 0;
                }
            }

        }

        /// <summary>
        /// Reads a struct whose on-disk size equals its marshalled size.
        /// </summary>
        void ReadStruct<T>(FileStream infile, out T data)
        {
            int lineLength = Marshal.SizeOf(typeof(T));
            ReadStruct<T>(infile, out data, lineLength);
        }
        /// <summary>
        /// Copies lineLength bytes from the stream into a T. The buffer is at least the marshalled
        /// size of T, so a shorter entry leaves the remaining fields zero, while a longer one is
        /// read in full so the stream stops at the next entry, and its extra bytes are ignored. A
        /// 24-byte struct read with lineLength 16 gets zeros in its last 8 bytes.
        /// </summary>
        void ReadStruct<T>(FileStream infile, out T data, int lineLength)
        {
            int structSize = Marshal.SizeOf(typeof(T));
            // Math.Max keeps PtrToStructure from reading past the end of the buffer when the
            // stored entry is shorter than T.
            byte[] buffer = new byte[Math.Max(lineLength, structSize)];
            infile.Read(buffer, 0, lineLength);
            // Pinned so the garbage collector cannot move the buffer while PtrToStructure reads
            // through its address.
            GCHandle dataHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                data = (T)Marshal.PtrToStructure(dataHandle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                // Runs even if marshalling throws, so the pinned handle is always released.
                dataHandle.Free();
            }
        }
    }
}
