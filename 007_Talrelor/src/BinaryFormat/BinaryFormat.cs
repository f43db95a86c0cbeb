/*
 * Declares the on-disk layout of a binary table file as version constants and fixed-layout
 * structs: a table-of-contents header and lines, schema headers and column descriptions, index
 * table records and data headers. Every struct uses sequential layout with Pack=1, so fields sit
 * back to back with no padding and each struct's marshalled size is the sum of its field sizes.
 */
using System;
using System.Runtime.InteropServices;

namespace BinaryFormat
{
	/// <summary>
	/// Major and minor version pairs, one pair per section kind; all four pairs are 1.0.
	/// </summary>
	public class BinaryFormat
	{
		public const int TOC_MAJOR = 1;
		public const int TOC_MINOR = 0;

		public const int SCHEMA_MAJOR = 1;
		public const int SCHEMA_MINOR = 0;

		public const int INDEX_MAJOR = 1;
		public const int INDEX_MINOR = 0;

		public const int DATA_MAJOR = 1;
		public const int DATA_MINOR = 0;
	}

		/// <summary>
		/// The marshalled size is 8 + 8 + 4 + 4 = 24 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct DataHeader
		{
			public long indexTableOffset;
			public long dataTableOffset;
			public uint recordLength;
			public uint numberOfRecords;
		}

		/// <summary>
		/// Bit flags that combine, for example fpKEY | fpINDEX_KEY gives 0x06.
		/// </summary>
		[Flags] public enum FieldProperties
		{
			fpNone        = 0x00,
			fpVAR_LENGTH  = 0x01,
			fpKEY         = 0x02,
			fpINDEX_KEY   = 0x04,
			fpFOREIGN_KEY = 0x08,
			fpARRAY       = 0x10
		}

		public enum FieldType
		{
			/// <summary>
			/// ftUNKNOWN is -1 and the rest count up from ftINTEGER = 0 to ftGUID = 9; the enum is
			/// stored as a 4-byte int.
			/// </summary>
			ftUNKNOWN = -1,
			ftINTEGER,
			ftSHORTINT,
			ftTINYINT,
			ftFLOAT,
			ftDOUBLE,
			ftBOOLEAN,
			ftCHAR_N,
			ftDATETIME,
			ftLONGINTEGER,
			ftGUID
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct IndexTableHeader
		{
			public uint indexLineLength;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct IndexTableLine
		{
			public long recordOffset;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct SchemaColumnDescription
		{
			/// <summary>
			/// Fixed 32-byte name; with the 2-byte length, two 4-byte enums and the 4-byte
			/// reference, the record is 46 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=32)] public byte[] columnName;
			public ushort       columnLength;
			public FieldType    columnFieldType;
			public FieldProperties columnBitFlags;
			public uint         columnReferenceTable;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct SchemaHeader
		{
			public uint schemaTableDescLength;
			public uint schemaColumnDescLength;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct SchemaTableDescription
		{
			public uint tableMajorVersion;
			public uint tableMinorVersion;
			public uint numberOfColumns;
		}


		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct StructDescriptor
		{
			public uint majorVersion;
			public uint minorVersion;
			public uint structLen;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct TocHeader
		{
			public uint    tocLineLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=32)] public byte[] dbName;
			public uint    dbMajorVersion;
			public uint    dbMinorVersion;
			public long    schemaSectionOffset;
			public long    dataSectionOffset;
			public uint    numberOfTables;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct TocLine
		{
			/// <summary>
			/// Each line is 32 + 4 + 8 + 8 = 52 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=32)] public byte[] tableName;
			public uint    tableIndex;
			public long    schemaOffset;
			public long    dataOffset;
		}
}
