/*
 * Edits optional elution start and end limits, each with an enable flag. The end is validated
 * against the start and must be at least 5 higher unless it is defaulted. Displayed errors are
 * cleared while a limit is disabled. IsValid is computed, so subscriptions raise its change and
 * drive HasErrors as its negation. SetInitialValues loads limits from ApexParameters, and
 * GetValues returns only those that are enabled and changed from default.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Nonlinear.Atlanta.MVVM;
using ReactiveUI;

namespace SyreVik
{
    public class MseElutionLimitsSelectionViewModel : ReactiveObject
    {
        public MseElutionLimitsSelectionViewModel()
        {
            // Blank text makes the boxes start empty instead of showing the numeric defaults.
            ElutionStart = new PositiveDoubleViewModel("elution start", 0)
            {
                Text = string.Empty
            };
            ElutionEnd = new CustomValidatedNumberViewModel<double>("elution end", 5, ValidateElutionEnd)
            {
                Text = string.Empty
            };

            // IsValid has no setter and raises nothing itself, so any input it depends on must
            // re-announce it here.
            this.WhenAnyValue(me => me.ElutionStartEnabled,
                              me => me.ElutionEndEnabled,
                              me => me.ElutionStart.Error,
                              me => me.ElutionEnd.Error)
               .Subscribe(_ => this.RaisePropertyChanged(nameof(IsValid)));

            // Before the first IsValid value arrives, HasErrors reads false.
            hasErrors = this.WhenAnyValue(me => me.IsValid)
                            .Select(x => !x)
                            .ToProperty(this, me => me.HasErrors, initialValue: false);

            // Toggling the flag and changing the error both refresh the shown error, so
            // re-enabling a field reveals an error it already had.
            this.WhenAnyValue(me => me.ElutionStart.Error,
                              me => me.ElutionStartEnabled)
                .Subscribe(_ => UpdateElutionStartError());
            this.WhenAnyValue(me => me.ElutionEnd.Error,
                              me => me.ElutionEndEnabled)
                .Subscribe(_ => UpdateElutionEndError());

            // The end is checked against the start, so a changed start checks the end again.
            this.WhenAnyValue(me => me.ElutionStart.Text)
                .Subscribe(_ => ElutionEnd.Text = ElutionEnd.Text);
        }

        private void UpdateElutionStartError()
        {
            ElutionStartError = ElutionStartEnabled ? ElutionStart.Error : null;
        }

        private void UpdateElutionEndError()
        {
            ElutionEndError = ElutionEndEnabled ? ElutionEnd.Error : null;
        }

        private string ValidateElutionEnd(double end)
        {
            // With start 10, an end of 14 fails and 15 passes; the negated >= also fails when
            // either value is NaN.
            if (!ElutionEnd.IsDefaulted && !(end >= ElutionStart.Value + 5))
            {
                return "Elution end must be at least 5 minutes after the start.";
            }
            return null;
        }

        public string ElutionStartError
        {
            get => elutionStartError;
            private set => this.RaiseAndSetIfChanged(ref elutionStartError, value);
        }
        public string ElutionEndError
        {
            get => elutionEndError;
            private set => this.RaiseAndSetIfChanged(ref elutionEndError, value);
        }
        public bool ElutionStartEnabled
        {
            get => elutionStartEnabled;
            set => this.RaiseAndSetIfChanged(ref elutionStartEnabled, value);
        }

        public bool ElutionEndEnabled
        {
            get => elutionEndEnabled;
            set => this.RaiseAndSetIfChanged(ref elutionEndEnabled, value);
        }

        /// <summary>
        /// A limit counts as modified only when it is both enabled and moved off its default, which
        /// decides what GetValues reports.
        /// </summary>
        public bool ElutionStartModified => ElutionStartEnabled && !ElutionStart.IsDefaulted;

        public bool ElutionEndModified => ElutionEndEnabled && !ElutionEnd.IsDefaulted;

        /// <summary>
        /// A disabled limit counts as valid regardless of its text.
        /// </summary>
        public bool IsValid => (!ElutionStartEnabled || ElutionStart.IsValid) &&
                               (!ElutionEndEnabled || ElutionEnd.IsValid);

        public bool HasErrors => hasErrors.Value;
        public ValidatedNumberViewModel<double> ElutionStart { get; }
        public ValidatedNumberViewModel<double> ElutionEnd { get; }

        public string Title
        {
            get { return Properties.Resources.MseElutionLimitsSelectionViewTitle; }
        }

        /// <summary>
        /// Limits absent from the parameters leave their enable flags and text unchanged rather
        /// than disabling them.
        /// </summary>
        public void SetInitialValues(ApexParameters parameters)
        {
            if (parameters.ElutionParameters.ElutionStart.HasValue)
            {
                ElutionStartEnabled = true;
                ElutionStart.Text = parameters.ElutionParameters.ElutionStart.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (parameters.ElutionParameters.ElutionEnd.HasValue)
            {
                ElutionEndEnabled = true;
                ElutionEnd.Text = parameters.ElutionParameters.ElutionEnd.Value.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Disabled or unmodified limits are left unset on the returned object.
        /// </summary>
        public ApexElutionParameters GetValues()
        {
            var offsets = new ApexElutionParameters();
            if (ElutionStartModified)
            {
                offsets.ElutionStart = ElutionStart.Value;
            }
            if (ElutionEndModified)
            {
                offsets.ElutionEnd = ElutionEnd.Value;
            }
            return offsets;
        }

        private readonly ObservableAsPropertyHelper<bool> hasErrors;
        private bool elutionStartEnabled;
        private bool elutionEndEnabled;
        private string elutionStartError;
        private string elutionEndError;
    }
}
