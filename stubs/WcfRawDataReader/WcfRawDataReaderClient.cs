// Stand-in for the maker's WcfRawDataReaderClient and WcfLibrary libraries (the application side of
// the WCF reader pair), which are not here. For now it holds only what compiling the plug-in (008)
// needs: the members that would start and talk to the reading service throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using nonlinear.wcfrawdatareaderservice;

namespace WcfRawDataReaderClient
{
    public enum WizardDirection
    {
        Next,
        Back
    }

    public interface IWizardPage
    {
        UserControl PageControl { get; }
        bool CanContinue { get; }
        event EventHandler ValuesChanged;
        bool IsRelevant { get; }
        bool Deactivate(WizardDirection direction);
        void Activate(WizardDirection direction);
        string Title { get; }
        string Subtitle { get; }
    }

    public class ImportWizard : Form
    {
        public void AddPage(IWizardPage page)
        {
            throw new NotImplementedException();
        }

        protected virtual void OnFinish()
        {
            throw new NotImplementedException();
        }
    }

    public class IsASampleFolderArgs : EventArgs
    {
        public IsASampleFolderArgs(DirectoryInfo folder)
        {
            Folder = folder;
        }

        public DirectoryInfo Folder { get; }
        public bool IsASampleFolder { get; set; }
    }

    public class DataFolderSelector : UserControl
    {
        public event EventHandler FolderSelectionChanged;
        public event EventHandler<IsASampleFolderArgs> IsASampleFolder;

        public string FolderPath
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool HasFoldersSelected
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<FileSystemInfo> SelectedSamples
        {
            get { throw new NotImplementedException(); }
        }

        public void SetFolderExtension(string extension)
        {
            throw new NotImplementedException();
        }
    }

    public class ControlSwitcher : IDisposable
    {
        public ControlSwitcher(Control parent, Control from, Control to)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }

    public class RemoteServerFailedToStartException : Exception
    {
        public RemoteServerFailedToStartException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class RawSampleToImport : ISampleSelectedForImport
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string FileNameTag { get; set; }
        public byte[] Parameters { get; set; }
        public bool IsMseData { get; set; }
        public bool IsDataBinned { get; set; }
        public bool AreBinsQuadTime { get; set; }
    }

    public class ApplicationSideSingleBinScanReader : IScanReader<ISingleBinExportedScan>
    {
        public ApplicationSideSingleBinScanReader(string fileName, byte[] parameters, FileSystemInfo servicePath, string additionalCommandLineArguments)
        {
            throw new NotImplementedException();
        }

        public ISingleBinExportedScan Current
        {
            get { throw new NotImplementedException(); }
        }

        public bool MoveNext()
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> PreviewFile(string fileName)
        {
            throw new NotImplementedException();
        }

        public IProcessedMsScan PostProcessMs(IProcessedMsScan scan)
        {
            throw new NotImplementedException();
        }

        public IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }

    public class ApplicationSideMultiBinScanReader : IScanReader<IMultiBinExportedScan>
    {
        public ApplicationSideMultiBinScanReader(string fileName, byte[] parameters, FileSystemInfo servicePath, string additionalCommandLineArguments)
        {
            throw new NotImplementedException();
        }

        public event EventHandler ReaderFinished;

        public IEnumerable<XElement> ExperienceTrackingConversionDetails
        {
            get { throw new NotImplementedException(); }
        }

        public IMultiBinExportedScan Current
        {
            get { throw new NotImplementedException(); }
        }

        public bool MoveNext()
        {
            throw new NotImplementedException();
        }

        protected virtual IMultiBinExportedScan Convert(RemoteSideScanData current)
        {
            throw new NotImplementedException();
        }

        public virtual IProcessedMsScan PostProcessMs(IProcessedMsScan scan)
        {
            throw new NotImplementedException();
        }

        public virtual IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }

    public class SingleBinGenericDataReader<T> where T : ISingleBinRawSampleReader2, new()
    {
    }
}

namespace WcfLibrary
{
    public static class PathFixup
    {
        public static FileSystemInfo RelativeToExecutingAssembly(Assembly assembly, string folder, string fileName)
        {
            throw new NotImplementedException();
        }
    }
}

namespace nonlinear.wcfrawdatareaderservice
{
    public class RemoteSideScanData
    {
    }
}
