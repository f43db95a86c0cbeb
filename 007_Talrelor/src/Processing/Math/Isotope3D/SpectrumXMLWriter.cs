/*
 * Writes the spectrum XML file named by the input parameters. The file has a MASS_SPECTRUM root
 * with generator details, processing parameters, a PARAMS list and two FORMAT column layouts, then
 * an MS element with space-separated text rows for two AMRT lists (DATA and HE_DATA) and
 * precursor-to-product ID links. WriteSpectrumXML is the only public entry; it calls
 * WriteXMLHeaderInformation, which chains the four header writers and leaves MASS_SPECTRUM open,
 * and then closes that element itself. The FIELD positions from WriteXMLColumnFormat must stay in
 * step with the column order each data loop formats, including the optional ADC and mobility
 * columns.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Talrelor.Processing.Math.Models;
using Talrelor.Schema;
using AMRT = Talrelor.Processing.Math.Models.AMRT;
using ChargeCluster = Talrelor.Processing.Math.Models.ChargeCluster;
using Talrelor.Utilities;
using Talrelor.IADBs;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Utility to write SpectrumXML messages.
    /// </summary>
    class SpectrumXMLWriter
    {
        /// <summary>
        /// Progress sink: WriteSpectrumXML sets a step count, increments once per record whether or
        /// not that record is written, and ends with a 100 percent report.
        /// </summary>
        private StatusReporterAdapter _reporter;
        /// <summary>
        /// Supplies the output path, the IsADC and HasMobility flags that choose optional columns,
        /// and the values written to the header sections.
        /// </summary>
        private InputParams _params;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reporter"></param>
        /// <param name="inparams"></param>
        public SpectrumXMLWriter(StatusReporterAdapter reporter, InputParams inparams)
        {
            // Holds both references for later calls.
            _reporter = reporter;
            _params = inparams;
        }

        /// <summary>
        /// Writes out the SpectrumXML from the amrt and precursor/product information.
        /// </summary>
        /// <param name="amrts"></param>
        /// <param name="precursorProducts"></param>
        public void WriteSpectrumXML(List<AMRT>[] amrts, List<PrecursorProducts> precursorProducts)
        {
            // Total steps are the two AMRT list sizes plus the precursor count plus one, e.g. 10 +
            // 20 + 5 + 1 = 36. amrts must hold at least two lists: index 0 is written as DATA and
            // index 1 as HE_DATA.
            _reporter.SetupProgressIteration(1f, amrts[0].Count + amrts[1].Count + precursorProducts.Count + 1);
            _reporter.ReportDescription("Write SpectrumXML");
            // WriteXMLColumnFormat reads the same two flags, so the columns in each row agree with
            // the declared FORMAT fields.
            bool isADC = _params.IsADC;
            bool hasMobility = _params.HasMobility;
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.Encoding = System.Text.Encoding.UTF8;
            // One builder is reused for every row and cleared before each use.
            StringBuilder sb = new StringBuilder(256);

            // The using block disposes the writer, which flushes and closes the file even when an
            // exception ends writing early.
            using (XmlWriter writer = XmlWriter.Create(_params.SpectrumXmlFile, xmlSettings))
            {
                writer.WriteStartDocument();
                // Opens MASS_SPECTRUM and writes all header children; that element stays open
                // until the end of this method.
                WriteXMLHeaderInformation(writer);
                writer.WriteStartElement("MS");
                writer.WriteStartElement("DATA");
                writer.WriteAttributeString("CORRECTED", "true");
                // The newline puts the first row on its own line inside the DATA text content.
                writer.WriteString(Environment.NewLine);
                foreach (AMRT amrt in amrts[0])
                {
                    _reporter.IncrementProgress();
                    // Only records with a nonnegative ID and the isGood flag become rows; skipped
                    // records still advance progress above.
                    if (amrt.amrtID >= 0 && amrt.isGood)
                    {
                        sb.Length = 0;
                        // InvariantCulture keeps '.' as the decimal separator in every locale.
                        // Counts are rounded before F0 formatting, e.g. 1234.6 becomes 1235.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "      {0:F4} {1:F0} ", amrt.MHPlus, (float)System.Math.Round(amrt.counts));
                        if (isADC)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F0} ", (float)System.Math.Round(amrt.intensity));
                        }
                        // This order must match the level-0 FORMAT: MassSD, IntensitySD, LE_ID,
                        // AverageCharge, Z, RT, RTSD, FWHM. RTSD uses exponential format, e.g.
                        // 0.00012 prints as 1.2000e-004.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F4} {1:F2} {2} {3:F2} {4} {5:F4} {6:e4} {7:f4}",
                            amrt.errorMHPlus, amrt.errorIntensity, amrt.amrtID, amrt.averageCharge,
                            amrt.chargeMostIntenseIon, amrt.retTime, amrt.errorRetTime, amrt.fwhm);
                        // Mobility and its SD sit between FWHM and LiftOffRT, where the level-0
                        // FORMAT inserts them when HasMobility is set.
                        if (hasMobility)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, " {0:F3} {1:F3} ", amrt.mobilityMostIntenseIon, amrt.errorMobilityMostIntenseIon);
                        }
                        sb.AppendFormat(CultureInfo.InvariantCulture, " {0:F4} {1:F4} {2:F4} {3:F4}", 
                            amrt.liftOffRT, amrt.infUpRT, amrt.infDownRT, amrt.touchDownRT);
                        // Literal -3 values fill the Function, StartScan and StopScan columns,
                        // which only the level-0 FORMAT declares.
                        sb.AppendFormat(" -3 -3 -3{0}", Environment.NewLine);
                        // WriteString escapes the row as element text, so DATA holds
                        // newline-separated rows rather than child elements.
                        writer.WriteString(sb.ToString());
                    }
                }
                // WriteFullEndElement emits an explicit closing tag even when no rows were
                // written, instead of a self-closing element.
                writer.WriteFullEndElement();
                writer.WriteStartElement("HE_DATA");
                writer.WriteAttributeString("CORRECTED", "true");
                writer.WriteString(Environment.NewLine);
                // Same filtering and formatting as DATA, but rows end after TouchDownRT because
                // the level-1 FORMAT has no Function or scan columns.
                foreach (AMRT amrt in amrts[1])
                {
                    _reporter.IncrementProgress();
                    if (amrt.amrtID >= 0 && amrt.isGood)
                    {
                        sb.Length = 0;
                        sb.AppendFormat(CultureInfo.InvariantCulture, "      {0:F4} {1:F0} ", amrt.MHPlus, (float)System.Math.Round(amrt.counts));
                        if (isADC)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F0} ", (float)System.Math.Round(amrt.intensity));
                        }
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F4} {1:F2} {2} {3:F2} {4} {5:F4} {6:e4} {7:f4}",
                            amrt.errorMHPlus, amrt.errorIntensity, amrt.amrtID, amrt.averageCharge, 
                            amrt.chargeMostIntenseIon, amrt.retTime, amrt.errorRetTime, amrt.fwhm);
                        if (hasMobility)
                        {
                            // The extra leading spaces only widen the gap before the mobility
                            // columns; the column order is unchanged.
                            sb.AppendFormat(CultureInfo.InvariantCulture, "      {0:F3} {1:F3} ", amrt.mobilityMostIntenseIon, amrt.errorMobilityMostIntenseIon);
                        }
                        sb.AppendFormat(CultureInfo.InvariantCulture, " {0:F4} {1:F4} {2:F4} {3:F4}",
                            amrt.liftOffRT, amrt.infUpRT, amrt.infDownRT, amrt.touchDownRT);
                        sb.Append(Environment.NewLine);
                        writer.WriteString(sb.ToString());
                    }
                }
                writer.WriteFullEndElement();

                // Each precursor with at least one good product becomes a PRECURSOR_BIN that links
                // its ID to a comma-separated list of product IDs.
                writer.WriteStartElement("PRECURSOR_PRODUCT_BINS");
                foreach (PrecursorProducts precProds in precursorProducts)
                {
                    _reporter.IncrementProgress();
                    // Null entries and entries without a product list are skipped after progress
                    // is counted.
                    if (precProds == null || precProds.Products == null) continue;
                    sb.Length = 0;
                    int count = 0;
                    // Builds the ID list with commas only between entries, e.g. products with IDs
                    // 5, -1 and 9, where 5 and 9 pass the filter, give "5,9".
                    foreach (AMRT amrt in precProds.Products)
                    {
                        if (amrt.amrtID >= 0 && amrt.isGood)
                        {
                            if (count == 0)
                            {
                                sb.Append(amrt.amrtID);
                            }
                            else
                            {
                                sb.AppendFormat(",{0}", amrt.amrtID);
                            }
                            ++count;
                        }
                    }
                    // A precursor whose products all fail the filter gets no bin. Precursor is
                    // read only here, so it must be non-null whenever a product passes.
                    if (count > 0)
                    {
                        writer.WriteStartElement("PRECURSOR_BIN");
                        // LE_ID carries the precursor's ID; HE_ID carries the joined product IDs.
                        writer.WriteAttributeString("LE_ID", precProds.Precursor.amrtID.ToString());
                        writer.WriteAttributeString("HE_ID", sb.ToString());
                        writer.WriteEndElement();
                    }
                }
                // Closes PRECURSOR_PRODUCT_BINS with a full end tag even when it has no bins.
                writer.WriteFullEndElement();

                // These two calls close MS and then MASS_SPECTRUM, the element
                // WriteXMLHeaderInformation opened and left open.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // Reported after the writer is disposed, so 100 percent means the file is closed.
            _reporter.ReportProgress(100f);
        }

        /// <summary>
        /// Declares two FORMAT elements that name each column of the data rows by 1-based POSITION;
        /// level 0 matches DATA rows and level 1 matches HE_DATA rows. Optional fields shift every
        /// later position. Level 0 has 17 fields with neither flag, MassSD moves from 3 to 4 with
        /// IsADC, and both flags give 20 fields; level 1 ranges from 14 to 17.
        /// </summary>
        private void WriteXMLColumnFormat(XmlWriter writer)
        {
            bool isADC = _params.IsADC;
            bool hasMobility = _params.HasMobility;
            writer.WriteStartElement("FORMAT");
            writer.WriteAttributeString("FRAGMENTATION_LEVEL", "0");
            // Pre-increment makes the first POSITION 1 and each following field one higher.
            int fieldCount = 0;
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "Mass");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "Intensity");
            writer.WriteEndElement();
            // ADCResponse takes position 3 when present, pushing MassSD and all later fields down
            // by one. This matches the extra intensity value in each row.
            if (isADC)
            {
                writer.WriteStartElement("FIELD");
                writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
                writer.WriteAttributeString("NAME", "ADCResponse");
                writer.WriteEndElement();
            }
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "MassSD");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "IntensitySD");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "LE_ID");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "AverageCharge");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "Z");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "RT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "RTSD");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "FWHM");
            writer.WriteEndElement();
            // Mobility columns come right after FWHM, the same place the row loops insert them.
            if (hasMobility)
            {
                writer.WriteStartElement("FIELD");
                writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
                writer.WriteAttributeString("NAME", "Mobility");
                writer.WriteEndElement();
                writer.WriteStartElement("FIELD");
                writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
                writer.WriteAttributeString("NAME", "MobilitySD");
                writer.WriteEndElement();
            }
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "LiftOffRT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "InfUpRT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "InfDownRT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "TouchDownRT");
            writer.WriteEndElement();
            // Function, StartScan and StopScan exist only at level 0; DATA rows fill them with -3
            // and HE_DATA rows omit them.
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "Function");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "StartScan");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++fieldCount).ToString());
            writer.WriteAttributeString("NAME", "StopScan");
            writer.WriteEndElement();
            writer.WriteEndElement();

            // Level 1 repeats the level-0 layout up to TouchDownRT, names the ID column HE_ID and
            // uses its own counter starting from 0.
            writer.WriteStartElement("FORMAT");
            writer.WriteAttributeString("FRAGMENTATION_LEVEL", "1");
            int num = 0;
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "Mass");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "Intensity");
            writer.WriteEndElement();
            if (isADC)
            {
                writer.WriteStartElement("FIELD");
                writer.WriteAttributeString("POSITION", (++num).ToString());
                writer.WriteAttributeString("NAME", "ADCResponse");
                writer.WriteEndElement();
            }
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "MassSD");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "IntensitySD");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "HE_ID");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "AverageCharge");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "Z");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "RT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "RTSD");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "FWHM");
            writer.WriteEndElement();
            if (hasMobility)
            {
                writer.WriteStartElement("FIELD");
                writer.WriteAttributeString("POSITION", (++num).ToString());
                writer.WriteAttributeString("NAME", "Mobility");
                writer.WriteEndElement();
                writer.WriteStartElement("FIELD");
                writer.WriteAttributeString("POSITION", (++num).ToString());
                writer.WriteAttributeString("NAME", "MobilitySD");
                writer.WriteEndElement();
            }
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "LiftOffRT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "InfUpRT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "InfDownRT");
            writer.WriteEndElement();
            writer.WriteStartElement("FIELD");
            writer.WriteAttributeString("POSITION", (++num).ToString());
            writer.WriteAttributeString("NAME", "TouchDownRT");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
		
		/// <summary>
		/// Writes PROCESSING_PARAMETERS/APEX3D with one element per fixed entry. Each element takes
		/// its VALUE from the parameter map when the key is present and from the entry's default
		/// otherwise. When an input binary file is named, values from its first PeakDetectParameter
		/// record are first added to the map.
		/// </summary>
		private void WriteProcessingParameters(XmlWriter writer)
		{
            Dictionary<string, string> inputMap = _params.ParamMap;
            // A negative threshold gives an empty default; zero or more is written with four
            // decimals, e.g. 12.5 gives 12.5000.
            string binningIntenThreshold = (_params.BinningIntenThreshold >= 0f) ? _params.BinningIntenThreshold.ToString("F4") : "";
            // Each entry uses its name as both map key and element name; these defaults apply only
            // when the map has no value for the key.
            List<ParamEntry> paramEntries = new List<ParamEntry>()
            {
                new ParamEntry("PEAK_WIDTH", "Automatic"), new ParamEntry("MS_RESOLUTION", "Automatic"),
                new ParamEntry("LOCKMASS_CHARGE_1", ""), new ParamEntry("LOCKMASS_CHARGE_2", ""), 
                new ParamEntry("LOCKMASS_TOLERANCE", ""), new ParamEntry("STARTING_RT", ""), 
                new ParamEntry("ENDING_RT", ""), new ParamEntry("LOW_ENERGY_THRESHOLD", ""),
                new ParamEntry("HIGH_ENERGY_THRESHOLD", ""), new ParamEntry("BIN_INTEN_THRESHOLD", binningIntenThreshold),
            };

            // Without a binary input file the map is used as it is, and absent keys fall back to
            // the defaults above.
            bool useInputFile = !string.IsNullOrEmpty(_params.InputBinaryFile);
            string value;
            if (useInputFile)
            {
                var reader = new BinaryFormat.BinaryFileReader(_params.InputBinaryFile);
                // Only the first PeakDetectParameter record is used; with none, nothing is added
                // to the map.
                var param = reader.GetRecords<PeakDetectParameter>().FirstOrDefault();
                if (param != null)
                {
                    // A zero or negative peak width or resolution is written as Automatic; the
                    // other settings below become empty strings in that case.
                    value = param.chromFWHMMin > 0f ? param.chromFWHMMin.ToString("F4") : "Automatic";
                    // Dictionary.Add throws ArgumentException for an existing key, so the map must
                    // not already hold any of these nine keys when a record is found.
                    inputMap.Add("PEAK_WIDTH", value);
                    value = param.msResolution > 0d ? param.msResolution.ToString("F4") : "Automatic";
                    inputMap.Add("MS_RESOLUTION", value);
                    value = param.lockMassCharge1Mz > 0d ? param.lockMassCharge1Mz.ToString("F4") : "";
                    inputMap.Add("LOCKMASS_CHARGE_1", value);
                    value = param.lockMassCharge2Mz > 0d ? param.lockMassCharge2Mz.ToString("F4") : "";
                    inputMap.Add("LOCKMASS_CHARGE_2", value);
                    value = param.lockMassToleranceAMU > 0d ? param.lockMassToleranceAMU.ToString("F4") : "";
                    inputMap.Add("LOCKMASS_TOLERANCE", value);
                    value = param.startingRT > 0f ? param.startingRT.ToString("F4") : "";
                    inputMap.Add("STARTING_RT", value);
                    value = param.endingRT > 0f ? param.endingRT.ToString("F4") : "";
                    inputMap.Add("ENDING_RT", value);
                    value = param.leThreshold3D > 0f ? param.leThreshold3D.ToString("F4") : "";
                    inputMap.Add("LOW_ENERGY_THRESHOLD", value);
                    value = param.heThreshold3D > 0f ? param.heThreshold3D.ToString("F4") : "";
                    inputMap.Add("HIGH_ENERGY_THRESHOLD", value);
                }
            }

            writer.WriteStartElement("PROCESSING_PARAMETERS");
            writer.WriteAttributeString("INSTRUMENT_MODE", "Electrospray-Shotgun");
            
            writer.WriteStartElement("APEX3D");
            foreach (var param in paramEntries)
            {
                writer.WriteStartElement(param.elementName);
                // A map value, even an empty one, overrides the entry's default.
                if (inputMap.TryGetValue(param.inputName, out value))
                {
                    writer.WriteAttributeString("VALUE", value);
                }
                else
                {
                    writer.WriteAttributeString("VALUE", param.defaultValue);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement(); // Apex3d element
            writer.WriteEndElement(); // Processing parameters element
        }
        /// <summary>
        /// Maps a parameter-map key to the XML element name written for it and to the value used
        /// when the key is absent.
        /// </summary>
        private class ParamEntry
        {
            public string inputName;
            public string elementName;
            public string defaultValue;
            public ParamEntry(string input, string output, string def)
            {
                inputName = input;
                elementName = output;
                defaultValue = def;
            }
            /// <summary>
            /// The two-argument form is the one every entry in the list uses, so the element name
            /// equals the map key.
            /// </summary>
            public ParamEntry(string input, string def)
            {
                inputName = input;
                elementName = input;
                defaultValue = def;
            }
        }
        /// <summary>
        /// Starts MASS_SPECTRUM and leaves it open for WriteSpectrumXML to close. Its attributes
        /// must come first, because XmlWriter allows attributes only before child content. The
        /// children follow in a fixed order: GeneratedBy, PROCESSING_PARAMETERS, PARAMS, then the
        /// two FORMAT elements.
        /// </summary>
        private void WriteXMLHeaderInformation(XmlWriter writer)
        {
            PLGSEncoder encoder = new PLGSEncoder();
            writer.WriteStartElement("MASS_SPECTRUM");
            writer.WriteAttributeString("MS_DATA_NAME", encoder.Encode(_params.RawFile));
            writer.WriteAttributeString("RAW_DATA_LOCATION", "127.0.0.1");
			writer.WriteAttributeString("TYPE", "Electrospray-Shotgun");
			WriteVersionParameters(writer);
			WriteProcessingParameters(writer);
            WriteXmlParams(writer);
			WriteXMLColumnFormat(writer);
        }
        /// <summary>
        /// Writes GeneratedBy with program name, version, and build date and time in the current
        /// culture's short formats. It adds a CommandLine child, and an OverrideCommandLine child
        /// only when that string is non-empty.
        /// </summary>
        private void WriteVersionParameters(XmlWriter writer)
        {
            writer.WriteStartElement("GeneratedBy");
            writer.WriteAttributeString("Program", _params.ProgName);
            writer.WriteAttributeString("Version", _params.Version);
            var dt = _params.BuildDateTime;
            writer.WriteAttributeString("CompileDate", dt.ToShortDateString());
            writer.WriteAttributeString("CompileTime", dt.ToShortTimeString());
            writer.WriteStartElement("CommandLine");
            writer.WriteString(_params.CommandLine);
            writer.WriteEndElement();
            if (!string.IsNullOrEmpty(_params.OverrideCommandLine))
            {
                writer.WriteStartElement("OverrideCommandLine");
                writer.WriteString(_params.OverrideCommandLine);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Writes PARAMS with one PARAM NAME/VALUE element per pair, in list order. Unformatted
        /// numbers use the default ToString, and IsADC becomes 1 or 0. Each minimum mass or
        /// intensity threshold that is not positive is written as an empty VALUE.
        /// </summary>
        private void WriteXmlParams(XmlWriter writer)
        {
            // RawFile is written here as plain text, while the MASS_SPECTRUM attribute holds its
            // encoded form.
            List<Pair<string, string>> paramPairs = new List<Pair<string,string>> () {
                new Pair<string, string> { First = "InputXMLFile", Second = _params.RawFile },
                new Pair<string, string> { First = "AcquiredName", Second = _params.AcquiredName },
                new Pair<string, string> { First = "AcquiredDate", Second = _params.AcquiredDate },
                new Pair<string, string> { First = "AcquiredTime", Second = _params.AcquiredTime },
                new Pair<string, string> { First = "SampleDescription", Second = _params.SampleDescription },
                new Pair<string, string> { First = "ChromFWHM_Min", Second = _params.ChromFWHM.ToString ( "F4" ) },
                new Pair<string, string> { First = "msResolution", Second = _params.MsResolution.ToString ( "F4" ) },
                new Pair<string, string> { First = "ionDetectionThresholdCountsLE", Second = _params.Threshold3dLE.ToString() },
                new Pair<string, string> { First = "ionDetectionThresholdCountsHE", Second = _params.Threshold3dHE.ToString () },
                new Pair<string, string> { First = "deadTimeChannels", Second = _params.DeadTimeChannels.ToString() },
                new Pair<string, string> { First = "pusherFrequencyHz", Second = _params.PusherFrequency.ToString ( "F2" ) },
                new Pair<string, string> { First = "pulsesPerSpectrum", Second = _params.PulsesPerSpectrum.ToString() },
                new Pair<string, string> { First = "scanTimeSeconds", Second = _params.ScanTimeSeconds.ToString ( "F4" ) },
                new Pair<string, string> { First = "interScanTimeMin", Second = _params.InterScanTimeMin.ToString ( "F4" ) },
                new Pair<string, string> { First = "BinFractionFWHM", Second = _params.BinFractionChrFWHM.ToString ( "F4" ) },
                new Pair<string, string> { First = "IsADC", Second = _params.IsADC ? "1" : "0" },
                new Pair<string, string> { First = "MinLEMHPlus", Second = _params.MinLEMHPlus > 0 ? _params.MinLEMHPlus.ToString ( "F4" ) : "" },
                new Pair<string, string> { First = "MinHEMHPlus", Second = _params.MinHEMHPlus > 0 ? _params.MinHEMHPlus.ToString ( "F4" ) : "" },
                new Pair<string, string> { First = "MinLEIntenThresh", Second = _params.MinLEIntenThreshold > 0 ? _params.MinLEIntenThreshold.ToString ( "F4" ) : "" },
                new Pair<string, string> { First = "MinHEIntenThresh", Second = _params.MinHEIntenThreshold > 0 ? _params.MinHEIntenThreshold.ToString ( "F4" ) : "" },
            };
            writer.WriteStartElement("PARAMS");
            foreach (Pair<string,string> paramPair in paramPairs)
            {
                writer.WriteStartElement("PARAM");
                writer.WriteAttributeString("NAME", paramPair.First);
                writer.WriteAttributeString("VALUE", paramPair.Second);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
