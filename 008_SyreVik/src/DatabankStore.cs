using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Extensions.SharedComponents;

namespace SyreVik
{
    /// <summary>
    /// Keeps the user's FASTA databanks as XML text in the injected store.
    /// </summary>
    public class DatabankStore : IStoreDatabanks
    {
        private readonly IStoreText store;

        public DatabankStore(IStoreText store)
        {
            this.store = store;
        }

        /// <summary>
        /// Nothing stored gives an empty list; a databank whose parsing rules are unknown keeps a
        /// null ParsingRules.
        /// </summary>
        public List<FastaDatabase> Load()
        {
            var serialized = store.Load();
            // Null, empty or whitespace text gives an empty list instead of reaching
            // XDocument.Parse.
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return new List<FastaDatabase>();
            }

            var root = XDocument.Parse(serialized).Root;
            // A missing attribute casts to a null string. Text that is not well-formed XML throws
            // from Parse.
            return root == null
                ? new List<FastaDatabase>()
                : root.Elements(DatabankName)
                      .Select(element => new FastaDatabase(
                          (string)element.Attribute(NameAttribute),
                          FastaParsingRules.Lookup((string)element.Attribute(ParsingRulesAttribute)),
                          (string)element.Attribute(FilenameAttribute),
                          false))
                      .ToList();
        }

        public void Save(IEnumerable<FastaDatabase> userDatabanks)
        {
            // Load looks the rules up by this Description, so the two must stay in step. A
            // databank with null ParsingRules throws here.
            var root = new XElement(RootName,
                userDatabanks.Select(databank => new XElement(DatabankName,
                    new XAttribute(NameAttribute, databank.Name),
                    new XAttribute(ParsingRulesAttribute, databank.ParsingRules.Description),
                    new XAttribute(FilenameAttribute, databank.Filename))));

            using (var writer = new Utf8StringWriter())
            {
                new XDocument(root).WriteTo(new XmlTextWriter(writer));
                store.Save(writer.ToString());
            }
        }

        private const string RootName = "Databanks";
        private const string DatabankName = "Databank";
        private const string NameAttribute = "Name";
        private const string ParsingRulesAttribute = "ParsingRules";
        private const string FilenameAttribute = "Filename";
    }
}
