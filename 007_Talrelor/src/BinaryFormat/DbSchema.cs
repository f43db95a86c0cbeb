/*
 * Builds the table and column layout of a binary database, either from .NET types marked with
 * attributes or by copying a table layout out of an existing file through a reader. Each added
 * table gets an id one above the highest id already held, and is stored in an ordered map keyed by
 * table name. Foreign-key targets are kept by name in a side map while tables are added.
 * SetForeignTables must run after every table is in place, to turn those names into positions and
 * set the foreign-key flag. A static map from CLR type to field type decides each column's stored
 * type and byte length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using SellaTra.Collections;

namespace BinaryFormat
{
    public class DbSchema
    {

        #region Static maps

        /// <summary>
        /// Signed and unsigned types of one width share a field type, and char[], byte[] and string
        /// all map to ftCHAR_N, whose length is settled later from StringColumnLengthAttribute. A
        /// type missing from this map makes the lookup in GetSchema throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, FieldType> _storageMap;

        static DbSchema()
        {
            _storageMap = new Dictionary<Type, FieldType>();
            _storageMap.Add(typeof(Int32), FieldType.ftINTEGER);
            _storageMap.Add(typeof(UInt32), FieldType.ftINTEGER);
            _storageMap.Add(typeof(Int64), FieldType.ftLONGINTEGER);
            _storageMap.Add(typeof(UInt64), FieldType.ftLONGINTEGER);
            _storageMap.Add(typeof(Int16), FieldType.ftSHORTINT);
            _storageMap.Add(typeof(UInt16), FieldType.ftSHORTINT);
            _storageMap.Add(typeof(Byte), FieldType.ftTINYINT);
            _storageMap.Add(typeof(SByte), FieldType.ftTINYINT);
            _storageMap.Add(typeof(Single), FieldType.ftFLOAT);
            _storageMap.Add(typeof(Double), FieldType.ftDOUBLE);
            _storageMap.Add(typeof(Boolean), FieldType.ftBOOLEAN);
            _storageMap.Add(typeof(DateTime), FieldType.ftDATETIME);
            _storageMap.Add(typeof(char[]), FieldType.ftCHAR_N);
            _storageMap.Add(typeof(byte[]), FieldType.ftCHAR_N);
            _storageMap.Add(typeof(string), FieldType.ftCHAR_N);
            _storageMap.Add(typeof(Guid), FieldType.ftGUID);
        }

        #endregion

        #region Properties

        public string DbName { get; set; }
        public UInt32 MajorVersion { get; set; }
        public UInt32 MinorVersion { get; set; }

        #endregion

        /// <summary>
        /// Outer key is the owning table name; inner map goes from column name to the referenced
        /// table's name. CopyTableSchema and GetSchema fill it, and SetForeignTables reads it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _foreignTables = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Insertion order matters, because SetForeignTables stores a referenced table's position
        /// in this map as the column's reference.
        /// </summary>
        public OrderedDictionary<string, RecordSchema> RecordSchemas = new OrderedDictionary<string, RecordSchema>();

        public DbSchema(string dbName, UInt32 dbMajor, UInt32 dbMinor)
        {
            DbName = dbName;
            MajorVersion = dbMajor;
            MinorVersion = dbMinor;
        }

        /// <summary>
        /// Throws ArgumentException when the reader has no table of that name. The id ignores the
        /// source file's id: with existing ids 0 and 3 the copy gets 4, and with no tables it gets
        /// -1 + 1 = 0. isWritten is reset so the table counts as not yet written here.
        /// </summary>
        public void CopyTableSchema(BinaryFileReader reader, string tableName)
        {
            RecordSchema schema = reader.GetRecordSchema(tableName);
            if (schema == null)
            {
                throw new ArgumentException("unknown table", "tableName");
            }
            schema.isWritten = false;
            Int32 maxId = -1;
            if (RecordSchemas.Count > 0)
            {
                maxId = RecordSchemas.Max(x => (Int32)x.Value.tableId);
            }
            schema.tableId = (UInt32)(maxId + 1);
            RecordSchemas.Add(tableName, schema);

            foreach (var col in schema.Columns)
            {
                var column = col.Value;
                if ((column.columnBitFlags & FieldProperties.fpFOREIGN_KEY) != 0)
                {
                    // The source file's reference id is turned back into a table name now, since
                    // the copied tables may get different ids here; SetForeignTables later maps
                    // the name to a position.
                    var foreignTable = reader.GetTableNameByTableID(column.columnReferenceTable);
                    Dictionary<string, string> list;
                    if (!_foreignTables.TryGetValue(tableName, out list))
                    {
                        list = new Dictionary<string, string>();
                        _foreignTables.Add(tableName, list);
                    }
                    // Dictionary.Add throws ArgumentException if this table already has an entry
                    // for the same column.
                    list.Add(col.Key, foreignTable);
                }
            }
        }

        /// <summary>
        /// The table is stored under the name taken from its TableNameAttribute, and gets the next
        /// id.
        /// </summary>
        public void AddTableSchema(Type tableType)
        {
            RecordSchema schema = GetSchema(tableType);
            RecordSchemas.Add(schema.tableName, schema);
        }

        /// <summary>
        /// Both TableNameAttribute and TableVersionAttribute must be declared directly on the type
        /// (inherited ones are not searched), or ArgumentException is thrown. Only members carrying
        /// ColumnNameAttribute become columns, in the order GetMembers returns them.
        /// </summary>
        private RecordSchema GetSchema(System.Type tableType)
        {
            RecordSchema schema = new RecordSchema();
            schema.isWritten = false;
            var attributeList = tableType.GetCustomAttributes(false);

            var tableName = (from attr in attributeList
                             select new { att = attr, tn = attr as TableNameAttribute }
                             into a
                             where a.tn != null
                             select a.tn.Name).FirstOrDefault();
            if (tableName == null)
            {
                throw new ArgumentException("TableNameAttribute not found", "tableType");
            }
            schema.tableName = tableName;
            // Same id rule as CopyTableSchema; the id is computed before the schema is added,
            // which is why AddTableSchema must add each result before the next call.
            Int32 maxId = -1;
            if (RecordSchemas.Count > 0)
            {
                maxId = RecordSchemas.Max(x => (Int32)x.Value.tableId);
            }
            schema.tableId = (UInt32)(maxId + 1);

            var tableVersion = (from attr in attributeList
                                select new { att = attr, tn = attr as TableVersionAttribute }
                                into a
                                where a.tn != null
                                select a.tn).FirstOrDefault();
            if (tableVersion == null)
            {
                throw new ArgumentException("TableVersionAttribute not found", "tableType");
            }
            schema.majorVersion = tableVersion.Major;
            schema.minorVersion = tableVersion.Minor;
            // Starts false and turns true once any column is an array, a collection, or a string
            // without a fixed length.
            schema.isVariable = false;

            // Marshal.SizeOf throws ArgumentException for a type that cannot be laid out as an
            // unmanaged structure, so table types need a marshalable layout.
            schema.recordLength = (uint)(Marshal.SizeOf(tableType));

            // Public and non-public instance members are scanned; members without any attribute,
            // or without ColumnNameAttribute, are dropped.
            var columnNames = (from memberInfo in tableType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                               select new { memberInfo = memberInfo, attList = memberInfo.GetCustomAttributes(false) }
                                   into a
                                   where (a.attList != null && a.attList.Count() > 0)
                                   select new
                                   {
                                       a.memberInfo,
                                       a.attList,
                                       cn = (from att in a.attList
                                             select new { att = att, cn = att as ColumnNameAttribute }
                                                 into b
                                                 where b.cn != null
                                                 select b.cn).FirstOrDefault()
                                   }
                                       into a
                                       where a.cn != null
                                       select new { Name = a.cn.Name, a.memberInfo, a.attList }).ToList();
            foreach (var cur in columnNames)
            {
                SchemaColumnDescription desc = new SchemaColumnDescription();
                // The column name is stored as a 32-byte array through the writer's helper.
                desc.columnName = BinaryFileWriter.StringToByteArray(cur.Name, 32);
                desc.columnBitFlags = FieldProperties.fpNone;

                // Stays null for member kinds other than fields and properties, such as a method
                // with ColumnNameAttribute, and then the member is skipped entirely without adding
                // a column.
                Type mType = null;
                if (cur.memberInfo.MemberType == MemberTypes.Field)
                {
                    FieldInfo fieldInfo = cur.memberInfo as FieldInfo;
                    if (fieldInfo != null)
                    {
                        mType = fieldInfo.FieldType;
                    }
                }
                else if (cur.memberInfo.MemberType == MemberTypes.Property)
                {
                    PropertyInfo propertyInfo = cur.memberInfo as PropertyInfo;
                    if (propertyInfo != null)
                    {
                        mType = propertyInfo.PropertyType;
                    }
                }

                FieldPropertiesAttribute fieldProps = (from att in cur.attList
                                                       select new { att = att, props = att as FieldPropertiesAttribute }
                                                           into a
                                                           where a.props != null
                                                           select a.props).FirstOrDefault();
                // if there is a property attribute, its properties become the column bit flags
                if (fieldProps != null)
                {
                    // The attribute's flags replace fpNone; array, variable-length and foreign-key
                    // flags are OR'd on top later.
                    desc.columnBitFlags = fieldProps.Properties;
                }

                if (mType != null)
                {
                    // table variable length if either nested array(s) or variable length string
                    bool isArray = mType.IsArray && mType != typeof(char[]);
                    // char[] is kept as text, but every other array is stored per element: int[]
                    // becomes ftINTEGER with fpARRAY and length 4, and byte[] becomes ftTINYINT
                    // with fpARRAY rather than text.
                    if (isArray)
                    {
                        desc.columnBitFlags |= FieldProperties.fpARRAY;
                        mType = mType.GetElementType();
                        schema.isVariable = true;
                    }
                    else if (mType.IsGenericType)
                    {
                        // ugly, but support only ICollection<T> and IList<T>
                        bool isCollection = false;
                        // A generic type counts as a collection when any of its interfaces is
                        // ICollection<> or IList<>; List<int> passes and is stored as int
                        // elements. Any other generic type throws ArgumentOutOfRangeException.
                        Type[] ftypes = mType.GetInterfaces();
                        foreach (var type in ftypes)
                        {
                            if (type.IsGenericType)
                            {
                                if (type.GetGenericTypeDefinition() == typeof(ICollection<>))
                                {
                                    isCollection = true;
                                }
                                else if (type.GetGenericTypeDefinition() == typeof(IList<>))
                                {
                                    isCollection = true;
                                }
                            }
                        }
                        if (isCollection)
                        {
                            Type[] fargs = mType.GetGenericArguments();
                            // A collection with more than one type argument throws;
                            // Dictionary<K,V> implements ICollection<> but has two arguments, so
                            // it ends here.
                            if (fargs.Length == 1)
                            {
                                desc.columnBitFlags |= FieldProperties.fpARRAY;
                                mType = fargs[0];
                                schema.isVariable = true;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException();
                            }
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                    // The element type must be in the map itself: int[][] unwraps once to int[],
                    // which is not listed, so the lookup throws.
                    desc.columnFieldType = _storageMap[mType];

                    // Lengths are bytes per value; for array columns they are the size of one
                    // element.
                    switch (desc.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            desc.columnLength = 4;
                            break;
                        case FieldType.ftSHORTINT:
                            desc.columnLength = 2;
                            break;
                        case FieldType.ftTINYINT:
                            desc.columnLength = 1;
                            break;
                        case FieldType.ftFLOAT:
                            desc.columnLength = 4;
                            break;
                        case FieldType.ftDOUBLE:
                            desc.columnLength = 8;
                            break;
                        case FieldType.ftBOOLEAN:
                            desc.columnLength = 1;
                            break;

                        case FieldType.ftCHAR_N:
                            {
                                StringColumnLengthAttribute stlen = (from att in cur.attList
                                                                     select new { att = att, lenAtt = att as StringColumnLengthAttribute }
                                                                         into a
                                                                         where a.lenAtt != null
                                                                         select a.lenAtt).FirstOrDefault();
                                if (stlen != null)
                                {
                                    // A fixed-length string column keeps the attribute's length
                                    // and leaves the table fixed-size unless another column makes
                                    // it variable.
                                    desc.columnLength = stlen.Length;
                                    desc.columnFieldType = FieldType.ftCHAR_N;
                                }
                                else
                                {
                                    // Without a length attribute, the column has length 0 and
                                    // fpVAR_LENGTH, and the whole table becomes variable length.
                                    desc.columnLength = 0;
                                    desc.columnFieldType = FieldType.ftCHAR_N;
                                    desc.columnBitFlags |= FieldProperties.fpVAR_LENGTH;
                                    schema.isVariable = true;
                                }
                            }
                            break;

                        case FieldType.ftDATETIME:
                            desc.columnLength = 8;
                            break;
                        case FieldType.ftLONGINTEGER:
                            desc.columnLength = 8;
                            break;
                        case FieldType.ftGUID:
                            desc.columnLength = 16;
                            break;
                        // Every field type in _storageMap has a case above, so this is reached
                        // only if the map gains a type without one.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // The ForeignKey target is recorded by record name and resolved later in
                    // SetForeignTables.
                    var foreignKeyAttribute = (from att in cur.attList
                                               select new { att = att, fIdAtt = att as ForeignKeyAttribute }
                        into a
                        where a.fIdAtt != null
                        select a.fIdAtt).FirstOrDefault();
                    // The fpFOREIGN_KEY flag is not set here; only SetForeignTables sets it, and
                    // only when the named table exists. A second entry for the same column name
                    // makes Dictionary.Add throw.
                    if (foreignKeyAttribute != null)
                    {
                        var fRecordName = foreignKeyAttribute.RecordName;
                        Dictionary<string, string> dict;
                        if (!_foreignTables.TryGetValue(tableName, out dict))
                        {
                            dict = new Dictionary<string, string>();
                            _foreignTables.Add(tableName, dict);
                        }
                        dict.Add(cur.Name, fRecordName);
                    }
                    // Columns are keyed by the name from ColumnNameAttribute, in member order.
                    schema.Columns.Add(cur.Name, desc);
                }
            }
            return schema;
        }

        /// <summary>
        /// For each recorded link whose target name is non-empty and present, the column gets the
        /// target's position in RecordSchemas and the foreign-key flag. With tables A, B and C
        /// added in that order, a column of C pointing at "A" gets 0. Links to absent tables are
        /// left as they are, with no error.
        /// </summary>
        public void SetForeignTables()
        {
            foreach (var a in _foreignTables)
            {
                var tableName = a.Key;
                // The owning table must still be in RecordSchemas under the same name.
                var schema = RecordSchemas[tableName];
                foreach (var fields in a.Value)
                {
                    var frecord = fields.Value;
                    if (!string.IsNullOrEmpty(frecord) && RecordSchemas.ContainsKey(frecord))
                    {
                        var columnName = fields.Key;
                        var idx = schema.Columns.IndexOfKey(columnName);
                        // The description is read by index, changed, and assigned back into
                        // Columns; if it is a value type, changing the local alone would not
                        // update the schema.
                        var desc = schema.Columns[idx];
                        Int32 frecordIdx = RecordSchemas.IndexOfKey(frecord);
                        desc.columnReferenceTable = (UInt32)frecordIdx;
                        desc.columnBitFlags |= FieldProperties.fpFOREIGN_KEY;
                        schema.Columns[idx] = desc;
                    }
                }
            }
        }
    }
}
