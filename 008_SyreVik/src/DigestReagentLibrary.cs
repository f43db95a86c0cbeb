/*
 * Reads and writes the digest reagent list as XML through an injected text store.
 * LoadDigestReagents parses each reagent element and its cleaving-rule children into DigestReagent
 * objects. When nothing usable is stored it falls back to a built-in read-only set.
 * SaveDigestReagents builds the same XML shape from the reagents, hands the text to the store, and
 * then raises Changed.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Nonlinear.Atlanta.Extensions;

namespace SyreVik
{
    public class DigestReagentLibrary : IDigestReagentLibrary
    {
        public DigestReagentLibrary(Extensions.SharedComponents.IStoreText store)
        {
            this.store = store;
        }

        public IEnumerable<DigestReagent> LoadDigestReagents()
        {
            // An empty or null stored string means nothing was ever saved. The built-in defaults
            // are returned but not written back, so the store stays empty until the first save.
            var serialized = store.Load();
            if (string.IsNullOrEmpty(serialized))
            {
                return CreateDefaultDigestReagents();
            }

            var document = XDocument.Parse(serialized);
            // A root with no content, such as a self-closing element, is treated like an empty
            // store. A root that has content but no matching reagent elements yields an empty list
            // instead.
            if (document.Root == null || document.Root.IsEmpty)
            {
                return CreateDefaultDigestReagents();
            }

            var reagents = new List<DigestReagent>();
            // Only elements in the library's namespace are read, so same-named elements in another
            // namespace are skipped. Every reagent element needs Name and ReadOnly attributes, and
            // ReadOnly must be text that bool.Parse accepts; a missing attribute makes .Value
            // throw.
            foreach (var element in document.Root.Elements(ReagentName))
            {
                var name = element.Attribute(NameAttribute).Value;
                var isReadOnly = bool.Parse(element.Attribute(ReadOnlyAttribute).Value);
                // Each rule element needs CleavePoint, Terminus and Exclusions attributes.
                var rules = new List<CleavingRule>(); // presuming no cleavage at all if no rules defined.
                foreach (var rule in element.Elements(CleaveRuleName))
                {
                    // Only the first character of CleavePoint is used, matching the save side,
                    // which writes a single amino-acid symbol.
                    var cleavePoint = rule.Attribute(CleavePointAttribute).Value.First();
                    // Any terminus text other than the C-terminus description becomes N-terminus,
                    // so an unrecognised value is read as N-terminal rather than rejected.
                    var terminus = rule.Attribute(TerminusAttribute).Value == PeptideTerminus.CTerm.Description
                        ? PeptideTerminus.CTerm
                        : PeptideTerminus.NTerm;
                    var exclusions = rule.Attribute(ExclusionsAttribute).Value;
                    rules.Add(new CleavingRule(cleavePoint, terminus, exclusions));
                }
                reagents.Add(new DigestReagent(name, rules, isReadOnly));
            }

            return reagents;
        }

        public void SaveDigestReagents(IEnumerable<DigestReagent> reagents)
        {
            var rootElement = new XElement(RootName);
            foreach (var reagent in reagents)
            {
                var reagentElement = new XElement(ReagentName);
                reagentElement.SetAttributeValue(NameAttribute, reagent.Name);
                // The bool is written through XmlConvert as true or false, which bool.Parse reads
                // back on load.
                reagentElement.SetAttributeValue(ReadOnlyAttribute, reagent.IsReadOnly);

                foreach (var rule in reagent.CleavingRules)
                {
                    var cleavingRuleElement = new XElement(CleaveRuleName);
                    cleavingRuleElement.SetAttributeValue(CleavePointAttribute, rule.CleavesAt.AminoAcid);
                    cleavingRuleElement.SetAttributeValue(TerminusAttribute, rule.CleavesAt.Terminus.Description);
                    // Exclusions are flattened, in order, into one string of amino-acid symbols.
                    // For example, exclusions P and E give PE, and an empty exclusion list gives
                    // an empty attribute.
                    cleavingRuleElement.SetAttributeValue(ExclusionsAttribute,
                                                          rule.Exclusions.Aggregate(string.Empty,
                                                                                    (s, excl) => s + excl.AminoAcid));
                    reagentElement.Add(cleavingRuleElement);
                }

                rootElement.Add(reagentElement);
            }

            using (var writer = new Utf8StringWriter())
            {
                var document = new XDocument(rootElement);
                document.WriteTo(new XmlTextWriter(writer));
                store.Save(writer.ToString());
            }

            // Raised only after the store has been given the new text, so a handler that calls
            // LoadDigestReagents sees the saved list.
            Changed.Raise(this, EventArgs.Empty);
        }

        public event EventHandler Changed;

        /// <summary>
        /// Returned when the store holds nothing usable, and every default is marked read-only. The
        /// rule strings are passed to DigestReagent as they stand. The last entry has an empty rule
        /// string.
        /// </summary>
        private static IEnumerable<DigestReagent> CreateDefaultDigestReagents()
        {
            return
                new[]
                {
                    new DigestReagent("Trypsin", "/K-\\P/R-\\P", true),
                    new DigestReagent("Chymotrypsin", "/Y-\\P/F-\\P/W-\\P", true),
                    new DigestReagent("Slymotrypsin", "/K-\\P/R-\\P/Y-\\P/F-\\P/W-\\P", true),
                    new DigestReagent("Arg-C", "/R-\\P", true),
                    new DigestReagent("CNBr", "/M", true),
                    new DigestReagent("EndoLys-C", "/K-\\P", true),
                    new DigestReagent("S. Aureus pH 8", "/E-\\E-\\P", true),
                    new DigestReagent("S. Aureus pH 4", "/D-\\E-\\P/E-\\E-\\P", true),
                    new DigestReagent("Asp-N", "-/D\\S", true),
                    new DigestReagent("V8", "/E-\\P", true),
                    new DigestReagent("Non-specific", "", true),
                };
        }

        private static readonly XNamespace Namespace = "urn://www.nonlinear.com/lcms/digestreagents";

        private static readonly XName RootName = Namespace + "DigestReagents";

        private static readonly XName ReagentName = Namespace + "DigestReagent";

        private static readonly XName CleaveRuleName = Namespace + "CleavingRule";

        /// <summary>
        /// The one store used for both load and save, so the XML text round-trips through it.
        /// </summary>
        private readonly Extensions.SharedComponents.IStoreText store;
        private const string NameAttribute = "Name";
        private const string ReadOnlyAttribute = "ReadOnly";
        private const string CleavePointAttribute = "CleavePoint";
        private const string TerminusAttribute = "Terminus";
        private const string ExclusionsAttribute = "Exclusions";
    }
}
