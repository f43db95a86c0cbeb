using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One program that processed the data, with its command line. The text columns make this a
    /// variable-length record, which is written through ToBinary.
    /// </summary>
    [TableName("ProcessingProgram")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProcessingProgram
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ProcessorID")]
        public Guid ProcessorID;
        [ColumnName("Program")]
        public string program;
        [ColumnName("Version")]
        public string version;
        [ColumnName("CmdLine")]
        public string cmdline;
        [ColumnName("OverrideCmdLine")]
        public string overrideCmdline;
        [ColumnName("CompileTimeStamp")]
        public DateTime compileTimeStamp;
        [ColumnName("ProcessDateTime")]
        public DateTime processDateTime;

        /// <summary>
        /// The columns in schema order: fixed columns as their bytes, text as a length-prefixed
        /// string and dates as seconds since 0001-01-01 UTC.
        /// </summary>
        public byte[] ToBinary()
        {
            return new[]
                {
                    ProcessorID.ToByteArray(),
                    BinaryFileWriter.StringToVariableByteArray(program),
                    BinaryFileWriter.StringToVariableByteArray(version),
                    BinaryFileWriter.StringToVariableByteArray(cmdline),
                    BinaryFileWriter.StringToVariableByteArray(overrideCmdline),
                    BitConverter.GetBytes(BinaryFileWriter.DateTimeToLong(compileTimeStamp)),
                    BitConverter.GetBytes(BinaryFileWriter.DateTimeToLong(processDateTime))
                }.SelectMany(bytes => bytes).ToArray();
        }
    }
}
