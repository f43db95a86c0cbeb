// Stand-in for the maker's Nonlinear.Atlanta.MVVM library, which is not here: the view-model bases,
// commands and validated text fields that the plug-in (008) binds its views to, working as the
// plug-in relies on them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Nonlinear.Atlanta.MVVM
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// While DeferChanges is held, changes raise no events; releasing the last hold raises one
    /// reset.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        private int deferCount;

        public ExtendedObservableCollection()
        {
        }

        public ExtendedObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public IDisposable DeferChanges
        {
            get
            {
                deferCount++;
                return new Deferral(this);
            }
        }

        public void RemoveAll(Predicate<T> match)
        {
            foreach (var item in this.Where(item => match(item)).ToList())
            {
                Remove(item);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (deferCount == 0)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (deferCount == 0)
            {
                base.OnPropertyChanged(e);
            }
        }

        private void EndDeferral()
        {
            if (--deferCount == 0)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private class Deferral : IDisposable
        {
            private ExtendedObservableCollection<T> collection;

            public Deferral(ExtendedObservableCollection<T> collection)
            {
                this.collection = collection;
            }

            public void Dispose()
            {
                collection?.EndDeferral();
                collection = null;
            }
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    /// <summary>
    /// Calls a handler with the observed object whenever the named property of it changes.
    /// </summary>
    public class PropertyObserver<T> where T : INotifyPropertyChanged
    {
        private readonly T source;
        private readonly Dictionary<string, Action<T>> handlers = new Dictionary<string, Action<T>>();

        public PropertyObserver(T source)
        {
            this.source = source;
            source.PropertyChanged += OnPropertyChanged;
        }

        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> property, Action<T> handler)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            handlers[((MemberExpression)body).Member.Name] = handler;
            return this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action<T> handler;
            if (e.PropertyName != null && handlers.TryGetValue(e.PropertyName, out handler))
            {
                handler(source);
            }
        }
    }

    /// <summary>
    /// Text typed by the user; Value keeps the last text that passed every rule. A rule returns an
    /// error message, or null or empty when the text is valid.
    /// </summary>
    public class ValidatedStringViewModel : BindableObject
    {
        private readonly List<Func<string, string>> rules = new List<Func<string, string>>();
        private string text;
        private string value;
        private string error;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged(nameof(Text));
                Validate();
            }
        }

        public string Value
        {
            get { return value; }
            private set
            {
                this.value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public string Error
        {
            get { return error; }
            private set
            {
                error = value;
                RaisePropertyChanged(nameof(Error));
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        public bool IsValid => string.IsNullOrEmpty(error);

        public void AddValidationRule(Func<string, string> rule)
        {
            rules.Add(rule);
            Validate();
        }

        protected void Validate()
        {
            Error = rules.Select(rule => rule(text)).FirstOrDefault(message => !string.IsNullOrEmpty(message));
            if (IsValid)
            {
                Value = text;
            }
        }
    }

    public class NonEmptyUniqueNameViewModel : ValidatedStringViewModel
    {
        private IEnumerable<string> otherNames = Enumerable.Empty<string>();

        public NonEmptyUniqueNameViewModel()
        {
            AddValidationRule(name => string.IsNullOrWhiteSpace(name) ? "Please enter a name." : null);
            AddValidationRule(name => otherNames.Contains(name) ? "This name is already in use." : null);
        }

        public IEnumerable<string> OtherNames
        {
            get { return otherNames; }
            set
            {
                otherNames = value ?? Enumerable.Empty<string>();
                Validate();
            }
        }
    }

    /// <summary>
    /// A number typed as text in the current culture. Blank text stands for the default value and
    /// is valid; other text must parse and pass Validate.
    /// </summary>
    public class ValidatedNumberViewModel<T> : BindableObject where T : struct
    {
        private readonly T defaultValue;
        private string text = string.Empty;
        private T value;
        private string error;

        public ValidatedNumberViewModel(string name, T defaultValue)
        {
            Name = name;
            this.defaultValue = defaultValue;
            value = defaultValue;
        }

        public string Name { get; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                T parsed = defaultValue;
                string message = null;
                if (!IsDefaulted)
                {
                    try
                    {
                        parsed = (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.CurrentCulture);
                        message = Validate(parsed);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                    {
                        message = string.Format(CultureInfo.CurrentCulture, "Please enter a number for the {0}.", Name);
                    }
                }
                if (string.IsNullOrEmpty(message))
                {
                    this.value = parsed;
                }
                error = string.IsNullOrEmpty(message) ? null : message;
                RaisePropertyChanged(nameof(Text));
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(IsDefaulted));
                RaisePropertyChanged(nameof(Error));
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        public T Value => value;

        public string Error => error;

        public bool IsValid => error == null;

        public bool IsDefaulted => string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// Returns an error message for a parsed value, or null when it is allowed.
        /// </summary>
        protected virtual string Validate(T parsed)
        {
            return null;
        }
    }

    public class PositiveIntegerViewModel : ValidatedNumberViewModel<int>
    {
        public PositiveIntegerViewModel(string name, int defaultValue)
            : base(name, defaultValue)
        {
        }

        protected override string Validate(int parsed)
        {
            return parsed > 0 ? null : string.Format(CultureInfo.CurrentCulture, "The {0} must be a whole number above zero.", Name);
        }
    }

    public class RangedIntegerViewModel : ValidatedNumberViewModel<int>
    {
        private readonly int minimum;
        private readonly int maximum;

        public RangedIntegerViewModel(string name, int defaultValue, int minimum, int maximum)
            : base(name, defaultValue)
        {
            this.minimum = minimum;
            this.maximum = maximum;
        }

        protected override string Validate(int parsed)
        {
            return parsed >= minimum && parsed <= maximum
                ? null
                : string.Format(CultureInfo.CurrentCulture, "The {0} must be a whole number from {1} to {2}.", Name, minimum, maximum);
        }
    }

    public class PositiveDoubleViewModel : ValidatedNumberViewModel<double>
    {
        public PositiveDoubleViewModel(string name, double defaultValue)
            : base(name, defaultValue)
        {
        }

        protected override string Validate(double parsed)
        {
            return parsed > 0 ? null : string.Format(CultureInfo.CurrentCulture, "The {0} must be a number above zero.", Name);
        }
    }

    public class CustomValidatedNumberViewModel<T> : ValidatedNumberViewModel<T> where T : struct
    {
        private readonly Func<T, string> validate;

        public CustomValidatedNumberViewModel(string name, T defaultValue, Func<T, string> validate)
            : base(name, defaultValue)
        {
            this.validate = validate;
        }

        protected override string Validate(T parsed)
        {
            return validate(parsed);
        }
    }

    /// <summary>
    /// A number that must be given: blank text is an error. The error formats take the name as
    /// {0}.
    /// </summary>
    public class ValidatedDoubleViewModel : BindableObject
    {
        private string text;
        private double value;
        private string error;

        public ValidatedDoubleViewModel(string name, double value)
        {
            Name = name;
            ResetText(value);
        }

        public string Name { get; }

        public string ErrorFormatForMissingValue { get; set; } = "Please enter the {0}.";

        public string ErrorFormatForParsingFailure { get; set; } = "Please enter a number for the {0}.";

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                double parsed;
                if (string.IsNullOrWhiteSpace(text))
                {
                    error = string.Format(CultureInfo.CurrentCulture, ErrorFormatForMissingValue, Name);
                }
                else if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out parsed))
                {
                    error = null;
                    this.value = parsed;
                }
                else
                {
                    error = string.Format(CultureInfo.CurrentCulture, ErrorFormatForParsingFailure, Name);
                }
                RaisePropertyChanged(nameof(Text));
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(Error));
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        public double Value => value;

        public string Error => error;

        public bool IsValid => error == null;

        public void ResetText(double newValue)
        {
            Text = newValue.ToString("R", CultureInfo.CurrentCulture);
        }
    }
}
