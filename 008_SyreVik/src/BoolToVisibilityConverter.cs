/*
 * Converts a bool binding value to Visibility one way, showing on true and hiding on false unless
 * Inverted flips that.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Nonlinear.Atlanta.Converters;

namespace SyreVik
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : OneWayConverter<bool, Visibility>
    {
        #region Properties
        public bool Inverted { get; set; }
        #endregion

        #region Constructor
        public BoolToVisibilityConverter() : base()
        {
            Invisibility = Visibility.Collapsed;
        }
        #endregion

        public Visibility Invisibility { get; set; }

        public override Visibility Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: Inverted false and value false gives Invisibility, which is Collapsed
            // unless changed; Inverted true and value true also hides.
            if (value == Inverted)
            {
                return Invisibility;
            }
            return Visibility.Visible;
        }
    }
}
