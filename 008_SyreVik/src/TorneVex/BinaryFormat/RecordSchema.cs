/*
 * Builds a description of a binary table layout by reflecting over a .NET type. GetSchema reads
 * the table name and version from class attributes and takes the record length from the type's
 * marshalled size. It then turns each field or property that carries a column-name attribute into
 * a column description: the field type comes from the static type map, and the byte length comes
 * from that type or from a string-length attribute. Array members and unsized text mark the schema
 * as variable. GetSchema leaves tableId at zero and isWritten false, and never sets recordCount or
 * either offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using SellaTra.Collections;
using BinaryFormat;

namespace TorneVex.BinaryFormat
{
  public class RecordSchema
  {
    public string tableName;
    public uint tableId;
    public uint majorVersion;
    public uint minorVersion;
    /// <summary>
    /// Set true by GetSchema when any column is a non-char array, or is text with no length
    /// attribute.
    /// </summary>
    public bool isVariable;
    /// <summary>
    /// Marshalled size of the whole type, not a sum of the column lengths, so any padding is
    /// included.
    /// </summary>
    public uint recordLength;
    public uint recordCount;
    /// <summary>
    /// Keyed by the attribute's column name, in the order reflection returned the members.
    /// </summary>
    public OrderedDictionary<string, SchemaColumnDescription> Columns = new OrderedDictionary<string, SchemaColumnDescription>();
    public long dataTableOffset;
    /// <summary>
    /// Starts at -1, unlike dataTableOffset, which starts at 0; GetSchema leaves both unchanged.
    /// </summary>
    public long indexTableOffset = -1L;
    public bool isWritten;
    /// <summary>
    /// Signed and unsigned types of the same width share one storage type, and char[], byte[] and
    /// string all map to ftCHAR_N.
    /// </summary>
    private static readonly Dictionary<Type, FieldType> _storageMap;

    public bool HasColumn(string columnName)
    {
      return this.Columns.ContainsKey(columnName);
    }

    static RecordSchema()
    {
      RecordSchema._storageMap = new Dictionary<Type, FieldType>();
      RecordSchema._storageMap.Add(typeof (int), FieldType.ftINTEGER);
      RecordSchema._storageMap.Add(typeof (uint), FieldType.ftINTEGER);
      RecordSchema._storageMap.Add(typeof (long), FieldType.ftLONGINTEGER);
      RecordSchema._storageMap.Add(typeof (ulong), FieldType.ftLONGINTEGER);
      RecordSchema._storageMap.Add(typeof (short), FieldType.ftSHORTINT);
      RecordSchema._storageMap.Add(typeof (ushort), FieldType.ftSHORTINT);
      RecordSchema._storageMap.Add(typeof (byte), FieldType.ftTINYINT);
      RecordSchema._storageMap.Add(typeof (sbyte), FieldType.ftTINYINT);
      RecordSchema._storageMap.Add(typeof (float), FieldType.ftFLOAT);
      RecordSchema._storageMap.Add(typeof (double), FieldType.ftDOUBLE);
      RecordSchema._storageMap.Add(typeof (bool), FieldType.ftBOOLEAN);
      RecordSchema._storageMap.Add(typeof (DateTime), FieldType.ftDATETIME);
      RecordSchema._storageMap.Add(typeof (char[]), FieldType.ftCHAR_N);
      RecordSchema._storageMap.Add(typeof (byte[]), FieldType.ftCHAR_N);
      RecordSchema._storageMap.Add(typeof (string), FieldType.ftCHAR_N);
      RecordSchema._storageMap.Add(typeof (Guid), FieldType.ftGUID);
    }

    /// <summary>
    /// ASCII-encodes the string and copies at most arrayLength bytes, zero-padding the rest: "Id"
    /// with length 32 gives 2 bytes followed by 30 zeros, while a 40-character name loses its last
    /// 8 bytes.
    /// </summary>
    public static byte[] StringToByteArray(string strIn, int arrayLength)
    {
      byte[] array = new byte[arrayLength];
      byte[] bytes = Encoding.ASCII.GetBytes(strIn);
      Array.Copy(bytes, array, Math.Min(arrayLength, bytes.Length));
      return array;
    }

    /// <summary>
    /// Throws ArgumentException when either the table-name or the version attribute is absent; when
    /// several are present, only the first of each kind is used.
    /// </summary>
    public static RecordSchema GetSchema(Type tableType)
    {
      RecordSchema recordSchema = new RecordSchema();
      recordSchema.isWritten = false;
      // Passing false ignores attributes declared on base classes.
      object[] customAttributes = tableType.GetCustomAttributes(false);
      string tableName = customAttributes.Select(attr => new
      {
        attr = attr,
        attribute = attr as TableNameAttribute
      }).Where(a => a.attribute != null).Select(a => a.attribute.Name).FirstOrDefault();
      if (tableName == null)
        throw new ArgumentException("TableNameAttribute not found", "tableType");
      recordSchema.tableName = tableName;
      recordSchema.tableId = 0U;
      TableVersionAttribute versionAttribute = customAttributes.Select(attr => new
      {
        attr = attr,
        attribute = attr as TableVersionAttribute
      }).Where(a => a.attribute != null).Select(a => a.attribute).FirstOrDefault();
      if (versionAttribute == null)
        throw new ArgumentException("TableVersionAttribute not found", "tableType");
      recordSchema.majorVersion = versionAttribute.Major;
      recordSchema.minorVersion = versionAttribute.Minor;
      recordSchema.isVariable = false;
      recordSchema.recordLength = (uint) Marshal.SizeOf(tableType);
      // Scans public and non-public instance members of every kind and keeps only those with a
      // ColumnNameAttribute; the first such attribute supplies the name.
      foreach (var member in tableType.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Select(memberInfo => new
      {
        memberInfo = memberInfo,
        attList = memberInfo.GetCustomAttributes(false)
      }).Where(a =>
      {
        if (a.attList != null)
          return a.attList.Count<object>() > 0;
        return false;
      }).Select(a => new
      {
        a = a,
        columnName = a.attList.Select(att => new
        {
          att = att,
          dcAtt = att as ColumnNameAttribute
        }).Where(b => b.dcAtt != null).Select(c => c.dcAtt.Name).FirstOrDefault<string>()
      }).Where(a => a.columnName != null).Select(a => new
      {
        columnName = a.columnName,
        memberInfo = a.a.memberInfo,
        attList = a.a.attList
      }).ToList())
      {
        SchemaColumnDescription schemaColumnDescription = new SchemaColumnDescription();
        // The stored name is a fixed 32-byte ASCII field, while the dictionary key keeps the full
        // string.
        schemaColumnDescription.columnName = RecordSchema.StringToByteArray(member.columnName, 32);
        schemaColumnDescription.columnBitFlags = FieldProperties.fpNone;
        // Only fields and properties yield a type; other member kinds leave it null.
        Type memberType = null;
        if (member.memberInfo.MemberType == MemberTypes.Field)
        {
          if (member.memberInfo is FieldInfo fieldInfo)
            memberType = fieldInfo.FieldType;
        }
        else if (member.memberInfo.MemberType == MemberTypes.Property && member.memberInfo is PropertyInfo propertyInfo)
          memberType = propertyInfo.PropertyType;
        FieldPropertiesAttribute propertiesAttribute = member.attList.Select(att => new
        {
          att = att,
          props = att as FieldPropertiesAttribute
        }).Where(a => a.props != null).Select(a => a.props).FirstOrDefault();
        // Attribute flags replace fpNone here; the array and variable-length bits set later are
        // ORed on top of them.
        if (propertiesAttribute != null)
          schemaColumnDescription.columnBitFlags = propertiesAttribute.Properties;
        // An array member other than char[] is described by its element type plus fpARRAY rather
        // than by the array lookup entries; char[] keeps its ftCHAR_N entry.
        if (memberType.IsArray && memberType != typeof(char[]))
        {
          schemaColumnDescription.columnBitFlags |= FieldProperties.fpARRAY;
          memberType = memberType.GetElementType();
          recordSchema.isVariable = true;
        }
        if (memberType == null)
          continue;
        // The Dictionary indexer throws KeyNotFoundException for a type outside the map, such as
        // decimal.
        schemaColumnDescription.columnFieldType = RecordSchema._storageMap[memberType];
        // Lengths are in bytes: for instance, 8 for DateTime and 16 for Guid.
        switch (schemaColumnDescription.columnFieldType)
        {
          case FieldType.ftSHORTINT:
            schemaColumnDescription.columnLength = 2;
            break;
          case FieldType.ftINTEGER:
            schemaColumnDescription.columnLength = 4;
            break;
          case FieldType.ftLONGINTEGER:
            schemaColumnDescription.columnLength = 8;
            break;
          case FieldType.ftTINYINT:
            schemaColumnDescription.columnLength = 1;
            break;
          case FieldType.ftFLOAT:
            schemaColumnDescription.columnLength = 4;
            break;
          case FieldType.ftDATETIME:
            schemaColumnDescription.columnLength = 8;
            break;
          case FieldType.ftCHAR_N:
            StringColumnLengthAttribute lengthAttribute = member.attList.Select(att => new
            {
              att = att,
              lenAtt = att as StringColumnLengthAttribute
            }).Where(a => a.lenAtt != null).Select(a => a.lenAtt).FirstOrDefault();
            // A length attribute gives a fixed-width text column, whose size is taken from the
            // attribute.
            if (lengthAttribute != null)
            {
              schemaColumnDescription.columnLength = lengthAttribute.Length;
              schemaColumnDescription.columnFieldType = FieldType.ftCHAR_N;
              break;
            }
            // Without a length attribute, text gets length 0 plus fpVAR_LENGTH, and the whole
            // schema becomes variable.
            schemaColumnDescription.columnLength = 0;
            schemaColumnDescription.columnFieldType = FieldType.ftCHAR_N;
            schemaColumnDescription.columnBitFlags |= FieldProperties.fpVAR_LENGTH;
            recordSchema.isVariable = true;
            break;
          case FieldType.ftDOUBLE:
            schemaColumnDescription.columnLength = 8;
            break;
          case FieldType.ftBOOLEAN:
            schemaColumnDescription.columnLength = 1;
            break;
          case FieldType.ftGUID:
            schemaColumnDescription.columnLength = 16;
            break;
          // Every value in the type map has a case above, so this is reached only if a map entry
          // is added without a matching case.
          default:
            throw new ArgumentOutOfRangeException();
        }
        // Adding the same column name twice goes through the OrderedDictionary's Add, whose
        // behaviour on duplicates is defined by that collection.
        recordSchema.Columns.Add(member.columnName, schemaColumnDescription);
      }
      return recordSchema;
    }
  }
}
