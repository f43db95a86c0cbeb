/*
 * Saves ion accounting parameters as IA_parameters.xml inside an analysis folder and loads them
 * back. Persist builds the document through CreateXmlDoc, which calls GetXmlForModification for
 * each modification, and then overwrites the file. Load parses the file, and ReadXmlDoc maps it
 * back, handing the database, the digest reagent and each modification to the matching FromXml
 * helper. Writer and reader share the XmlNames constants and paired text forms: parsing-rules
 * description with Lookup, unit abbreviation with Lookup, and CleavingRules ToString with
 * FromString. Any change must be made on both sides.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    /// <summary>
    /// Holds no state: every method works only on its arguments and the fixed file name, so one
    /// instance can serve any number of folders.
    /// </summary>
    public class IonAccountingParametersPersister : IIonAccountingParametersPersister
    {
        /// <summary>
        /// Element and attribute names used by both CreateXmlDoc and ReadXmlDoc; renaming one
        /// changes the file format, and files written under the old name stop being readable.
        /// </summary>
        private static class XmlNames
        {
            public const string IonAccountingParameters = "IonAccountingParameters";
            public const string Version = "Version";
            public const string Database = "Database";
            public const string Name = "Name";
            public const string ParsingRules = "ParsingRules";
            public const string Path = "Path";
            public const string DigestReagent = "DigestReagent";
            public const string CleavingRules = "CleavingRules";
            public const string MaximumProteinMass = "MaximumProteinMass";
            public const string Mass = "Mass";
            public const string Units = "Units";
            public const string MaxMissedCleavages = "MaxMissedCleavages";
            public const string Modifications = "Modifications";
            public const string Modification = "Modification";
            public const string QuantitationReagent = "QuantitationReagent";
            public const string Requirement = "Requirement";
            public const string Effect = "Effect";
            public const string DeltaMass = "DeltaMass";
            public const string Site = "Site";
            public const string AppliesTo = "AppliesTo";
            public const string PeptideMassTolerance = "PeptideMassTolerance";
            public const string FragmentIonMassTolerance = "FragmentIonMassTolerance";
            public const string FalseDiscoveryRate = "FalseDiscoveryRate";
            public const string MinimumFragmentsPerPeptide = "MinimumFragmentsPerPeptide";
            public const string MinimumFragmentsPerProtein = "MinimumFragmentsPerProtein";
            public const string MinimumPeptidesPerProtein = "MinimumPeptidesPerProtein";
        }
        /// <summary>
        /// The name is fixed, so each analysis folder holds at most one parameters file and a later
        /// Persist replaces it.
        /// </summary>
        private const string paramsFileName = "IA_parameters.xml";

        public void Persist(IonAccountingParameters parameters, IDirectoryInfo analysisFolder)
        {
            XDocument paramsDoc = CreateXmlDoc(parameters);
            // FileMode.Create truncates an existing file, so the whole document is rewritten
            // rather than merged.
            using (var outputFile = new FileStream(analysisFolder.CreateChildFileInfo(paramsFileName).FullName, FileMode.Create))
            using (var writer = XmlWriter.Create(outputFile))
            {
                paramsDoc.WriteTo(writer);
            }
        }

        public IonAccountingParameters Load(IDirectoryInfo analysisFolder)
        {
            // A null folder and an absent file both yield null, so callers can treat either case
            // as no saved parameters.
            if (analysisFolder == null)
                return null;

            var paramsFile = analysisFolder.CreateChildFileInfo(paramsFileName);
            if (!paramsFile.Exists)
                return null;

            using (var inputFile = paramsFile.OpenRead())
            using (var xmlReader = XmlReader.Create(inputFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return ReadXmlDoc(XDocument.Load(xmlReader));
            }
        }

        /// <summary>
        /// LINQ to XML turns numeric values into culture-invariant text, which the explicit casts
        /// in ReadXmlDoc parse back; for example, MaxMissedCleavages 2 is written as
        /// &lt;MaxMissedCleavages&gt;2&lt;/MaxMissedCleavages&gt; and read again with (int).
        /// Database, digest reagent and mass unit are stored by their text forms and resolved
        /// through lookups when loading.
        /// </summary>
        private static XDocument CreateXmlDoc(IonAccountingParameters parameters)
        {
            // The Modifications sequence is enumerated here while the XElement is built. An empty
            // list yields an empty Modifications element, which ReadXmlDoc still accepts because
            // it only requires the element to exist.
            var doc = new XDocument(
                new XDeclaration("1.0", "utf-8", null),
                new XElement(XmlNames.IonAccountingParameters,
                    new XAttribute(XmlNames.Version, 1),
                    new XElement(XmlNames.Database,
                        new XAttribute(XmlNames.Name, parameters.Database.Name),
                        new XAttribute(XmlNames.ParsingRules, parameters.Database.ParsingRules.Description),
                        new XAttribute(XmlNames.Path, parameters.Database.Filename)
                        ),
                    new XElement(XmlNames.DigestReagent,
                        new XAttribute(XmlNames.Name, parameters.DigestReagent.Name),
                        new XAttribute(XmlNames.CleavingRules, CleavingRules.ToString(parameters.DigestReagent.CleavingRules))
                        ),
                    new XElement(XmlNames.MaximumProteinMass,
                        new XAttribute(XmlNames.Mass, parameters.MaximumProteinMass),
                        new XAttribute(XmlNames.Units, parameters.MaximumProteinMassUnit.Abbreviation)
                        ),
                    new XElement(XmlNames.MaxMissedCleavages, parameters.MaxMissedCleavages),
                    new XElement(XmlNames.Modifications,
                        parameters.Modifications.Select(GetXmlForModification)
                        ),
                    new XElement(XmlNames.PeptideMassTolerance, parameters.PeptideMassTolerance),
                    new XElement(XmlNames.FragmentIonMassTolerance, parameters.FragmentIonMassTolerance),
                    new XElement(XmlNames.FalseDiscoveryRate, parameters.FalseDiscoveryRate),
                    new XElement(XmlNames.MinimumFragmentsPerPeptide, parameters.MinimumFragmentsPerPeptide),
                    new XElement(XmlNames.MinimumFragmentsPerProtein, parameters.MinimumFragmentsPerProtein),
                    new XElement(XmlNames.MinimumPeptidesPerProtein, parameters.MinimumPeptidesPerProtein)
                    )
                );

            return doc;
        }

        /// <summary>
        /// Enum properties are written as their ToString names, which match the Enum.Parse calls in
        /// GetModificationFromXml. AppliesToForXml is stored as the AppliesTo attribute and passed
        /// back as a string to the ModificationEffect constructor.
        /// </summary>
        private static XElement GetXmlForModification(PostTranslationalModification mod)
        {
            var e = new XElement(XmlNames.Modification,
                new XAttribute(XmlNames.Name, mod.Name),
                new XAttribute(XmlNames.QuantitationReagent, mod.QuantitationReagent),
                new XAttribute(XmlNames.Requirement, mod.Requirement),
                new XElement(XmlNames.Effect,
                    new XAttribute(XmlNames.DeltaMass, mod.Effect.DeltaMass),
                    new XAttribute(XmlNames.Site, mod.Effect.Site),
                    new XAttribute(XmlNames.AppliesTo, mod.Effect.AppliesToForXml)
                    )
                );
            return e;
        }

        /// <summary>
        /// Returns null only when the root, MaximumProteinMass or Modifications element is missing;
        /// an absent scalar element instead makes its explicit XElement cast throw. Takes an
        /// XContainer so a whole XDocument can be passed in.
        /// </summary>
        private static IonAccountingParameters ReadXmlDoc(XContainer doc)
        {
            var parametersElement = doc.Element(XmlNames.IonAccountingParameters);
            if (parametersElement == null)
                return null;

            var maximumProteinMassElement = parametersElement.Element(XmlNames.MaximumProteinMass);
            if (maximumProteinMassElement == null)
                return null;

            var modificationsElement = parametersElement.Element(XmlNames.Modifications);
            if (modificationsElement == null)
                return null;

            // Modifications is left as a deferred Select. GetModificationFromXml therefore runs
            // again, creating new objects, each time the sequence is enumerated, and a
            // Modification element without an Effect shows up as a null entry.
            var parms = new IonAccountingParameters
            {
                Database = GetDatabaseFromXml(parametersElement.Element(XmlNames.Database)),
                DigestReagent = GetDigestReagentFromXml(parametersElement.Element(XmlNames.DigestReagent)),
                MaximumProteinMass = (int)maximumProteinMassElement.Attribute(XmlNames.Mass),
                MaximumProteinMassUnit = MassUnit.Lookup((string)maximumProteinMassElement.Attribute(XmlNames.Units)),
                MaxMissedCleavages = (int)parametersElement.Element(XmlNames.MaxMissedCleavages),
                Modifications = modificationsElement.Elements(XmlNames.Modification).Select(GetModificationFromXml),
                PeptideMassTolerance = (double)parametersElement.Element(XmlNames.PeptideMassTolerance),
                FragmentIonMassTolerance = (double)parametersElement.Element(XmlNames.FragmentIonMassTolerance),
                FalseDiscoveryRate = (int)parametersElement.Element(XmlNames.FalseDiscoveryRate),
                MinimumFragmentsPerPeptide = (int)parametersElement.Element(XmlNames.MinimumFragmentsPerPeptide),
                MinimumFragmentsPerProtein = (int)parametersElement.Element(XmlNames.MinimumFragmentsPerProtein),
                MinimumPeptidesPerProtein = (int)parametersElement.Element(XmlNames.MinimumPeptidesPerProtein)
            };
            return parms;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws on an unknown name or a missing attribute, so a
        /// hand-edited file must use exactly the names Persist wrote.
        /// </summary>
        private static PostTranslationalModification GetModificationFromXml(XElement element)
        {
            var effect = element.Element(XmlNames.Effect);
            if (effect == null)
                return null;

            var modification = new PostTranslationalModification((string) element.Attribute(XmlNames.Name), false)
            {
                QuantitationReagent =
                    (ModificationQuantitationReagent)
                        Enum.Parse(typeof (ModificationQuantitationReagent),
                            (string) element.Attribute(XmlNames.QuantitationReagent)),
                Requirement =
                    (ModificationRequirement)
                        Enum.Parse(typeof (ModificationRequirement), (string) element.Attribute(XmlNames.Requirement)),
                Effect = new ModificationEffect((double) effect.Attribute(XmlNames.DeltaMass),
                    (ModificationSite) Enum.Parse(typeof (ModificationSite), (string) effect.Attribute(XmlNames.Site)),
                    (string) effect.Attribute(XmlNames.AppliesTo))
            };
            return modification;
        }

        private static DigestReagent GetDigestReagentFromXml(XElement element)
        {
            // Expects the DigestReagent element to be present; the cleaving-rules text goes
            // through CleavingRules.FromString, the inverse of the ToString used when saving.
            return new DigestReagent((string)element.Attribute(XmlNames.Name), CleavingRules.FromString((string)element.Attribute(XmlNames.CleavingRules)), false);
        }

        private static FastaDatabase GetDatabaseFromXml(XElement element)
        {
            // FastaParsingRules.Lookup resolves the parsing rules from the saved description, so
            // the loaded database holds whatever instance Lookup returns, which IsEquivalentTo
            // compares by reference.
            return new FastaDatabase((string)element.Attribute(XmlNames.Name), FastaParsingRules.Lookup((string)element.Attribute(XmlNames.ParsingRules)), (string)element.Attribute(XmlNames.Path), false);
        }
    }
}
