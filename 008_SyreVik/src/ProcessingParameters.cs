/*
 * Converts processing settings (dead-time correction, lock-mass correction, apex parameters and an
 * HD-DDA flag) to and from a byte array. Serialize writes an Int32 10 and then the XML text from
 * ToXml as a length-prefixed string. The byte-array constructor reads that Int32 first: 10 or more
 * sends the string to FromXml, and lower values read fixed binary fields whose presence depends on
 * the version. On the XML side, each section has an instance ToXml method and a static FromXml
 * method. The FromXml methods share helpers that leave defaults in place wherever an element is
 * absent or blank.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Extensions.SharedComponents;

namespace SyreVik
{
    /// <summary>
    /// Holds the three parameter groups and one flag. DeadTimeCorrection and LockMassCorrection are
    /// assigned only in the constructors, but the objects they point to stay mutable.
    /// </summary>
    public class ProcessingParameters
    {
        public DeadTimeCorrectionFolderParameters DeadTimeCorrection { get; }
        public LockMassCorrectionParameters LockMassCorrection { get; }
        public ApexParameters ApexParameters { get; set; }
        /// <summary>
        /// Stays false unless binary data of version 7 to 9 or an XML element sets it.
        /// </summary>
        public bool TreatHdDdaAsTofDda { get; set; } = false;

        public ProcessingParameters(DeadTimeCorrectionFolderParameters deadTimeCorrection, LockMassCorrectionParameters lockMassCorrection, ApexParameters apexParameters)
        {
            DeadTimeCorrection = deadTimeCorrection;
            LockMassCorrection = lockMassCorrection;
            ApexParameters = apexParameters;
        }

        /// <summary>
        /// For versions below 10 the stream holds, in order: a bool for DoCorrection, a double for
        /// ExpectedMz, two bools, and three flag-prefixed doubles, followed by version-gated
        /// fields. Every read must match the writer's sequence exactly, or all later fields shift.
        /// </summary>
        public ProcessingParameters(byte[] parameters)
        {
            var reader = new BinaryReader(new MemoryStream(parameters));
            var version = reader.ReadInt32();
            // Versions of 10 or more hold a single length-prefixed XML string after the Int32,
            // which is the form Serialize produces.
            if (version >= 10)
            {
                var parametersFromXml = FromXml(reader.ReadString());
                DeadTimeCorrection = parametersFromXml.DeadTimeCorrection;
                LockMassCorrection = parametersFromXml.LockMassCorrection;
                ApexParameters = parametersFromXml.ApexParameters;
                TreatHdDdaAsTofDda = parametersFromXml.TreatHdDdaAsTofDda;
            }
            else
            {
                DeadTimeCorrection = new DeadTimeCorrectionFolderParameters();
                LockMassCorrection = new LockMassCorrectionParameters();
                // The legacy binary layout has no threshold-mode field, so Manual is set
                // explicitly.
                ApexParameters = new ApexParameters { ThresholdParameters = { ThresholdMode = ApexThresholdMode.Manual } };
                LockMassCorrection.DoCorrection = reader.ReadBoolean();
                LockMassCorrection.ExpectedMz = reader.ReadDouble();

                DeadTimeCorrection.UserHasRequestedDeadTimeCorrection = reader.ReadBoolean();
                DeadTimeCorrection.IsAdc = reader.ReadBoolean();

                // Each call consumes one flag byte and a double only when the flag is true. An
                // unset parameter keeps its default Value.
                Read(reader, DeadTimeCorrection.Lteff);
                Read(reader, DeadTimeCorrection.Veff);
                Read(reader, DeadTimeCorrection.Resolution);

                if (version >= 3)
                {
                    ApexParameters.ThresholdParameters.LowEnergyThreshold = ReadOptionalInt(reader);
                    ApexParameters.ThresholdParameters.ElevatedEnergyThreshold = ReadOptionalInt(reader);
                    ApexParameters.ElutionParameters.ElutionStart = ReadOptionalDouble(reader);
                    ApexParameters.ElutionParameters.ElutionEnd = ReadOptionalDouble(reader);
                }

                // Version 7 carries no intensity threshold. For example, version 7 reads the
                // elution end, then PerformMseWorkflow, the discarded bool and TreatHdDdaAsTofDda.
                // Version 8 reads the intensity threshold before those three.
                if (version >= 4 && version < 10 && version != 7)
                {
                    ApexParameters.ThresholdParameters.IntensityThreshold = ReadOptionalInt(reader);
                }

                if (version >= 5)
                {
                    ApexParameters.PerformMseWorkflow = reader.ReadBoolean();
                }

                if (version >= 6 && version < 9)
                {
                    // Read only to advance the stream past a bool present in versions 6 to 8; the
                    // value is discarded.
                    reader.ReadBoolean();
                }

                if (version >= 7)
                {
                    TreatHdDdaAsTofDda = reader.ReadBoolean();
                }
            }
        }

        /// <summary>
        /// Produces the version-10 layout: Int32 10, then the XML string in BinaryWriter's
        /// length-prefixed form. The byte-array constructor's first branch reads exactly this.
        /// </summary>
        public byte[] Serialize()
        {
            var memoryStream = new MemoryStream();
            var writer = new BinaryWriter(memoryStream);

            writer.Write(10);
            writer.Write(ToXml());

            return memoryStream.ToArray();
        }

        /// <summary>
        /// Leaves parameter.Value untouched when the flag byte is false.
        /// </summary>
        static void Read(BinaryReader reader, DeadTimeCorrectionParameter<double> parameter)
        {
            var isSet = reader.ReadBoolean();
            if (isSet)
            {
                var value = reader.ReadDouble();
                parameter.Value = value;
            }
        }

        /// <summary>
        /// A false flag byte yields null with no further bytes consumed; a true flag is followed by
        /// an Int32.
        /// </summary>
        static int? ReadOptionalInt(BinaryReader reader)
        {
            var flag = reader.ReadBoolean();

            if (flag == false)
            {
                return null;
            }
            else
            {
                return reader.ReadInt32();
            }
        }

        /// <summary>
        /// Same flag-then-value layout as ReadOptionalInt, with a double payload.
        /// </summary>
        static double? ReadOptionalDouble(BinaryReader reader)
        {
            var flag = reader.ReadBoolean();

            if (flag == false)
            {
                return null;
            }
            else
            {
                return reader.ReadDouble();
            }
        }

        /// <summary>
        /// Returns null when the root element is not ProcessingParameters; XDocument.Parse throws
        /// on malformed text. A section that is missing or has only blank text becomes a
        /// default-constructed object through LoadFromXmlOrDefault.
        /// </summary>
        public static ProcessingParameters FromXml(string xmlString)
        {
            var node = XDocument.Parse(xmlString).Element(XmlNames.ProcessingParameters);
            if (node == null) return null;

            var parameters = new ProcessingParameters(
                LoadFromXmlOrDefault(node, XmlNames.DeadTimeCorrection, DeadTimeCorrectionFromXml),
                LoadFromXmlOrDefault(node, XmlNames.LockMassCorrection, LockMassCorrectFromXml),
                LoadFromXmlOrDefault(node, XmlNames.ApexParameters, ApexParametersFromXml));
            SetBoolParamIfPresentInXml(node, XmlNames.TreatHdDdaAsTofDda, b => { parameters.TreatHdDdaAsTofDda = b; });

            return parameters;
        }

        /// <summary>
        /// Booleans are written by XElement as lowercase "true"/"false", which matches the
        /// comparison in SetBoolParamIfPresentInXml. The Version attribute is written but FromXml
        /// does not read it. Readers look elements up by name, so element order does not matter.
        /// </summary>
        public string ToXml()
        {
            var document = new XDocument(
                new XElement(XmlNames.ProcessingParameters,
                    new XAttribute(XmlNames.Version, 10),
                    LockMassCorrectionToXml(),
                    DeadTimeCorrectionToXml(),
                    ApexParametersToXml(),
                    new XElement(XmlNames.TreatHdDdaAsTofDda, TreatHdDdaAsTofDda)
                 )
            );

            return document.ToString();
        }

        /// <summary>
        /// Each field is set only when its element has non-blank text, so absent elements keep the
        /// defaults of a new DeadTimeCorrectionFolderParameters.
        /// </summary>
        static DeadTimeCorrectionFolderParameters DeadTimeCorrectionFromXml(XContainer deadTimeCorrectionNode)
        {
            var deadTimeCorrection = new DeadTimeCorrectionFolderParameters();

            SetBoolParamIfPresentInXml(deadTimeCorrectionNode, XmlNames.UserHasRequestedDeadTimeCorrection, b => { deadTimeCorrection.UserHasRequestedDeadTimeCorrection = b; });
            SetBoolParamIfPresentInXml(deadTimeCorrectionNode, XmlNames.IsAdc, b => { deadTimeCorrection.IsAdc = b; });

            GetDeadTimeCorrectionValueIfSet(deadTimeCorrectionNode, XmlNames.Lteff, d => { deadTimeCorrection.Lteff.Value = d; });
            GetDeadTimeCorrectionValueIfSet(deadTimeCorrectionNode, XmlNames.Veff, d => { deadTimeCorrection.Veff.Value = d; });
            GetDeadTimeCorrectionValueIfSet(deadTimeCorrectionNode, XmlNames.Resolution, d => { deadTimeCorrection.Resolution.Value = d; });

            return deadTimeCorrection;
        }

        /// <summary>
        /// Value is written even when IsSet is false; GetDeadTimeCorrectionValueIfSet then ignores
        /// it on reading.
        /// </summary>
        XElement DeadTimeCorrectionToXml()
        {
            return new XElement(XmlNames.DeadTimeCorrection,
                new XElement(XmlNames.UserHasRequestedDeadTimeCorrection, DeadTimeCorrection.UserHasRequestedDeadTimeCorrection),
                new XElement(XmlNames.IsAdc, DeadTimeCorrection.IsAdc),
                new XElement(XmlNames.Lteff,
                    new XElement(XmlNames.IsSet, DeadTimeCorrection.Lteff.IsSet),
                    new XElement(XmlNames.Value, DeadTimeCorrection.Lteff.Value)
                ),
                new XElement(XmlNames.Veff,
                    new XElement(XmlNames.IsSet, DeadTimeCorrection.Veff.IsSet),
                    new XElement(XmlNames.Value, DeadTimeCorrection.Veff.Value)
                ),
                new XElement(XmlNames.Resolution,
                    new XElement(XmlNames.IsSet, DeadTimeCorrection.Resolution.IsSet),
                    new XElement(XmlNames.Value, DeadTimeCorrection.Resolution.Value)
                )
            );
        }

        static LockMassCorrectionParameters LockMassCorrectFromXml(XContainer lockMassCorrectionNode)
        {
            var lockMassCorrection = new LockMassCorrectionParameters();

            SetBoolParamIfPresentInXml(lockMassCorrectionNode, XmlNames.DoCorrection, b => { lockMassCorrection.DoCorrection = b; });
            // ExpectedMz is parsed with the invariant culture, so "1.5" reads the same under any
            // locale.
            SetParamIfPresentInXml(lockMassCorrectionNode, XmlNames.ExpectedMz, (double d) => { lockMassCorrection.ExpectedMz = d; });

            return lockMassCorrection;
        }

        XElement LockMassCorrectionToXml()
        {
            return new XElement(XmlNames.LockMassCorrection,
                new XElement(XmlNames.DoCorrection, LockMassCorrection.DoCorrection),
                new XElement(XmlNames.ExpectedMz, LockMassCorrection.ExpectedMz)
            );
        }

        /// <summary>
        /// Missing or blank ThresholdParameters and ElutionParameters sections are replaced with
        /// new default instances.
        /// </summary>
        static ApexParameters ApexParametersFromXml(XContainer apexParametersNode)
        {
            var apexParameters = new ApexParameters();
            SetBoolParamIfPresentInXml(apexParametersNode, XmlNames.PerformMseWorkflow, b => { apexParameters.PerformMseWorkflow = b; });

            apexParameters.ThresholdParameters = LoadFromXmlOrDefault(apexParametersNode, XmlNames.ThresholdParameters, ThresholdParamtersFromXml);
            apexParameters.ElutionParameters = LoadFromXmlOrDefault(apexParametersNode, XmlNames.ElutionParameters, ElutionParametersFromXml);
            return apexParameters;
        }

        XElement ApexParametersToXml()
        {
            return new XElement(XmlNames.ApexParameters,
                new XElement(XmlNames.PerformMseWorkflow, ApexParameters.PerformMseWorkflow),
                ThresholdParametersToXml(),
                ElutionParametersToXml()
            );
        }

        /// <summary>
        /// The generic argument is stated explicitly because the lambda parameter type cannot be
        /// inferred from an assignment to a nullable property.
        /// </summary>
        static ApexElutionParameters ElutionParametersFromXml(XContainer elutionParametersNode)
        {
            var elutionParameters = new ApexElutionParameters();
            SetParamIfPresentInXml<double>(elutionParametersNode, XmlNames.ElutionStart, d => elutionParameters.ElutionStart = d);
            SetParamIfPresentInXml<double>(elutionParametersNode, XmlNames.ElutionEnd, d => elutionParameters.ElutionEnd = d);

            return elutionParameters;
        }

        /// <summary>
        /// A null ElutionStart or ElutionEnd is written as an empty element, which the reader
        /// treats as absent, so null round-trips as null.
        /// </summary>
        XElement ElutionParametersToXml()
        {
            return new XElement(XmlNames.ElutionParameters,
                new XElement(XmlNames.ElutionStart, ApexParameters.ElutionParameters.ElutionStart),
                new XElement(XmlNames.ElutionEnd, ApexParameters.ElutionParameters.ElutionEnd)
            );
        }

        static ApexThresholdParameters ThresholdParamtersFromXml(XContainer thresholdParametersNode)
        {
            var thresholdParameters = new ApexThresholdParameters();

            var thresholdModeNode = thresholdParametersNode.Element(XmlNames.ThresholdMode);
            // A missing or blank ThresholdMode element leaves the default mode.
            if (!string.IsNullOrWhiteSpace(thresholdModeNode?.Value))
            {
                // Text that is not a member name or number of ApexThresholdMode fails TryParse and
                // also leaves the default mode.
                if (Enum.TryParse(thresholdModeNode.Value, out ApexThresholdMode mode))
                {
                    thresholdParameters.ThresholdMode = mode;
                }
            }

            SetParamIfPresentInXml<string>(thresholdParametersNode, XmlNames.FastaFile, (string s) => { thresholdParameters.FastaFile = s; });
            SetParamIfPresentInXml<string>(thresholdParametersNode, XmlNames.FastaParsingRules, s => { thresholdParameters.FastaParsingRules = FastaParsingRules.Lookup(s); });

            var digestReagent = thresholdParametersNode.Element(XmlNames.DigestReagent);
            if (digestReagent != null)
            {
                string digestReagentName = null;
                string cleavingRules = null;
                SetParamIfPresentInXml(digestReagent, XmlNames.Name, (string s) => digestReagentName = s);
                SetParamIfPresentInXml(digestReagent, XmlNames.CleavingRules, (string s) => cleavingRules = s);
                // A reagent is built only when both Name and CleavingRules are present; otherwise
                // the fallback below applies.
                if (digestReagentName != null && cleavingRules != null)
                {
                    thresholdParameters.DigestReagent = new DigestReagent(digestReagentName, cleavingRules, true);
                }
            }

            // Covers both a missing DigestReagent element and an incomplete one. The substitute is
            // "Trypsin" with C-terminal rules on 'K' and 'R'.
            if (thresholdParameters.DigestReagent == null)
            {
                thresholdParameters.DigestReagent = new DigestReagent("Trypsin", new[]
                {
                    new CleavingRule('K', PeptideTerminus.CTerm, "P"),
                    new CleavingRule('R', PeptideTerminus.CTerm, "P")
                }, true);
            }

            // Blank elements, including those written for null thresholds, are skipped and leave
            // the properties at their defaults.
            SetParamIfPresentInXml(thresholdParametersNode, XmlNames.LowEnergyThreshold, (int i) => { thresholdParameters.LowEnergyThreshold = i; });
            SetParamIfPresentInXml(thresholdParametersNode, XmlNames.ElevatedEnergyThreshold, (int i) => { thresholdParameters.ElevatedEnergyThreshold = i; });
            SetParamIfPresentInXml(thresholdParametersNode, XmlNames.IntensityThreshold, (int i) => { thresholdParameters.IntensityThreshold = i; });

            return thresholdParameters;
        }

        /// <summary>
        /// FastaParsingRules and DigestReagent elements are omitted when null. On reading, a
        /// missing DigestReagent is replaced with the trypsin default rather than staying null.
        /// </summary>
        XElement ThresholdParametersToXml()
        {
            var fastaParsingRules = ApexParameters.ThresholdParameters.FastaParsingRules;
            var digestReagent = ApexParameters.ThresholdParameters.DigestReagent;
            var thresholdParameters = new XElement(XmlNames.ThresholdParameters,
                new XElement(XmlNames.ThresholdMode, ApexParameters.ThresholdParameters.ThresholdMode),
                new XElement(XmlNames.FastaFile, ApexParameters.ThresholdParameters.FastaFile));

            if (fastaParsingRules != null)
            {
                thresholdParameters.Add(new XElement(XmlNames.FastaParsingRules, fastaParsingRules.Description));
            }

            if (digestReagent != null)
            {
                thresholdParameters.Add(
                    new XElement(XmlNames.DigestReagent,
                        new XElement(XmlNames.Name, digestReagent.Name),
                        new XElement(XmlNames.CleavingRules, CleavingRules.ToString(digestReagent.CleavingRules))));
            }

            thresholdParameters.Add(new XElement(XmlNames.LowEnergyThreshold, ApexParameters.ThresholdParameters.LowEnergyThreshold));
            thresholdParameters.Add(new XElement(XmlNames.ElevatedEnergyThreshold, ApexParameters.ThresholdParameters.ElevatedEnergyThreshold));
            thresholdParameters.Add(new XElement(XmlNames.IntensityThreshold, ApexParameters.ThresholdParameters.IntensityThreshold));

            return thresholdParameters;
        }

        /// <summary>
        /// The setter is not called when the element is absent or blank. Otherwise it receives true
        /// only for exactly "true": for example, "True" and "1" both give false.
        /// </summary>
        static void SetBoolParamIfPresentInXml(XContainer containingNode, string nodeName, Action<bool> setter)
        {
            var value = containingNode.Element(nodeName)?.Value;
            if (!string.IsNullOrWhiteSpace(value))
            {
                setter(value == bool.TrueString.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Uses invariant-culture conversion, so non-numeric text throws FormatException and
        /// out-of-range numbers throw OverflowException. With T as string the text is passed
        /// through unchanged.
        /// </summary>
        static void SetParamIfPresentInXml<T>(XContainer containingNode, string nodeName, Action<T> setter) where T : IConvertible
        {
            var value = containingNode.Element(nodeName)?.Value;
            if (!string.IsNullOrWhiteSpace(value))
            {
                setter((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// element.Value concatenates all descendant text. For example,
        /// &lt;Lteff&gt;&lt;IsSet&gt;false&lt;/IsSet&gt;&lt;Value&gt;1.5&lt;/Value&gt;&lt;/Lteff&gt;
        /// has text "false1.5", which is not blank. IsSet is not "true", however, so the setter is
        /// not called.
        /// </summary>
        static void GetDeadTimeCorrectionValueIfSet(XContainer deadTimeCorrectionNode, string name, Action<double> setter)
        {
            var element = deadTimeCorrectionNode.Element(name);

            if (string.IsNullOrWhiteSpace(element?.Value)) return;

            var isSetNode = element.Element(XmlNames.IsSet)?.Value;

            var isSet = isSetNode == bool.TrueString.ToLowerInvariant();

            if (isSet)
            {
                SetParamIfPresentInXml(element, XmlNames.Value, setter);
            }
        }

        /// <summary>
        /// Because node.Value joins all descendant text, an element whose children are all empty
        /// counts as blank. For example,
        /// &lt;ElutionParameters&gt;&lt;ElutionStart/&gt;&lt;ElutionEnd/&gt;&lt;/ElutionParameters&gt;
        /// yields new T() without calling action.
        /// </summary>
        static T LoadFromXmlOrDefault<T>(XContainer container, string name, Func<XContainer, T> action) where T : new()
        {
            var node = container.Element(name);
            return string.IsNullOrWhiteSpace(node?.Value) ? new T() : action(node);
        }

        /// <summary>
        /// Element names shared by the ToXml writers and FromXml readers. Changing one breaks
        /// reading of XML already stored under the old name.
        /// </summary>
        static class XmlNames
        {
            public const string ProcessingParameters = "ProcessingParameters";

            public const string DeadTimeCorrection = "DeadTimeCorrection";
            public const string LockMassCorrection = "LockMassCorrection";
            public const string ApexParameters = "ApexParameters";
            public const string TreatHdDdaAsTofDda = "TreatHdDdaAsTofDda";

            public const string Version = "Version";

            public const string UserHasRequestedDeadTimeCorrection = "UserHasRequestedDeadTimeCorrection";
            public const string IsAdc = "IsAdc";
            public const string Lteff = "Lteff";
            public const string Veff = "Veff";
            public const string Resolution = "Resolution";
            public const string IsSet = "IsSet";
            public const string Value = "Value";

            public const string DoCorrection = "DoCorrection";
            public const string ExpectedMz = "ExpectedMz";

            public const string PerformMseWorkflow = "PerformMseWorkflow";
            public const string ThresholdParameters = "ThresholdParameters";
            public const string ElutionParameters = "ElutionParameters";

            public const string ElutionStart = "ElutionStart";
            public const string ElutionEnd = "ElutionEnd";

            public const string ThresholdMode = "ThresholdMode";
            public const string FastaFile = "FastaFile";
            public const string FastaParsingRules = "FastaParsingRules";
            public const string DigestReagent = "DigestReagent";
            public const string Name = "Name";
            public const string CleavingRules = "CleavingRules";
            public const string LowEnergyThreshold = "LowEnergyThreshold";
            public const string ElevatedEnergyThreshold = "ElevatedEnergyThreshold";
            public const string IntensityThreshold = "IntensityThreshold";
        }
    }
}
