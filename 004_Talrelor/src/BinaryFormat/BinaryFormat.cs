/*
 * Declares version constants and byte-packed layouts for a sectioned binary file. A
 * table-of-contents header and one line per table hold Int64 offsets into the schema and data
 * sections. Schema structures give each table's version and column count, then each column's name,
 * length, type and flags. A data header points to an index table of record offsets and gives the
 * record length and count.
 */
using System;
using System.Runtime.InteropServices;

namespace BinaryFormat
{
	public class BinaryFormat
	{
		public const int
			TOC_MAJOR = 1,
			TOC_MINOR = 0,
			SCHEMA_MAJOR = 1,
			SCHEMA_MINOR = 0,
			INDEX_MAJOR = 1,
			INDEX_MINOR = 0,
			DATA_MAJOR = 1,
			DATA_MINOR = 0;


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct StructDescriptor
		{
			public UInt32 majorVersion,
					                minorVersion,
					                structLen;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TocHeader
		{
			public UInt32 tocLineLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Byte[] dbName;
			public UInt32 dbMajorVersion, dbMinorVersion;
			public Int64 schemaSectionOffset, dataSectionOffset;
			public UInt32 numberOfTables;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TocLine
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Byte[] tableName;
			public UInt32 tableIndex;
			public Int64 schemaOffset, dataOffset;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct SchemaHeader
		{
			public UInt32 schemaTableDescLength, schemaColumnDescLength;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct SchemaTableDescription
		{
			public UInt32 tableMajorVersion, tableMinorVersion, numberOfColumns;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct SchemaColumnDescription
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Byte[] columnName;
			public UInt16 columnLength;
			/// <summary>
			/// Both enums here are int-backed and marshal as 4 bytes each. With the 32-byte name
			/// and 2-byte length, one column description packs to 32+2+4+4+4 = 46 bytes.
			/// </summary>
			public FieldType columnFieldType;
			public FieldProperties columnBitFlags;
			public UInt32 columnReferenceTable;
		}


		public enum FieldType
		{
			ftUNKNOWN = -1,
			ftINTEGER = 0,
			ftSHORTINT = 1,
			ftTINYINT = 2,
			ftFLOAT = 3,
			ftDOUBLE = 4,
			ftBOOLEAN = 5,
			ftCHAR_N = 6,
			ftDATETIME = 7,
			ftLONGINTEGER = 8,
			ftGUID = 9
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct IndexTableHeader
		{
			public UInt32 indexLineLength;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct IndexTableLine
		{
			public Int64 recordOffset;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct DataHeader
		{
			public Int64 indexTableOffset, dataTableOffset;
			public UInt32 recordLength, numberOfRecords;
		}


		/// <summary>
		/// The values are distinct powers of two, so they combine: fpKEY | fpINDEX_KEY stores as 6.
		/// </summary>
		[Flags]
		public enum FieldProperties
		{
			fpNone = 0,
			fpVAR_LENGTH = 1,
			fpKEY = 2,
			fpINDEX_KEY = 4,
			fpFOREIGN_KEY = 8,
			fpARRAY = 16
		}
	}
}
