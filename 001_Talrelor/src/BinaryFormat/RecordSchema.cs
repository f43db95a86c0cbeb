/*
 * Builds a table description by reflection from a record type. The type must carry table name and
 * version attributes, and its fields or properties must carry column-name attributes. GetSchema
 * reads the class attributes and sizes the whole record with Marshal.SizeOf. It then turns every
 * tagged member into a SchemaColumnDescription that holds a name, a storage type, a byte length
 * and property flags, keyed by column name. The static _storageMap picks the storage type for each
 * CLR type, and the offset, count and written fields are left at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SellaTra.Collections;

namespace BinaryFormat
{
    /// <summary>
    /// Contains the table name and a list of columns defining the structure of a DataRecord.
    /// </summary>
    public class RecordSchema
    {
        public string tableName;
        public uint tableId;
        public uint majorVersion;
        public uint minorVersion;
        /// <summary>
        /// Marks that at least one column is an array or a string without a fixed length, and
        /// GetSchema sets it as soon as it meets such a column.
        /// </summary>
        public bool isVariable;
        /// <summary>
        /// This is the marshalled size of the whole record type, not a sum of column lengths; for
        /// Calibrations with Pack = 1 it comes to 78 bytes.
        /// </summary>
        public uint recordLength;
        /// <summary>
        /// GetSchema leaves recordCount and dataTableOffset at 0 and isWritten false, and nothing
        /// in it updates them later.
        /// </summary>
        public uint recordCount;
        public long dataTableOffset;
        public bool isWritten;
        
        /// <summary>
        /// Stores a list of the columns in the table defined by the record to be serialized
        /// </summary>
        public OrderedDictionary<string, SchemaColumnDescription> Columns = new OrderedDictionary<string, SchemaColumnDescription>();

        /// <summary>
        /// Index into the file where the index table is written
        /// </summary>
        public long indexTableOffset = -1;

        /// <summary>
        /// Check to see if this schema contains a certain column
        /// </summary>
        /// <param name="columnName">Name of the column to lookup</param>
        /// <returns>True if the column is present in the schema</returns>
        public bool HasColumn(string columnName)
        {
            return Columns.ContainsKey(columnName);
        }

        /// <summary>
        /// Maps the types used to define tables to their storage types for use in serialization
        /// </summary>
        private static readonly Dictionary<Type, FieldType> _storageMap = new Dictionary<Type, FieldType>
            {
                {typeof (Int32), FieldType.ftINTEGER},
                {typeof (UInt32), FieldType.ftINTEGER},
                {typeof (Int64), FieldType.ftLONGINTEGER},
                {typeof (UInt64), FieldType.ftLONGINTEGER},
                {typeof (Int16), FieldType.ftSHORTINT},
                {typeof (UInt16), FieldType.ftSHORTINT},
                {typeof (byte), FieldType.ftTINYINT},
                {typeof (sbyte), FieldType.ftTINYINT},
                {typeof (float), FieldType.ftFLOAT},
                {typeof (double), FieldType.ftDOUBLE},
                {typeof (bool), FieldType.ftBOOLEAN},
                {typeof (DateTime), FieldType.ftDATETIME},
                {typeof (char[]), FieldType.ftCHAR_N},
                {typeof (byte[]), FieldType.ftCHAR_N},
                {typeof (string), FieldType.ftCHAR_N},
                {typeof (Guid), FieldType.ftGUID}
            };

        /// <summary>
        /// Generates the schema object to define serialization for the type passed in as a parameter
        /// </summary>
        /// <param name="tableType">The type of the serializable record</param>
        /// <returns>The schema describing the table</returns>
        public static RecordSchema GetSchema(Type tableType)
        {
            var schema = new RecordSchema();
            schema.isWritten = false;

            // Get the attributes applied to this record definition
            var attributes = tableType.GetCustomAttributes(false);

            // Get the TableName
            string tableName = (from attr in attributes
                                let tn = attr as TableNameAttribute
                                where tn != null
                                select tn.Name).FirstOrDefault();
            // Both class-level attributes are required, and a type lacking either is rejected with
            // ArgumentException naming tableType. GetCustomAttributes(false) skips inherited
            // attributes, so they must sit on the type itself.
            if( tableName == null )
            {
                throw new ArgumentException("TableNameAttribute not found", "tableType");
            }
            schema.tableName = tableName;
            schema.tableId = 0;

            // Set the table version
            var tableVersion = (from attr in attributes
                                let tn = attr as TableVersionAttribute
                                where tn != null
                                select tn).FirstOrDefault();

            if (tableVersion == null)
            {
                throw new ArgumentException("TableVersionAttribute not found", "tableType");
            }
            schema.majorVersion = tableVersion.Major;
            schema.minorVersion = tableVersion.Minor;
            schema.isVariable = false;
            // Marshal.SizeOf needs a type with a marshallable layout, like the sequential Pack = 1
            // record classes; other types make it throw.
            schema.recordLength = (uint)Marshal.SizeOf(tableType);

            // Iterate across each of the fields in the record looking for data record columns
            var members = (from memberInfo in tableType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                          let attList = memberInfo.GetCustomAttributes(false)
                          where attList != null && attList.Count() > 0
                          let cn = ( from att in attList
                                     let tn = att as ColumnNameAttribute
                                     where tn != null
                                     select tn.Name ).FirstOrDefault()
                          where cn != null
                          select new { Name = cn, memberInfo, attList }).ToList();

            // Only members tagged with ColumnNameAttribute, public or not, reach this loop, and
            // each is keyed by its column name rather than its member name.
            foreach (var member in members)
            {
                var colDesc = new SchemaColumnDescription();
                // The stored name is the byte array that BinaryFileWriter.StringToByteArray
                // returns when given a length of 32.
                colDesc.columnName = BinaryFileWriter.StringToByteArray(member.Name, 32);
                colDesc.columnBitFlags = FieldProperties.fpNone;
                Type t = null;
                if (member.memberInfo.MemberType == MemberTypes.Field)
                {
                    var fi = member.memberInfo as FieldInfo;
                    if (fi != null)
                    {
                        t = fi.FieldType;
                    }
                }
                else if (member.memberInfo.MemberType == MemberTypes.Property)
                {
                    var pi = member.memberInfo as PropertyInfo;
                    if (pi != null)
                    {
                        t = pi.PropertyType;
                    }
                }
                var propAtt = (from att in member.attList
                               let tn = att as FieldPropertiesAttribute
                               where tn != null
                               select tn).FirstOrDefault();

                // A FieldPropertiesAttribute replaces the fpNone default, and the array and
                // variable-length flags below are ORed on top, so KEY or INDEX flags survive
                // alongside them.
                if (propAtt != null)
                {
                    colDesc.columnBitFlags = propAtt.Properties;
                }
                // char[] is kept whole so it maps to ftCHAR_N like a string, while any other array
                // is stored by its element type with fpARRAY set and the schema made variable. For
                // example, int[] becomes ftINTEGER with length 4 and fpARRAY, and byte[] becomes
                // ftTINYINT with fpARRAY rather than ftCHAR_N.
                var arrayCheck = t.IsArray && t != typeof(char[]);
                if (arrayCheck)
                {
                    colDesc.columnBitFlags |= FieldProperties.fpARRAY;
                    t = t.GetElementType();
                    schema.isVariable = true;
                }

                if (t != null)
                {
                    // A member type absent from _storageMap, such as decimal, makes this indexer
                    // throw KeyNotFoundException. For array columns the length set below is the
                    // size of one element.
                    colDesc.columnFieldType = _storageMap[t];
                    switch (colDesc.columnFieldType)
                    {
                        case FieldType.ftINTEGER:
                            colDesc.columnLength = sizeof(Int32);
                            break;
                        case FieldType.ftSHORTINT:
                            colDesc.columnLength = sizeof(Int16);
                            break;
                        case FieldType.ftTINYINT:
                            colDesc.columnLength = 1;
                            break;
                        case FieldType.ftFLOAT:
                            colDesc.columnLength = sizeof(Single);
                            break;
                        case FieldType.ftDOUBLE:
                            colDesc.columnLength = sizeof(Double);
                            break;
                        case FieldType.ftBOOLEAN:
                            colDesc.columnLength = 1;
                            break;
                        case FieldType.ftCHAR_N:
                            // Strings and char[] look for StringColumnLengthAttribute, and with it
                            // the column has that fixed length, e.g. 20 for
                            // [StringColumnLength(20)]. Without it the length is 0, fpVAR_LENGTH
                            // is set and the whole schema becomes variable.
                            var lenAtt = (from att in member.attList
                                          let tn = att as StringColumnLengthAttribute
                                          where tn != null
                                          select tn).FirstOrDefault();
                            if (lenAtt != null)
                            {
                                colDesc.columnLength = lenAtt.Length;
                                colDesc.columnFieldType = FieldType.ftCHAR_N;
                            }
                            else
                            {
                                colDesc.columnLength = 0;
                                colDesc.columnFieldType = FieldType.ftCHAR_N;
                                colDesc.columnBitFlags |= FieldProperties.fpVAR_LENGTH;
                                schema.isVariable = true;
                            }
                            break;
                        // DateTime columns get a fixed 8 bytes and Guid columns a fixed 16.
                        case FieldType.ftDATETIME:
                            colDesc.columnLength = 8;
                            break;
                        case FieldType.ftLONGINTEGER:
                            colDesc.columnLength = sizeof(Int64);
                            break;
                        case FieldType.ftGUID:
                            colDesc.columnLength = 16;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Columns are added in the order the reflection query returned the members.
                    schema.Columns.Add(member.Name, colDesc);
                }
            }

            return schema;
        }
    }
}
