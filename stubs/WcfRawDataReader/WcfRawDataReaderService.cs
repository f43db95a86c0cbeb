// Stand-in for the maker's WcfRawDataReaderService library (the service side of the WCF reader
// pair), which is not here. For now it holds what the service (009) needs to compile and to read
// folders on its own: the data classes it fills, the conversion details it collects, and members
// that throw NotImplementedException where they would serve the client.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;

namespace WcfRawDataReaderService
{
    public static class Server
    {
        public static void Start(string endpoint, RemoteSideReaderService service)
        {
            throw new NotImplementedException();
        }
    }

    public abstract class RemoteSideReaderService
    {
        protected abstract void OpenReader(string fileName, byte[] parameters);
        protected abstract bool ReaderMoveNext();
        protected abstract RemoteSideScanData ReaderCurrentScan { get; }
        protected abstract void CloseReader();
        public abstract bool RequiresBackgroundProcessing { get; }
        public abstract RemoteSideProcessedMSScan PostProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime);
        public abstract RemoteSideProcessedMsmsScan PostProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMz);

        public virtual RemoteSideFilePreview PreviewFile(string fileName)
        {
            throw new NotImplementedException();
        }

        protected void AddExperienceTrackingMessage(XElement message)
        {
            throw new NotImplementedException();
        }

        protected void ConsumeConversionDetails(IConversionDetailsSource details)
        {
            throw new NotImplementedException();
        }

        protected void AddExtraProcessingParameterSet(ConversionExtraParameters parameterSet)
        {
            throw new NotImplementedException();
        }

        protected void AddInformationDetails(ConversionDetailsMessage message)
        {
            throw new NotImplementedException();
        }

        protected void AddErrorDetails(ConversionDetailsMessage message)
        {
            throw new NotImplementedException();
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
    }

    public class ConversionDetailsMessage
    {
        public ConversionDetailsMessage(string message)
        {
            throw new NotImplementedException();
        }
    }

    public class ConversionExtraParameters
    {
        public ConversionExtraParameters(string setName)
        {
            throw new NotImplementedException();
        }

        public void Add(string name, double value)
        {
            throw new NotImplementedException();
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
