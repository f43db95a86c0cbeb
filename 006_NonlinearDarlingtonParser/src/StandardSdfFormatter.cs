/*
 * Turns a compound record's name and data fields into an SdfInfo, using per-database field lists
 * fixed by static factories. Format finds the id first, falling back to the record name and
 * writing it into the dictionary. It then fills description, formula, mass, link and retention
 * time through Scan, whose FindField search is ordered, ignores case and skips blank values. The
 * atom and bond lists are not read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Reads a compound's id, description, formula, mass, link and retention time from the data
    /// fields that one database uses. Field names are tried in order and matched without case; a
    /// record without an id field takes its first line as the id.
    /// </summary>
    public class StandardSdfFormatter : ISdfFormatter
    {
        /// <summary>
        /// The default formatter tries DESCRIPTION before NAME, and URL is the only field read for
        /// an explicit link.
        /// </summary>
        public const string PreferredDescriptionFieldName = "DESCRIPTION";
        public const string PreferredUrlFieldName = "URL";

        /// <summary>
        /// {0} takes the database key and {1} the compound id, formatted with the invariant
        /// culture.
        /// </summary>
        private const string outboundUrl = "http://vendor.example/redirect/outbound?p={0}&param={1}";
        /// <summary>
        /// These names are tried in order, so the minutes field wins when both are present and
        /// non-blank.
        /// </summary>
        private static readonly string[] retentionTimeFields = {"RETENTION_TIME_MINS", "RETENTION_TIME"};

        private readonly string formatterName;
        /// <summary>
        /// Key placed into generated links; it is null for the default formatter, which stops any
        /// link from being built.
        /// </summary>
        private readonly string database;
        /// <summary>
        /// Each array here is an ordered preference list, and an earlier name wins when several
        /// fields are filled.
        /// </summary>
        private readonly string[] idFields;
        private readonly string[] descriptionFields;
        private readonly string[] formulaFields;
        private readonly string[] massFields;

        private StandardSdfFormatter(string formatterName, string database, string[] idFields, string[] descriptionFields, string[] formulaFields, string[] massFields)
        {
            this.formatterName = formatterName;
            this.database = database;
            this.idFields = idFields;
            this.descriptionFields = descriptionFields;
            this.formulaFields = formulaFields;
            this.massFields = massFields;
        }

        public static StandardSdfFormatter CreateDefault()
        {
            // Unlike the database formatters, the default one reads its id from
            // MolAndSdFileReader.DefaultIdFieldName.
            return new StandardSdfFormatter("Default", null, new[] {MolAndSdFileReader.DefaultIdFieldName}, new[] {PreferredDescriptionFieldName, "NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS", "MONOISOTOPIC_MASS", "MASS"});
        }

        public static StandardSdfFormatter CreatePubChemCompound()
        {
            return new StandardSdfFormatter("PubChem Compound", "pubchem", new[] {"PUBCHEM_COMPOUND_CID"}, new[] {"PUBCHEM_IUPAC_NAME", "PUBCHEM_IUPAC_TRADITIONAL_NAME"}, new[] {"PUBCHEM_MOLECULAR_FORMULA"}, new[] {"PUBCHEM_EXACT_MASS", "PUBCHEM_MONOISOTOPIC_WEIGHT"});
        }

        public static StandardSdfFormatter CreatePubChemSubstance()
        {
            return new StandardSdfFormatter("PubChem Substance", "pubchemsubstance", new[] {"PUBCHEM_SUBSTANCE_ID"}, new[] {"PUBCHEM_SUBSTANCE_SYNONYM", "PUBCHEM_GENERIC_REGISTRY_NAME"}, new[] {"PUBCHEM_MOLECULAR_FORMULA"}, new[] {"PUBCHEM_EXACT_MASS"});
        }

        public static StandardSdfFormatter CreateLipidMaps()
        {
            return new StandardSdfFormatter("LIPID MAPS", "lipidmaps", new[] {"LM_ID"}, new[] {"COMMON_NAME", "SYSTEMATIC_NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS"});
        }

        public static StandardSdfFormatter CreateHmdb()
        {
            // HMDB and DrugBank both fall back to DATABASE_ID, so a record with only that field
            // gives the same id under either formatter.
            return new StandardSdfFormatter("HMDB", "hmdb", new[] {"HMDB_ID", "DATABASE_ID"}, new[] {"GENERIC_NAME", "NAME"}, new[] {"FORMULA", "JCHEM_FORMULA"}, new[] {"EXACT_MASS", "MONO_MASS"});
        }

        public static StandardSdfFormatter CreateDrugBank()
        {
            return new StandardSdfFormatter("DrugBank", "drugbank", new[] {"DRUGBANK_ID", "DATABASE_ID"}, new[] {"GENERIC_NAME", "COMMON_NAME"}, new[] {"FORMULA", "JCHEM_FORMULA"}, new[] {"EXACT_MASS"});
        }

        public static StandardSdfFormatter CreateKegg()
        {
            return new StandardSdfFormatter("KEGG", "kegg", new[] {"ENTRY", "KEGG_ID"}, new[] {"NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS"});
        }

        public static StandardSdfFormatter CreateRcsb()
        {
            return new StandardSdfFormatter("RCSB", "rcsb", new[] {"ChemCompId", "ID"}, new[] {"NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS"});
        }

        public static StandardSdfFormatter CreateChemDb()
        {
            return new StandardSdfFormatter("ChemDB", "chemdb", new[] {"CHEMDB_ID", "ID"}, new[] {"NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS", "MASS"});
        }

        public static StandardSdfFormatter CreateChemBank()
        {
            return new StandardSdfFormatter("ChemBank", "chembank", new[] {"CHEMBANK_ID", "ID"}, new[] {"NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS", "MASS"});
        }

        public static StandardSdfFormatter CreateCas()
        {
            return new StandardSdfFormatter("CAS", "cas", new[] {"CAS_RN", "CAS_NUMBER", "CAS"}, new[] {"NAME"}, new[] {"FORMULA"}, new[] {"EXACT_MASS"});
        }

        public static StandardSdfFormatter CreateChEBI()
        {
            // FindField ignores case, so a key written as "CHEBI ID" also matches.
            return new StandardSdfFormatter("ChEBI", "chebi", new[] {"ChEBI ID"}, new[] {"ChEBI Name"}, new[] {"Formulae"}, new[] {"Monoisotopic Mass"});
        }

        public string FormatterName
        {
            get { return formatterName; }
        }

        public SdfInfo Format(string name, IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<IStructuredBondModel> bonds)
        {
            // A missing or blank id field gives null, which sends the record to the first-line
            // branch.
            var idField = FindField(data, idFields);
            CompoundIdentifier id;
            if (idField != null)
            {
                id = new CompoundIdentifier(data[idField], idField);
            }
            else
            {
                // Writes the name into the caller's dictionary, replacing any value under that
                // key, so the id's FieldName names a key present in data.
                data[MolAndSdFileReader.FirstLineAsFieldName] = name;
                id = new CompoundIdentifier(name, MolAndSdFileReader.FirstLineAsFieldName);
            }
            var url = Scan(data, new[] {PreferredUrlFieldName});
            // An explicit URL field always wins. Otherwise the HMDB formatter with HMDB_ID "X1"
            // builds the outbound link from "hmdb" and "X1". The default formatter, and any record
            // whose id came from its first line, get null.
            if (url == null && database != null && idField != null)
                url = string.Format(CultureInfo.InvariantCulture, outboundUrl, database, id.Value);
            // Description falls back to the record name. Formula, mass and link stay null when
            // absent, and the mass is passed on as the field's text.
            return new SdfInfo
            {
                Id = id,
                Description = Scan(data, descriptionFields) ?? name,
                Formula = Scan(data, formulaFields),
                NeutralMass = Scan(data, massFields),
                Url = url,
                RetentionTime = ParseRetentionTime(Scan(data, retentionTimeFields))
            };
        }

        /// <summary>
        /// The value of the first named field that is present and not blank, or null.
        /// </summary>
        public static string Scan(IDictionary<string, string> data, string[] names)
        {
            var field = FindField(data, names);
            // The indexer finds the key because FindField returns a key taken from data.Keys, with
            // its own casing, not a name from the list.
            return field == null ? null : data[field];
        }

        private static string FindField(IDictionary<string, string> data, IEnumerable<string> names)
        {
            // The outer loop follows names, so list priority beats dictionary order. With names
            // EXACT_MASS and MASS, and data exact_mass="  " and MASS="180.06", the blank field is
            // skipped and MASS is returned.
            return names.Select(name => data.Keys.FirstOrDefault(key => key.Equals(name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(data[key])))
                .FirstOrDefault(key => key != null);
        }

        /// <summary>
        /// Reads a retention time given in minutes; null when there is none or it is not a number.
        /// </summary>
        public static TimeSpan? ParseRetentionTime(string minutes)
        {
            double value;
            // Parsing uses the invariant culture with NumberStyles.Float, so "1.5" gives 90
            // seconds while "1,5" fails and returns null.
            if (string.IsNullOrWhiteSpace(minutes) || !double.TryParse(minutes.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return null;
            // A value too large for TimeSpan makes FromMinutes throw instead of returning null.
            return TimeSpan.FromMinutes(value);
        }

        public override string ToString()
        {
            // Returns the display name, e.g. "KEGG" for CreateKegg.
            return FormatterName;
        }
    }
}
