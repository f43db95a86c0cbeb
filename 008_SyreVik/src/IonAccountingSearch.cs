/*
 * Runs ion accounting searches over a set of runs and collects their hits into one result. For
 * each run it writes a temporary parameter file from the default resource text and the given
 * parameters, runs identification processing, and reads that run's output files into a results
 * builder shared across all runs. Processing that fails without a cancellation throws
 * InvalidOperationException. RunSearch catches it, cancels a linked token so running processes
 * stop, and rethrows. Hits and errors are pushed to observers through subjects. Background
 * reprocessing first signals a cancel and then emits one request per run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using MsmsImportExport;
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;
using SyreVik.Properties;

namespace SyreVik
{
    public class IonAccountingSearch : IIonAccountingSearch
    {
        private readonly Subject<ISearchResults> results;
        private readonly Subject<ExceptionDescription> exceptions;
        private readonly Subject<BackgroundProcessingRequest> backgroundProcessingRequests;
        private readonly Subject<Unit> cancelBackgroundProcessingRequests;
        private static readonly IEnvironment environment = new SystemEnvironment();
        private static readonly IAssemblyInfo assemblyInfo = new ExecutingAssemblyInfo();
        /// <summary>
        /// Replaced on every RunSearch call. Cancelling it reaches the running processing only
        /// through the linked token built from it.
        /// </summary>
        private CancellationTokenSource killProcessOnExceptionSource; // initialized in RunSearch

        public IonAccountingSearch()
        {
            results = new Subject<ISearchResults>();
            exceptions = new Subject<ExceptionDescription>();
            backgroundProcessingRequests = new Subject<BackgroundProcessingRequest>();
            cancelBackgroundProcessingRequests = new Subject<Unit>();
        }

        public IDirectoryInfo AnalysisFolder { get; set; }

        public ISearchResults RunSearch(
            IEnumerable<IRun> runs,
            IonAccountingParameters parameters,
            IObserver<SearchProgressDescription> searchProgress,
            CancellationToken userCancelledToken)
        {
            killProcessOnExceptionSource = new CancellationTokenSource();
            // A single token that trips on either a user cancel or a processing failure, so each
            // run and its tools watch one token for both.
            var token = CancellationTokenSource.CreateLinkedTokenSource(killProcessOnExceptionSource.Token, userCancelledToken).Token;
            var resultsBuilder = new SearchResultsBuilder();
            try
            {
                // Pairs each run with its zero-based position for progress; the third run reports
                // index 2.
                foreach (var indexedRun in runs.Select((r, i) => new { Run = r, Index = i }))
                {
                    searchProgress.OnNext(new SearchProgressDescription(
                        indexedRun.Index,
                        string.Format(CultureInfo.CurrentCulture, "Searching {0}", indexedRun.Run.Name)));

                    // GetTempFileName creates an empty file. It is rewritten and then deleted for
                    // every run, in the finally block, even when the search throws or the loop
                    // breaks.
                    var parameterXmlTempFile = new DiskFileInfo(Path.GetTempFileName());
                    try
                    {
                        // The default parameter text is read from resources and parameters.Write
                        // writes the result into the temp file that the processing later reads.
                        using (var writer = new StreamWriter(parameterXmlTempFile.OpenWrite()))
                        using (var reader = new StringReader(Resources.DefaultIadbsParameters))
                            parameters.Write(reader, writer);

                        // Checked after the file is written but before processing starts. Breaking
                        // still returns whatever hits earlier runs added to the builder.
                        if (token.IsCancellationRequested)
                            break;

                        SearchSingleRun(
                            indexedRun.Run,
                            parameterXmlTempFile,
                            parameters.IonAccountingCompatibleDatabase.Filename,
                            AnalysisFolder,
                            token,
                            resultsBuilder);
                    }
                    finally
                    {
                        parameterXmlTempFile.Delete();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Cancel any lingering processes
                killProcessOnExceptionSource.Cancel();
                // Only InvalidOperationException cancels the kill source; other exceptions
                // propagate without it. The bare throw keeps the original stack trace.
                throw;
            }

            // Includes hits from every run completed before a cancellation, so a cancelled search
            // can return partial results.
            return resultsBuilder.Build();
        }

        public void ReportHits(ISearchResults hits)
        {
            // Pushes the hits to anyone subscribed to SearchResultsImported.
            results.OnNext(hits);
        }

        public void ReportError(Exception ex)
        {
            // Wraps the exception with a fixed message for subscribers to Exceptions.
            exceptions.OnNext(new ExceptionDescription(ex, "There was a problem performing the search", Resources.IonAccountingSearch));
        }

        public void ReportError(string message)
        {
            // Same as the exception overload but with no exception object, only the message.
            exceptions.OnNext(new ExceptionDescription(null, message, Resources.IonAccountingSearch));
        }

        /// <summary>
        /// Builds a fresh tool factory and processing object for this run. Parsed hits go straight
        /// into the shared builder passed in by RunSearch.
        /// </summary>
        private void SearchSingleRun(
            IRun run,
            IFileInfo parametersXmlFile,
            string databaseFilename,
            IDirectoryInfo analysisFolder,
            CancellationToken token,
            ISearchResultsBuilder results)
        {
            var toolFactory = new MseToolRunnerFactory(assemblyInfo, environment, new FeatureSwitches());
            var processing = MseDataProcessing.Create(run.Name, analysisFolder, token, toolFactory);
            var databaseFile = toolFactory.IonAccountingFastaProteinDatabaseFile(databaseFilename);
            if (!processing.IdentificationProcessing(databaseFile, parametersXmlFile))
            {
                // A failure caused by cancellation returns quietly with no hits. Any other failure
                // throws so that RunSearch cancels lingering processes.
                if (!token.IsCancellationRequested)
                    throw new InvalidOperationException();
                return;
            }

            // Output locations come from the processing object, so they match the run name and
            // analysis folder it was created with.
            var resultsXmlFile = processing.MseDataProcessingFiles.IonAccountingOutput;
            var peptide3DOutputFile = processing.MseDataProcessingFiles.Peptide3DOutput;

            // The results, Peptide3D output and parameter files must all exist and be readable
            // here; the parameter stream is the same temp file written in RunSearch.
            using (var resultsXmlStream = resultsXmlFile.OpenRead())
            using (var peptide3DStream = peptide3DOutputFile.OpenRead())
            using (var parametersStream = parametersXmlFile.OpenRead())
                IonAccountingXmlReader.Load(run.Name, resultsXmlStream, parametersStream, peptide3DStream)
                    .ReadHits(results);
        }

        public IObservable<ISearchResults> SearchResultsImported
        {
            // AsObservable hides the subject, so subscribers can listen but not push results.
            get { return results.AsObservable(); }
        }

        public IObservable<ExceptionDescription> Exceptions
        {
            get { return exceptions.AsObservable(); }
        }

        /// <summary>
        /// Unlike the other streams, the subject itself is exposed, so holders can both subscribe
        /// and call OnNext.
        /// </summary>
        public Subject<BackgroundProcessingRequest> BackgroundProcessingRequests
        {
            get { return backgroundProcessingRequests; }
        }

        public IObservable<Unit> CancelBackgroundProcessingRequests
        {
            get { return cancelBackgroundProcessingRequests.AsObservable(); }
        }

         public bool ShouldAllowRedoBackgroundProcessing(IEnumerable<IRun> runs)
         {
             // A null list gives false. An empty list also gives false, through Any below, and
             // otherwise the answer is true only if every run's source exists.
             if (runs == null)
                 return false;

             // Materialised so the sequence is enumerated only once for both Any and All.
             var runsList = runs.ToList();

             return (runsList.Any() && runsList.All(run => run.Source.Exists));
         }

        public void RedoBackgroundProcessing(IEnumerable<IRun> runs, ProcessingParameters parameters)
        {
            // The cancel notice is emitted before any new request is sent.
            cancelBackgroundProcessingRequests.OnNext(new Unit());
            // Serialized once and shared by every request in this call.
            var serializedParameters = parameters.Serialize();

            foreach (var chosenRun in runs)
            {
                var mseDataProcessing = MseDataProcessing.Create(
                    chosenRun.Name,
                    AnalysisFolder,
                    CancellationToken.None,
                    new MseToolRunnerFactory(assemblyInfo, environment, new FeatureSwitches()));
                // The processing object uses CancellationToken.None and only marks this run's
                // background data for deletion before the request is emitted.
                mseDataProcessing.MarkBackgroundProcessingDataForDeletion();

                backgroundProcessingRequests.OnNext(new BackgroundProcessingRequest(chosenRun, serializedParameters));
            }
        }

        public bool ReadyForSearching(IRun run)
        {
            var toolFactory = new MseToolRunnerFactory(assemblyInfo, environment, new FeatureSwitches());
            // Ready means background extraction is complete; lock mass checks are skipped for this
            // test.
            return MseDataProcessing.Create(run.Name, AnalysisFolder, CancellationToken.None,
                toolFactory).IsBackgroundExtractComplete(includeLockMassChecks: false);
        }

        public IFileInfo ProteinDatabaseFile(string path)
        {
            var toolFactory = new MseToolRunnerFactory(assemblyInfo, environment, new FeatureSwitches());
            return toolFactory.IonAccountingFastaProteinDatabaseFile(path);
        }

        public ISearchResults ReadResults(IEnumerable<string> directoryNames, CancellationToken token)
        {
            var resultsBuilder = new SearchResultsBuilder();
            // Lazy query that searches each directory and all its subdirectories for
            // "*_IA_workflow.xml" files as the loop advances.
            var filenames = from directoryName in directoryNames
                            from xmlFile in Directory.EnumerateFiles(directoryName, "*_IA_workflow.xml", SearchOption.AllDirectories)
                            select xmlFile;

            foreach (var filename in filenames)
            {
                // Checked before each file, so a cancel throws OperationCanceledException and no
                // partial result is returned.
                token.ThrowIfCancellationRequested();

                IonAccountingXmlReader.ReadHits(filename, resultsBuilder);
            }

            return resultsBuilder.Build();
        }
    }
}
