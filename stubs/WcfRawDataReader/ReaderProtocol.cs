// Part of the stand-in for the maker's WCF reader pair: the small plain protocol that takes the
// place of WCF between the application side (WcfRawDataReaderClient) and the reading service
// (WcfRawDataReaderService). The application side listens on a loopback TCP port and starts the
// service with the endpoint net.tcp://<loopback address>:<port>/<service name> and its mode; the
// service connects to it and serves until the application side closes. A request is an operation
// byte and its arguments. A reply is the conversion details gathered since the last reply, a
// status byte and then the result, or the message of the exception the service threw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WcfLibrary
{
    internal enum ReaderOperation : byte
    {
        Open = 1,
        MoveNext,
        CurrentScan,
        Close,
        PreviewFile,
        RequiresBackgroundProcessing,
        PostProcessMs,
        PostProcessMsms
    }

    internal static class ReaderProtocol
    {
        public const byte Succeeded = 0;
        public const byte Faulted = 1;

        private const byte NullValue = 0;
        private const byte BoolValue = 1;
        private const byte DoubleValue = 2;
        private const byte StringValue = 3;

        public static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        public static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        /// <summary>
        /// Writes an array of a primitive type as its length (-1 for null) and its bytes.
        /// </summary>
        public static void WriteArray(BinaryWriter writer, Array values, int elementSize)
        {
            if (values == null)
            {
                writer.Write(-1);
                return;
            }
            var bytes = new byte[values.Length * elementSize];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            writer.Write(values.Length);
            writer.Write(bytes);
        }

        public static T[] ReadArray<T>(BinaryReader reader, int elementSize) where T : struct
        {
            var length = reader.ReadInt32();
            if (length < 0)
            {
                return null;
            }
            var values = new T[length];
            Buffer.BlockCopy(reader.ReadBytes(length * elementSize), 0, values, 0, length * elementSize);
            return values;
        }

        public static void WriteJaggedArray(BinaryWriter writer, Array[] rows, int elementSize)
        {
            writer.Write(rows == null ? -1 : rows.Length);
            foreach (var row in rows ?? new Array[0])
            {
                WriteArray(writer, row, elementSize);
            }
        }

        public static T[][] ReadJaggedArray<T>(BinaryReader reader, int elementSize) where T : struct
        {
            var length = reader.ReadInt32();
            if (length < 0)
            {
                return null;
            }
            var rows = new T[length][];
            for (var i = 0; i < length; i++)
            {
                rows[i] = ReadArray<T>(reader, elementSize);
            }
            return rows;
        }

        /// <summary>
        /// The values of a folder preview: bool, double, string or null.
        /// </summary>
        public static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(NullValue);
            }
            else if (value is bool)
            {
                writer.Write(BoolValue);
                writer.Write((bool)value);
            }
            else if (value is double)
            {
                writer.Write(DoubleValue);
                writer.Write((double)value);
            }
            else if (value is string)
            {
                writer.Write(StringValue);
                writer.Write((string)value);
            }
            else
            {
                throw new NotSupportedException("A value of type " + value.GetType() + " cannot be sent to the application");
            }
        }

        public static object ReadValue(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case BoolValue:
                    return reader.ReadBoolean();
                case DoubleValue:
                    return reader.ReadDouble();
                case StringValue:
                    return reader.ReadString();
                default:
                    return null;
            }
        }

        public static void WriteElements(BinaryWriter writer, ICollection<XElement> elements)
        {
            WriteStrings(writer, elements.Select(element => element.ToString(SaveOptions.DisableFormatting)).ToList());
        }

        public static IEnumerable<XElement> ReadElements(BinaryReader reader)
        {
            return ReadStrings(reader).Select(XElement.Parse).ToList();
        }

        public static void WriteStrings(BinaryWriter writer, ICollection<string> values)
        {
            writer.Write(values.Count);
            foreach (var value in values)
            {
                writer.Write(value ?? string.Empty);
            }
        }

        public static IList<string> ReadStrings(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            var values = new List<string>(count);
            for (var i = 0; i < count; i++)
            {
                values.Add(reader.ReadString());
            }
            return values;
        }
    }
}
