using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Lcms.Search;
using ReactiveUI;

namespace InterfaceBasedSearchPluginsCommon
{
    /// <summary>
    /// Shared infrastructure for "clear identifications" user interaction.
    /// Builds the menu items for clearing identifications from each peptide search or from all searches,
    /// and exposes the resulting requests to the caller, which performs the actual clearing.
    /// </summary>
    public class ClearIdentificationsViewModel : ReactiveObject
    {
        private readonly IRecordPluginUsageData usageDataRecorder;
        private bool canClearIdentifications;
        private IEnumerable<Control> clearIdentificationsMenuItems;
        private readonly ISubject<IPeptideSearchDescription> clearIdentificationsRequests = new Subject<IPeptideSearchDescription>();
        private readonly ReactiveCommand<object, object> clearIdentificationsCommand = ReactiveCommand.Create<object, object>(parameter => parameter);
        private string defaultButtonText = "Clear identifications";
        private IEnumerable<IPeptideSearchDescription> peptideSearches = new IPeptideSearchDescription[0];

        public ClearIdentificationsViewModel(IRecordPluginUsageData usageDataRecorder)
        {
            this.usageDataRecorder = usageDataRecorder;
            clearIdentificationsCommand.SubscribeChecked(ClearIdentifications);
            // WhenAny emits the current value right away, so the menu is built during construction
            // from the empty array. CanClearIdentificationsFunc is still null then, so
            // CanClearIdentifications starts false.
            this.WhenAny(x => x.PeptideSearches, x => x.Value)
                .Select(MakeClearIdentificationsMenuItems)
                .SubscribeChecked(x =>
                {
                    ClearIdentificationsMenuItems = x;
                    // The func is only polled here, when PeptideSearches changes. Assigning
                    // CanClearIdentificationsFunc later does not update CanClearIdentifications
                    // until the next change to PeptideSearches.
                    CanClearIdentifications = CanClearIdentificationsFunc != null && CanClearIdentificationsFunc();
                });
        }

        public Func<bool> CanClearIdentificationsFunc { get; set; }

        /// <remarks>
        /// A specific peptide search is passed if there are multiple peptide searches
        /// and the "Clear Identifications from Specific Search" is selected.
        /// Otherwise, null is passed.
        /// </remarks>
        public IObservable<IPeptideSearchDescription> ClearIdentificationsRequests
        {
            // AsObservable hides the subject, so subscribers can only listen and cannot push
            // requests of their own.
            get { return clearIdentificationsRequests.AsObservable(); }
        }

        /// <summary>
        /// Determines whether the plugin has identifications it can clear.
        /// Derived by the caller based on the <see cref="PeptideSearches"/> they have identifications for.
        /// </summary>
        public bool CanClearIdentifications
        {
            get { return canClearIdentifications; }
            set { this.RaiseAndSetIfChanged(ref canClearIdentifications, value); }
        }

        /// <summary>
        /// The peptide searches from which the results on which the plugin operates are derived.
        /// Set e.g. via data binding; <see cref="CanClearIdentifications"/> is re-evaluated when set.
        /// </summary>
        public IEnumerable<IPeptideSearchDescription> PeptideSearches
        {
            get { return peptideSearches; }
            // RaiseAndSetIfChanged skips the change notification when the same reference is
            // assigned again. Mutating the current collection in place therefore does not rebuild
            // the menu.
            set { this.RaiseAndSetIfChanged(ref peptideSearches, value); }
        }

        /// <summary>
        /// Given the <see cref="PeptideSearches"/> present in the document, gets the MenuItems for
        /// clear identifications: one menu item for each peptide search that makes clear what will be
        /// deleted if it is clicked, followed by a separator and "Clear all identifications."
        /// </summary>
        public IEnumerable<Control> ClearIdentificationsMenuItems
        {
            get { return clearIdentificationsMenuItems; }
            set { this.RaiseAndSetIfChanged(ref clearIdentificationsMenuItems, value); }
        }

        public string DefaultButtonText
        {
            get { return defaultButtonText; }
            set { this.RaiseAndSetIfChanged(ref defaultButtonText, value); }
        }

        /// <param name="parameter">The search to clear identifications from or null to clear from all searches.</param>
        private void ClearIdentifications(object parameter)
        {
            // The cast lets null through, which means "all searches". Any other type that is not a
            // search throws InvalidCastException.
            var search = (IPeptideSearchDescription)parameter;
            // The usage data is recorded before the request is published. A null recorder skips
            // recording, but the request is still sent.
            usageDataRecorder?.RecordAction(search == null
                ? new RecordPluginUserAction("ClearAllIdentifications")
                : RecordPluginUserAction.FromAnonymousType("ClearIdentificationsFromSearch", new { search.Id, Name = search.Description }));
            ClearIdentifications(search);
        }

        /// <param name="searchToClear">Specific search whose identifications to clear or null for all searches.</param>
        private void ClearIdentifications(IPeptideSearchDescription searchToClear)
        {
            clearIdentificationsRequests.OnNext(searchToClear);
        }

        /// <summary>
        /// This is an iterator, so it runs lazily and builds new MenuItem and Separator instances
        /// each time the stored sequence is enumerated. With no searches it still yields the
        /// separator followed by "Clear all identifications".
        /// </summary>
        private IEnumerable<Control> MakeClearIdentificationsMenuItems(IEnumerable<IPeptideSearchDescription> peptideSearches)
        {
            foreach (var peptideSearch in peptideSearches)
                yield return new MenuItem
                {
                    Header = $"Clear identifications from {peptideSearch.Description}",
                    Command = clearIdentificationsCommand,
                    CommandParameter = peptideSearch
                };
            yield return new Separator();
            yield return new MenuItem
            {
                Header = "Clear all identifications",
                Command = clearIdentificationsCommand,
                CommandParameter = null
            };
        }
    }
}
