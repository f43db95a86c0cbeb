/*
 * Builds binary-format table schemas, either by reflecting over record types marked with
 * attributes or by copying a schema from a BinaryFileReader. AddTableSchema calls GetSchema, which
 * reads the table name and version attributes, assigns the next table id, sizes the record with
 * Marshal.SizeOf, and maps each ColumnName-tagged field or property to a storage type and byte
 * length through a static type map. GetSchema only records foreign-key attributes in
 * _foreignTables. Call SetForeignTables after every referenced table has been added, so that those
 * names can be resolved into positions in RecordSchemas.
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
  /// Models a database, including name, version, and a collection of table schemas.
  /// </summary>
  public class DbSchema
  {
    #region Private Member Variables

    /// <summary>
    /// Outer key is the owning table name; the inner map goes from column name to referenced table
    /// name. GetSchema fills it and SetForeignTables reads it.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _foreignTables = new Dictionary<string, Dictionary<string, string>>();

    #endregion

    #region Public Properties
    
    public string DbName { get; set; }
    public uint MajorVersion { get; set; }
    public uint MinorVersion { get; set; }

    /// <summary>
    /// Insertion order matters, because SetForeignTables stores a referenced table's position in
    /// this collection.
    /// </summary>
    public OrderedDictionary<string, RecordSchema> RecordSchemas = new SellaTra.Collections.OrderedDictionary<string, RecordSchema>();

    #endregion

    #region Schema from Type
    /// <summary>
    /// Signed and unsigned types share one storage type, and string, char[] and byte[] all map to
    /// ftCHAR_N. A member type missing from this map makes GetSchema throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Type, FieldType> _storageMap;
    static DbSchema()
    {
      _storageMap = new Dictionary<Type, FieldType>();
      _storageMap.Add(typeof(int), FieldType.ftINTEGER);
      _storageMap.Add(typeof(uint), FieldType.ftINTEGER);

      _storageMap.Add(typeof(long), FieldType.ftLONGINTEGER);
      _storageMap.Add(typeof(ulong), FieldType.ftLONGINTEGER);

      _storageMap.Add(typeof(short), FieldType.ftSHORTINT);
      _storageMap.Add(typeof(ushort), FieldType.ftSHORTINT);

      _storageMap.Add(typeof(byte), FieldType.ftTINYINT);
      _storageMap.Add(typeof(sbyte), FieldType.ftTINYINT);

      _storageMap.Add(typeof(float), FieldType.ftFLOAT);
      _storageMap.Add(typeof(double), FieldType.ftDOUBLE);
      _storageMap.Add(typeof(bool), FieldType.ftBOOLEAN);

      _storageMap.Add(typeof(DateTime), FieldType.ftDATETIME);

      _storageMap.Add(typeof(char[]), FieldType.ftCHAR_N);
      _storageMap.Add(typeof(byte[]), FieldType.ftCHAR_N);
      _storageMap.Add(typeof(string), FieldType.ftCHAR_N);

      _storageMap.Add(typeof(Guid), FieldType.ftGUID);
    }

    public DbSchema(string dbName, uint dbMajor, uint dbMinor)
    {
      DbName = dbName;
      MajorVersion = dbMajor;
      MinorVersion = dbMinor;
    }

    /// <summary>
    /// Copy an existing table's schema to this :class:`DbSchema` object.
    /// Typically used in "flow-through" applications, i.e., when passing 
    /// :class:`RecordViewer` objects to this :class:`BinaryFileWriter`.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="tableName"></param>
    public void CopyTableSchema(BinaryFileReader reader, string tableName)
    {
      RecordSchema recordSchema = reader.GetRecordSchema(tableName);
      if (recordSchema == null)
      {
        throw new ArgumentException("unknown table", "tableName");
      }
      // Marked as not yet written, the same as schemas built by GetSchema.
      recordSchema.isWritten = false;
      RecordSchemas.Add(tableName, recordSchema);
    }

    public void AddTableSchema(Type tableType)
    {
      RecordSchema recordSchema = GetSchema(tableType);
      RecordSchemas.Add(recordSchema.tableName, recordSchema);
    }

    /// <summary>
    /// Get Record Schema
    /// </summary>
		/// <param name="tableType"></param>
    /// <returns></returns>
    private RecordSchema GetSchema(Type tableType)
    {
      // Builds a table schema from the type's TableName and TableVersion attributes and its
      // ColumnName-tagged members, in the order reflection returns them.
      RecordSchema recordSchema = new RecordSchema();
      recordSchema.isWritten = false;

      object[] tableAttributes = tableType.GetCustomAttributes(false);

      // Table name

      var tNameAttr = from attr in tableAttributes
                      let tn = attr as TableNameAttribute
                      where tn != null
                      select tn.Name;

      var tableName = tNameAttr.FirstOrDefault();
      // Only the first TableNameAttribute found counts; without one the type is rejected.
      if (tableName == null)
      {
        throw new ArgumentException("TableNameAttribute not found", "tableType");
      }
      recordSchema.tableName = tableName;

      // Table ID

      int maxVal = -1;
      // The new id is one above the largest existing id, so the first table gets 0, and existing
      // ids 0 and 3 give 4. Ids are cast to int before the maximum is taken.
      if (RecordSchemas.Count > 0)
      {
        maxVal = RecordSchemas.Max(x => (int)x.Value.tableId);
      }

      recordSchema.tableId = (uint)(maxVal + 1);

      // Version

      var tableVersionAttr = from attr in tableAttributes
                             let tn = attr as TableVersionAttribute
                             where tn != null
                             select tn;

      var tableVersion = tableVersionAttr.FirstOrDefault();
      if (tableVersion == null)
      {
        throw new ArgumentException("TableVersionAttribute not found", "tableType");
      }
      recordSchema.majorVersion = tableVersion.Major;
      recordSchema.minorVersion = tableVersion.Minor;

      // The record starts as fixed-size. Array, collection and unsized string columns later switch
      // this to true.
      recordSchema.isVariable = false;

      // Record Length

      recordSchema.recordLength = (uint)Marshal.SizeOf(tableType);

      // Fields

      MemberInfo[] memberInfo = tableType.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

      // get all fields with ColumnName attribute assigned

      var fieldInfo = from field in memberInfo
                      let fieldAttr = field.GetCustomAttributes(false)
                      where fieldAttr != null && fieldAttr.Count() > 0
                      let g = from att in fieldAttr
                              let cn = att as ColumnNameAttribute
                              where cn != null
                              select cn.Name
                      let cn = g.FirstOrDefault()
                      where cn != null
                      select new { Name = cn, memberInfo = field, attList = fieldAttr };

      // all fields with ColumnName attribute

      foreach (var info in fieldInfo.ToList())
      {
        // Each member that carries a ColumnNameAttribute becomes one column description.
        SchemaColumnDescription columnDescription = new SchemaColumnDescription();

        // The column name is stored as a 32-byte array.
        columnDescription.columnName = BinaryFileWriter.StringToByteArray(info.Name, 32);
        columnDescription.columnBitFlags = FieldProperties.fpNone;

        // Type of member

        Type memberType = null;
        // Members that are neither fields nor properties leave memberType null and add no column
        // at all.
        if (info.memberInfo.MemberType == MemberTypes.Field)
        {
          FieldInfo fieldInfoType = info.memberInfo as FieldInfo;
          if (fieldInfoType != null)
            memberType = fieldInfoType.FieldType;
        }
        else if (info.memberInfo.MemberType == MemberTypes.Property)
        {
          PropertyInfo fieldInfoType = info.memberInfo as PropertyInfo;
          if (fieldInfoType != null)
            memberType = fieldInfoType.PropertyType;
        }

        // Type of member end

        // Get field properties attribute

        var fieldAttr = from att in info.attList
                        let fp = att as FieldPropertiesAttribute
                        where fp != null
                        select fp;

        var fieldProps = fieldAttr.FirstOrDefault();
        // Flags from FieldPropertiesAttribute replace fpNone. Array, variable-length and
        // foreign-key flags are ORed on top of them later.
        if (fieldProps != null)
          columnDescription.columnBitFlags = fieldProps.Properties;

        // Get field properties attribute END


        if (memberType != null)
        {
          // char[] is excluded so that it stays a single string column. Other arrays, including
          // byte[], become array columns of their element type, so byte[] becomes an ftTINYINT
          // array.
          bool memberTypeIsArray = memberType.IsArray && memberType != typeof(char[]);

          // array is variable
          if (memberTypeIsArray)
          {
            columnDescription.columnBitFlags |= FieldProperties.fpARRAY;
            memberType = memberType.GetElementType();
            recordSchema.isVariable = true;
          }
          // generic types
          else if (memberType.IsGenericType)
          {
            // A generic type counts as a collection only if it implements ICollection<T> or
            // IList<T>. Any other generic, such as int?, throws.
            bool typeImplementsCollection = false;
            foreach (Type interfaceMember in memberType.GetInterfaces())
            {
              if (interfaceMember.IsGenericType)
              {
                if (interfaceMember.GetGenericTypeDefinition() == typeof(ICollection<>))
                {
                  typeImplementsCollection = true;
                }
                else if (interfaceMember.GetGenericTypeDefinition() == typeof(IList<>))
                {
                  typeImplementsCollection = true;
                }
              }
            }

            if (typeImplementsCollection)
            {
              Type[] interfaceParams = memberType.GetGenericArguments();
              // For example, List<int> has one generic argument and becomes an ftINTEGER array
              // column. Dictionary<K,V> has two arguments and throws even though it implements
              // ICollection<T>.
              if (interfaceParams.Length == 1)
              {
                columnDescription.columnBitFlags |= FieldProperties.fpARRAY;
                memberType = interfaceParams[0];
                recordSchema.isVariable = true;
              }
              else // unknown type
              {
                throw new ArgumentOutOfRangeException();
              }
            }
            else // unknown type
            {
              throw new ArgumentOutOfRangeException();
            }
          }

          // After array or collection unwrapping this is the element type. An unmapped type such
          // as decimal throws KeyNotFoundException here.
          columnDescription.columnFieldType = _storageMap[memberType];
          switch (columnDescription.columnFieldType)
          {
            // Column lengths are byte sizes of a single value, or of a single element for array
            // columns.
            case FieldType.ftINTEGER:
              columnDescription.columnLength = 4;
              break;
            case FieldType.ftSHORTINT:
              columnDescription.columnLength = 2;
              break;
            case FieldType.ftTINYINT:
              columnDescription.columnLength = 1;
              break;
            case FieldType.ftFLOAT:
              columnDescription.columnLength = 4;
              break;
            case FieldType.ftDOUBLE:
              columnDescription.columnLength = 8;
              break;
            case FieldType.ftBOOLEAN:
              columnDescription.columnLength = 1;
              break;
            case FieldType.ftCHAR_N:
              var lenAttr = from att in info.attList
                            let ln = att as StringColumnLengthAttribute
                            where ln != null
                            select ln;

              var lenProps = lenAttr.FirstOrDefault();

              // A StringColumnLengthAttribute gives a fixed length. Without one, the column gets
              // length 0 with fpVAR_LENGTH, and the record becomes variable.
              if (lenProps != null) // fixed size string
              {
                columnDescription.columnLength = lenProps.Length;
                columnDescription.columnFieldType = FieldType.ftCHAR_N;
              }
              else // variable size string
              {
                columnDescription.columnLength = 0;
                columnDescription.columnFieldType = FieldType.ftCHAR_N;
                columnDescription.columnBitFlags |= FieldProperties.fpVAR_LENGTH;
                recordSchema.isVariable = true;
              }
              break;
            case FieldType.ftDATETIME:
              columnDescription.columnLength = 8;
              break;
            case FieldType.ftLONGINTEGER:
              columnDescription.columnLength = 8;
              break;
            case FieldType.ftGUID:
              columnDescription.columnLength = 16;
              break;
            // Every storage type in _storageMap has a case above.
            default:
              throw new ArgumentOutOfRangeException();
          }

          // Foreign key
          var foreignAttr = from att in info.attList
                            let fId = att as ForeignKeyAttribute
                            where fId != null
                            select fId;

          var foreignProps = foreignAttr.FirstOrDefault();
          // Foreign keys are only recorded here and are resolved later by SetForeignTables. A
          // second foreign key on the same column name in one table throws from Dictionary.Add.
          if (foreignProps != null)
          {
            var tName = foreignProps.RecordName;
            Dictionary<string, string> fieldTable;
            if (!_foreignTables.TryGetValue(tableName, out fieldTable))
            {
              fieldTable = new Dictionary<string, string>();
              _foreignTables.Add(tableName, fieldTable);
            }
            fieldTable.Add(info.Name, tName);
          }

          recordSchema.Columns.Add(info.Name, columnDescription);
        }
      }
      return recordSchema;
    }

    /// <summary>
    /// Loop through all records, look for "Foreign Key" attributes.
    /// If other table is already in our list of records add index pointer for
    /// resolving table name and set "Foreign Key" 
    /// </summary>
    public void SetForeignTables()
    {
      // Each owning table must be present in RecordSchemas under the name used in GetSchema.
      // References to tables that were never added are skipped, so those columns get no
      // foreign-key flag.
      foreach (var tables in _foreignTables)
      {
        var tableName = tables.Key;

        var record = RecordSchemas[tableName];
        foreach (var fieldInfo in tables.Value)
        {
          var foreignTableName = fieldInfo.Value;
          if (RecordSchemas.ContainsKey(foreignTableName))
          {
            var fieldName = fieldInfo.Key;
            // Columns are addressed by position so that the changed description can be stored back
            // at the same index.
            var idIndex = record.Columns.IndexOfKey(fieldName);
            var field = record.Columns[idIndex];
            // The stored reference is the referenced table's position in RecordSchemas, not its
            // tableId. The two can differ when schemas are copied from a reader, because copied
            // schemas keep the reader's ids.
            var foreignIndex = RecordSchemas.IndexOfKey(foreignTableName);
            field.columnReferenceTable = (uint)foreignIndex;
            field.columnBitFlags |= FieldProperties.fpFOREIGN_KEY;
            record.Columns[idIndex] = field;
          }
        }
      }
    }

    #endregion


  }
}
