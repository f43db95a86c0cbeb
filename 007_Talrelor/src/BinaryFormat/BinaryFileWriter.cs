/*
 * Writes a single binary database file in three sections. The table of contents holds a version
 * descriptor, a header and one line per table; the schema section holds a descriptor, a header,
 * then one table description plus its column descriptions per table. The data section holds, for
 * each table, a descriptor, a header and the records, plus an index of record offsets for
 * variable-length tables. The constructor fixes each section's start from the schema's sizes and
 * writes both headers. CopyTable, AddTable, AddFixedTable and the two Append methods then share
 * three cursors that advance the TOC, schema and data positions in the order tables are added.
 * Append calls can continue only the most recently started table, and Dispose throws if any schema
 * table was never written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Talrelor.Utilities;

namespace BinaryFormat
{
    /// <summary>
    /// BinaryFileWriter is a class to facilitate the easy writing of database-style
    /// binary files containing fixed length records.  It allows the writing of
    /// records in any order.  
    /// </summary>
    public class BinaryFileWriter : IDisposable
    {
        private string _filename;
        /// <summary>
        /// Setting this only changes the stored string; the stream opened in the constructor keeps
        /// writing to the path it was given.
        /// </summary>
        public string Filename { 
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>
        /// Creates or truncates the file, lays out the TOC and schema sections up front and leaves
        /// the data cursor at the first table's start. The schema must already contain every table
        /// to be written, because the data section's start is computed from its table and column
        /// counts and never moves afterwards.
        /// </summary>
        public BinaryFileWriter(string filename, DbSchema schema)
        {
            _filename = filename;
            _schema = schema;
            _schema.SetForeignTables();

            // Opened read-write because the append methods read a table's stored record count back
            // from the file.
            _outFile = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);

            // calculate the number of tables and the number of columns (across all tables)
            uint numTables = (uint)schema.RecordSchemas.Count;
            // Total column count across all tables; together with the table count it sizes the
            // schema section.
            int numColumns = schema.RecordSchemas.Values.SelectMany(table => table.Columns, (table, column) => column).Count();

            // first write the the DbMetaTable
            TocHeader tocHeader = new TocHeader();
            int tocHeaderSize = Marshal.SizeOf(tocHeader);
            // first write out a descriptor
            StructDescriptor tocHeaderDescriptor = new StructDescriptor();
            tocHeaderDescriptor.majorVersion = BinaryFormat.TOC_MAJOR;
            tocHeaderDescriptor.minorVersion = BinaryFormat.TOC_MINOR;
            // structLen records the marshaled size of the header that follows this descriptor.
            tocHeaderDescriptor.structLen = (uint)tocHeaderSize;
            int tocDescriptorSize = Marshal.SizeOf(tocHeaderDescriptor);
            _outFile.Write(StructToByteArray(tocHeaderDescriptor, tocDescriptorSize), 0, tocDescriptorSize);
            // calculate the schema offset
            tocHeader.dbName = StringToByteArray(schema.DbName, 32);
            tocHeader.dbMajorVersion = schema.MajorVersion;
            tocHeader.dbMinorVersion = schema.MinorVersion;
            tocHeader.numberOfTables = numTables;
            tocHeader.tocLineLength = (uint)Marshal.SizeOf(typeof(TocLine));
            // The TOC is descriptor plus header plus one line per table, and the schema section
            // starts right after it. For example, a 12-byte descriptor, a 64-byte header, 48-byte
            // lines and 3 tables would put it at 12 + 64 + 144 = 220. The lines themselves are
            // written later, one per added table.
            tocHeader.schemaSectionOffset = tocDescriptorSize + Marshal.SizeOf(tocHeader) + numTables * tocHeader.tocLineLength;
            // The schema section is sized with the same descriptor size, since its descriptor is
            // the same struct type. It then adds the schema header, one table description per
            // table and one column description per column across all tables, and the data section
            // begins right after.
            tocHeader.dataSectionOffset = tocHeader.schemaSectionOffset
                                        + tocDescriptorSize
                                        + Marshal.SizeOf(typeof(SchemaHeader))
                                        + numTables * Marshal.SizeOf(typeof(SchemaTableDescription))
                                        + numColumns * Marshal.SizeOf(typeof(SchemaColumnDescription));
            // The stream now sits just past the TOC header, which is where the first TOC line will
            // go.
            _outFile.Write(StructToByteArray(tocHeader, tocHeaderSize), 0, tocHeaderSize);

            // save off the new toc offset
            _currentTocOffset = _outFile.Position;

            // now write out the schema header
            SchemaHeader schemaHeader = new SchemaHeader();
            schemaHeader.schemaTableDescLength = (uint)Marshal.SizeOf(typeof(SchemaTableDescription));
            schemaHeader.schemaColumnDescLength = (uint)Marshal.SizeOf(typeof(SchemaColumnDescription));
            int schemaHeaderSize = Marshal.SizeOf(schemaHeader);

            // descriptor for the schema header
            StructDescriptor schemaHeaderDescriptor = new StructDescriptor();
            schemaHeaderDescriptor.majorVersion = BinaryFormat.SCHEMA_MAJOR;
            schemaHeaderDescriptor.minorVersion = BinaryFormat.SCHEMA_MINOR;
            schemaHeaderDescriptor.structLen = (uint)schemaHeaderSize;

            // Skips over the still-empty TOC lines; that gap is filled in as tables are added.
            _outFile.Seek(tocHeader.schemaSectionOffset, SeekOrigin.Begin);
            _outFile.Write(StructToByteArray(schemaHeaderDescriptor, tocDescriptorSize), 0, tocDescriptorSize);
            _outFile.Write(StructToByteArray(schemaHeader, schemaHeaderSize), 0, schemaHeaderSize);

            // WriteSchema appends table and column descriptions from this position on.
            _currentSchemaOffset = _outFile.Position;

            // now set the data offset for the first table
            _currentDataOffset = tocHeader.dataSectionOffset; 
        }

        /// <summary>
        /// Overload that also reports the marshaled size, so callers can write exactly that many
        /// bytes.
        /// </summary>
        private byte[] StructToByteArray<T>(T dataStruct, out int length)
        {
            length = Marshal.SizeOf(dataStruct);
            return StructToByteArray<T>(dataStruct, length);
        }

        /// <summary>
        /// Copies the struct's marshaled layout into a new array. The array is pinned so
        /// StructureToPtr can write into it. fDeleteOld is false because the fresh buffer holds no
        /// earlier structure. The pin is released in finally even when marshaling throws. length
        /// must be at least the struct's marshaled size.
        /// </summary>
        private byte[] StructToByteArray<T>(T dataStruct, int length)
        {
            byte[] outArray = new byte[length];
            GCHandle handle = GCHandle.Alloc(outArray, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(dataStruct, handle.AddrOfPinnedObject(), false);
                return outArray;
            }
            finally
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Both collection helpers copy to an array and then use the same length-prefixed encoding.
        /// </summary>
        public static byte[] CollectionToByteArray<T>(ICollection<T> collection) 
        {
            T[] tmpArray = collection.ToArray();
            return ArrayToByteArray(tmpArray);
        }

        public static byte[] ListToByteArray<T>(IList<T> list)
        {
            T[] tmpArray = list.ToArray();
            return ArrayToByteArray(tmpArray);
        }

        /// <summary>
        /// Produces a 2-byte element count in BitConverter byte order, then the raw element bytes.
        /// For example, three ints give 2 + 3 × 4 = 14 bytes. Buffer.BlockCopy copies the array
        /// memory directly, so T has to be a primitive type. An empty array yields just the two
        /// zero count bytes.
        /// </summary>
        public static byte[] ArrayToByteArray<T>(T[] array)
        {
            ushort arrayLength = (ushort)array.Count();
            int structureSize = arrayLength * Marshal.SizeOf(typeof(T));
            // total size is structure size + 2 bytes for count
            byte[] outArray = new byte[structureSize + 2];

            byte[] byteCount = BitConverter.GetBytes(arrayLength);
            Array.Copy(byteCount, outArray, 2);
            if (arrayLength > 0)
            {
                Buffer.BlockCopy(array, 0, outArray, 2, structureSize);
            }
            return outArray;
        }

        /// <summary>
        /// Encodes fixed-width ASCII: the result is always arrayLength bytes, zero-padded when the
        /// string is shorter and cut off when it is longer. For example, "abc" into 32 gives 3
        /// character bytes and 29 zeros. Non-ASCII characters become '?', and a null string makes
        /// GetBytes throw.
        /// </summary>
        public static byte[] StringToByteArray(string strIn, int arrayLength)
        {
            byte[] outArray = new byte[arrayLength];
            byte[] tArray = Encoding.ASCII.GetBytes(strIn);
            Array.Copy(tArray, outArray, Math.Min(arrayLength, tArray.Length));
            return outArray;
        }

        /// <summary>
        /// Encodes a length-prefixed ASCII string: a 2-byte count in BitConverter byte order, then
        /// the characters. For example, "abc" becomes 5 bytes: 3 and 0 on a little-endian machine,
        /// then 'a', 'b', 'c'.
        /// </summary>
        public static byte[] StringToVariableByteArray(string strIn)
        {
            byte[] outArray;
            // handle the null string case
            if (String.IsNullOrEmpty(strIn))
            {
                outArray = new byte[2];
            }
            else
            {
                byte[] varArray = Encoding.ASCII.GetBytes(strIn);
                UInt16 varLength = (UInt16)varArray.Length;
                outArray = new byte[varLength + 2];
                Array.Copy(varArray, 0, outArray, 2, varArray.Length);
                byte[] tArray = BitConverter.GetBytes(varLength);
                Array.Copy(tArray, outArray, 2);
            }
            return outArray;
        }

        /// <summary>
        /// Returns whole seconds since DateTime's minimum value, measured in UTC. Local and
        /// unspecified values are converted by ToUniversalTime first, and the cast drops any
        /// fractional second.
        /// </summary>
        public static long DateTimeToLong(DateTime dt)
        {
            DateTime epoc = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan elapsed = dt.ToUniversalTime() - epoc;
            return (long)elapsed.TotalSeconds;
        }

        public static byte BoolToByte(bool bIn)
        {
            return bIn ? (byte)1 : (byte)0;
        }

        #region "Private Methods"
        /// <summary>
        /// Writes the next TOC line at the TOC cursor, recording where this table's schema and data
        /// start. It must run before WriteSchema and WriteTableHeader move those cursors on. The
        /// name is cut or zero-padded to 32 bytes.
        /// </summary>
        private void WriteTocLine(string tableName, UInt32 tableIndex)
        {
            _outFile.Seek(_currentTocOffset, SeekOrigin.Begin);
            TocLine tocLine = new TocLine();

            tocLine.dataOffset = _currentDataOffset;
            tocLine.schemaOffset = _currentSchemaOffset;
            tocLine.tableName = StringToByteArray(tableName, 32);
            tocLine.tableIndex = tableIndex;
            int size;
            _outFile.Write(StructToByteArray(tocLine, out size), 0, size);

            _currentTocOffset = _outFile.Position;
        }

        /// <summary>
        /// Appends the table description, then each column description, at the schema cursor in the
        /// order of the column collection's values. Every column is marshaled with the size of the
        /// first one, and a table without columns gets only its description.
        /// </summary>
        private void WriteSchema(RecordSchema schema)
        {
            _outFile.Seek(_currentSchemaOffset, SeekOrigin.Begin);

            SchemaTableDescription tableDesc = new SchemaTableDescription();
            tableDesc.tableMajorVersion = schema.majorVersion;
            tableDesc.tableMinorVersion = schema.minorVersion;
            tableDesc.numberOfColumns = (uint)schema.Columns.Count;
            int tableDescLen;
            _outFile.Write(StructToByteArray(tableDesc, out tableDescLen), 0, tableDescLen);
            if (schema.Columns.Count > 0)
            {
                int colDescLen = Marshal.SizeOf(schema.Columns.Values[0]);
                for (int i = 0; i < schema.Columns.Count(); ++i)
                {
                    _outFile.Write(StructToByteArray(schema.Columns.Values[i], colDescLen), 0, colDescLen);
                }
            }
            _currentSchemaOffset = _outFile.Position;
        }

        /// <summary>
        /// Emits one table's TOC line and then its schema block, in the order the cursors require.
        /// </summary>
        private void WriteTocSchema(string tableName)
        {
            RecordSchema schema = _schema.RecordSchemas[tableName];
            if (schema == null)
            {
                throw new ArgumentException("Schema not found", "tableName");
            }
            WriteTocLine(tableName, schema.tableId);
            WriteSchema(schema);

        }

        /// <summary>
        /// Starts a table in the data section: writes the data descriptor at the data cursor, then
        /// the DataHeader. headerPos returns the header's own position, just after the descriptor,
        /// which later header rewrites and count updates seek to.
        /// </summary>
        private void WriteTableHeader(ref DataHeader tableHeader, RecordSchema schema, UInt32 nRecords, out long headerPos)
        {
            // find the actual start of data
            _outFile.Seek(_currentDataOffset, SeekOrigin.Begin);
            int dataHeaderSize = Marshal.SizeOf(tableHeader);
            StructDescriptor dataHeaderDescriptor = new StructDescriptor();
            dataHeaderDescriptor.majorVersion = BinaryFormat.DATA_MAJOR;
            dataHeaderDescriptor.minorVersion = BinaryFormat.DATA_MINOR;
            dataHeaderDescriptor.structLen = (uint)dataHeaderSize;
            int dataDescriptorSize = Marshal.SizeOf(dataHeaderDescriptor);

            _outFile.Write(StructToByteArray(dataHeaderDescriptor, dataDescriptorSize), 0, dataDescriptorSize);
            headerPos = _outFile.Position;
            // Records begin right after the header; for example, a header at 1000 that is 40 bytes
            // long gives 1040.
            tableHeader.dataTableOffset = headerPos + dataHeaderSize;
            // -1 means no index; it stays that way unless a variable-length table gets one written
            // and the header is rewritten.
            tableHeader.indexTableOffset = -1L;
            tableHeader.recordLength = schema.recordLength;
            tableHeader.numberOfRecords = nRecords;
            _outFile.Write(StructToByteArray(tableHeader, dataHeaderSize), 0, dataHeaderSize);
            _currentDataOffset = _outFile.Position;
        }

        /// <summary>
        /// Overwrites only the 4-byte numberOfRecords field of the header at headerPos, then
        /// returns the stream to the data cursor. Callers move the data cursor to the end of the
        /// table's data first, because the next write lands there.
        /// </summary>
        private void WriteTableLength(long headerPos, UInt32 totalRecords)
        {
            // write out the proper number of records
            _outFile.Seek(headerPos + DataHeaderOffsetNumRecords, SeekOrigin.Begin);
            byte[] tmp = BitConverter.GetBytes(totalRecords);
            _outFile.Write(tmp, 0, tmp.Count());

            // set the current data offset to the end of the file so any other tables get written 
            // at the end
            _outFile.Seek(_currentDataOffset, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads back the stored count so an append can add to it. Like WriteTableLength, it leaves
        /// the stream at the data cursor, which for an append is the end of the current table's
        /// data.
        /// </summary>
        private void ReadTableLength(long headerPos, out UInt32 totalRecords)
        {
            // read in the current number of records
            _outFile.Seek(headerPos + DataHeaderOffsetNumRecords, SeekOrigin.Begin);
            byte[] tmp = new byte[4];
            _outFile.Read(tmp, 0, tmp.Count());
            totalRecords = BitConverter.ToUInt32(tmp, 0);

            // set the current data offset to the end of the file so any other tables get written 
            // at the end
            _outFile.Seek(_currentDataOffset, SeekOrigin.Begin);
        }
        #endregion

        #region "Public API"
        /// <summary>
        /// Copies one table from another file. The reader supplies the record count, which goes
        /// into the header before any data, and each record's bytes are written exactly as the
        /// reader returns them. The TOC and schema entries come from this writer's schema.
        /// </summary>
        public void CopyTable(BinaryFileReader reader, string tableName)
        {
            // we are going to assume that the reader is reading from another file.
            // it would be easier if the reader could backtrack in a stream so we could just
            // reread the structures, but it cannot.  i.e. we have to duplicate the work done in the reader.
            RecordSchema schema = _schema.RecordSchemas[tableName];
            if (schema == null)
            {
                throw new ArgumentException("Schema not found", "tableName");
            }
            if (schema.isWritten)
            {
                throw new ArgumentException("Schema already written", tableName);
            }
            // Marked before writing, so a second call for this table is refused and Dispose does
            // not report it as missing.
            schema.isWritten = true;
            // A null type matches no record type, so no Append call can continue this table or any
            // earlier one.
            _curRecordType = null;

            WriteTocLine(tableName, schema.tableId);
            WriteSchema(schema);

            DataHeader tableHeader = new DataHeader();
            UInt32 totalRecords = reader.GetRecordCount(tableName);
            long tableHeaderPos;
            WriteTableHeader(ref tableHeader, schema, totalRecords, out tableHeaderPos);

            if (schema.isVariable)
            {
                // write out the record data
                long[] indexTable = new long[totalRecords];
                long currentRecord = 0;
                IEnumerable<byte[]> byteData = reader.GetRecordData(tableName);
                foreach (byte[] data in byteData)
                {
                    indexTable[currentRecord++] = _outFile.Position;
                    _outFile.Write(data, 0, data.Length);
                }

                // write out the index table
                long indexTableStart = WriteIndexTable(indexTable);
                // The header was first written with indexTableOffset -1. It is rewritten in place
                // at the saved position only after the data cursor has moved past the index, so
                // later tables start after the index.
                tableHeader.indexTableOffset = indexTableStart;
                _currentDataOffset = _outFile.Position;

                // now rewrite out the data header
                _outFile.Seek(tableHeaderPos, SeekOrigin.Begin);
                _outFile.Write(StructToByteArray(tableHeader, out int dataHeaderSize), 0, dataHeaderSize);
            }
            else
            {
                IEnumerable<byte[]> byteData = reader.GetRecordData(tableName);
                foreach (byte[] data in byteData)
                {
                    _outFile.Write(data, 0, data.Length);
                }

                // there is a subtle difference in the current data offset
                _currentDataOffset = _outFile.Position;
            }
        }
        /// <summary>
        /// Writes an index block at the current position: a descriptor, an IndexTableHeader
        /// declaring 8-byte lines, then the raw offsets. It returns the descriptor's position,
        /// which headers store as indexTableOffset, and leaves the stream just after the last
        /// offset.
        /// </summary>
        private long WriteIndexTable(long[] indexTable)
        {
            long indexTableStart = _outFile.Position;

            byte[] indexData = IndexTableToByteArray(indexTable);
            IndexTableHeader indexTableHeader = new IndexTableHeader();
            indexTableHeader.indexLineLength = 8;

            int indexHeaderSize = Marshal.SizeOf(indexTableHeader);
            StructDescriptor indexHeaderDescriptor = new StructDescriptor();
            indexHeaderDescriptor.majorVersion = BinaryFormat.INDEX_MAJOR;
            indexHeaderDescriptor.minorVersion = BinaryFormat.INDEX_MINOR;
            indexHeaderDescriptor.structLen = (uint)indexHeaderSize;
            int indexDescriptorSize = Marshal.SizeOf(indexHeaderDescriptor);


            _outFile.Write(StructToByteArray(indexHeaderDescriptor, indexDescriptorSize), 0, indexDescriptorSize);
            _outFile.Write(StructToByteArray(indexTableHeader, indexHeaderSize), 0, indexHeaderSize);
            _outFile.Write(indexData, 0, indexData.Length);

            return indexTableStart;
        }

        /// <summary>
        /// Copies the offsets into unmanaged memory and back out as bytes, giving each long's 8
        /// bytes in machine order. The unmanaged block is freed in finally.
        /// </summary>
        private byte[] IndexTableToByteArray(long[] inArray)
        {
            int size = inArray.Length * 8;

            IntPtr iTable = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(inArray, 0, iTable, inArray.Length);
                byte[] outData = new byte[size];
                Marshal.Copy(iTable, outData, 0, size);

                return outData;
            }
            finally
            {
                Marshal.FreeHGlobal(iTable);
            }
        }

        /// <summary>
        /// Writes a whole table from records that are already encoded; T only supplies the table
        /// name. nRecords is written into the header before the records are enumerated. For
        /// variable-length tables, each record's position goes into an index written after the
        /// data, and the header is rewritten to point at it. Fixed-length records are written back
        /// to back.
        /// </summary>
        public void AddTable<T>(IEnumerable<byte[]> records, uint nRecords)
        {
            var tableType = typeof(T);
            // Takes the first TableNameAttribute declared directly on T, since inherit is false. A
            // type without one ends in the Unknown table exception.
            var tableName = tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                .Select(attr => new { attr, tn = attr as TableNameAttribute })
                                .Where(a => a.tn != null)
                                .Select(a => a.tn.Name)
                                .FirstOrDefault();

            if (tableName != null)
            {
                RecordSchema schema = _schema.RecordSchemas[tableName];
                if (schema == null)
                {
                    throw new ArgumentException("Schema not found", tableName);
                }

                if (schema.isWritten)
                {
                    throw new ArgumentException("Table already written", tableName);
                }
                schema.isWritten = true;

                WriteTocLine(tableName, schema.tableId);
                WriteSchema(schema);

                DataHeader tableHeader = new DataHeader();
                int recordSize = Marshal.SizeOf(typeof(T));
                // Stored with the header position, so AppendTable or AppendFixedTable with the
                // same T finds this table as the current one.
                _curRecordType = tableType; 

                WriteTableHeader(ref tableHeader, schema, nRecords, out _curRecordHeaderPos);

                if (schema.isVariable)
                {
                    if (nRecords > 0)
                    {
                        // If the sequence yields fewer records than nRecords, the check below
                        // throws after the data is written. If it yields more, storing the extra
                        // position throws.
                        long[] indexTable = new long[nRecords];
                        long currentRecord = 0;
                        foreach (byte[] data in records)
                        {
                            indexTable[currentRecord++] = _outFile.Position;
                            _outFile.Write(data, 0, data.Length);
                        }

                        if(currentRecord != nRecords)
                        {
                            throw new ArgumentException("AddTable called with wrong number of records", "nRecords");
                        }

                        // write out the index table
                        long indexTableStart = WriteIndexTable(indexTable);
                        tableHeader.indexTableOffset = indexTableStart;
                        _currentDataOffset = _outFile.Position;
                        // now rewrite out the data header
                        _outFile.Seek(_curRecordHeaderPos, SeekOrigin.Begin);
                        _outFile.Write(StructToByteArray(tableHeader, out int dataHeaderSize), 0, dataHeaderSize);
                    }
                    else
                    {
                        // With zero records no index is written and indexTableOffset stays -1.
                        _currentDataOffset = _outFile.Position;
                    }
                }
                else
                {
                    if (nRecords > 0)
                    {
                        foreach (byte[] data in records)
                        {
                            _outFile.Write(data, 0, data.Length);
                        }
                    }
                    _currentDataOffset = _outFile.Position;
                }
                
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }

        /// <summary>
        /// Appends struct records to a fixed-length table. The first call creates the table with a
        /// zero count, and later calls add to the stored count. For example, a first call with 5
        /// records stores 5; a second with 3 reads back 5 and stores 8. Later calls must use the T
        /// of the table most recently started, so all appends for one table happen before another
        /// table is begun.
        /// </summary>
        public void AppendFixedTable<T>(IEnumerable<T> records)
        {
            var tableType = typeof(T);
            var tableName = tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                .Select(attr => new { attr, tn = attr as TableNameAttribute })
                                .Where(a => a.tn != null)
                                .Select(a => a.tn.Name)
                                .FirstOrDefault();

            if (tableName != null)
            {
                UInt32 curTableLength = 0;
                RecordSchema schema = _schema.RecordSchemas[tableName];
                if (schema == null)
                {
                    throw new ArgumentException("AppendFixedTable: Schema not found", tableName);
                }

                if (schema.isVariable)
                {
                    throw new ArgumentException("AppendFixedTable called for variable length record", tableName);
                }

                if (!schema.isWritten)
                {
                    schema.isWritten = true;
                    _curRecordType = tableType;

                    WriteTocLine(tableName, schema.tableId);
                    WriteSchema(schema);

                    DataHeader tableHeader = new DataHeader();
                    // The count starts at 0; WriteTableLength below stores the real total.
                    WriteTableHeader(ref tableHeader, schema, 0, out _curRecordHeaderPos);
              }
                else
                {
                    if (tableType != _curRecordType)
                    {
                        throw new ArgumentException("AppendFixedTable called for record after another record type was written", tableName);
                    }
                    // The stream is now at the data cursor, the end of this table's data, so new
                    // records extend it contiguously.
                    ReadTableLength(_curRecordHeaderPos, out curTableLength);
                }

                int recordSize = Marshal.SizeOf(typeof(T));
                UInt32 recordCount = 0;
                // Each record is marshaled to T's size lazily, as the loop enumerates it.
                IEnumerable<byte[]> rByteData = records.Select((T record) => StructToByteArray(record, recordSize));
                foreach (byte[] data in rByteData)
                {
                    _outFile.Write(data, 0, data.Length);
                    ++recordCount;
                }

                // Set before WriteTableLength, which seeks back here so the next write continues
                // after these records.
                _currentDataOffset = _outFile.Position;

                WriteTableLength(_curRecordHeaderPos, curTableLength + recordCount);
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }

        /// <summary>
        /// Byte-record version of append, with the same contiguity rule. For variable tables the
        /// full index is rewritten after each batch, at the new end of the data, and the header is
        /// pointed at the newest copy; earlier index copies stay in the file as dead bytes.
        /// </summary>
        public void AppendTable<T>(IEnumerable<byte[]> records)
        {
            // T is used only to find the table name and to check that appends continue the current
            // table.
            var tableType = typeof(T);
            var tableName = tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                .Select(attr => new { attr, tn = attr as TableNameAttribute })
                                .Where(a => a.tn != null)
                                .Select(a => a.tn.Name)
                                .FirstOrDefault();

            if (tableName != null)
            {
                UInt32 curTableLength = 0;
                RecordSchema schema = _schema.RecordSchemas[tableName];
                if (schema == null)
                {
                    throw new ArgumentException("AppendTable: Schema not found", tableName);
                }


                if (!schema.isWritten)
                {
                    schema.isWritten = true;
                    _curRecordType = tableType;

                    WriteTocLine(tableName, schema.tableId);
                    WriteSchema(schema);

                    // The header is kept in a field so each batch can rewrite it with the newest
                    // index offset. Its in-memory numberOfRecords stays 0, so that rewrite must
                    // come before WriteTableLength, which then stores the real count.
                    _currentTableHeader = new DataHeader();
                    WriteTableHeader(ref _currentTableHeader, schema, 0, out _curRecordHeaderPos);
                    // Offsets build up across batches for this table, so each index copy lists
                    // every record written so far.
                    _currentIndexTable.Clear();
                }
                else
                {
                    if (tableType != _curRecordType)
                    {
                        throw new ArgumentException("AppendTable called for record after another record type was written", tableName);
                    }
                    ReadTableLength(_curRecordHeaderPos, out curTableLength);
                }

                // HasElements comes from Talrelor.Utilities; the records sequence is enumerated
                // again below.
                bool hasRecords = records.HasElements();
                UInt32 recordCount = 0;
                if (schema.isVariable)
                {
                    if(hasRecords)
                    {
                        foreach (byte[] data in records)
                        {
                            // Records the absolute position at which this record starts.
                            _currentIndexTable.Add(_outFile.Position);
                            _outFile.Write(data, 0, data.Length);
                            ++recordCount;
                        }

                        // write out the index table
                        long indexTableStart = WriteIndexTable(_currentIndexTable.ToArray());
                        // The data offset is set after the index is written, so later data never
                        // overwrites the index.
                        _currentDataOffset = _outFile.Position;

                        _currentTableHeader.indexTableOffset = indexTableStart;
                        // now rewrite out the data header
                        _outFile.Seek(_curRecordHeaderPos, SeekOrigin.Begin);
                        _outFile.Write(StructToByteArray(_currentTableHeader, out int dataHeaderSize), 0, dataHeaderSize);
                    }
                    else
                    {
                        _currentDataOffset = _outFile.Position;
                    }
                }
                else
                {
                    if(hasRecords)
                    {
                        foreach (byte[] data in records)
                        {
                            _outFile.Write(data, 0, data.Length);
                            ++recordCount;
                        }
                    }
                    _currentDataOffset = _outFile.Position;
                }

                // Stores the old count plus this batch; for example, 4 stored and 2 new gives 6.
                WriteTableLength(_curRecordHeaderPos, curTableLength + recordCount);
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }
        /// <summary>
        /// Writes a whole fixed-length table from structs in one call. nRecords goes into the
        /// header first, and the number actually enumerated is compared afterwards, throwing once
        /// the data is already written if they differ. With zero records, only the descriptor and
        /// header are written.
        /// </summary>
        public void AddFixedTable<T>(IEnumerable<T> records, UInt32 nRecords)
        {
            var tableType = typeof(T);
            var tableName = tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                .Select(attr => new { attr, tn = attr as TableNameAttribute })
                                .Where(a => a.tn != null)
                                .Select(a => a.tn.Name)
                                .FirstOrDefault();

            if (tableName != null)
            {
                RecordSchema schema = _schema.RecordSchemas[tableName];
                if (schema == null)
                {
                    throw new ArgumentException("Schema not found", tableName);
                }

                if (schema.isVariable)
                {
                    throw new ArgumentException("AddFixedTable called for variable length record", tableName);
                }


                if (schema.isWritten)
                {
                    throw new ArgumentException("Schema already written", tableName);
                }

                schema.isWritten = true;
                // Lets AppendFixedTable with the same T add to this table afterwards.
                _curRecordType = tableType;

                WriteTocLine(tableName, schema.tableId);
                WriteSchema(schema);

                DataHeader tableHeader = new DataHeader();
                WriteTableHeader(ref tableHeader, schema, nRecords, out _curRecordHeaderPos);

                if (nRecords > 0)
                {
                    IEnumerable<byte[]> byteRecords;
                    int recordSize = Marshal.SizeOf(typeof(T));

                    int curRecord = 0;
                    byteRecords = records.Select((T record) => StructToByteArray(record, recordSize));
                    foreach (byte[] data in byteRecords)
                    {
                        _outFile.Write(data, 0, data.Length);
                        ++curRecord;
                    }

                    if (curRecord != nRecords)
                    {
                        throw new ArgumentException("AddFixedTable called with wrong number of records", "nRecords");
                    }
                }

                // Leaves the data cursor after the last record, where the next table starts.
                _currentDataOffset = _outFile.Position;
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }


        /// <summary>
        /// Closes and releases the stream. Because the field is set to null, later calls do
        /// nothing.
        /// </summary>
        public void Close()
        {
            // close the file if it's open
            if (_outFile != null)
            {
                _outFile.Close();
                _outFile.Dispose();
                _outFile = null;
            }
        }

        /// <summary>
        /// Closes the file first, so everything written is flushed even when the check below
        /// throws. The exception names a schema table that no method ever wrote.
        /// </summary>
        public void Dispose()
        {
            // close the output file if we can
            Close();
            // verify all written to
            foreach(RecordSchema schema in _schema.RecordSchemas.Values)
            {
                if(!schema.isWritten)
                {
                    throw new ArgumentException("Table never added for record", schema.tableName);
                }
            }

            GC.SuppressFinalize(this);
        }

        #endregion
        private FileStream _outFile;
        private DbSchema _schema;

        /// <summary>
        /// Next write positions in the TOC, schema and data sections. Each table's writes seek to
        /// these positions and advance them.
        /// </summary>
        private long _currentTocOffset;
        private long _currentSchemaOffset;
        private long _currentDataOffset;

        /// <summary>
        /// Set when a table is started by the Add or Append methods. Append continuation compares
        /// the type and seeks to the header position.
        /// </summary>
        private Type _curRecordType;
        private long _curRecordHeaderPos;
        /// <summary>
        /// Byte offset of numberOfRecords within the marshaled DataHeader, used to patch the count
        /// in place without rewriting the whole header.
        /// </summary>
        private long DataHeaderOffsetNumRecords = Marshal.OffsetOf(typeof(DataHeader), "numberOfRecords").ToInt64();
        private DataHeader _currentTableHeader;
        /// <summary>
        /// Record offsets of the table being built by AppendTable, across all of its batches.
        /// </summary>
        List<long> _currentIndexTable = new List<long>();
    }
}
