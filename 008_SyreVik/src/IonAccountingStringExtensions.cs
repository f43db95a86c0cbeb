/*
 * Decodes a percent-escaped description, treating '+' as a space, and turns null into an empty
 * string.
 */
using System;

namespace SyreVik
{
    public static class IonAccountingStringExtensions
    {
        public static string UnescapeDataString(this string escapedDescription)
        {
            if (escapedDescription != null)
            {
                // '+' is swapped before decoding, so "a+b%2B" becomes "a b+".
                return Uri.UnescapeDataString(escapedDescription.Replace('+', ' '));
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
