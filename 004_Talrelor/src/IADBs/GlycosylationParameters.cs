/*
 * Holds the settings for one glycosylation type (N- or O-linked): per-sugar count ranges, a mass
 * limit, base sugar data, tell masses and an optional custom polysaccharide list. The private
 * constructor fills per-type defaults. FromXML creates one instance per GLYCOSYLATION element and
 * overwrites most of those defaults with values from the file, and ToXML writes a pair of
 * instances back out in the same element layout. GlycoDB reads these instances, and the
 * constructor in turn reads GlycoDB's static mass table to build its default tells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    public class GlycosylationParameters
    {
        /// <summary>
        /// Skips nodes until the reader sits on an element with the given local name, then reads
        /// that whole element as an XElement. If the end is reached without a match, it returns a
        /// new empty element named Not_found instead of null, so callers can test the element's
        /// name.
        /// </summary>
        static XElement GetXMLElement(XmlReader reader, string matchName)
        {
            reader.MoveToContent();
            while ((!reader.EOF) && ((reader.NodeType != XmlNodeType.Element) || (reader.LocalName != matchName)))
                reader.Read();

            if (reader.EOF)
                return new XElement("Not_found");

            return XNode.ReadFrom(reader) as XElement;
        }

        /// <summary>
        /// Parses the element at the reader's current content node, with all its descendants, and
        /// returns one parameter set per GLYCOSYLATION child in document order; with no such
        /// children the list is empty. Any required attribute or child that is missing makes the
        /// read throw.
        /// </summary>
        public static List<GlycosylationParameters> FromXML(XmlReader reader)
        {
            reader.MoveToContent();
            // ReadFrom consumes the whole subtree and leaves the reader positioned after it.
            XElement directElement = XNode.ReadFrom(reader) as XElement;

            IEnumerable<XElement> glycosylationModifiers = directElement.Elements("GLYCOSYLATION");
            List<GlycosylationParameters> glycosylationParamList = new List<GlycosylationParameters>();

            foreach (var glyElem in glycosylationModifiers)
            {
                GlycoDB.GlycoType glyType = GlycoDB.GlycoType.O_LINKED;

                // Only the exact text N-LINKED selects N-linked; any other value, including a
                // different letter case, falls back to O-linked, and a missing TYPE attribute
                // throws.
                if (glyElem.Attribute("TYPE").Value == "N-LINKED")
                    glyType = GlycoDB.GlycoType.N_LINKED;

                string motif = glyElem.Attribute("MOTIF").Value;
                // The explicit XAttribute conversions parse numbers with XML rules and throw when
                // the attribute is absent.
                double maxMHPlus = (double)glyElem.Attribute("MAX_SUGAR_MASS");

                var sugarBase = glyElem.Element("SUGAR_BASE");
                string sugarBaseName = sugarBase.Attribute("NAME").Value;
                double sugarBaseMass = (double)sugarBase.Attribute("MASS");

                //GLYCOSYLATION/MONO_SACCHARIDES."name"/MAX 

                var monoSaccharideRanges = from monoSaccharides in glyElem.Element("MONO_SACCHARIDES").Elements()
                                           select new
                                           {
                                               // Each child of MONO_SACCHARIDES supplies its
                                               // element name plus MIN and MAX, both required
                                               // integers; the query is deferred and only runs in
                                               // the foreach below.
                                               Name = monoSaccharides.Name.LocalName,
                                               Min = (int)monoSaccharides.Attribute("MIN"),
                                               Max = (int)monoSaccharides.Attribute("MAX")
                                           };

                // Every range starts at 0..0, so a sugar the file does not list is disabled rather
                // than keeping the constructor's default, because the initializer below replaces
                // all seven ranges.
                var maxPentose = new MinMaxRange { Min = 0, Max = 0 };
                var maxDeOxyHexose = new MinMaxRange { Min = 0, Max = 0 };
                var maxManose = new MinMaxRange { Min = 0, Max = 0 };
                var maxHexA = new MinMaxRange { Min = 0, Max = 0 };
                var maxHexNAc = new MinMaxRange { Min = 0, Max = 0 };
                var maxNeuAc = new MinMaxRange { Min = 0, Max = 0 };
                var maxNeuGc = new MinMaxRange { Min = 0, Max = 0 };

                foreach (var sugarRange in monoSaccharideRanges)
                {
                    // Children with any other name are ignored; if a name appears twice, the later
                    // element wins.
                    switch (sugarRange.Name)
                    {
                        case "PENTOSE_RANGE":
                            maxPentose.Min = sugarRange.Min;
                            maxPentose.Max = sugarRange.Max;
                            break;
                        case "DEOXYHEX_RANGE":
                            maxDeOxyHexose.Min = sugarRange.Min;
                            maxDeOxyHexose.Max = sugarRange.Max;
                            break;
                        case "MANOSE_RANGE":
                            maxManose.Min = sugarRange.Min;
                            maxManose.Max = sugarRange.Max;
                            break;
                        case "HEXA_RANGE":
                            maxHexA.Min = sugarRange.Min;
                            maxHexA.Max = sugarRange.Max;
                            break;
                        case "HEXNAC_RANGE":
                            maxHexNAc.Min = sugarRange.Min;
                            maxHexNAc.Max = sugarRange.Max;
                            break;
                        case "NEUAC_RANGE":
                            maxNeuAc.Min = sugarRange.Min;
                            maxNeuAc.Max = sugarRange.Max;
                            break;
                        case "NEUGC_RANGE":
                            maxNeuGc.Min = sugarRange.Min;
                            maxNeuGc.Max = sugarRange.Max;
                            break;
                    }
                }

                var tellsElem = glyElem.Element("TELLS");
                // The TELLS element and its TELLS_REQUIRED attribute are mandatory;
                // PEPTIDE_TELLS_REQUIRED is optional and defaults to 1.
                Int32 minTells = (int)tellsElem.Attribute("TELLS_REQUIRED");
                int intMinPeptideTells = 1;

                var peptideTells = tellsElem.Attributes().FirstOrDefault(x => x.Name.LocalName == "PEPTIDE_TELLS_REQUIRED");
                if (peptideTells != null)
                    intMinPeptideTells = (int)peptideTells;

                var fragmentTells =
                    from fragTell in tellsElem.Elements("FRAGMENT_TELL")
                    select new Tell
                    {
                        // The EXTEND attribute is not read here: every parsed fragment tell gets
                        // Extend = true. REQUIRED counts as true only for the exact text TRUE.
                        Mass = (double)fragTell.Attribute("MASS"),
                        Required = (fragTell.Attribute("REQUIRED").Value == "TRUE"),
                        Extend = true
                    };

                var pepTells =
                   from pepTell in tellsElem.Elements("PEPTIDE_TELL")
                   select new Tell
                   {
                       // Peptide tells read DELTA_MASS rather than MASS and leave Extend at its
                       // default of false.
                       Mass = (double)pepTell.Attribute("DELTA_MASS"),
                       Required = (pepTell.Attribute("REQUIRED").Value == "TRUE")
                   };

                // The constructor sets the per-type defaults first, and this initializer then
                // overwrites the ranges, limit, motif, sugar base and tell counts. The tell lists
                // read from the file replace the default tells completely, even when the file
                // lists none.
                GlycosylationParameters glycosylationParams = new GlycosylationParameters(glyType)
                {
                    MaxDeOxyHexose = maxDeOxyHexose,
                    MaxHexA = maxHexA,
                    MaxManose = maxManose,
                    MaxPentose = maxPentose,
                    MaxHexNAc = maxHexNAc,
                    MaxNeuAc = maxNeuAc,
                    MaxNeuGc = maxNeuGc,
                    MaxMHPlus = maxMHPlus,
                    Motif = motif,
                    SugarBaseName = sugarBaseName,
                    SugarBaseMass = sugarBaseMass,
                    MinTells = minTells,
                    MinPeptideTells = intMinPeptideTells,
                    FragmentTells = fragmentTells.ToList(),
                    PeptideTells = pepTells.ToList()
                };

                // The custom list is optional. It is assigned only when the element is present and
                // HasElements reports entries; otherwise the property stays null and
                // GlycoDB.CalcPolySaccharides enumerates compositions instead.
                var polysaccharides = glyElem.Element("CUSTOM_POLYSACCHARIDE_DB");
                if (polysaccharides != null)
                {
                    var psacchs = from poly in polysaccharides.Elements("POLY_SACCHARIDE")
                                  select new PolySaccharide
                                      {
                                          Mass = (double)poly.Attribute("MASS"),
                                          Name = poly.Attribute("NAME").Value
                                      };
                    if (psacchs.HasElements())
                        glycosylationParams.CustomPolySaccharideDB = new List<PolySaccharide>(psacchs);
                }
                glycosylationParamList.Add(glycosylationParams);
            }

            return glycosylationParamList;
        }

        /// <summary>
        /// Inclusive count bounds: GlycoDB's loops run from Min through Max, so a Min above Max
        /// gives no counts for that sugar.
        /// </summary>
        public class MinMaxRange
        {
            public int Min { get; set; }
            public int Max { get; set; }
        }

        /// <summary>
        /// A mass with two flags. ToXML writes both flags, while FromXML reads Required and sets
        /// Extend according to the element kind.
        /// </summary>
        public class Tell
        {
            public double Mass { get; set; }
            public bool Required { get; set; }
            public bool Extend { get; set; }
        }

        /// <summary>
        /// Chooses the constructor's defaults, and in GlycoDB.CalcPolySaccharides it switches on
        /// the N-linked composition filters.
        /// </summary>
        public GlycoDB.GlycoType GType { get; set; }
        public string Motif { get; set; }
        public string SugarBaseName { get; set; }
        public double SugarBaseMass { get; set; }
        public MinMaxRange MaxHexA { get; set; }
        public MinMaxRange MaxPentose { get; set; }
        public MinMaxRange MaxDeOxyHexose { get; set; }
        public MinMaxRange MaxManose { get; set; }
        public MinMaxRange MaxHexNAc { get; set; }
        public MinMaxRange MaxNeuAc { get; set; }
        public MinMaxRange MaxNeuGc { get; set; }
        /// <summary>
        /// Null or empty means compositions are computed; a non-empty list is used in place of
        /// enumeration.
        /// </summary>
        public List<PolySaccharide> CustomPolySaccharideDB { get; set; }
        /// <summary>
        /// Upper bound on a composition's total mass, base included, as tested at every loop level
        /// of CalcPolySaccharides.
        /// </summary>
        public double MaxMHPlus { get; set; }

        /// <summary>
        /// The constructor sets Man3HexNAc2 / 892.3172 for N-linked and HexNAc / 203.0794 for
        /// O-linked, and CalcPolySaccharides starts every candidate from BaseMass; the XML methods
        /// neither read nor write these two.
        /// </summary>
        public string BaseName { get; set; }
        public double BaseMass { get; set; }
        /// <summary>
        /// Read from TELLS_REQUIRED and PEPTIDE_TELLS_REQUIRED; the constructor's defaults are 2
        /// and 1.
        /// </summary>
        public Int32 MinTells { get; set; }
        public Int32 MinPeptideTells { get; set; }
        public List<Tell> FragmentTells { get; set; }
        public List<Tell> PeptideTells { get; set; }
        /// <summary>
        /// Private, so instances can only be created inside this class, here by FromXML. It fills
        /// every range, the mass limit, the base and the tell lists with per-type defaults, and
        /// leaves Motif, SugarBaseName, SugarBaseMass and CustomPolySaccharideDB unset.
        /// </summary>
        private GlycosylationParameters(GlycoDB.GlycoType glycoType)
        {
            GType = glycoType;

            //Real value is MaxMHPlus = 15000. But larger total sugar mass leads to longer calculation time
            //need to set a larger value for Man 6.
            MaxMHPlus = (glycoType == GlycoDB.GlycoType.N_LINKED) ? 8000 : 5000;

            MaxHexA = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 0 } :
                        new MinMaxRange { Min = 0, Max = 2 };

            MaxPentose = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 4 } :
                        new MinMaxRange { Min = 0, Max = 3 };

            MaxDeOxyHexose = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 6 } :
                        new MinMaxRange { Min = 0, Max = 6 };

            MaxManose = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 20 } :
                        new MinMaxRange { Min = 0, Max = 14 };

            MaxHexNAc = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 20 } :
                        new MinMaxRange { Min = 0, Max = 14 };

            MaxNeuAc = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 5 } :
                        new MinMaxRange { Min = 0, Max = 7 };

            MaxNeuGc = (glycoType == GlycoDB.GlycoType.N_LINKED) ?
                        new MinMaxRange { Min = 0, Max = 3 } :
                        new MinMaxRange { Min = 0, Max = 7 };

            BaseName = (glycoType == GlycoDB.GlycoType.N_LINKED) ? "Man3HexNAc2" : "HexNAc";
            BaseMass = (glycoType == GlycoDB.GlycoType.N_LINKED) ? 892.3172 : 203.0794;
            MinTells = (glycoType == GlycoDB.GlycoType.N_LINKED) ? 2 : 2;
            MinPeptideTells = 1;

            // Default fragment tells, each a GlycoDB table mass plus 1.0078250321: HexNAc, NeuAc
            // minus 18.0105646863, NeuAc, Man+HexNAc, and NeuAc+Man+HexNAc. Example: the first is
            // 203.0794 + 1.0078250321 = 204.0872250321.
            FragmentTells = new List<Tell>()
            {
                new Tell { Mass = GlycoDB._saccharideMasses[4] + 1.0078250321, Required = false, Extend = true },
                new Tell { Mass = GlycoDB._saccharideMasses[5] + 1.0078250321 - 18.0105646863, Required = false, Extend = true },
                new Tell { Mass = GlycoDB._saccharideMasses[5] + 1.0078250321, Required = false, Extend = true },
                new Tell { Mass = GlycoDB._saccharideMasses[2] + GlycoDB._saccharideMasses[4] + 1.0078250321, Required = false, Extend = true },
                new Tell { Mass = GlycoDB._saccharideMasses[5]+GlycoDB._saccharideMasses[2] + GlycoDB._saccharideMasses[4] + 1.0078250321, Required = false, Extend = true }
            };
            //oxonium + sugar tells
            PeptideTells = new List<Tell>() 
            { 
                new Tell { Mass = GlycoDB._saccharideMasses[4], Required = true, Extend = false }
            };

            // N-linked adds a 2×HexNAc fragment tell and optional peptide tells for 2×HexNAc plus
            // 0 to 3 Man. Example: 2 × 203.0794 + 162.0528 = 568.2116.
            if (glycoType == GlycoDB.GlycoType.N_LINKED)
            {
                FragmentTells.Add(
                    new Tell { Mass = 2*GlycoDB._saccharideMasses[4] + 1.0078250321, Required = false, Extend = true });

                //oxonium + sugar tells
                PeptideTells.Add(
                    new Tell { Mass = 2 * GlycoDB._saccharideMasses[4], Required = false, Extend = false });

                PeptideTells.Add(
                    new Tell { Mass = 2 * GlycoDB._saccharideMasses[4] + GlycoDB._saccharideMasses[2], Required = false, Extend = false });

                PeptideTells.Add(
                    new Tell { Mass = 2 * GlycoDB._saccharideMasses[4] + 2 * GlycoDB._saccharideMasses[2], Required = false, Extend = false });

                PeptideTells.Add(
                    new Tell { Mass = 2 * GlycoDB._saccharideMasses[4] + 3 * GlycoDB._saccharideMasses[2], Required = false, Extend = false });
            }
            else // O-Linked
            {
                // O-linked instead adds one fragment tell at HexA plus 1.0078250321, which is
                // 177.0398250321.
                FragmentTells.Add(
                    new Tell { Mass = GlycoDB._saccharideMasses[3] + 1.0078250321, Required = false, Extend = true });
            }
        }

        /// <summary>
        /// Writes both sets under one root in the order N then O. A failed write is thrown to the
        /// caller.
        /// </summary>
        public static void ToXML(string path, GlycosylationParameters nLinked, GlycosylationParameters olinked)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.Default };
                // Passing false for append makes each call replace the file. The XmlWriter is
                // disposed before the StreamWriter, so its buffered output is flushed before the
                // file closes.
                using (var writer = new StreamWriter(path, false, Encoding.Default, 4096))
                using (var xmlWriter = XmlWriter.Create(writer, settings))
                {
                    xmlWriter.WriteStartElement("GLYCOSYLATION_MODIFIERS");
                    // Both arguments are written as given; a null one throws when its turn comes,
                    // after anything written before it has already gone out.
                    foreach (var glyParam in new[] { nLinked, olinked })
                    {
                        xmlWriter.WriteStartElement("GLYCOSYLATION");
                        xmlWriter.WriteAttributeString("TYPE", (glyParam.GType == GlycoDB.GlycoType.N_LINKED) ? "N-LINKED" : "O-LINKED");
                        xmlWriter.WriteAttributeString("MOTIF", glyParam.Motif);
                        // F4 and F10 use the invariant culture, matching the XML invariant rules
                        // FromXML parses with.
                        xmlWriter.WriteAttributeString("MAX_SUGAR_MASS", glyParam.MaxMHPlus.ToString("F4", CultureInfo.InvariantCulture));

                        xmlWriter.WriteStartElement("SUGAR_BASE");
                        xmlWriter.WriteAttributeString("NAME", glyParam.SugarBaseName);
                        xmlWriter.WriteAttributeString("MASS", glyParam.SugarBaseMass.ToString("F4", CultureInfo.InvariantCulture));
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("MONO_SACCHARIDES");
                        xmlWriter.WriteStartElement("PENTOSE_RANGE");
                        // Bounds are written as plain integers, and each element name matches a
                        // case in FromXML's switch, so the ranges read back.
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxPentose.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxPentose.Max.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("DEOXYHEX_RANGE");
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxDeOxyHexose.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxDeOxyHexose.Max.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("MANOSE_RANGE");
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxManose.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxManose.Max.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("HEXA_RANGE");
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxHexA.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxHexA.Max.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("HEXNAC_RANGE");
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxHexNAc.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxHexNAc.Max.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("NEUAC_RANGE");
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxNeuAc.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxNeuAc.Max.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("NEUGC_RANGE");
                        xmlWriter.WriteAttributeString("MIN", glyParam.MaxNeuGc.Min.ToString());
                        xmlWriter.WriteAttributeString("MAX", glyParam.MaxNeuGc.Max.ToString());
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("TELLS");
                        xmlWriter.WriteAttributeString("TELLS_REQUIRED", glyParam.MinTells.ToString());
                        // PEPTIDE_TELLS_REQUIRED is always written, even though FromXML can do
                        // without it.
                        xmlWriter.WriteAttributeString("PEPTIDE_TELLS_REQUIRED", glyParam.MinPeptideTells.ToString());

                        // Tell masses are written with ten decimals inside TELLS; the EXTEND value
                        // written here is not read back by FromXML.
                        foreach (var tell in glyParam.FragmentTells)
                        {
                            xmlWriter.WriteStartElement("FRAGMENT_TELL");
                            xmlWriter.WriteAttributeString("MASS", tell.Mass.ToString("F10", CultureInfo.InvariantCulture));
                            xmlWriter.WriteAttributeString("REQUIRED", tell.Required ? "TRUE" : "FALSE");
                            xmlWriter.WriteAttributeString("EXTEND", tell.Extend ? "TRUE" : "FALSE");
                            xmlWriter.WriteEndElement();
                        }

                        foreach (var tell in glyParam.PeptideTells)
                        {
                            xmlWriter.WriteStartElement("PEPTIDE_TELL");
                            xmlWriter.WriteAttributeString("DELTA_MASS", tell.Mass.ToString("F10", CultureInfo.InvariantCulture));
                            xmlWriter.WriteAttributeString("REQUIRED", tell.Required ? "TRUE" : "FALSE");
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();

                        // Written only when the list is non-empty, which matches FromXML leaving
                        // the property null when the element is absent.
                        if (glyParam.CustomPolySaccharideDB != null && glyParam.CustomPolySaccharideDB.Count > 0)
                        {
                            xmlWriter.WriteStartElement("CUSTOM_POLYSACCHARIDE_DB");
                            foreach (var polySac in glyParam.CustomPolySaccharideDB)
                            {
                                xmlWriter.WriteStartElement("POLY_SACCHARIDE");
                                xmlWriter.WriteAttributeString("MASS", polySac.Mass.ToString("F10", CultureInfo.InvariantCulture));
                                xmlWriter.WriteAttributeString("NAME", polySac.Name);
                                xmlWriter.WriteEndElement();
                            }
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
