// Stand-in for the maker's Nonlinear.Atlanta utility library, which is not here: the extensions, the
// application data folder, the CSV writer and the value converter base that the plug-in (008) and the
// service (009) call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;

namespace Nonlinear.Atlanta.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// The smallest value of the first selector and the largest value of the second.
        /// </summary>
        public static Tuple<double, double> MinAndMax<T>(this IEnumerable<T> items, Func<T, double> minimumOf, Func<T, double> maximumOf)
        {
            var list = items.ToList();
            return Tuple.Create(list.Min(minimumOf), list.Max(maximumOf));
        }

        /// <summary>
        /// The first element with the smallest key; throws on an empty sequence.
        /// </summary>
        public static T MinElement<T>(this IEnumerable<T> items, Func<T, double> key)
        {
            return items.Aggregate((best, item) => key(item) < key(best) ? item : best);
        }

        /// <summary>
        /// The first element with the largest key; throws on an empty sequence.
        /// </summary>
        public static T MaxElement<T>(this IEnumerable<T> items, Func<T, double> key)
        {
            return items.Aggregate((best, item) => key(item) > key(best) ? item : best);
        }
    }

    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            handler.Raise(sender, EventArgs.Empty);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            handler?.Invoke(sender, e);
        }
    }

    public static class ObservableExtensions
    {
        /// <summary>
        /// Subscribes with an error handler that rethrows, so a failed sequence is not silently
        /// dropped.
        /// </summary>
        public static IDisposable SubscribeChecked<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new CheckedObserver<T>(onNext));
        }

        private class CheckedObserver<T> : IObserver<T>
        {
            private readonly Action<T> onNext;

            public CheckedObserver(Action<T> onNext)
            {
                this.onNext = onNext;
            }

            public void OnNext(T value)
            {
                onNext(value);
            }

            public void OnError(Exception error)
            {
                throw new InvalidOperationException("The observed sequence failed.", error);
            }

            public void OnCompleted()
            {
            }
        }
    }
}

namespace Nonlinear.Atlanta.Program
{
    public class ApplicationDataFolder
    {
        /// <summary>
        /// The user's local application data folder, created when missing.
        /// </summary>
        public string LocalApplicationData
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}

namespace Nonlinear.Atlanta.CsvParse
{
    public static class CsvWriting
    {
        /// <summary>
        /// Writes one comma-separated line; a field holding a comma, quote or line break is quoted,
        /// with its quotes doubled.
        /// </summary>
        public static void WriteLine(CultureInfo culture, TextWriter writer, IEnumerable<object> values)
        {
            writer.WriteLine(string.Join(",", values.Select(value => Field(culture, value))));
        }

        private static string Field(CultureInfo culture, object value)
        {
            var text = value is IFormattable formattable ? formattable.ToString(null, culture) : Convert.ToString(value, culture);
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}

namespace Nonlinear.Atlanta.Converters
{
    public abstract class OneWayConverter<TIn, TOut> : IValueConverter
    {
        public abstract TOut Convert(TIn value, object parameter, CultureInfo culture);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TIn)value, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
