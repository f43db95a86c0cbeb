// Stand-in for the maker's WcfRawDataReaderClient and WcfLibrary libraries (the application side
// of the WCF reader pair), which are not here. The scan readers start the reading service (with
// mono where the system is not Windows), give it a loopback endpoint and their mode, and carry each
// call over the plain protocol of ReaderProtocol.cs; the wizard classes are what the plug-in's
// import wizard builds on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using WcfLibrary;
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

    /// <summary>
    /// A dialog that shows its pages one at a time under their title and subtitle, skipping the
    /// pages that are not relevant, with Back, Next, Finish and Cancel; Finish closes it with OK.
    /// </summary>
    public class ImportWizard : Form
    {
        private readonly List<IWizardPage> pages = new List<IWizardPage>();
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 24, Font = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Bold) };
        private readonly Label subtitle = new Label { Dock = DockStyle.Top, Height = 32 };
        private readonly Panel content = new Panel { Dock = DockStyle.Fill };
        private readonly Button back = new Button { Text = "< Back", Dock = DockStyle.Right };
        private readonly Button next = new Button { Text = "Next >", Dock = DockStyle.Right };
        private readonly Button finish = new Button { Text = "Finish", Dock = DockStyle.Right };
        private readonly Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
        private int current = -1;

        public ImportWizard()
        {
            Width = 520;
            Height = 420;
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.AddRange(new Control[] { back, next, finish, cancel });
            Controls.AddRange(new Control[] { content, buttons, subtitle, title });
            CancelButton = cancel;
            back.Click += (sender, e) => Turn(WizardDirection.Back);
            next.Click += (sender, e) => Turn(WizardDirection.Next);
            finish.Click += (sender, e) =>
            {
                if (pages[current].Deactivate(WizardDirection.Next))
                {
                    OnFinish();
                    DialogResult = DialogResult.OK;
                }
            };
        }

        public void AddPage(IWizardPage page)
        {
            pages.Add(page);
            page.ValuesChanged += (sender, e) => UpdateButtons();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Turn(WizardDirection.Next);
        }

        protected virtual void OnFinish()
        {
        }

        /// <summary>
        /// A page is asked whether it is relevant only once the pages before it have been left, as
        /// their choices decide it.
        /// </summary>
        private void Turn(WizardDirection direction)
        {
            if (current >= 0 && !pages[current].Deactivate(direction))
            {
                return;
            }
            var step = direction == WizardDirection.Next ? 1 : -1;
            var target = current + step;
            while (target >= 0 && target < pages.Count && !pages[target].IsRelevant)
            {
                target += step;
            }
            if (target < 0 || target >= pages.Count)
            {
                return;
            }
            current = target;
            var page = pages[current];
            content.Controls.Clear();
            page.PageControl.Dock = DockStyle.Fill;
            content.Controls.Add(page.PageControl);
            page.Activate(direction);
            title.Text = page.Title;
            subtitle.Text = page.Subtitle;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            if (current < 0)
            {
                return;
            }
            var isLast = current == pages.Count - 1;
            back.Enabled = current > 0;
            next.Enabled = !isLast && pages[current].CanContinue;
            finish.Enabled = isLast && pages[current].CanContinue;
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

    /// <summary>
    /// A folder path with a Browse button, and the list of its sample folders (those with the
    /// extension set that the IsASampleFolder handlers accept) to tick for import.
    /// </summary>
    public class DataFolderSelector : UserControl
    {
        private readonly TextBox path = new TextBox { Dock = DockStyle.Fill };
        private readonly CheckedListBox samples = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private string extension = string.Empty;

        public DataFolderSelector()
        {
            var browse = new Button { Text = "Browse...", Dock = DockStyle.Right };
            var top = new Panel { Dock = DockStyle.Top, Height = 24 };
            top.Controls.AddRange(new Control[] { path, browse });
            Controls.AddRange(new Control[] { samples, top });
            path.TextChanged += (sender, e) => ListSamples();
            browse.Click += (sender, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = path.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        path.Text = dialog.SelectedPath;
                    }
                }
            };
            samples.ItemCheck += (sender, e) => BeginInvoke((Action)(() => FolderSelectionChanged?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler FolderSelectionChanged;
        public event EventHandler<IsASampleFolderArgs> IsASampleFolder;

        public string FolderPath
        {
            get { return path.Text; }
            set { path.Text = value; }
        }

        public bool HasFoldersSelected
        {
            get { return samples.CheckedItems.Count > 0; }
        }

        public IEnumerable<FileSystemInfo> SelectedSamples
        {
            get { return samples.CheckedItems.Cast<FolderItem>().Select(item => item.Folder).ToList(); }
        }

        public void SetFolderExtension(string extension)
        {
            this.extension = extension;
            ListSamples();
        }

        private void ListSamples()
        {
            samples.Items.Clear();
            if (Directory.Exists(path.Text))
            {
                foreach (var folder in new DirectoryInfo(path.Text).GetDirectories("*" + extension).Where(IsSample).OrderBy(folder => folder.Name))
                {
                    samples.Items.Add(new FolderItem(folder));
                }
            }
            FolderSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool IsSample(DirectoryInfo folder)
        {
            var args = new IsASampleFolderArgs(folder) { IsASampleFolder = true };
            IsASampleFolder?.Invoke(this, args);
            return args.IsASampleFolder;
        }

        private class FolderItem
        {
            public FolderItem(DirectoryInfo folder)
            {
                Folder = folder;
            }

            public DirectoryInfo Folder { get; }

            public override string ToString()
            {
                return Folder.Name;
            }
        }
    }

    /// <summary>
    /// Shows one control in place of another, with the wait cursor, until disposed.
    /// </summary>
    public class ControlSwitcher : IDisposable
    {
        private readonly Control parent;
        private readonly Control from;
        private readonly Control to;

        public ControlSwitcher(Control parent, Control from, Control to)
        {
            this.parent = parent;
            this.from = from;
            this.to = to;
            if (from != null)
            {
                from.Visible = false;
            }
            to.Visible = true;
            parent.Cursor = Cursors.WaitCursor;
            parent.Update();
        }

        public void Dispose()
        {
            to.Visible = false;
            if (from != null)
            {
                from.Visible = true;
            }
            parent.Cursor = Cursors.Default;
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

    /// <summary>
    /// The running reading service and the connection to it.
    /// </summary>
    internal sealed class RemoteReaderConnection : IDisposable
    {
        private static readonly TimeSpan startTimeout = TimeSpan.FromMinutes(1);
        private readonly Process process;
        private readonly TcpClient client;
        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;

        public RemoteReaderConnection(FileSystemInfo servicePath, string mode)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var endpoint = string.Format("net.tcp://{0}:{1}/{2}", IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port,
                                             Path.GetFileNameWithoutExtension(servicePath.Name));
                var arguments = endpoint + " " + mode;
                var startInfo = Environment.OSVersion.Platform == PlatformID.Win32NT
                                    ? new ProcessStartInfo(servicePath.FullName, arguments)
                                    : new ProcessStartInfo("mono", "\"" + servicePath.FullName + "\" " + arguments);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                try
                {
                    process = Process.Start(startInfo);
                }
                catch (Exception e)
                {
                    throw new RemoteServerFailedToStartException("The reading service " + servicePath.FullName + " could not be started", e);
                }
                client = Accept(listener, servicePath);
            }
            finally
            {
                listener.Stop();
            }
            client.NoDelay = true;
            var stream = client.GetStream();
            reader = new BinaryReader(new BufferedStream(stream));
            writer = new BinaryWriter(new BufferedStream(stream));
        }

        private TcpClient Accept(TcpListener listener, FileSystemInfo servicePath)
        {
            var accepting = listener.AcceptTcpClientAsync();
            var waited = Stopwatch.StartNew();
            while (!accepting.Wait(TimeSpan.FromMilliseconds(50)))
            {
                if (process.HasExited || waited.Elapsed > startTimeout)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    throw new RemoteServerFailedToStartException("The reading service " + servicePath.FullName + " did not connect", null);
                }
            }
            return accepting.Result;
        }

        /// <summary>
        /// Sends one request and reads its reply; the conversion details in the reply go to the
        /// handler, and a fault of the service is thrown here.
        /// </summary>
        public T Call<T>(ReaderOperation operation, Action<BinaryWriter> writeArguments, Func<BinaryReader, T> readResult, Action<BinaryReader> readDetails)
        {
            writer.Write((byte)operation);
            writeArguments(writer);
            writer.Flush();
            readDetails(reader);
            if (reader.ReadByte() == ReaderProtocol.Faulted)
            {
                throw new InvalidOperationException(string.Format("{0} failed in the reading service: {1}", operation, reader.ReadString()));
            }
            return readResult(reader);
        }

        /// <summary>
        /// The service ends once it has answered Close; it is killed if it does not.
        /// </summary>
        public void Dispose()
        {
            client.Close();
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
            process.Dispose();
        }
    }

    /// <summary>
    /// The application side of a reading service: it opens the file in the service when it is
    /// created and closes the service when disposed. The conversion details, extra processing
    /// parameter sets and experience tracking messages of every reply are kept.
    /// </summary>
    public abstract class ApplicationSideScanReader<T> : IScanReader<T> where T : class
    {
        private readonly RemoteReaderConnection connection;
        private readonly List<string> errors = new List<string>();
        private readonly List<string> warnings = new List<string>();
        private readonly List<string> information = new List<string>();
        private readonly List<XElement> extraProcessingParameters = new List<XElement>();
        private readonly List<XElement> experienceTracking = new List<XElement>();
        private T current;
        private bool hasCurrent;
        private bool finished;

        protected ApplicationSideScanReader(string fileName, byte[] parameters, FileSystemInfo servicePath, string additionalCommandLineArguments)
        {
            connection = new RemoteReaderConnection(servicePath, additionalCommandLineArguments);
            try
            {
                Call(ReaderOperation.Open, writer =>
                {
                    ReaderProtocol.WriteString(writer, fileName);
                    ReaderProtocol.WriteArray(writer, parameters, 1);
                }, reader => true);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public event EventHandler ReaderFinished;

        public IEnumerable<string> ConversionErrors => errors;
        public IEnumerable<string> ConversionWarnings => warnings;
        public IEnumerable<string> ConversionInformation => information;
        public IEnumerable<XElement> ExtraProcessingParameters => extraProcessingParameters;
        public IEnumerable<XElement> ExperienceTrackingConversionDetails => experienceTracking;

        public bool RequiresBackgroundProcessing
        {
            get { return Call(ReaderOperation.RequiresBackgroundProcessing, writer => { }, reader => reader.ReadBoolean()); }
        }

        /// <summary>
        /// ReaderFinished is raised the first time the service has no further scan.
        /// </summary>
        public bool MoveNext()
        {
            hasCurrent = false;
            current = null;
            var moved = Call(ReaderOperation.MoveNext, writer => { }, reader => reader.ReadBoolean());
            if (!moved && !finished)
            {
                finished = true;
                ReaderFinished?.Invoke(this, EventArgs.Empty);
            }
            return moved;
        }

        public T Current
        {
            get
            {
                if (!hasCurrent)
                {
                    var scan = Call(ReaderOperation.CurrentScan, writer => { }, ReadScanData);
                    current = scan == null ? null : Convert(scan);
                    hasCurrent = true;
                }
                return current;
            }
        }

        protected abstract T Convert(RemoteSideScanData current);

        public IDictionary<string, object> PreviewFile(string fileName)
        {
            return Call(ReaderOperation.PreviewFile, writer => ReaderProtocol.WriteString(writer, fileName), reader =>
            {
                if (!reader.ReadBoolean())
                {
                    return null;
                }
                var names = ReaderProtocol.ReadStrings(reader);
                return names.ToDictionary(name => name, name => ReaderProtocol.ReadValue(reader));
            });
        }

        /// <summary>
        /// The service corrects the peaks; the drift bins of each peak are kept from the scan given.
        /// </summary>
        public virtual IProcessedMsScan PostProcessMs(IProcessedMsScan scan)
        {
            return Call(ReaderOperation.PostProcessMs, writer =>
            {
                ReaderProtocol.WriteArray(writer, scan.Masses, sizeof(float));
                ReaderProtocol.WriteArray(writer, scan.Intensities, sizeof(float));
                ReaderProtocol.WriteArray(writer, scan.Saturated, sizeof(bool));
                ReaderProtocol.WriteArray(writer, scan.LowerAreas, sizeof(float));
                ReaderProtocol.WriteArray(writer, scan.HigherAreas, sizeof(float));
                writer.Write(scan.RetentionTime.Ticks);
            }, reader => !reader.ReadBoolean() ? null : new ProcessedMsScan
            {
                Masses = ReaderProtocol.ReadArray<float>(reader, sizeof(float)),
                Intensities = ReaderProtocol.ReadArray<float>(reader, sizeof(float)),
                Saturated = ReaderProtocol.ReadArray<bool>(reader, sizeof(bool)),
                LowerAreas = ReaderProtocol.ReadArray<float>(reader, sizeof(float)),
                HigherAreas = ReaderProtocol.ReadArray<float>(reader, sizeof(float)),
                RetentionTime = new TimeSpan(reader.ReadInt64()),
                LowestBin = scan.LowestBin,
                HighestBin = scan.HighestBin
            });
        }

        public virtual IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan)
        {
            return Call(ReaderOperation.PostProcessMsms, writer =>
            {
                ReaderProtocol.WriteArray(writer, scan.Masses, sizeof(double));
                ReaderProtocol.WriteArray(writer, scan.Intensities, sizeof(double));
                writer.Write(scan.RetentionTime.Ticks);
                writer.Write(scan.ScanNumber);
                writer.Write(scan.PrecursorMz);
            }, reader => !reader.ReadBoolean() ? null : new ProcessedMsmsScan
            {
                Masses = ReaderProtocol.ReadArray<double>(reader, sizeof(double)),
                Intensities = ReaderProtocol.ReadArray<double>(reader, sizeof(double)),
                RetentionTime = new TimeSpan(reader.ReadInt64()),
                ScanNumber = reader.ReadInt32(),
                PrecursorMz = reader.ReadDouble()
            });
        }

        public void Dispose()
        {
            try
            {
                Call(ReaderOperation.Close, writer => { }, reader => true);
            }
            catch (IOException)
            {
            }
            finally
            {
                connection.Dispose();
            }
        }

        private TResult Call<TResult>(ReaderOperation operation, Action<BinaryWriter> writeArguments, Func<BinaryReader, TResult> readResult)
        {
            return connection.Call(operation, writeArguments, readResult, ReadDetails);
        }

        private void ReadDetails(BinaryReader reader)
        {
            errors.AddRange(ReaderProtocol.ReadStrings(reader));
            warnings.AddRange(ReaderProtocol.ReadStrings(reader));
            information.AddRange(ReaderProtocol.ReadStrings(reader));
            extraProcessingParameters.AddRange(ReaderProtocol.ReadElements(reader));
            experienceTracking.AddRange(ReaderProtocol.ReadElements(reader));
        }

        private static RemoteSideScanData ReadScanData(BinaryReader reader)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }
            return new RemoteSideScanData
            {
                Masses = ReaderProtocol.ReadJaggedArray<float>(reader, sizeof(float)),
                Intensities = ReaderProtocol.ReadJaggedArray<float>(reader, sizeof(float)),
                Saturated = ReaderProtocol.ReadJaggedArray<bool>(reader, sizeof(bool)),
                RemoteScanDescription = new RemoteSideScanDescription
                {
                    RetentionTime = new TimeSpan(reader.ReadInt64()),
                    ScanNumber = reader.ReadInt32(),
                    PercentComplete = reader.ReadInt32(),
                    PrecursorMz = reader.ReadDouble(),
                    IndicatedDataType = (ProfiledOrCentroided)reader.ReadInt32(),
                    IonizationPolarity = (Polarity)reader.ReadInt32(),
                    TransportRf = reader.ReadInt16(),
                    EnergyLevel = (EnergyLevel)reader.ReadInt32()
                }
            };
        }
    }

    internal class ExportedScanDescription : IScanDescription
    {
        public ExportedScanDescription(RemoteSideScanDescription description)
        {
            RetentionTime = description.RetentionTime;
            ScanNumber = description.ScanNumber;
            PercentComplete = description.PercentComplete;
            PrecursorMz = description.PrecursorMz;
            IndicatedDataType = description.IndicatedDataType;
            EnergyLevel = description.EnergyLevel;
            TransportRf = description.TransportRf;
        }

        public TimeSpan RetentionTime { get; }
        public int ScanNumber { get; }
        public int PercentComplete { get; }
        public double PrecursorMz { get; }
        public ProfiledOrCentroided IndicatedDataType { get; }
        public EnergyLevel EnergyLevel { get; }
        public short TransportRf { get; }
    }

    internal class SingleBinExportedScan : ISingleBinExportedScan
    {
        public IScanDescription ScanDescription { get; set; }
        public float[] Masses { get; set; }
        public float[] Intensities { get; set; }
        public bool[] Saturated { get; set; }
    }

    internal class MultiBinExportedScan : IMultiBinExportedScan
    {
        public IScanDescription ScanDescription { get; set; }
        public float[][] Masses { get; set; }
        public float[][] Intensities { get; set; }
        public bool[][] Saturated { get; set; }
        public double FilterStrengthMultiplier { get; set; }
    }

    /// <summary>
    /// Scans with every drift bin merged into one spectrum.
    /// </summary>
    public class ApplicationSideSingleBinScanReader : ApplicationSideScanReader<ISingleBinExportedScan>
    {
        public ApplicationSideSingleBinScanReader(string fileName, byte[] parameters, FileSystemInfo servicePath, string additionalCommandLineArguments)
            : base(fileName, parameters, servicePath, additionalCommandLineArguments)
        {
        }

        protected override ISingleBinExportedScan Convert(RemoteSideScanData current)
        {
            return new SingleBinExportedScan
            {
                ScanDescription = new ExportedScanDescription(current.RemoteScanDescription),
                Masses = current.Masses[0],
                Intensities = current.Intensities[0],
                Saturated = current.Saturated[0]
            };
        }
    }

    /// <summary>
    /// Scans with one spectrum a drift bin.
    /// </summary>
    public class ApplicationSideMultiBinScanReader : ApplicationSideScanReader<IMultiBinExportedScan>
    {
        public ApplicationSideMultiBinScanReader(string fileName, byte[] parameters, FileSystemInfo servicePath, string additionalCommandLineArguments)
            : base(fileName, parameters, servicePath, additionalCommandLineArguments)
        {
        }

        protected override IMultiBinExportedScan Convert(RemoteSideScanData current)
        {
            return new MultiBinExportedScan
            {
                ScanDescription = new ExportedScanDescription(current.RemoteScanDescription),
                Masses = current.Masses,
                Intensities = current.Intensities,
                Saturated = current.Saturated,
                FilterStrengthMultiplier = 1
            };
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
        /// <summary>
        /// The file in the folder given relative to the folder the assembly was loaded from (not
        /// that of a shadow copy); either separator may be used in the folder.
        /// </summary>
        public static FileSystemInfo RelativeToExecutingAssembly(Assembly assembly, string folder, string fileName)
        {
            var relativeFolder = folder.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            var path = Path.Combine(Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath), relativeFolder, fileName);
            return new FileInfo(Path.GetFullPath(path));
        }
    }
}

namespace nonlinear.wcfrawdatareaderservice
{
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
}
