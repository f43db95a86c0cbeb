/*
 * Writes peak data as a SpectrumXML document: one whitespace-separated text row per low-energy and
 * high-energy entry, then precursor-to-product bins. WriteSpectrumXML opens the XmlWriter and
 * calls WriteXMLHeaderInformation, which opens MASS_SPECTRUM and fills in GeneratedBy,
 * PROCESSING_PARAMETERS, PARAMS and two FORMAT elements. It then writes the MS element with DATA,
 * HE_DATA and PRECURSOR_PRODUCT_BINS, and closes MASS_SPECTRUM itself. The IsADC and
 * HasMobilityData flags are read in two places: once for the FORMAT column lists and once for the
 * data rows, so the column positions line up with the row values. The status reporter is stepped
 * once per LE item, HE item and precursor entry.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Class that writes the SpectrumXML file from an AmtDataList
    /// </summary>
    class SpectrumXMLWriter
    {
        /// <summary>
        /// The StatusReporter for reporting progress
        /// </summary>
        StatusReporterAdapter _reporter;
        
        /// <summary>
        /// Input parameters
        /// </summary>
        InputParams _params;
        
        /// <summary>
        /// Construct a new Spectrum XML writer
        /// </summary>
        /// <param name="reporter">for status reporting</param>
        /// <param name="inparams">the input params</param>
        public SpectrumXMLWriter( StatusReporterAdapter reporter, InputParams inparams )
        {
            // Both are kept for the writer's lifetime: the reporter takes progress and
            // descriptions, and the params supply the flags, names and ParamMap values read by
            // every write method.
            _reporter = reporter;
            _params = inparams;
        }
        
        /// <summary>
        /// Write SpectrumXML version of the AMRT List
        /// </summary>
        /// <param name="filename">the filename to write</param>
        /// <param name="le">low energy data</param>
        /// <param name="he">high energy data</param>
        /// <param name="parentChildren">The brick list</param>
        public void WriteSpectrumXML( string filename, Dictionary<int, AmrtData> le,
            Dictionary<int, AmrtData> he, ParentChild[] parentChildren )
        {
            // Sets up one progress step per low-energy entry, per high-energy entry and per
            // precursor entry, plus one more.
            _reporter.SetupProgressIteration( 1.0f, le.Count + he.Count + parentChildren.Length + 1);
            // Sorting by ID makes rows come out in ascending ID order whatever order the
            // dictionary holds them in.
            List<AmrtData> low_energy = le.Values.OrderBy( (amrt)=> amrt.ID ).ToList();
            
            _reporter.ReportDescription( "Write SpectrumXML" );
            // The same two flags decide the optional FIELD entries in WriteXMLColumnFormat, so row
            // columns and declared positions agree as long as neither changes during the write.
            bool adc = _params.Parameters.IsADC;
            bool mob = _params.Parameters.HasMobilityData;
            var settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = System.Text.Encoding.UTF8;
            // One builder is reused for every row and for the child ID lists; each use first sets
            // Length to 0.
            var value = new StringBuilder(256);
            using( var writer = System.Xml.XmlWriter.Create( filename, settings ) )
            {
                writer.WriteStartDocument();
                // Leaves MASS_SPECTRUM open, so MS and everything after it are nested inside it
                // until the closing call further down.
                WriteXMLHeaderInformation( writer );
                writer.WriteStartElement("MS");
                
                // low energy data items
                writer.WriteStartElement( "DATA" );
                writer.WriteAttributeString( "CORRECTED", "true" );
                // The newline right after the start tag puts the first row on its own line; each
                // row then ends with its own newline.
                writer.WriteString( Environment.NewLine );
                foreach( var data in low_energy )
                {
                    _reporter.IncrementProgress();
                    value.Length = 0;
                    // Counts and Response are rounded to whole numbers before F0 formatting, so
                    // 499.6 prints as 500. A MassOrig of 1234.56789 prints as 1234.5679. The
                    // invariant culture always gives a '.' decimal point.
                    value.AppendFormat( CultureInfo.InvariantCulture, "      {0:F4} {1:F0} ", data.MassOrig, 
                            (float)Math.Round( data.Counts ) );
                    if( adc ) 
                    {
                        value.AppendFormat(CultureInfo.InvariantCulture, "{0:F0} ", (float)Math.Round( data.Response ) );
                    }
                    // Column order: MassSD, IntensitySD, ID, charge, Z, RT, RTSD, FWHM. This
                    // matches the FIELD order for FRAGMENTATION_LEVEL 0 in WriteXMLColumnFormat.
                    value.AppendFormat(CultureInfo.InvariantCulture, "{0:F4} {1:F2} {2} {3} {4} {5:F4} {6:e4} {7:f4}",
                        data.errMHPlus, data.errCounts, data.ID, data.Charge.ToString("F2", CultureInfo.InvariantCulture),
                        data.FidZ, data.RetT, data.errRetT, data.Fwhm );
                    if( mob )
                    {
                        value.AppendFormat( " {0} {1}", data.Mobility.ToString("F3", CultureInfo.InvariantCulture),
                            data.MobilitySD.ToString("F3", CultureInfo.InvariantCulture) );
                    }
                    // The four trailing times go after the optional mobility pair, matching
                    // LiftOffRT through TouchDownRT in the format list.
                    value.AppendFormat( CultureInfo.InvariantCulture, " {0:F4} {1:F4} {2:F4} {3:F4}", data.LoRT,
                            data.InfUpRT, data.InfDownRT, data.TdRT );
                    // at the end there is some fragment identification hooks
                    // w/ the -3 isotopic, envelope, and PIC settings
                    value.AppendFormat( " -3 -3 -3{0}", Environment.NewLine );
                    // With both flags off, each LE row holds 17 values: 14 data fields plus the
                    // three trailing -3 markers. These fill the Function, StartScan and StopScan
                    // positions declared for level 0.
                    writer.WriteString(value.ToString());
                }
                // Writes an explicit end tag even when there are no rows.
                writer.WriteFullEndElement();
                // Empties the sorted copy before the high-energy list is built.
                low_energy.Clear();
                    
                // now high energy
                var high_energy = he.Values.OrderBy( (amrt)=> amrt.ID ).ToList();
                // Same layout as the DATA rows, except nothing follows TouchDownRT. This matches
                // the FRAGMENTATION_LEVEL 1 format, which has no Function/StartScan/StopScan
                // fields.
                writer.WriteStartElement( "HE_DATA" );
                writer.WriteAttributeString( "CORRECTED", "true" );
                writer.WriteString( Environment.NewLine );
                foreach( var data in high_energy )
                {
                    _reporter.IncrementProgress();
                    value.Length = 0;
                    value.AppendFormat( CultureInfo.InvariantCulture, "      {0:F4} {1:F0} ", data.MassOrig, 
                        (float)Math.Round( data.Counts ) );
                    if( adc )
                    {
                        value.AppendFormat(CultureInfo.InvariantCulture, "{0:F0} ", (float)Math.Round( data.Response ) );
                    }
                    // {3:F2} with the invariant culture formats charge the same way the explicit
                    // ToString call does in the LE loop.
                    value.AppendFormat(CultureInfo.InvariantCulture, "{0:F4} {1:F2} {2} {3:F2} {4} {5:F4} {6:e4} {7:f4}",
                        data.errMHPlus, data.errCounts, data.ID, data.Charge, data.FidZ,
                        data.RetT, data.errRetT, data.Fwhm );
                    if( mob )
                    {
                        value.AppendFormat( " {0} {1}", data.Mobility.ToString("F3", CultureInfo.InvariantCulture),
                            data.MobilitySD.ToString("F3", CultureInfo.InvariantCulture) );
                    }
                    value.AppendFormat( CultureInfo.InvariantCulture, " {0:F4} {1:F4} {2:F4} {3:F4}", data.LoRT,
                        data.InfUpRT, data.InfDownRT, data.TdRT );
                    // HE rows end right after the four time fields, with no -3 markers.
                    value.Append(Environment.NewLine);
                    writer.WriteString(value.ToString());
                }
                writer.WriteFullEndElement();
                high_energy.Clear();

                // now parent/children
                var pc_list = parentChildren.OrderBy((pc) => pc.Parent.ID).ToList();
                writer.WriteStartElement("PRECURSOR_PRODUCT_BINS");
                for (int i = 0; i < pc_list.Count; i ++ )
                {
                    _reporter.IncrementProgress();
                    ParentChild pc = pc_list[i];
                    // Parents with no children produce no PRECURSOR_BIN element, but their
                    // progress step has already been counted.
                    if (pc == null || pc.Children.Length <= 0) continue;
                    value.Length = 0;
                    var cnt = 0;
                    foreach (var child in pc.Children)
                    {
                        // Negative child IDs are left out of the list. For example, children 5, -1
                        // and 9 give the HE_ID value "5,9".
                        if (child.ID < 0) continue;
                        if (cnt == 0) value.Append(child.ID);
                        else value.AppendFormat(",{0}", child.ID);
                        cnt++;
                    }
                    // If every child ID was negative, nothing was appended and the bin is skipped.
                    if (cnt <= 0) continue;
                    // Each bin is an empty element whose attributes carry the parent ID and the
                    // comma-joined child IDs.
                    writer.WriteStartElement("PRECURSOR_BIN");
                    writer.WriteAttributeString("LE_ID", pc.Parent.ID.ToString());
                    writer.WriteAttributeString("HE_ID", value.ToString());
                    writer.WriteEndElement();
                }
                // Closes PRECURSOR_PRODUCT_BINS.
                writer.WriteFullEndElement();
                // Closes MS.
                writer.WriteEndElement();
                
                // Closes MASS_SPECTRUM, which was opened in WriteXMLHeaderInformation.
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Forces the display to complete, whatever the step count reached.
                _reporter.ReportProgress( 100.0f );
            } // end using
        }
        
        /// <summary>
        /// Write the column format information
        /// </summary>
        /// <param name="writer">tht write to dump to</param>
        void WriteXMLColumnFormat( System.Xml.XmlWriter writer )
        {
            // Reads the same flags WriteSpectrumXML uses for the rows; a column added here must
            // also be appended to the rows at the same point, or later positions shift.
            bool adc = _params.Parameters.IsADC;
            bool mob = _params.Parameters.HasMobilityData;

            // write the low energy
            writer.WriteStartElement( "FORMAT" );
            writer.WriteAttributeString( "FRAGMENTATION_LEVEL", "0" );
            // Incremented before each FIELD, so positions start at 1 and have no gaps. With both
            // flags off, level 0 declares positions 1 to 17; with both on, 1 to 20.
            int position = 0;
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Mass" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Intensity" );
            writer.WriteEndElement();
            // When present, ADCResponse takes position 3 and every later field moves up by one.
            if( adc )
            {
                writer.WriteStartElement( "FIELD" );
                writer.WriteAttributeString( "POSITION", (++position).ToString() );
                writer.WriteAttributeString( "NAME", "ADCResponse" );
                writer.WriteEndElement();
            }
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "MassSD" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "IntensitySD" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "LE_ID" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "AverageCharge" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Z" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "RT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "RTSD" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "FWHM" );
            writer.WriteEndElement();
            // The mobility pair sits between FWHM and LiftOffRT, the same place the rows insert
            // Mobility and MobilitySD.
            if( mob )
            {
                writer.WriteStartElement( "FIELD" );
                writer.WriteAttributeString( "POSITION", (++position).ToString() );
                writer.WriteAttributeString( "NAME", "Mobility" );
                writer.WriteEndElement();
                writer.WriteStartElement( "FIELD" );
                writer.WriteAttributeString( "POSITION", (++position).ToString() );
                writer.WriteAttributeString( "NAME", "MobilitySD" );
                writer.WriteEndElement();
            }
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "LiftOffRT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "InfUpRT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "InfDownRT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "TouchDownRT" );
            writer.WriteEndElement();
            // These last three fields correspond to the three -3 values ending each DATA row.
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Function" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "StartScan" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "StopScan" );
            writer.WriteEndElement();
            // Closes the level 0 FORMAT element.
            writer.WriteEndElement(); // end the low energy format
            
            // high energy
            writer.WriteStartElement( "FORMAT" );
            writer.WriteAttributeString( "FRAGMENTATION_LEVEL", "1" );
            // Numbering restarts for the high-energy format, which uses HE_ID in place of LE_ID
            // and stops at TouchDownRT. With both flags off it has 14 fields.
            position = 0;
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Mass" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Intensity" );
            writer.WriteEndElement();
            if( adc )
            {
                writer.WriteStartElement( "FIELD" );
                writer.WriteAttributeString( "POSITION", (++position).ToString() );
                writer.WriteAttributeString( "NAME", "ADCResponse" );
                writer.WriteEndElement();
            }
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "MassSD" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "IntensitySD" );
            writer.WriteEndElement();

            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "HE_ID" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "AverageCharge" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "Z" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "RT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "RTSD" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "FWHM" );
            writer.WriteEndElement();
            if( mob )
            {
                writer.WriteStartElement( "FIELD" );
                writer.WriteAttributeString( "POSITION", (++position).ToString() );
                writer.WriteAttributeString( "NAME", "Mobility" );
                writer.WriteEndElement();
                writer.WriteStartElement( "FIELD" );
                writer.WriteAttributeString( "POSITION", (++position).ToString() );
                writer.WriteAttributeString( "NAME", "MobilitySD" );
                writer.WriteEndElement();
            }
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "LiftOffRT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "InfUpRT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "InfDownRT" );
            writer.WriteEndElement();
            writer.WriteStartElement( "FIELD" );
            writer.WriteAttributeString( "POSITION", (++position).ToString() );
            writer.WriteAttributeString( "NAME", "TouchDownRT" );
            writer.WriteEndElement();
            // Closes the level 1 FORMAT element.
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Generate the processing parameters
        /// </summary>
        /// <param name="writer">where to write to</param>
        void WriteProcessingParameters( System.Xml.XmlWriter writer )
        {
            // now make entry pairs
            var parameterEntries = new List<Pair<string,string>> 
                { new Pair<string, string>("PEAK_WIDTH", "Automatic" ),
                  new Pair<string, string>( "MS_RESOLUTION","Automatic" ),
                  new Pair<string, string>( "LOCKMASS_CHARGE_1",""), 
                  new Pair<string, string>( "LOCKMASS_CHARGE_2",""),
                  new Pair<string, string>( "LOCKMASS_TOLERANCE","0.250"),
                  new Pair<string, string>( "STARTING_RT",""), 
                  new Pair<string, string>( "ENDING_RT",""),
                  new Pair<string, string>( "LOW_ENERGY_THRESHOLD","250"),
                  new Pair<string, string>( "HIGH_ENERGY_THRESHOLD","100"),
                  new Pair<string, string>( "BIN_INTEN_THRESHOLD","1500")
                };
            // Each entry becomes a child element of APEX3D named by its key, with a single VALUE
            // attribute.
            writer.WriteStartElement( "PROCESSING_PARAMETERS" );
            writer.WriteAttributeString( "INSTRUMENT_MODE","Electrospray-Shotgun");
            writer.WriteStartElement( "APEX3D" );
            // Entries are written in list order.
            foreach( var entry in parameterEntries )
            {
                writer.WriteStartElement( entry.First );
                string value;
                // A value in ParamMap under the same key replaces the default. For example, a
                // "LOW_ENERGY_THRESHOLD" entry of "300" writes VALUE="300"; without it, "250" is
                // written.
                if( _params.InputOutputParams.ParamMap.TryGetValue( entry.First, out value ) )
                    writer.WriteAttributeString( "VALUE", value );
                else writer.WriteAttributeString( "VALUE", entry.Second );
                writer.WriteEndElement();
            }
            // Closes APEX3D.
            writer.WriteEndElement();
            // Closes PROCESSING_PARAMETERS.
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Writes out the header parameters
        /// </summary>
        /// <param name="writer">the Xml Writer for where to dump everything</param>
        void WriteXMLHeaderInformation( System.Xml.XmlWriter writer )
        {
            var encoder = new PLGSEncoder();
            writer.WriteStartElement( "MASS_SPECTRUM" );
            // The raw file name is passed through the encoder before it becomes the MS_DATA_NAME
            // attribute.
            writer.WriteAttributeString("MS_DATA_NAME", encoder.Encode( _params.InputOutputParams.RawFile ) );
            writer.WriteAttributeString( "RAW_DATA_LOCATION", "127.0.0.1" );
            writer.WriteAttributeString( "TYPE", "Electrospray-Shotgun" );
            // The call order fixes the order of the header's children: GeneratedBy,
            // PROCESSING_PARAMETERS, PARAMS, then the two FORMAT elements.
            WriteVersionParameters( writer );
            WriteProcessingParameters( writer );
            WriteXmlParams( writer );
            WriteXMLColumnFormat( writer );
        }

        /// <summary>
        /// Write the GeneratedBy element with the program, version, build time
        /// and command line information
        /// </summary>
        void WriteVersionParameters( System.Xml.XmlWriter writer )
        {
            writer.WriteStartElement("GeneratedBy");
            writer.WriteAttributeString( "Program", _params.Progname );
            writer.WriteAttributeString( "Version", _params.Version );
            var dt = _params.BuildDateTime;
            // ToShortDateString and ToShortTimeString use the current culture, so the text of
            // these attributes depends on the machine's settings.
            writer.WriteAttributeString("CompileDate", dt.ToShortDateString());
            writer.WriteAttributeString("CompileTime", dt.ToShortTimeString() );
            writer.WriteStartElement("CommandLine");
            // The command line is written as element text, so the XmlWriter escapes any markup
            // characters in it.
            writer.WriteString( _params.CommandLine );
            writer.WriteEndElement();
            // The OverrideCommandLine element is written only when there is a non-empty override.
            if( !string.IsNullOrEmpty( _params.OverrideCommandLine ) )
            {
                writer.WriteStartElement("OverrideCommandLine");
                writer.WriteString( _params.OverrideCommandLine );
                writer.WriteEndElement();
            }
            // Closes GeneratedBy.
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// A list of parameters whose input name is different from the element name
        /// </summary>
        class ParamEntry
        {
           /// <summary>
           /// Holds one parameter's name in the input, its element name in the output, and the
           /// value to use when no input is given.
           /// </summary>
           public string inputName;
           public string elementName;
           public string defaultValue;
           
            /// <summary>
            /// Set the parameter with the different element name
            /// </summary>
            /// <param name="input">the input name</param>
            /// <param name="output">the output name</param>
            /// <param name="def">the default value</param>
            public ParamEntry( string input, string output, string def )
            {
                inputName = input;
                elementName = output;
                defaultValue = def;
            }
            
            /// <summary>
            /// Set the parameter with the same element name
            /// </summary>
            /// <param name="input">the input name</param>
            /// <param name="def">the defaultvalue</param>
            public ParamEntry( string input, string def )
            {
                 // Chained assignment gives both names the same string.
                 inputName = elementName = input;
                 defaultValue = def;
            }
        }
        
        /// <summary>
        /// Generate the PARAMS element
        /// </summary>
        /// <param name="writer">the XmlWriter</param>
        void WriteXmlParams( System.Xml.XmlWriter writer )
        {
            // set up the options
            var options = new List<Pair<string,string>>
            {
                new Pair<string, string>{ First="InputXMLFile",
                    Second=_params.InputOutputParams.RawFile},
                new Pair<string, string>{ First="AcquiredName",
                    Second=_params.InputOutputParams.AcquiredName},
                new Pair<string, string>{ First="AcquiredDate",
                    Second=_params.InputOutputParams.AcquiredDate},
                new Pair<string, string>{ First="AcquiredTime",
                    Second=_params.InputOutputParams.AcquiredTime},
                new Pair<string, string>{ First="SampleDescription",
                    Second=_params.InputOutputParams.SampleDescription},
                new Pair<string,string>{ First = "ChromFWHM_Min", 
                    Second=_params.Parameters.ChromFWHMMin.ToString("F4") },
                new Pair<string, string>{ First="msResolution", Second= 
                    _params.Parameters.Resolution.ToString("F4")},
                new Pair<string, string>{ First = "ionDetectionThresholdCountsLE",Second = 
                    _params.Parameters.LeIonThreshold.ToString() },
                new Pair<string, string>{ First ="ionDetectionThresholdCountsHE",
                    Second=_params.Parameters.HeIonThreshold.ToString() },
                new Pair<string, string>{ First ="deadTimeChannels", Second="14" },
                new Pair<string, string>{ First="pusherFrequencyHz",
                    Second= _params.InputOutputParams.ParamMap.ContainsKey("pusherFrequencyHz")? 
                    _params.InputOutputParams.ParamMap["pusherFrequencyHz"]: "29956.00" },
                new Pair<string, string>{ First="pulsesPerSpectrum",
                    Second=_params.InputOutputParams.ParamMap.ContainsKey("pulsesPerSpectrum")? 
                    _params.InputOutputParams.ParamMap["pulsesPerSpectrum"]:"29956" },
                new Pair<string, string>{ First="scanTimeSeconds",
                    Second=_params.InputOutputParams.ParamMap.ContainsKey("scanTimeSeconds")?
                    _params.InputOutputParams.ParamMap["scanTimeSeconds"]:"1.0000" },
                new Pair<string, string>{ First="interScanTimeMin",
                    Second=_params.InputOutputParams.ParamMap.ContainsKey("interScanTimeMin")?
                    _params.InputOutputParams.ParamMap["interScanTimeMin"]:"29956.00" },
                new Pair<string, string>{ First="BinFractionFWHM",
                    Second=_params.Parameters.BinFractionFWHM.ToString("F4") },
                new Pair<string, string>{ First="IsADC", Second=_params.Parameters.IsADC?"1":"0"},
                new Pair<string, string>{ First = "MinLEMHPlus", Second 
                    =_params.InputOutputParams.ParamMap["MinLEMHPlus"] },
                new Pair<string, string>{ First = "MinHEMHPlus", Second 
                    =_params.InputOutputParams.ParamMap["MinHEMHPlus"] },
                new Pair<string, string>{ First = "MinLEIntenThresh", Second 
                    =_params.InputOutputParams.ParamMap["MinLEIntenThresh"] },
                new Pair<string, string>{ First = "MinHEIntenThresh", Second 
                    =_params.InputOutputParams.ParamMap["MinHEIntenThresh"] }
            };

            // Each option becomes one PARAM element with NAME and VALUE attributes, in list order.
            writer.WriteStartElement("PARAMS");
            foreach( var option in options ) // write out the parameters
            {
                writer.WriteStartElement("PARAM");
                writer.WriteAttributeString( "NAME", option.First );
                writer.WriteAttributeString( "VALUE", option.Second );
                writer.WriteEndElement();
            }
            // Closes PARAMS. The four Min* entries are read from ParamMap by indexer with no
            // presence check, so those keys must be present before this method runs.
            writer.WriteEndElement();
        }
    }
}
