/*
 * Holds two positive-integer inputs, a run count and a fragment-ion count, each with its own
 * enable flag. Both start enabled with defaults 5 and 100. The export command can execute only
 * while every enabled input is valid, and it returns its parameter unchanged.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Input;
using Nonlinear.Atlanta.MVVM;
using ReactiveUI;

namespace SyreVik
{
    public class MgfExportParametersViewModel : ReactiveObject
    {
        public MgfExportParametersViewModel()
        {
            MaxRuns = new PositiveIntegerViewModel("number of runs", 5);
            // The backing field is set directly because no subscriber exists yet, so no change
            // notification is needed.
            maxRunsEnabled = true;
            MaxFragments = new PositiveIntegerViewModel("number of fragment ions", 100);
            maxFragmentsEnabled = true;

            // A disabled input counts as valid whatever its text: with MaxRunsEnabled false and
            // MaxRuns invalid, the command still runs if MaxFragments is enabled and valid.
            IObservable<bool> isValid = Observable.CombineLatest(this.WhenAnyValue(me => me.MaxRunsEnabled),
                                                                 this.WhenAnyValue(me => me.MaxRuns.IsValid),
                                                                 this.WhenAnyValue(me => me.MaxFragmentsEnabled),
                                                                 this.WhenAnyValue(me => me.MaxFragments.IsValid),
                                                                 (e1, v1, e2, v2) => (!e1 || v1) && (!e2 || v2));
            // The command is an identity on its parameter; its value lies in the can-execute gate
            // from isValid.
            exportCommand = ReactiveCommand.Create<object, object>(parameter => parameter, isValid);
        }

        public PositiveIntegerViewModel MaxRuns { get; }
        public bool MaxRunsEnabled
        {
            get => maxRunsEnabled;
            set
            {
                this.RaiseAndSetIfChanged(ref maxRunsEnabled, value);
            }
        }

        public PositiveIntegerViewModel MaxFragments { get; }
        public bool MaxFragmentsEnabled
        {
            get => maxFragmentsEnabled;
            set
            {
                this.RaiseAndSetIfChanged(ref maxFragmentsEnabled, value);
            }
        }

        public ICommand ExportCommand => exportCommand;

        private bool maxRunsEnabled;
        private bool maxFragmentsEnabled;
        private readonly ReactiveCommand<object, object> exportCommand;
    }
}
