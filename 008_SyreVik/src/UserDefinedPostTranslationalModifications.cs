/*
 * Stores user-defined post-translational modifications as XML text in an injected store. Save
 * writes one namespaced element per view model, each with five attributes. Load parses those
 * attributes back into view models and produces nothing when the store is empty or blank.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Linq;
using Extensions.SharedComponents;

namespace SyreVik
{
    public class UserDefinedPostTranslationalModifications : IManageUserDefinedPostTranslationalModifications
    {
        private const string nameAttribute = "Name";
        private const string quantitationReagentAttribute = "QuantitationReagent";
        private const string deltaMassAttribute = "DeltaMass";
        private const string siteAttribute = "Site";
        private const string appliesToAttribute = "AppliesTo";
        private readonly IStoreText store;
        
        public UserDefinedPostTranslationalModifications(IStoreText store)
        {
            this.store = store;
        }

        /// <summary>
        /// Replaces the stored text with exactly the given modifications, so an empty sequence
        /// stores a root with no children.
        /// </summary>
        public void Save(IEnumerable<PostTranslationalModificationViewModel> modifications)
        {
            var rootElement = new XElement(rootName);
            foreach (var item in modifications)
            {
                var modificationElement = new XElement(modificationName);
                modificationElement.SetAttributeValue(nameAttribute, item.Name.Value);
                // Enum values are written by their names and read back with Enum.Parse, so
                // renaming an enum member stops older text from loading.
                modificationElement.SetAttributeValue(quantitationReagentAttribute, item.QuantitationReagent);
                // The double is written through XmlConvert in an invariant form, which matches the
                // InvariantCulture parse in Load.
                modificationElement.SetAttributeValue(deltaMassAttribute, item.DeltaMass.Value);
                modificationElement.SetAttributeValue(siteAttribute, item.Site);
                modificationElement.SetAttributeValue(appliesToAttribute, item.AppliesTo);
                rootElement.Add(modificationElement);
            }

            using (var writer = new Utf8StringWriter())
            {
                var document = new XDocument(rootElement);
                document.WriteTo(new XmlTextWriter(writer));
                store.Save(writer.ToString());
            }
        }

        /// <summary>
        /// An iterator, so the store is read only when the result is enumerated, and every
        /// enumeration reads and parses it again.
        /// </summary>
        public IEnumerable<PostTranslationalModificationViewModel> Load()
        {
            var serialized = store.Load();
            if (string.IsNullOrWhiteSpace(serialized))
                yield break;

            var document = XDocument.Parse(serialized);
            if (document.Root == null) yield break;

            // Each element needs all five attributes. A missing one makes .Value throw during
            // enumeration, not at the moment Load is called.
            foreach (var element in document.Root.Elements(modificationName))
            {
                var name = element.Attribute(nameAttribute).Value;
                var quantitationReagent =
                    (ModificationQuantitationReagent)
                    Enum.Parse(typeof (ModificationQuantitationReagent),
                               element.Attribute(quantitationReagentAttribute).Value);
                var deltaMass = double.Parse(element.Attribute(deltaMassAttribute).Value,
                                             CultureInfo.InvariantCulture);
                var site = (ModificationSite) Enum.Parse(typeof (ModificationSite),
                                                         element.Attribute(siteAttribute).Value);
                var appliesTo = element.Attribute(appliesToAttribute).Value;
                yield return new PostTranslationalModificationViewModel(name, quantitationReagent,
                                                                        deltaMass, site, appliesTo);
            }
        }

        #region Invariants

        /// <summary>
        /// Save and load both use these namespaced names, so load ignores elements outside this
        /// namespace.
        /// </summary>
        private static readonly XNamespace xNamespace = "urn://www.nonlinear.com/lcms/ptms";
        private static readonly XName rootName = xNamespace + "PostTranslationalModifications";
        private static readonly XName modificationName = xNamespace + "PostTranslationalModification";

        #endregion
    }
}
