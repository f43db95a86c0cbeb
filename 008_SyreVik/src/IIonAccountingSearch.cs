/*
 * Searches runs with ion accounting or reads earlier results back; both calls return
 * ISearchResults and take a CancellationToken. Progress is pushed to an IObserver, and errors and
 * hits are reported through separate calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IIonAccountingSearch
    {
        void ReportError(Exception exception);
        void ReportError(string message);
        void ReportHits(ISearchResults results);

        ISearchResults RunSearch(
            IEnumerable<IRun> runs,
            IonAccountingParameters parameters,
            IObserver<SearchProgressDescription> searchProgress,
            CancellationToken token);

        /// <summary>
        /// Reads by directory name rather than by IRun.
        /// </summary>
        ISearchResults ReadResults(IEnumerable<string> directoryNames, CancellationToken token);
        /// <summary>
        /// Pairs with RedoBackgroundProcessing, which takes the same runs.
        /// </summary>
        bool ShouldAllowRedoBackgroundProcessing(IEnumerable<IRun> runs);
        void RedoBackgroundProcessing(IEnumerable<IRun> runs, ProcessingParameters parameters);

        IDirectoryInfo AnalysisFolder { get; set; }
        bool ReadyForSearching(IRun run);
        IFileInfo ProteinDatabaseFile(string path);
    }
}
