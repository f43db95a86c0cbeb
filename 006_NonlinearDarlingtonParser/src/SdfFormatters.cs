/*
 * Holds a process-wide registry of SDF formatters, built once by the static constructor. The
 * default formatter comes first, followed by a fixed list of standard formatters with the MCard
 * formatter among them. Each formatter is also registered under its FormatterName, and
 * MetaScopeFormatName maps to the string itself, so CreateFromName returns either an ISdfFormatter
 * or that string. Every instance's Items exposes the same static list.
 */
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class SdfFormatters
    {
        private static readonly McardFormatter mcard;
        private static readonly IList<ISdfFormatter> formatters;
        public const string MetaScopeFormatName = "MetaScope Excel";
        private static readonly IDictionary<string, object> namesToFormatters;

        static SdfFormatters()
        {
            mcard = new McardFormatter();
            formatters = new List<ISdfFormatter>();
            namesToFormatters = new Dictionary<string, object>();
            DefaultFormatter = StandardSdfFormatter.CreateDefault();
            formatters.Add(DefaultFormatter);
            formatters.Add(StandardSdfFormatter.CreatePubChemCompound());
            formatters.Add(StandardSdfFormatter.CreatePubChemSubstance());
            formatters.Add(StandardSdfFormatter.CreateLipidMaps());
            formatters.Add(StandardSdfFormatter.CreateHmdb());
            formatters.Add(StandardSdfFormatter.CreateDrugBank());
            formatters.Add(StandardSdfFormatter.CreateKegg());
            formatters.Add(StandardSdfFormatter.CreateRcsb());
            formatters.Add(StandardSdfFormatter.CreateChemDb());
            formatters.Add(StandardSdfFormatter.CreateChemBank());
            formatters.Add(mcard);
            formatters.Add(StandardSdfFormatter.CreateCas());
            formatters.Add(StandardSdfFormatter.CreateChEBI());
            // Dictionary.Add throws on a repeated name, so every FormatterName and
            // MetaScopeFormatName must be distinct or type initialisation fails.
            foreach (var formatter in formatters)
                namesToFormatters.Add(formatter.FormatterName, formatter);
            namesToFormatters.Add(MetaScopeFormatName, MetaScopeFormatName);
        }

        public static ISdfFormatter DefaultFormatter { get; private set; }

        public IList<ISdfFormatter> Items
        {
            get { return formatters; }
        }

        public static ISdfFormatter ChooseAppropriateDefault(string filename)
        {
            // The name is lowercased before it is matched against the MCard pattern; any other
            // file gets the default formatter.
            if (MCardFormat.FilenamePattern.IsMatch(filename.ToLowerInvariant())) 
                return mcard;
            return DefaultFormatter;
        }

        public static object CreateFromName(string name)
        {
            // An unregistered name throws KeyNotFoundException, and the lookup is case-sensitive.
            return namesToFormatters[name];
        }
    }
}
