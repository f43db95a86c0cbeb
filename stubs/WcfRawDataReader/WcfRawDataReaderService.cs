// Stand-in for the maker's WcfRawDataReaderService library (the service side of the WCF reader
// pair), which is not here. Server.Start connects to the application side's loopback endpoint and
// serves it over the plain protocol of ReaderProtocol.cs until the application side closes: each
// request is handed to the RemoteSideReaderService, and each reply carries the conversion details,
// extra processing parameter sets and experience tracking messages gathered meanwhile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using WcfLibrary;

namespace WcfRawDataReaderService
{
    public static class Server
    {
        /// <summary>
        /// Blocks while it serves; returns once the application side has closed the reader or gone.
        /// </summary>
        public static void Start(string endpoint, RemoteSideReaderService service)
        {
            var uri = new Uri(endpoint);
            var address = IPAddress.Parse(uri.Host);
            if (!IPAddress.IsLoopback(address))
            {
                throw new ArgumentException("The endpoint must be on this machine: " + endpoint, nameof(endpoint));
            }
            using (var client = new TcpClient(address.AddressFamily))
            {
                client.NoDelay = true;
                client.Connect(address, uri.Port);
                var stream = client.GetStream();
                using (var reader = new BinaryReader(new BufferedStream(stream)))
                using (var writer = new BinaryWriter(new BufferedStream(stream)))
                {
                    while (service.Serve(reader, writer))
                    {
                    }
                }
            }
        }
    }

    public abstract class RemoteSideReaderService
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> warnings = new List<string>();
        private readonly List<string> information = new List<string>();
        private readonly List<XElement> extraProcessingParameterSets = new List<XElement>();
        private readonly List<XElement> experienceTrackingMessages = new List<XElement>();

