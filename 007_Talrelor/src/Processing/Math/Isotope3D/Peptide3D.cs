/*
 * Runs the Peptide3D pipeline over an apex binary file. The constructor opens an optional log and
 * picks an isotope model; Process then reads LE and HE ions, builds a parameter XML string, finds
 * AMRTs for each function, corrects lock mass and charge offsets, sorts, bins HE products against
 * LE precursors when both functions have peaks, renumbers IDs and writes the requested outputs.
 * CreateConfigurationXML logs through _reporter, so it must run after Process has created that
 * reporter. Renumber reassigns AMRT and charge-cluster IDs from each AMRT's current state and is
 * called again before output so written IDs match the filters. WriteSpectrumBinary builds a new
 * binary archive from selected input tables plus result tables, and Dispose closes the log.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Talrelor.Processing.Math.Models;

using Talrelor.Schema;
using Talrelor.Utilities;
using BinaryFormat;

using AMRT = Talrelor.Processing.Math.Models.AMRT;
using ChargeCluster = Talrelor.Processing.Math.Models.ChargeCluster;


namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// This class encapsulates the Isotope3D algorithym,
    /// reads and writes all associated files, and loads and uses the specified isotope model
    /// and parameters.
    /// </summary>
    class Peptide3D : IDisposable
    {
        /// <summary>
        /// Prepares a Peptide3D run from the given input parameters:
        /// opens the log file when user output is enabled and loads the isotope model.
        /// </summary>
        public Peptide3D(InputParams iparams)
        {
            // The parameters object is kept and is also written back later, since Process stores
            // the binning results in it before the binary file is written.
            _params = iparams;

            // The log file is only created when user output is enabled; otherwise _log stays null
            // and Dispose has nothing to close.
            if (_params.IsUserOutputEnabled)
            {
                // Passing false to the StreamWriter overwrites any existing log file rather than
                // appending to it.
                _log = new StreamWriter(_params.LogFilename, false, Encoding.Default);
            }

            // An empty or null model string selects the built-in peptide model; any other string
            // is handed to ChemIsotopeModel to build the model from it.
            if (String.IsNullOrEmpty(_params.IsotopeModel))
            {
                _isotopeModel = new PeptideIsotopeModel();
            }
            else
            {
                _isotopeModel = new ChemIsotopeModel(_params.IsotopeModel);
            }
        }
        /// <summary>
        /// Process all data loaded and configured
        /// </summary>
        public void Process()
        {
            // Times the whole run; the elapsed time is logged as the last message of Process.
            Stopwatch watch = new Stopwatch();
            // The console reporter writes to the log writer as well as stdout and stderr, and the
            // adapter wraps it for this class's messages while the raw reporter is passed to the
            // Isotope3D calls.
            IStatusReporter reporter = new ConsoleStatusReporter("Peptide3D", _log, Console.Out, Console.Error);
            _reporter = new StatusReporterAdapter(reporter);

            watch.Start();

            // read data from apex binary file
            _reporter.OutputMessage("Read Apex Binary");
            // Loading the reader must come before anything else below, because the logged program
            // history, ion counts, lock-mass mapper and binary output all read from it.
            _reader = new ApexBinaryReader(_params.InputBinaryFile);
            _reporter.OutputMessage("Reading complete");

            // write out parameters of this processing run
            using (StringWriter writer = new StringWriter())
            {
                // Dumps all input parameters into a string so the run's settings appear at the top
                // of the log.
                _params.OutputParameters(writer);
                // log this string
                string output = writer.ToString();
                this._reporter.LogOutputMessage(output);
            }

            this._reporter.LogOutputMessage("Processing:");
            // Instrument model and serial number are only logged when present; the acquisition
            // fields below are logged even when empty.
            if (!string.IsNullOrEmpty(_params.InstrumentModel))
            {
                this._reporter.LogOutputMessage(string.Format("    Instrument:        {0}", _params.InstrumentModel));
            }
            if (!string.IsNullOrEmpty(_params.InstrumentSerialNumber))
            {
                this._reporter.LogOutputMessage(string.Format("    Serial #:          {0}", _params.InstrumentSerialNumber));
            }

            this._reporter.LogOutputMessage(string.Format("    AcquiredName:      {0}", _params.AcquiredName));
            this._reporter.LogOutputMessage(string.Format("    AcquiredDate:      {0}", _params.AcquiredDate));
            this._reporter.LogOutputMessage(string.Format("    AcquiredTime:      {0}", _params.AcquiredTime));
            this._reporter.LogOutputMessage(string.Format("    SampleDescription: {0}", _params.SampleDescription));
            this._reporter.LogOutputMessage("");

            // Lists each earlier program recorded in the input archive, with its version, build
            // and processing dates and command lines.
            if (_reader.ProcessingPrograms != null && _reader.ProcessingPrograms.Count > 0)
            {
                this._reporter.LogOutputMessage("Processed by:");
                foreach (ProcessingProgram program in _reader.ProcessingPrograms)
                {
                    this._reporter.LogOutputMessage(string.Format(" {0} version {1},  compiled: {2} processed: {3}",
                        program.program, program.version, program.compileTimeStamp.ToShortDateString(), program.processDateTime.ToShortDateString()));
                    this._reporter.LogOutputMessage(string.Format("    command line: {0}", program.cmdline));
                    // The override command line is printed on its own indented line only when it
                    // is not empty.
                    if (program.overrideCmdline.Length > 0)
                    {
                        this._reporter.LogOutputMessage(string.Format("                  {0}", program.overrideCmdline));
                    }
                    this._reporter.LogOutputMessage("");
                }
                this._reporter.LogOutputMessage("");
            }

            // Only the main ion lists are counted here; the filtered ions that are merged in for
            // AMRT detection are not included in these counts.
            this._reporter.LogOutputMessage(string.Format("Read {0:N0} LE Ions, {1:N0} HE Ions", _reader.GetIons(Function.LE).Count, _reader.GetIons(Function.HE).Count));
            this._reporter.LogOutputMessage("");

            // write configuration xml
            string configurationXML = this.CreateConfigurationXML();

            // create the algoritim, and configure it
            IIsotope3D isotope3D = new Isotope3D();
            // The peak-width mapper is set from the MS resolution and then shared by AMRT
            // detection and the binning calls.
            TofPeakWidthMapper tpwm = new TofPeakWidthMapper();
            tpwm.SetResolution(_params.MsResolution);
            // we setup id numbering in a two dimensional way so we can easily renumber when we filter out AMRTs
            // Item1 is the amrt id number / Item2 is the chargecluster id number,
            Tuple<uint, uint> idNumberings = new Tuple<uint, uint>(1, 1);
            // These flags record whether each function had any ions; HE detection against LE AMRTs
            // and the binning step both depend on them.
            bool hasLePeaks = true;
            bool hasHePeaks = true;
            List<AMRT>[] amrts;
            {
                // Index 0 holds LE AMRTs and index 1 holds HE AMRTs, matching Function minus one.
                amrts = new List<AMRT>[] { new List<AMRT>(), new List<AMRT>() };

                // An LE AMRT is kept only if it still has a non-negative ID, is marked good and
                // has at least two isotopes across all its charge clusters.
                Predicate<AMRT> isIncludedLE = delegate(AMRT amrt)
                {
                    return (amrt.amrtID >= 0 && amrt.isGood) &&
                    (amrt.chargeClusters.SelectMany(c => c.isotopes, (c, i) => i).HasMoreThanOneElement()); // HasPeaks: At least 2 isotopes
                };

                // HE AMRTs use the same ID and isGood tests, but the two-isotope rule only applies
                // when DisableSingleHE is set; otherwise a good HE AMRT with a single isotope is
                // kept. Because Renumber sets excluded AMRTs to -1, any AMRT excluded once stays
                // excluded on later passes.
                Predicate<AMRT> isIncludedHE = delegate(AMRT amrt)
                {
                    if (amrt.amrtID < 0 || !amrt.isGood)
                    {
                        return false;
                    }
                    else
                    {
                        bool hasPeaks = amrt.chargeClusters.SelectMany(c => c.isotopes, (c, i) => i).HasMoreThanOneElement(); // HasPeaks: At least 2 isotopes
                        return this._params.DisableSingleHE ? hasPeaks : true;
                    }
                };

                // Two passes: func 0 handles LE and func 1 handles HE, with (Function)func + 1
                // giving the matching Function value.
                for (int func = 0; func < 2; func++)
                {
                    // Regular and filtered ions of the function are merged into one list, so
                    // detection sees both.
                    List<MassPeak> peaks = Enumerable.Concat<MassPeak>(this._reader.GetIons((Function)func + 1), this._reader.GetFilteredIons((Function)func + 1)).ToList();
                    if (peaks.Count > 0)
                    {
                        // AMRT numbering restarts at 1 for each function while cluster numbering
                        // carries on, so cluster IDs are unique across LE and HE but AMRT IDs are
                        // only unique within one function.
                        idNumberings = new Tuple<uint, uint>(1, idNumberings.Item2);
                        // if LE amrts have been found run HE against them
                        if ((func != 0) && hasLePeaks)
                        {
                            // HE AMRTs are found against the LE AMRTs already found in the first
                            // pass; if LE had no ions, HE falls back to standalone detection below
                            // with the LE flag false.
                            amrts[func] = isotope3D.FindHeAmrts(reporter, peaks, amrts[0], tpwm, _isotopeModel, _params.ChromFWHM, configurationXML);
                        }
                        else
                        {
                            amrts[func] = isotope3D.FindAmrts(reporter, func == 0, peaks, tpwm, _isotopeModel, _params.ChromFWHM, configurationXML);
                        }
                        // amrts is a list where the index corresponds to the enum Function - 1
                        idNumberings = this.Renumber(amrts[func], idNumberings, (func == 0) ? (Predicate<AMRT>)isIncludedLE : (Predicate<AMRT>)isIncludedHE);
                    }
                    else
                    {
                        // An empty list keeps both array slots non-null, so the later correction,
                        // sort and output steps can run without checks.
                        amrts[func] = new List<AMRT>();
                        if (func == 0)
                        {
                            //LE did not find amrts, Never finding AMRTs again
                            hasLePeaks = false;
                        }
                        else
                        {
                            //HE did not find amrts
                            hasHePeaks = false;
                        }
                    }
                }

                // The lock-mass correction uses the reader's data through this mapper, which is
                // reused by the charge-offset step that follows.
                AccurateChargeMassMapper acmm = new AccurateChargeMassMapper(this._reader);
                isotope3D.CorrectLockMass(reporter, amrts[(int)Function.LE - 1], amrts[(int)Function.HE - 1], acmm);

                // we allow optimisation of charge cluster members
                double[] chargeOffsets = isotope3D.AdjustChargeOffsets(reporter, acmm, amrts[(int)Function.LE - 1], amrts[(int)Function.HE - 1],
                    configurationXML);

                // ensure amrts are sorted by retTime and then MHPlus (MHPlus only an issue for fractionation when no mobility)
                Comparison<AMRT> amrtSort = delegate(AMRT x, AMRT y)
                {
                    // Sorts by retention time first and only uses MHPlus to break ties; Math.Sign
                    // reduces both float and double differences to -1, 0 or 1, so small
                    // differences are not lost by casting to int.
                    float timeDiff = x.retTime - y.retTime;
                    if (timeDiff != 0.0f)
                    {
                        return System.Math.Sign(timeDiff);
                    }

                    double massDiff = x.MHPlus - y.MHPlus;
                    return System.Math.Sign(massDiff);
                };
                amrts[(int)Function.LE - 1].Sort(amrtSort);
                amrts[(int)Function.HE - 1].Sort(amrtSort);

                // Start CC Binning

                List<PrecursorProducts> ppList = new List<PrecursorProducts>();
                // Both lists stay empty when binning is skipped, so the later outputs get empty
                // bins and no collapsed precursor-product list.
                List<AmrtChargeClusterProducts> ppChargeClusters = new List<AmrtChargeClusterProducts>();

                // Binning needs AMRTs from both functions; if either had no ions, no
                // precursor-product results are produced.
                if (hasLePeaks && hasHePeaks)
                {
                    _reporter.OutputMessage("Binning AMRTs");

                    double frFWHM;
                    double drLoHiOffset;
                    
                    ppChargeClusters = isotope3D.BinChargeClusters(reporter,amrts[(int)Function.LE - 1], amrts[(int)Function.HE - 1],
                                            _params.BinningIntenThreshold, tpwm, _params.ChromFWHM,
                                            configurationXML, out frFWHM, out drLoHiOffset);

                    // The binning step returns its own chromatographic bin fraction and drift
                    // offset, which overwrite the parameters so the BinParameter and BinResult
                    // rows of the binary file hold the values used.
                    _params.BinFractionChrFWHM = (float)frFWHM;
                    _params.DriftLowHighOffset = drLoHiOffset;

                    for (int func = 0; func < 2; func++)
                    {
                        // Renumbers after binning with the same scheme as before, so IDs are
                        // recomputed from whatever state each AMRT is in once binning has run.
                        idNumberings = new Tuple<uint, uint>(1, idNumberings.Item2);
                        List<AMRT> amrtList = amrts[func];
                        idNumberings = Renumber(amrtList, idNumberings, (func == 0) ? (Predicate<AMRT>)isIncludedLE : (Predicate<AMRT>)isIncludedHE);
                    }

                    // The binning CSV, and the charge-cluster-level PKL and MGF files below, come
                    // from the uncollapsed bins and are only written for mobility data; the other
                    // cases are written later from the collapsed list.
                    if (_params.OutputBinningFile && _params.HasMobility)
                    {
                        CSVWriter writer = new CSVWriter(this._reporter, this._params, this._reader, this._isotopeModel);
                        writer.SaveBinningFile(ppChargeClusters);
                    }

                    if (this._params.OutputPKL && !(this._params.CollapseChargeClusters) && this._params.HasMobility)
                    {
                        PKLFileWriter writer = new PKLFileWriter(this._reporter, this._params);
                        writer.WritePKLFile(ppChargeClusters);
                    }

                    if (this._params.OutputMGF && this._params.HasMobility && !(this._params.CollapseChargeClusters))
                    {
                        MGFFileWriter writer = new MGFFileWriter(this._reporter, this._params, this._reader.ProcessingPrograms);
                        writer.WriteMGFFile(ppChargeClusters);
                    }

                    // Collapses the charge-cluster bins into one precursor-products entry per
                    // precursor, used by the spectrum XML, the binary file and the non-mobility
                    // PKL and MGF outputs.
                    ppList = isotope3D.CollapseCCBins(reporter, ppChargeClusters, _params.BinningIntenThreshold, tpwm, _params.ChromFWHM, configurationXML);
                }
                // PPC Bin process is over
                _reporter.LogOutputMessage(string.Format("Found {0:N0} LE Amrts, {1:N0} HE Amrts", amrts[(int)Function.LE-1].Count, amrts[(int)Function.HE-1].Count));
                this._reporter.LogOutputMessage("");

                // Renumber AMRT and Charge Clusters
                idNumberings = new Tuple<uint, uint>(1, 1);
                for (int func = 0; func < 2; func++)
                {
                    idNumberings = new Tuple<uint, uint>(1, idNumberings.Item2);
                    List<AMRT> amrtList = amrts[func];
                    idNumberings = Renumber(amrtList, idNumberings, (func == 0) ? (Predicate<AMRT>)isIncludedLE : (Predicate<AMRT>)isIncludedHE);
                }

                if (this._params.OutputBinaryFile)
                {
                    _reporter.OutputMessage("Write Binary File");
                    WriteSpectrumBinary(amrts, ppList, ppChargeClusters, chargeOffsets, this._params.IonsToBinary);
                }
                if (this._params.OutputXMLFile)
                {
                    _reporter.OutputMessage("Write Spectrum.xml");
                    SpectrumXMLWriter writer = new SpectrumXMLWriter(this._reporter, this._params);
                    writer.WriteSpectrumXML(amrts, ppList);
                }
                // This condition is the complement of the mobility-only PKL case above, so PKL is
                // written from the bins or from the collapsed list, depending on the mobility and
                // collapse settings.
                if (this._params.OutputPKL && (!this._params.HasMobility || this._params.CollapseChargeClusters))
                {
                    PKLFileWriter writer = new PKLFileWriter(this._reporter, this._params);
                    writer.WritePKLFile(ppList);
                }
                if (this._params.OutputMGF && (!this._params.HasMobility || this._params.CollapseChargeClusters))
                {
                    MGFFileWriter writer = new MGFFileWriter(this._reporter, this._params, this._reader.ProcessingPrograms);
                    writer.WriteMGFFile(ppList);
                }
                // The AMRT CSV is tied to the same flag that created the log file;
                // WriteAllIonsToCSV decides whether excluded AMRTs are written too.
                if (this._params.IsUserOutputEnabled)
                {
                    CSVWriter writer = new CSVWriter(this._reporter, this._params, this._reader, this._isotopeModel);
                    writer.SaveAmrts(amrts, _params.CSVFile, _params.WriteAllIonsToCSV);
                }
            }

            watch.Stop();
            this._reporter.LogOutputMessage(string.Format("Total Time for Peptide3D: {0}", watch.Elapsed));
        }

        /// <summary>
        /// Builds the parameter XML with three sections, one each for AMRT detection, charge-offset
        /// adjustment and binning. Values use the current culture through string formatting, and
        /// some use fixed decimal formats such as F7, F4 or F3.
        /// </summary>
        private string CreateConfigurationXML()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<Peptide3DParameters>");

            // parameters for IA/IAMRT choice
            sb.AppendLine("  <FindAmrtsParams>");

            // Mobility data uses the 4D intensity thresholds and adds the mobility, mass-defect
            // and drift-slope parameters; without mobility only the 3D thresholds and single-ion
            // flags are written.
            if (_params.HasMobility)
            {
                _reporter.LogOutputMessage(" Data contains mobility");
                sb.AppendFormat("    <Param Name=\"HasMobility\" Value=\"True\" /> {0}", Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"LECutoffIntensity\" Value=\"{0}\" /> {1}", _params.Threshold4dLE, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"HECutoffIntensity\" Value=\"{0}\" /> {1}", _params.Threshold4dHE, Environment.NewLine);
                // LE single ions are never allowed, while HE single ions follow the inverse of
                // DisableSingleHE, which agrees with the HE predicate in Process.
                sb.AppendFormat("    <Param Name=\"LEAllowSingleIons\" Value=\"{0}\" /> {1}", false, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"HEAllowSingleIons\" Value=\"{0}\" /> {1}", !(_params.DisableSingleHE), Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"MobilityFWHMStart\" Value=\"{0}\" /> {1}", _params.MobilityFWHMStart.ToString("F7"), Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"MobilityFWHMEnd\" Value=\"{0}\" /> {1}", _params.MobilityFWHMEnd.ToString("F7"), Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"MobilityChannels\" Value=\"{0}\" /> {1}", _params.MobilityChannels, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"binFractionFWHM\" Value=\"{0}\" /> {1}", _params.BinFractionChrFWHM, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"binFractionDrFWHM\" Value=\"{0}\" /> {1}", _params.BinFractionDrFWHM, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"minDeltaMobility\" Value=\"{0}\" /> {1}", _params.MinDeltaMobility, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"useLeMaxCharge\" Value=\"{0}\" /> {1}", _params.UseLeMaxCharge, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"useMassDefectFilter\" Value=\"{0}\" /> {1}", _params.UseMassDefectFilter, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"massDefectFactor\" Value=\"{0}\" /> {1}", _params.MassDefectFactor, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"massDefectOffset\" Value=\"{0}\" /> {1}", _params.MassDefectOffset, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"minPosMassDefectAngle\" Value=\"{0}\" /> {1}", _params.MassDefectMinPosAngle, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"maxNegMassDefectAngle\" Value=\"{0}\" /> {1}", _params.MassDefectMaxNegAngle, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"calcDriftSlope\" Value=\"{0}\" /> {1}", _params.CalcDriftSlope, Environment.NewLine);
                // Slope entries start at index 1, so the index reads as a charge state; a minimum
                // slope is only written when above 0 and a maximum only when below 360, and other
                // values are left out.
                for (int i = 1; i < _params.MinSlopesZ.Count; i++)
                {
                    if (_params.MinSlopesZ[i] > 0) {
                        sb.AppendFormat("    <Param Name=\"MinSlopeZ{0}\" Value=\"{1}\" /> {2}", i.ToString(), _params.MinSlopesZ[i], Environment.NewLine);
                    }
                }
                for (int i = 1; i < _params.MaxSlopesZ.Count; i++)
                {
                    if (_params.MaxSlopesZ[i] < 360)
                    {
                        sb.AppendFormat("    <Param Name=\"MaxSlopeZ{0}\" Value=\"{1}\" /> {2}", i.ToString(), _params.MaxSlopesZ[i], Environment.NewLine);
                    }
                }
            }
            else
            {
                sb.AppendFormat("    <Param Name=\"HasMobility\" Value=\"False\" /> {0}", Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"LECutoffIntensity\" Value=\"{0}\" /> {1}", _params.Threshold3dLE, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"HECutoffIntensity\" Value=\"{0}\" /> {1}", _params.Threshold3dHE, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"LEAllowSingleIons\" Value=\"{0}\" /> {1}", false, Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"HEAllowSingleIons\" Value=\"{0}\" /> {1}", !(_params.DisableSingleHE), Environment.NewLine);
            }

            // The ADC settings and the fraction, mass and intensity limits are written for both
            // mobility and non-mobility data.
            sb.AppendFormat("    <Param Name=\"IsADC\" Value=\"{0}\" /> {1}", _params.IsADC, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"AdcInResponseUnits\" Value=\"{0}\" /> {1}", _params.ADCInResponseUnits ? "true" : "false", Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"AdcAveIonIntensity\" Value=\"{0}\" /> {1}", _params.AdcAveIonIntensity, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"AdcIonOffset\" Value=\"{0}\" /> {1}", _params.AdcIonOffset, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"AdcIntenCalMZ\" Value=\"{0}\" /> {1}", _params.AdcIntenCalMz, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"AdcIntenCalZ\" Value=\"{0}\" /> {1}", _params.AdcIntenCalZ, Environment.NewLine);
            
            sb.AppendFormat("    <Param Name=\"AmrtChFWHMFraction\" Value=\"{0}\" /> {1}", _params.AmrtChFWHMFraction, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"ClusMzFwhmFraction\" Value=\"{0}\" /> {1}", _params.ClusMzFwhmFraction, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"AmrtMzFwhmFraction\" Value=\"{0}\" /> {1}", _params.AmrtMzFwhmFraction, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"ClusDrFwhmFraction\" Value=\"{0}\" /> {1}", _params.ClusDrFwhmFraction, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"LEMinMHPlus\" Value=\"{0}\" /> {1}", _params.MinLEMHPlus.ToString("F4"), Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"HEMinMHPlus\" Value=\"{0}\" /> {1}", _params.MinHEMHPlus.ToString("F4"), Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"LEMinIntensity\" Value=\"{0}\" /> {1}", _params.MinLEIntenThreshold.ToString("F4"), Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"HEMinIntensity\" Value=\"{0}\" /> {1}", _params.MinHEIntenThreshold.ToString("F4"), Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"ReportExcludedPeptides\" Value=\"{0}\" /> ", _params.WriteAllIonsToCSV);
            sb.AppendFormat("    <Param Name=\"LowerC13_C12RatioFactor\" Value=\"{0}\" /> {1}", _params.LowerC13_C12RatioFactor.ToString("F4"), Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"UpperC13_C12RatioFactor\" Value=\"{0}\" /> {1}", _params.UpperC13_C12RatioFactor.ToString("F4"), Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"MaxCPUs\" Value=\"{0}\" /> ", _params.MaxCPUs);
            sb.AppendFormat("    <Param Name=\"IsNegIonMode\" Value=\"{0}\" /> ", _params.IsNegIonMode ? "true" : "false");            
            sb.AppendLine("  </FindAmrtsParams>");

            // parameters for amrt adjustment
            sb.AppendLine("  <AdjustChargeOffsetsParams>");
            sb.AppendFormat("    <Param Name=\"disableZOffset\" Value=\"{0}\" /> {1}", _params.DisableZOffset ? "true" : "false", Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"IsADC\" Value=\"{0}\" /> {1}", _params.IsADC ? "true" : "false", Environment.NewLine);
            sb.AppendLine("  </AdjustChargeOffsetsParams>");

            // parameters for amrt binning
            sb.AppendLine("  <BinAmrtsParams>");

            sb.AppendFormat("    <Param Name=\"binFractionFWHM\" Value=\"{0}\" /> {1}", _params.BinFractionChrFWHM, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"binFractionDrFWHM\" Value=\"{0}\" /> {1}", _params.BinFractionDrFWHM, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"minDeltaMobility\" Value=\"{0}\" /> {1}", _params.MinDeltaMobility, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"MaxCPUs\" Value=\"{0}\" />  {1}", _params.MaxCPUs, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"BinByCharge\" Value=\"{0}\" />  {1}", _params.BinByCharge ? "true" : "false", Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"MaxPrecProductRatio\" Value=\"{0}\" />  {1}", _params.MaxPrecProductRatio, Environment.NewLine);
            sb.AppendFormat("    <Param Name=\"FilterStrongAnchors\" Value=\"{0}\" />  {1}", _params.FilterStrongAnchors ? "true" : "false", Environment.NewLine);

            sb.AppendFormat("    <Param Name=\"RDIFFilter\" Value=\"{0}\" />  {1}", _params.RDIFFilter ? "true" : "false", Environment.NewLine);
            // The RDIF parameter file path is only written when the RDIF filter is on.
            if (_params.RDIFFilter)
            {
                sb.AppendFormat("    <Param Name=\"RDIFParamFile\" Value=\"{0}\" />  {1}", _params.RDIFParamFile, Environment.NewLine);
            }
            
            if (_params.HasMobility)
            {
                sb.AppendFormat("    <Param Name=\"HasMobility\" Value=\"True\" /> {0}", Environment.NewLine);
                // The binning section repeats the mobility FWHM values but formats them with three
                // decimals, while the detection section uses seven.
                sb.AppendFormat("    <Param Name=\"MobilityFWHMStart\" Value=\"{0}\" /> {1}", _params.MobilityFWHMStart.ToString("F3"), Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"MobilityFWHMEnd\" Value=\"{0}\" /> {1}", _params.MobilityFWHMEnd.ToString("F3"), Environment.NewLine);
                sb.AppendFormat("    <Param Name=\"MobilityChannels\" Value=\"{0}\" /> {1}", _params.MobilityChannels, Environment.NewLine);
            }
            else
            {
                sb.AppendFormat("    <Param Name=\"HasMobility\" Value=\"False\" /> {0}", Environment.NewLine);
            }

            sb.AppendLine("  </BinAmrtsParams>");

            sb.AppendLine("</Peptide3DParameters>");

            return sb.ToString();
        }
        /// <summary>
        /// Renumber amrt list when ones are filtered out
        /// </summary>
        private Tuple<uint, uint> Renumber(IEnumerable<AMRT> amrtList, Tuple<uint, uint> startIDs, Predicate<AMRT> isIncluded)
        {
            // Item1 is the next AMRT ID and Item2 the next charge-cluster ID; both are handed out
            // in list order, so the order of amrtList decides the numbering.
            uint amrtID = startIDs.Item1;
            uint clusterID = startIDs.Item2;
            foreach (AMRT amrt in amrtList)
            {
                if (isIncluded(amrt))
                {
                    // An included AMRT takes the next AMRT ID, and each of its charge clusters
                    // takes a consecutive cluster ID.
                    amrt.amrtID = (int)amrtID;
                    amrtID++; // increment
                    // works because chargeClusterID is a reference property
                    foreach (ChargeCluster cc in amrt.chargeClusters)
                    {
                        cc.chargeClusterID = clusterID;
                        clusterID++; // increment
                    }
                }
                else
                {
                    // Excluded AMRTs get -1, which the predicates, the binary writer and the
                    // product filters all treat as not to be written; their clusters keep their
                    // old IDs and do not use up numbers.
                    amrt.amrtID = -1;
                }
            }
            // Returns the next free IDs so the caller can continue numbering clusters in the next
            // list.
            return new Tuple<uint, uint>(amrtID, clusterID);
        }


        private void WriteSpectrumBinary(List<AMRT>[] amrts, List<PrecursorProducts> precursorProducts, List<AmrtChargeClusterProducts> ppChargeClusters,
            double[] chargeOffsets, bool ionsToBinaryFile)
        {
            this._reporter.ReportDescription("Write Binary Spectrum");
            this._reporter.ReportProgress(0);

            // The schema has to list every table before the writer is created, so the set of
            // tables is decided here, before any rows are written.
            DbSchema schema = new DbSchema("Spectrum", 1, 0);

            BinaryFileReader reader = null;
            if (this._reader != null)
            {
                reader = this._reader.FileReader;
            }

            // Chooses which tables are copied as they are from the input archive: a fixed set of
            // detection, calibration, instrument and acquisition tables, with the raw Peak and
            // PeakEx ion tables added only when ionsToBinaryFile is set. Names are matched without
            // regard to case.
            Predicate<string> isValidTableName = delegate(string tableName)
            {
                // whatever table is accepted by this predicate will be written from the original Apex2 archive
                if (String.Compare("PeakDetectResult", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("PeakDetectParameter", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("Calibration", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("LmCalibrator", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("LockMassStick", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("DeIsotopeParameter", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("FunctionParameter", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("InstrumentInfo", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("AcquisitionParameter", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  String.Compare("SwitchList", tableName, StringComparison.OrdinalIgnoreCase) == 0 ||
                  (ionsToBinaryFile && (String.Compare("Peak", tableName, StringComparison.OrdinalIgnoreCase) == 0)) ||
                  (ionsToBinaryFile && (String.Compare("PeakEx", tableName, StringComparison.OrdinalIgnoreCase) == 0)))
                {
                    return true;
                }
                return false;
            };

            // With an input archive the chosen table schemas are copied from it; without one, a
            // minimal set of required tables is declared from the schema types.
            if (reader != null)
            {
                foreach (string tableName in reader.TableNames)
                {
                    if (isValidTableName(tableName))
                    {
                        schema.CopyTableSchema(reader, tableName);
                    }
                }
                schema.AddTableSchema(typeof(ProcessingProgram));
            }
            else
            {
                // add a couple of table required schema
                schema.AddTableSchema(typeof(AcquistionParameters));
                schema.AddTableSchema(typeof(InstrumentInfo));
                schema.AddTableSchema(typeof(FunctionParameter));
                schema.AddTableSchema(typeof(PeakDetectResult));
                schema.AddTableSchema(typeof(PeakDetectParameter));
                schema.AddTableSchema(typeof(ProcessingProgram));
            }
            schema.AddTableSchema(typeof(Talrelor.Schema.ChargeCluster));
            schema.AddTableSchema(typeof(Talrelor.Schema.AMRT));
            // The CCProductSpectrum table is declared only when charge-cluster bins exist, which
            // is the same condition used when its rows are written below.
            if ((ppChargeClusters != null) && (ppChargeClusters.Count > 0))
            {
                schema.AddTableSchema(typeof(CCProductSpectrum));
            }
            schema.AddTableSchema(typeof(ProductSpectrum));
            schema.AddTableSchema(typeof(DeIsotopeResult));
            schema.AddTableSchema(typeof(BinParameter));
            schema.AddTableSchema(typeof(BinResult));
            schema.AddTableSchema(typeof(CSOffset));

            // The using block closes the writer before the final 100% progress report.
            using (BinaryFileWriter writer = new BinaryFileWriter(this._params.SpectrumBinaryFile, schema))
            {
                this._reporter.ReportProgress(10);
                List<ProcessingProgram> programs;
                if (reader != null)
                {
                    foreach (string tableName in reader.TableNames)
                    {
                        if (isValidTableName(tableName))
                        {
                            writer.CopyTable(reader, tableName);
                        }
                    }
                    // processing program
                    programs = new List<ProcessingProgram>(reader.GetRecords<ProcessingProgram>());
                }
                else
                {
                    // create a new table for proccessing program
                    programs = new List<ProcessingProgram>();
                }
                // A new GUID identifies this run and links the ProcessingProgram row to the
                // DeIsotopeResult and BinResult rows below.
                Guid myID = Guid.NewGuid();
                DateTime dt = this._params.BuildDateTime;
                ProcessingProgram processingProgram = new ProcessingProgram
                {
                    program = "Peptide3D",
                    version = this._params.Version,
                    cmdline = this._params.CommandLine,
                    overrideCmdline = this._params.OverrideCommandLine,
                    compileTimeStamp = dt.ToUniversalTime(),
                    processDateTime = DateTime.Now.ToUniversalTime(),
                    ProcessorID = myID
                };
                programs.Add(processingProgram);
                IEnumerable<byte[]> ppPrograms = programs.Select(program => program.ToBinary());
                writer.AddTable<ProcessingProgram>(ppPrograms, (uint)programs.Count);

                DeIsotopeResult dr = new DeIsotopeResult()
                {
                    DeIsotopeResultID = 0,
                    ProcessorID = myID,
                    deIsotopeParameterID = 0,
                    peakDetectResultID = 0,

                    MinLEMHPlus = _params.MinLEMHPlus,
                    MinHEMHPlus = _params.MinHEMHPlus,
                    MinLEIntenThresh = _params.MinLEIntenThreshold,
                    MinHEIntenThresh = _params.MinHEIntenThreshold
                };
                // One DeIsotopeResult row with ID 0 records the mass and intensity limits of this
                // run; the CSOffset rows refer back to it through ID 0.
                writer.AddFixedTable<DeIsotopeResult>(dr.ToEnumerable(), 1);

                int index = 0;
                // Only non-zero offsets become rows, with each row's charge state set to its array
                // index; the ID counter is shared by the lambda, and ToList runs the query once so
                // IDs are numbered from 0 in order.
                if (chargeOffsets.Length > 0)
                {
                    var csOffsets = Enumerable.Range(0, chargeOffsets.Length - 1).Select((i) => new {i=i, offset=chargeOffsets[i]}).Where((a) => a.offset != 0).Select((a) => 
                        {
                            CSOffset csOffst = new CSOffset();
                            csOffst.CSOffsetID = index++;
                            csOffst.DeIsotopeResultID = 0;
                            csOffst.ChargeState = a.i;
                            csOffst.OffsetPPM = a.offset;
                            return csOffst;
                        }).ToList(); // Calling ToList materializes the collection.
                    writer.AddFixedTable<CSOffset>(csOffsets, (uint)csOffsets.Count);
                }
                else
                {
                    // insert empty table
                    List<CSOffset> csOffsets = new List<CSOffset>();
                    writer.AddFixedTable<CSOffset>(csOffsets, (uint)csOffsets.Count);
                }

                BinParameter bp = new BinParameter()
                {
                    binParameterID = 0,
                    rtBinWindowFractionFWHM = (float)_params.BinFractionChrFWHM,
                    binIntensityThreshold = _params.BinningIntenThreshold
                };
                // BinParameter and BinResult take the bin fraction and drift offset stored by
                // Process, which are the binning step's results when binning ran and the input
                // values otherwise.
                writer.AddFixedTable<BinParameter>(bp.ToEnumerable(), 1);

                BinResult br = new BinResult()
                {
                    BinResultID = 0,
                    ProcessorID = myID,
                    BinParameterID = 0,
                    RtBinWindowFractionFWHM = (float)_params.BinFractionChrFWHM,
                    DriftLowHighOffset = (float)_params.DriftLowHighOffset
                };
                writer.AddFixedTable<BinResult>(br.ToEnumerable(), 1);

                // The array from Process always holds the two function lists, so this branch runs
                // there.
                if (amrts.Count() > 0)
                {
                    // AMRT and cluster counts are computed first, with the same filter as the row
                    // queries below, because the writer is given the row count together with the
                    // rows.
                    uint count = 0;
                    uint clusterCount = 0;
                    uint amrtCount = 0;
                    foreach (List<AMRT> amrtList in amrts)
                    {
                        foreach (AMRT amrt in amrtList)
                        {
                            if (amrt.amrtID >= 0 && amrt.isGood)
                            {
                                amrtCount++;
                                clusterCount += (uint)amrt.chargeClusters.Count;
                                foreach (ChargeCluster cluster in amrt.chargeClusters)
                                {
                                    count += (uint)cluster.isotopes.Count;
                                }
                            }
                        }
                    }

                    this._reporter.ReportProgress(20);

                    // Each Select wraps the previous anonymous object in a new one, so the
                    // original pair sits at a.a.a.a.a and the cluster at a.a.a.a; func 0 marks LE
                    // clusters as precursors. The isotope IDs, numbers and corrected intensities
                    // are copied into arrays in matching order.
                    var ChargeClusterList = Enumerable.Range(0, amrts.Count()).SelectMany(func => amrts[func], (func, amrt) => new {func, amrt}).
                        Where(a => a.amrt.amrtID >= 0 && a.amrt.isGood).
                        SelectMany(a => a.amrt.chargeClusters, (a, chargeCluster) => new {a, chargeCluster}).
                        Select(a => new {a, isoIDs = a.chargeCluster.isotopes.Select(iso => (int)iso.isotopeID).ToArray()}).  
                        Select(a => new {a, isoNums = a.a.chargeCluster.isotopes.Select(iso => iso.isotopeNumber).ToArray()}).
                        Select(a => new {a, correctedCounts = a.a.a.chargeCluster.isotopes.Select(iso => iso.intenCorrected).ToArray()}).
                        Select(a => new Talrelor.Schema.ChargeCluster
                        {
                            clusterID = (int)a.a.a.a.chargeCluster.chargeClusterID,
                            amrtID = a.a.a.a.a.amrt.amrtID,
                            isPrecursor = (a.a.a.a.a.func==0),
                            charge = (byte)a.a.a.a.chargeCluster.charge,
                            counts = (float)System.Math.Round(a.a.a.a.chargeCluster.counts),
                            response = (float)System.Math.Round(a.a.a.a.chargeCluster.intensity),
                            errCounts = (float)a.a.a.a.chargeCluster.errorCounts,
                            errResponse = (float)a.a.a.a.chargeCluster.errorIntensity,

                            mhPlus = a.a.a.a.chargeCluster.MHPlus,
                            errMHPlus = a.a.a.a.chargeCluster.errorMHPlus,
                            rt = (float)a.a.a.a.chargeCluster.retTime,
                            errRt = (float)a.a.a.a.chargeCluster.errorRetTime,
                            Drift = a.a.a.a.chargeCluster.Mobility,
                            errDrift = a.a.a.a.chargeCluster.errorMobility,
                            fwhm = (float)a.a.a.a.chargeCluster.fwhm,
                            DriftFwhm  = a.a.a.a.chargeCluster.MobilityFWHM,
                            sigmaAMU = a.a.a.a.chargeCluster.sigmaAMU,
                            liftOffRT = (float)a.a.a.a.chargeCluster.liftOffRT,
                            inflectionUpRT = (float)a.a.a.a.chargeCluster.infUpRT,
                            inflectionDownRT = (float)a.a.a.a.chargeCluster.infDownRT,
                            touchdownRT = (float)a.a.a.a.chargeCluster.touchDownRT,
                            isotopeIDs = a.a.a.isoIDs,
                            isotopeNumbers = a.a.isoNums,
                            correctedCounts = a.correctedCounts
                        }.ToBinary());

                    writer.AddTable<Talrelor.Schema.ChargeCluster>(ChargeClusterList, clusterCount);
                    this._reporter.ReportProgress(50);

                    // AMRT rows use the same filter as the cluster rows, so every written cluster
                    // refers to a written AMRT; the two functions can share an AMRT ID, and
                    // isPrecursor tells them apart.
                    var myAMRTList =  Enumerable.Range(0, amrts.Count()).SelectMany(func => amrts[func], (func, amrt) => new { func, amrt }).
                        Where(a => a.amrt.amrtID >= 0 && a.amrt.isGood).
                        Select(a => new Talrelor.Schema.AMRT
                        {
                            amrtID = a.amrt.amrtID,
                            isPrecursor = (a.func == 0),
                            aveCharge = a.amrt.averageCharge,
                            counts = (float)System.Math.Round(a.amrt.counts),
                            response = (float)System.Math.Round(a.amrt.intensity),
                            errCounts = a.amrt.errorCounts,
                            errResponse = a.amrt.errorIntensity,

                            mhPlus = a.amrt.MHPlus,
                            errMHPlus = a.amrt.errorMHPlus,
                            rt = a.amrt.retTime,
                            errRt = a.amrt.errorRetTime,
                            fidDrift = a.amrt.mobilityMostIntenseIon,
                            fidCharge = (byte)a.amrt.chargeMostIntenseIon,
                            errDrift = a.amrt.errorMobilityMostIntenseIon,
                            fwhm = a.amrt.fwhm,
                            DriftFwhm = a.amrt.mobilityFWHM,
                            sigmaAMU = a.amrt.sigmaAMU,
                            liftOffRT = a.amrt.liftOffRT,
                            inflectionUpRT = a.amrt.infUpRT,
                            inflectionDownRT = a.amrt.infDownRT,
                            touchdownRT = a.amrt.touchDownRT,
                            Display = true
                        });
                    writer.AddFixedTable<Talrelor.Schema.AMRT>(myAMRTList, amrtCount);

                    this._reporter.ReportProgress(75);

                    if ((ppChargeClusters != null) && (ppChargeClusters.Count > 0))
                    {
                        // CCProductSpectrumID,	PrecursorChargeClusterID
                        // Each ppChargeCluster has a precursor
                        //    and a list of CCProducts;s (precursor charge cluster + list of products for that precursor chargecluster)
                        //       each of those has a precursor charge cluster (same as precursor above) and a list of  Products ( AMRT[])
                        List<byte[]> ppChargeClusterProducts = ppChargeClusters.Where(ppCC => (ppCC.Precursor.amrtID >= 0 && ppCC.Precursor.isGood)).
                           SelectMany(ppCC => ppCC.CCProducts, (ppCC, ccProd) => new { ppCC, ccProd }).
                           Where(a => a.ccProd.Products != null && a.ccProd.Products.Length > 0).
                           Select(a => new { a, prodIds = a.ccProd.Products.Where(p => p.Product.amrtID >= 0 && p.Product.isGood).Select(p => p.Product.amrtID).ToArray() }).
                           Where(a => a.prodIds.Length > 0).
                           Select(a => new CCProductSpectrum
                           {
                               precursorChargeClusterID = (int)a.a.ccProd.PrecursorCC.chargeClusterID,
                               productIDs = a.prodIds
                           }.ToBinary()).ToList();
                           // The row count is taken from the materialised list, since products are
                           // filtered inside the query.
                           writer.AddTable<CCProductSpectrum>(ppChargeClusterProducts, (uint)ppChargeClusterProducts.Count);
                    }

                    // Products are List<PrecursorProduct against each amrt (precursor)
                    List<byte[]> ppProductsList = precursorProducts.Where( pp => (pp.Products != null && pp.Products.Length > 0)).
                        Select(pp => new { pp, prodIds = pp.Products.Where(p => p.amrtID >= 0 && p.isGood).Select(p => p.amrtID).ToArray() }).Where(a => a.prodIds.Length > 0).
                        Select(a => new ProductSpectrum {
                            precursorAmrtID = a.pp.Precursor.amrtID,
                            productIDs = a.prodIds
                        }.ToBinary()).ToList();
                    writer.AddTable<ProductSpectrum>(ppProductsList, (uint)ppProductsList.Count);

                    this._reporter.ReportProgress(99);
                }
            }
            this._reporter.ReportProgress(100);
        }
      
        public void Dispose()
        {
            // Only the log writer is released here; the reader, reporter and isotope model are
            // left as they are.
            GC.SuppressFinalize(this);
            if (_log != null)
            {
                _log.Dispose();
                _log = null;
            }
        }

        /// <summary>
        /// Null when user output is disabled or after Dispose.
        /// </summary>
        StreamWriter _log;
        IIsotopeModel _isotopeModel;
        InputParams _params;
        /// <summary>
        /// Set by Process and then used by the output writers and WriteSpectrumBinary for the
        /// source archive tables.
        /// </summary>
        ApexBinaryReader _reader;
        /// <summary>
        /// Created at the start of Process; CreateConfigurationXML and WriteSpectrumBinary use it,
        /// so neither works before Process has set it.
        /// </summary>
        StatusReporterAdapter _reporter;
    }
}
