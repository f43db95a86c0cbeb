/*
 * Describes the vocabulary that an enum stands for. The static Get reads it back from a type so
 * that extension methods can apply its Format.
 */
using System;
using System.Linq;

namespace ControlledVocabulary
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class VocabularyAttribute : Attribute
    {
        public string Namespace { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Uri { get; set; }

        /// <summary>
        /// A .NET numeric format string applied to the Int32 accession. When it is null,
        /// ToAccessionString falls back to D7.
        /// </summary>
        public string Format { get; set; }

        public VocabularyAttribute(string ns, string name, string version, string uri, string format)
        {
            Namespace = ns;
            Name = name;
            Version = version;
            Uri = uri;
            Format = format;
        }

        /// <summary>
        /// Returns null when the type lacks the attribute, and inherited attributes are not
        /// searched.
        /// </summary>
        public static VocabularyAttribute Get(Type type)
        {
            return ((VocabularyAttribute[]) type.GetCustomAttributes(typeof (VocabularyAttribute), false)).FirstOrDefault();
        }
    }
}