        protected abstract void OpenReader(string fileName, byte[] parameters);
        protected abstract bool ReaderMoveNext();
        protected abstract RemoteSideScanData ReaderCurrentScan { get; }
        protected abstract void CloseReader();
        public abstract bool RequiresBackgroundProcessing { get; }
        public abstract RemoteSideProcessedMSScan PostProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime);
        public abstract RemoteSideProcessedMsmsScan PostProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMz);

        public virtual RemoteSideFilePreview PreviewFile(string fileName)
        {
            throw new NotSupportedException("This service gives no folder preview");
        }

        protected void AddExperienceTrackingMessage(XElement message)
        {
            experienceTrackingMessages.Add(message);
        }

        /// <summary>
        /// Takes the messages the source holds, which are sent with the next reply.
        /// </summary>
        protected void ConsumeConversionDetails(IConversionDetailsSource details)
        {
            errors.AddRange(details.Errors);
            warnings.AddRange(details.Warnings);
            information.AddRange(details.Information);
            details.Clear();
        }

        protected void AddExtraProcessingParameterSet(ConversionExtraParameters parameterSet)
        {
            extraProcessingParameterSets.Add(parameterSet.ToXml());
        }

        protected void AddInformationDetails(ConversionDetailsMessage message)
        {
            information.Add(message.Message);
        }

        protected void AddErrorDetails(ConversionDetailsMessage message)
        {
            errors.Add(message.Message);
        }

        /// <summary>
        /// Answers one request; false once the application side has closed the reader or gone. An
        /// exception of the service goes back as a fault, and serving goes on.
        /// </summary>
        internal bool Serve(BinaryReader request, BinaryWriter reply)
        {
            int operation;
            try
            {
                operation = request.ReadByte();
            }
            catch (EndOfStreamException)
            {
                CloseReader();
                return false;
            }
            var call = ReadCall((ReaderOperation)operation, request);
            Action<BinaryWriter> result = null;
            string fault = null;
            try
            {
                result = call();
            }
            catch (Exception e)
            {
                fault = e.GetType().FullName + ": " + e.Message;
            }
            WriteDetails(reply);
            reply.Write(fault == null ? ReaderProtocol.Succeeded : ReaderProtocol.Faulted);
            if (fault == null)
            {
                result(reply);
            }
            else
            {
                reply.Write(fault);
            }
            reply.Flush();
            return (ReaderOperation)operation != ReaderOperation.Close;
        }

        /// <summary>
        /// Reads the arguments of the request and returns the call, which gives the writer of its
        /// result.
        /// </summary>
        private Func<Action<BinaryWriter>> ReadCall(ReaderOperation operation, BinaryReader request)
        {
            Action<BinaryWriter> nothing = writer => { };
            switch (operation)
            {
                case ReaderOperation.Open:
                {
                    var fileName = ReaderProtocol.ReadString(request);
                    var parameters = ReaderProtocol.ReadArray<byte>(request, 1);
                    return () =>
                    {
                        OpenReader(fileName, parameters);
                        return nothing;
                    };
                }
                case ReaderOperation.MoveNext:
                    return () =>
                    {
                        var moved = ReaderMoveNext();
                        return writer => writer.Write(moved);
                    };
                case ReaderOperation.CurrentScan:
                    return () =>
                    {
                        var scan = ReaderCurrentScan;
                        return writer => Write(writer, scan);
                    };
                case ReaderOperation.Close:
                    return () =>
                    {
                        CloseReader();
                        return nothing;
                    };
                case ReaderOperation.PreviewFile:
                {
                    var fileName = ReaderProtocol.ReadString(request);
                    return () =>
                    {
                        var preview = PreviewFile(fileName);
                        return writer => Write(writer, preview);
                    };
                }
                case ReaderOperation.RequiresBackgroundProcessing:
                    return () =>
                    {
                        var required = RequiresBackgroundProcessing;
                        return writer => writer.Write(required);
                    };
                case ReaderOperation.PostProcessMs:
                {
                    var masses = ReaderProtocol.ReadArray<float>(request, sizeof(float));
                    var intensities = ReaderProtocol.ReadArray<float>(request, sizeof(float));
                    var saturated = ReaderProtocol.ReadArray<bool>(request, sizeof(bool));
                    var lowerAreas = ReaderProtocol.ReadArray<float>(request, sizeof(float));
                    var higherAreas = ReaderProtocol.ReadArray<float>(request, sizeof(float));
                    var retentionTime = new TimeSpan(request.ReadInt64());
                    return () =>
                    {
                        var scan = PostProcessMS(masses, intensities, saturated, lowerAreas, higherAreas, retentionTime);
                        return writer => Write(writer, scan);
                    };
                }
                case ReaderOperation.PostProcessMsms:
                {
                    var masses = ReaderProtocol.ReadArray<double>(request, sizeof(double));
                    var intensities = ReaderProtocol.ReadArray<double>(request, sizeof(double));
                    var retentionTime = new TimeSpan(request.ReadInt64());
                    var scanNumber = request.ReadInt32();
                    var precursorMz = request.ReadDouble();
                    return () =>
                    {
                        var scan = PostProcessMsms(masses, intensities, retentionTime, scanNumber, precursorMz);
                        return writer => Write(writer, scan);
                    };
                }
                default:
                    throw new InvalidDataException("Unknown request " + operation);
            }
        }

        private void WriteDetails(BinaryWriter writer)
        {
            ReaderProtocol.WriteStrings(writer, errors);
            ReaderProtocol.WriteStrings(writer, warnings);
            ReaderProtocol.WriteStrings(writer, information);
            ReaderProtocol.WriteElements(writer, extraProcessingParameterSets);
            ReaderProtocol.WriteElements(writer, experienceTrackingMessages);
            errors.Clear();
            warnings.Clear();
            information.Clear();
            extraProcessingParameterSets.Clear();
            experienceTrackingMessages.Clear();
        }

        private static void Write(BinaryWriter writer, RemoteSideScanData scan)
        {
            writer.Write(scan != null);
            if (scan == null)
            {
                return;
            }
            ReaderProtocol.WriteJaggedArray(writer, scan.Masses, sizeof(float));
            ReaderProtocol.WriteJaggedArray(writer, scan.Intensities, sizeof(float));
            ReaderProtocol.WriteJaggedArray(writer, scan.Saturated, sizeof(bool));
            var description = scan.RemoteScanDescription;
            writer.Write(description.RetentionTime.Ticks);
            writer.Write(description.ScanNumber);
            writer.Write(description.PercentComplete);
            writer.Write(description.PrecursorMz);
            writer.Write((int)description.IndicatedDataType);
            writer.Write((int)description.IonizationPolarity);
            writer.Write(description.TransportRf);
            writer.Write((int)description.EnergyLevel);
        }

        private static void Write(BinaryWriter writer, RemoteSideFilePreview preview)
        {
            writer.Write(preview != null);
            if (preview == null)
            {
                return;
            }
            ReaderProtocol.WriteStrings(writer, preview.ParameterNames);
            foreach (var value in preview.ParameterValues)
            {
                ReaderProtocol.WriteValue(writer, value);
            }
        }

        private static void Write(BinaryWriter writer, RemoteSideProcessedMSScan scan)
        {
            writer.Write(scan != null);
            if (scan == null)
            {
                return;
            }
            ReaderProtocol.WriteArray(writer, scan.Masses, sizeof(float));
            ReaderProtocol.WriteArray(writer, scan.Intensities, sizeof(float));
            ReaderProtocol.WriteArray(writer, scan.Saturated, sizeof(bool));
            ReaderProtocol.WriteArray(writer, scan.LowerAreas, sizeof(float));
            ReaderProtocol.WriteArray(writer, scan.HigherAreas, sizeof(float));
            writer.Write(scan.RetentionTime.Ticks);
        }

        private static void Write(BinaryWriter writer, RemoteSideProcessedMsmsScan scan)
        {
            writer.Write(scan != null);
            if (scan == null)
            {
                return;
            }
            ReaderProtocol.WriteArray(writer, scan.Masses, sizeof(double));
            ReaderProtocol.WriteArray(writer, scan.Intensities, sizeof(double));
            writer.Write(scan.RetentionTime.Ticks);
            writer.Write(scan.ScanNumber);
            writer.Write(scan.PrecursorMz);
        }
    }

    public class RemoteSideScanData
    {
        public float[][] Masses { get; set; }
        public float[][] Intensities { get; set; }
        public bool[][] Saturated { get; set; }
        public RemoteSideScanDescription RemoteScanDescription { get; set; }
    }

    public class RemoteSideScanDescription
    {
        public TimeSpan RetentionTime { get; set; }
        public int ScanNumber { get; set; }
        public int PercentComplete { get; set; }
        public double PrecursorMz { get; set; }
        public ProfiledOrCentroided IndicatedDataType { get; set; }
        public Polarity IonizationPolarity { get; set; }
        public short TransportRf { get; set; }
        public EnergyLevel EnergyLevel { get; set; }
    }

    public class RemoteSideProcessedMSScan
    {
        public float[] Masses { get; set; }
        public float[] Intensities { get; set; }
        public float[] LowerAreas { get; set; }
        public float[] HigherAreas { get; set; }
        public bool[] Saturated { get; set; }
        public TimeSpan RetentionTime { get; set; }
    }

    public class RemoteSideProcessedMsmsScan
    {
        public double[] Masses { get; set; }
        public double[] Intensities { get; set; }
        public TimeSpan RetentionTime { get; set; }
        public int ScanNumber { get; set; }
        public double PrecursorMz { get; set; }
    }

    public class RemoteSideFilePreview
    {
        public string[] ParameterNames { get; set; }
        public object[] ParameterValues { get; set; }
    }

    public interface IConversionDetailsSource
    {
        IEnumerable<string> Errors { get; }
        IEnumerable<string> Warnings { get; }
        IEnumerable<string> Information { get; }
        void Clear();
    }

    public class ConversionDetailsSource : IConversionDetailsSource
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> information = new List<string>();
        private readonly List<string> warnings = new List<string>();

        public void AddError(string message)
        {
            errors.Add(message);
        }

        public void AddInformation(string message)
        {
            information.Add(message);
        }

        public void AddWarning(string message, bool important)
        {
            warnings.Add(message);
        }

        public IEnumerable<string> Errors => errors;
        public IEnumerable<string> Warnings => warnings;
        public IEnumerable<string> Information => information;

        public void Clear()
        {
            errors.Clear();
            warnings.Clear();
            information.Clear();
        }
    }

    public class ConversionDetailsMessage
    {
        public ConversionDetailsMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// A named set of numbers the application side keeps with the sample, sent as an element
    /// with the attribute setName and one child element a value.
    /// </summary>
    public class ConversionExtraParameters
    {
        private readonly XElement parameterSet;

        public ConversionExtraParameters(string setName)
        {
            parameterSet = new XElement("ExtraProcessingParameters", new XAttribute("setName", setName));
        }

        public void Add(string name, double value)
        {
            parameterSet.Add(new XElement(name, value));
        }

        internal XElement ToXml()
        {
            return new XElement(parameterSet);
        }
    }

    /// <summary>
    /// Builds a message of indented lines: each level indents by two spaces.
    /// </summary>
    public class ConversionDetailsMessageBuilder
    {
        private readonly StringBuilder text = new StringBuilder();

        public void Add(int level, string line)
        {
            if (text.Length > 0)
            {
                text.AppendLine();
            }
            text.Append(' ', 2 * level).Append(line);
        }

        public void AddFormat(int level, string format, params object[] args)
        {
            Add(level, string.Format(CultureInfo.CurrentCulture, format, args));
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }
}
