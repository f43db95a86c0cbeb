// Stand-in for the host's Nonlinear.Lcms.Search library, which is not here: the search-engine and
// exporter contracts that the plug-in (008) and its clear-identifications menu (005) implement and
// call, with only their members, and the result set (proteins, peptides, fragments) that a search
// builds for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Threading;
using System.Windows;
using System.Xml.Linq;

namespace Nonlinear.Lcms.Search
{
    public interface IRecordPluginUsageData : RawDataReader.Interfaces.IRecordPluginUsageData
    {
    }

    public interface IRun
    {
        string Name { get; }
        DirectoryInfo Source { get; }
        double ToReferenceSpectrumIndex(TimeSpan retentionTime);
    }

    public interface IPeptideSearchDescription
    {
        Guid Id { get; }
        string Description { get; }
    }

    public interface ISearchResults
    {
        IReadOnlyList<SearchResultProtein> Proteins { get; }
        IReadOnlyList<SearchResultPeptide> Peptides { get; }
    }

    public interface ISearchResultsBuilder
    {
        void AddProtein(SearchResultProtein protein);
        void AddPeptide(SearchResultPeptide peptide);
    }

    /// <summary>
    /// Gathers the proteins and peptides of a search, in the order added, into one result set.
    /// </summary>
    public class SearchResultsBuilder : ISearchResultsBuilder
    {
        private readonly List<SearchResultProtein> proteins = new List<SearchResultProtein>();
        private readonly List<SearchResultPeptide> peptides = new List<SearchResultPeptide>();

        public void AddProtein(SearchResultProtein protein)
        {
            proteins.Add(protein);
        }

        public void AddPeptide(SearchResultPeptide peptide)
        {
            peptides.Add(peptide);
        }

        public ISearchResults Build()
        {
            return new SearchResults(proteins.ToArray(), peptides.ToArray());
        }

        private class SearchResults : ISearchResults
        {
            public SearchResults(IReadOnlyList<SearchResultProtein> proteins, IReadOnlyList<SearchResultPeptide> peptides)
            {
                Proteins = proteins;
                Peptides = peptides;
            }

            public IReadOnlyList<SearchResultProtein> Proteins { get; }
            public IReadOnlyList<SearchResultPeptide> Peptides { get; }
        }
    }

    public class SearchResultProtein
    {
        public string Accession { get; set; }
        public string Description { get; set; }
        public string Database { get; set; }
        public double Score { get; set; }
    }

    /// <summary>
    /// A peptide identified in one run, with the precursor it was matched to and its fragments.
    /// </summary>
    public class SearchResultPeptide
    {
        public string Run { get; set; }
        public string Sequence { get; set; }
        public IList<SearchResultModification> Modifications { get; set; }
        public double Score { get; set; }
        public IList<string> ProteinAccessions { get; set; }
        public double Mz { get; set; }
        public int Charge { get; set; }
        public TimeSpan RetentionTime { get; set; }
        public double Drift { get; set; }
        public double Intensity { get; set; }
        public IList<SearchResultFragment> Fragments { get; set; }
    }

    public class SearchResultModification
    {
        public string Name { get; set; }
        public int Position { get; set; }
    }

    public class SearchResultFragment
    {
        public string IonType { get; set; }
        public int Position { get; set; }
        public double Mz { get; set; }
        public int Charge { get; set; }
        public double Intensity { get; set; }
    }

    public interface ISearchableSpectrumCollection
    {
    }

    public interface IPrecursorIsotope
    {
        double StartMz { get; }
        double EndMz { get; }
        double StartSpectrumIndex { get; }
        double EndSpectrumIndex { get; }
    }

    public interface IPrecursorToIdentify
    {
        int FeatureID { get; }
        double MZ { get; }
        int Charge { get; }
        int StartDriftBin { get; }
        int EndDriftBin { get; }
        IEnumerable<IPrecursorIsotope> Isotopes { get; }
        double NormalizedAbundance(IRun run);
    }

    public enum ExportedItemType
    {
        MSeFeatureFragment
    }

    public class SearchProgressDescription
    {
        public SearchProgressDescription(int runIndex, string description)
        {
            RunIndex = runIndex;
            Description = description;
        }

        public int RunIndex { get; }
        public string Description { get; }
    }

    public class ExceptionDescription
    {
        public ExceptionDescription(Exception exception, string message, string source)
        {
            Exception = exception;
            Message = message;
            Source = source;
        }

        public Exception Exception { get; }
        public string Message { get; }
        public string Source { get; }
    }

    public class BackgroundProcessingRequest
    {
        public BackgroundProcessingRequest(IRun run, byte[] parameters)
        {
            Run = run;
            Parameters = parameters;
        }

        public IRun Run { get; }
        public byte[] Parameters { get; }
    }

    public interface ILcmsSearchEngineDescription
    {
        string Name { get; }
        string Version { get; }
        string Identifier { get; }
    }

    public interface ILcmsSearchEngine13 : ILcmsSearchEngineDescription
    {
        UIElement SearchUi { get; }
        bool ShowSearchIdentificationsUi { get; set; }
        IEnumerable<IRun> Runs { get; set; }
        DirectoryInfo AnalysisFolder { get; set; }
        IRecordPluginUsageData UsageDataRecorder { get; set; }
        IEnumerable<IPrecursorToIdentify> PrecursorsToIdentify { get; set; }
        ISearchableSpectrumCollection SearchableSpectra { get; set; }
        bool TalrelorSpecific { get; }
        IObservable<ISearchResults> SearchResultsImported { get; }
        IObservable<ExceptionDescription> Exceptions { get; }
        IObservable<IPeptideSearchDescription> ClearIdentificationsRequests { get; }
        Func<bool> CanClearIdentifications { get; set; }
        IEnumerable<IPeptideSearchDescription> PeptideSearches { get; set; }
        IObservable<BackgroundProcessingRequest> BackgroundProcessingRequests { get; }
        IObservable<Unit> CancelBackgroundProcessingRequests { get; }
        IObservable<bool> ParametersAreValid { get; }
        IObservable<SearchProgressDescription> SearchProgress { get; }
        object GetParameters();
        void SaveParameters();
        void LoadParameters(bool experimentHasDriftTime);
        ISearchResults PerformSearch(IEnumerable<IRun> runs, object parameters, CancellationToken token);
    }

    public interface IPeptideSearchEngineExporter2
    {
        string Title { get; }
        string DefaultExtension { get; }
        string Filter { get; }
        string ProgressText { get; }
        string ExperienceTrackingKey { get; }
        IEnumerable<XAttribute> ExperienceTrackingAttributes { get; }
        bool AllowAppend { get; }
        ExportedItemType ItemType { get; }
        Window CreateParametersDialog();
        CultureInfo GetNewFileCulture();
        CultureInfo GetCultureFrom(string file);
        void ExportHeader(StreamWriter writer);
        void ExportBody(IEnumerable<object> toExport, StreamWriter writer, dynamic progress);
    }
}
