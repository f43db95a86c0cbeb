/*
 * Extension methods that read a typed attribute value from an XElement and return the caller's
 * default when the attribute is absent. The default's type selects the overload, e.g.
 * GetAttributeValue("n", 0) reads an int, 0.0 reads a double and 0f reads a float. Numeric and
 * bool conversions use XML schema parsing, which ignores the current culture and throws
 * FormatException on text it cannot parse.
 */
using System;
using System.Xml.Linq;

namespace Talrelor.Utilities
{
    static public class XMLHelper
    {

        static public double GetAttributeValue(this XElement element, string attName, double defaultValue)
        {
            double value = defaultValue;
            XAttribute att = element.Attribute(attName);
            if (att != null)
            {
                // Parses with XML rules, so "1.5" reads the same in every locale, and INF and NaN
                // are accepted.
                double? temp = (double?)att;  // check for null
                if (temp.HasValue) value = temp.Value;
            }
            return value;
        }

        static public bool GetAttributeValue (this XElement element, string attName, bool defaultValue)
        {
            bool value = defaultValue;
            XAttribute att = element.Attribute(attName);
            if (att != null)
            {
                // Accepts true, false, 1 and 0.
                bool? temp = (bool?)att;  // check for null
                if (temp.HasValue) value = temp.Value;
            }
            return value;
        }

        static public int GetAttributeValue(this XElement element, string attName, int defaultValue)
        {
            int value = defaultValue;
            XAttribute att = element.Attribute(attName);
            if (att != null)
            {
                int? temp = (int?)att;  // check for null
                if (temp.HasValue) value = temp.Value;
            }
            return value;
        }

        static public float GetAttributeValue(this XElement element, string attName, float defaultValue)
        {
            float value = defaultValue;
            XAttribute att = element.Attribute(attName);
            if (att != null)
            {
                float? temp = (float?)att;  // check for null
                if (temp.HasValue) value = temp.Value;
            }
            return value;
        }

        static public string GetAttributeValue(this XElement element, string attName, string defaultValue)
        {
            string value = defaultValue;
            XAttribute att = element.Attribute(attName);
            if (att != null)
            {
                // Returns the raw text, so a present but empty attribute gives an empty string
                // rather than the default.
                value = (string)att;
            }
            return value;
        }
    }
}
