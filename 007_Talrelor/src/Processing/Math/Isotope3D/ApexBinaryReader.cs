/*
 * Loads one binary results file eagerly in the constructor and keeps its contents in memory for
 * the IApexReader accessors. Initialize reads processing programs, then peaks, which are
 * optionally clipped to a retention-time window, converted to MassPeak and split four ways by
 * energy function and by whether any filter flag is set. It then groups switch-list rows, builds
 * PeakEx lookup arrays indexed by PeakID, and builds lock-mass calibrators that all share one
 * machine calibration. The getters return the internal lists and arrays themselves, so a caller's
 * edits change what later callers see.
 */
using System;
using System.Collections.Generic;
using Talrelor.Processing.Math.Models;
using Talrelor.Schema;
using Talrelor.Utilities;
using System.Linq;
using BinaryFormat;

namespace Talrelor.Processing.Math.Isotope3D
{
    class ApexBinaryReader : IApexReader
    {
        private float? _minRT;
        private float? _maxRT;

        /// <summary>
        /// With no retention-time window both bounds stay null, so every peak is kept.
        /// </summary>
        public ApexBinaryReader(String filename)
        {
            _filename = filename;
            Initialize();
        }

        /// <summary>
        /// The filename and both bounds must be assigned before Initialize, because Initialize
        /// reads them to open the file and build the range filter.
        /// </summary>
        public ApexBinaryReader(String filename, float minRT, float maxRT)
        {
            _filename = filename;
            _minRT = minRT;
            _maxRT = maxRT;
            Initialize();
        }

        public List<ProcessingProgram> ProcessingPrograms { get; set; }

        public BinaryFileReader FileReader
        {
            get{ return _reader; }
        }

        public List<Calibrator> Calibrators
        {
            get{ return _calibrators; }
        }

        public bool HasPeakProfile
        {
            get{ return true; }
        }

        public bool HasClusterProfile
        {
            get{ return false; }
        }
        
        /// <summary>
        /// Any function other than LE falls through to the HE list.
        /// </summary>
        public List<MassPeak> GetIons(Function func)
        {
            if (func == Function.LE)
                return _le;
            else
                return _he;
        }

        public List<MassPeak> GetFilteredIons(Function func)
        {
            if (func == Function.LE)
                return _leFiltered;
            else
                return _heFiltered;
        }

        public PeakEx[] GetPeakEx(Function func)
        {
            if (func == Function.LE)
                return _lePeakEx;
            else
                return _hePeakEx;
        }       
        
        public void ExcludeIons(String filename)
        {         
        }

        private void Initialize()
        {
            _reader = new BinaryFileReader(_filename);

		    // Processing Programs
		    ProcessingPrograms = _reader.ReadTable<ProcessingProgram>().ToList();

            // Figure out what function to use to filter the results
            Func<Peak, bool> IsInRange;
            // The bounds are copied into locals so each lambda tests a plain float; both ends are
            // inclusive, so a window of 10 to 20 keeps peaks at exactly 10 and 20.
            if (_minRT != null)
            {
                float minRT = _minRT.Value;

                if (_maxRT != null)
                {
                    float maxRT = _maxRT.Value;
                    IsInRange = (p) => (p.retTime >= minRT) && (p.retTime <= maxRT);
                }
                else
                {
                    IsInRange = (p) => (p.retTime >= minRT);
                }
            }
            else if (_maxRT != null)
            {
                float maxRT = _maxRT.Value;
            
                IsInRange = (p) => (p.retTime <= maxRT);
            }
            else
            {
                IsInRange = (p) => true;
            }

            // The query is lazy: filtering and conversion run inside the foreach below, so a peak
            // with an invalid function throws only after earlier peaks were already added to the
            // lists. MassSD converts the ppm error to m/z units, e.g. 5 ppm at m/z 1000 gives
            // 0.005.
            var peaksWithFunction = _reader.ReadTable<Peak>()
                .Where(peak => IsInRange(peak))
                .Select(peak => Tuple.Create(peak.function, new MassPeak()
                {
                    MassPeakID = (uint)peak.PeakID,
                    MassIndex = peak.fractionalIndex,
                    MassIndexSD = peak.errMzPpm,
                    accurateM_z = peak.m_z,
                    Mass = peak.m_z,
                    uncalibratedM_z = peak.m_zUnCal,
                    MassSD = peak.errMzPpm * peak.m_z * 1e-6,
                    MSPeakWidth = peak.sigmaAmu,
                    Intensity = peak.response,
                    IntensitySD = peak.errIntensity,
                    Counts = peak.response,
                    CountsSD = peak.errIntensity,
                    RetentionTime = peak.retTime,
                    RetentionTimeSD = peak.errRetTime,
                    RetentionTimeFWHM = peak.fwhm,
                    RetentionTimeStart = peak.liftOffRt,
                    RetentionTimeEnd = peak.touchDownRt,
                    RetentionTimeInflectionUp = peak.infUpRt,
                    RetentionTimeInflectionDown = peak.infDownRt,
                    filterFlags = peak.filterReason,
                    DriftTime = peak.drift,
                    DriftTimeSD = peak.errDrift,
                    DriftTimeStart = peak.driftLiftOff,
                    DriftFWHM = peak.driftFwhm,
                    DriftTimeEnd = peak.driftTouchDown,
                    IsSaturated = peak.isSaturated,
                    ChrSNR = peak.chrSNR,
                    MsSNR = peak.msSNR,
                    DrSNR = peak.drSNR
                }));

            foreach (var peakWithFunction in peaksWithFunction)
            {
                // Function 1 goes to the LE lists and 2 to the HE lists; a filterFlags value of
                // zero means the peak passed, and any other value sends it to the filtered list.
                if (peakWithFunction.Item1 == 1)
                {
                    if (peakWithFunction.Item2.filterFlags == 0)
                        _le.Add(peakWithFunction.Item2);
                    else
                        _leFiltered.Add(peakWithFunction.Item2);
                }
                else if (peakWithFunction.Item1 == 2)
                {
                    if (peakWithFunction.Item2.filterFlags == 0)
                        _he.Add(peakWithFunction.Item2);
                    else
                        _heFiltered.Add(peakWithFunction.Item2);
                }
                else
                    throw new ArgumentOutOfRangeException("function", peakWithFunction.Item1,
                                                          "invalid energy function");
            }
            
            // Switch lists are read only when the table exists; otherwise _switchList stays the
            // empty dictionary it was created with.
            if (_reader.HasTable("SwitchList"))
            {
                Dictionary<int, List<SwitchList>> switchDict =
                    _reader.ReadTable<SwitchList>().GroupBy(x => x.functionIndex).ToDictionary(x => x.Key,
                                                                                               x => x.ToList());
                foreach (KeyValuePair<int, List<SwitchList>> v in switchDict)
                {
                    // Sorts each function's rows by ascending scanTimeMin; the sign of the
                    // difference is the comparison result, so equal times compare as 0.
                    v.Value.Sort((x, y) => System.Math.Sign(x.scanTimeMin - y.scanTimeMin));
                }

                _switchList = switchDict;
            }

            List<Tuple<int, PeakEx>> peakExes = _reader.ReadTable<PeakEx>().Select(
                peak => Tuple.Create(peak.function, peak)).ToList();

            // A first pass finds the highest PeakID per function so each lookup array can be sized
            // to hold it; here, unlike the peak split above, every function other than 1 counts as
            // HE instead of throwing.
            int maxIdLe = 0;
            int maxIdHe = 0;

            foreach (var item in peakExes)
            {
                if (item.Item1 == 1)
                {
                    if (item.Item2.PeakID > maxIdLe)
                        maxIdLe = item.Item2.PeakID;
                }
                else
                {
                    if (item.Item2.PeakID > maxIdHe)
                        maxIdHe = item.Item2.PeakID;
                }
            }

            // Arrays are sized max + 1 so PeakID can be used directly as the index, e.g. LE ids 0,
            // 3 and 7 give length 8 with slots 1, 2, 4, 5 and 6 left null. With no rows for a
            // function the array has length 1.
            _lePeakEx = new PeakEx[maxIdLe + 1];
            _hePeakEx = new PeakEx[maxIdHe + 1];

            foreach (var item in peakExes)
            {
                if (item.Item1 == 1)
                    _lePeakEx[item.Item2.PeakID] = item.Item2;
                else
                    _hePeakEx[item.Item2.PeakID] = item.Item2;
            }

            // get calibrators
            var cal = _reader.GetRecords<Calibrations>().Where(record => record.isMachineCal).FirstOrDefault();
            // Only the first record flagged isMachineCal is used; with none, the
            // default-constructed MachineCal is kept. This one object is shared by every
            // calibrator built below.
            MachineCal machineCal = new MachineCal();
            if (cal != null)
            {
                machineCal.C0 = cal.c0;
                machineCal.C1 = cal.c1;
                machineCal.C2 = cal.c2;
                machineCal.C3 = cal.c3;
                machineCal.C4 = cal.c4;
                machineCal.C5 = cal.c5;
                machineCal.C6 = cal.c6;
                machineCal.CalOrder = cal.calOrder;
                machineCal.IsRootCal = cal.isRootCal;
                machineCal.StdDev = cal.stdDev;
            }
            
            foreach (LmCalibrator record in _reader.GetRecords<LmCalibrator>())
            {
                int id = record.lmCalibratorID;
                // The list is grown to id + 1 so calibrators can arrive in any id order and still
                // be stored at their own id.
                if (_calibrators.Count <= id)
                {
                    _calibrators.Resize(id + 1);
                }
                _calibrators[id] = new Calibrator 
                {
                    charge = record.charge,
                    isApplied = record.applied,
                    TargetMass = record.mz,
                    NewCorrection = true,
                    MachineCal = machineCal
                };
            }

            // Sticks are grouped by calibrator id; each id is expected to match a calibrator
            // created in the loop above.
            var lmScans = _reader.GetRecords<LockMassStick>().GroupBy(record => record.lmCalibratorID);
            foreach (var g in lmScans)
            {
                int id = g.Key;
                foreach (LockMassStick stick in g)
                {
                    // Each scan stores the time, the relative mass error 1 - target/measured and 1
                    // + correctionFactor; e.g. target 500 and measured 500.005 give about 1.0e-5,
                    // that is 10 ppm.
                    _calibrators[id].Scans.Add(
                        new Calibrator.Scan(
                            stick.time, 
                            1 - (_calibrators[id].TargetMass / stick.MeasuredMass), 
                            1 + stick.correctionFactor
                        )
                    );
                }
            }
        }

        private readonly List<Calibrator> _calibrators = new List<Calibrator>();
        private readonly List<MassPeak> _he = new List<MassPeak>();
        private readonly List<MassPeak> _le = new List<MassPeak>();
        private readonly List<MassPeak> _leFiltered = new List<MassPeak>();
        private readonly List<MassPeak> _heFiltered = new List<MassPeak>();
        private BinaryFileReader _reader;
        private String _filename;
        /// <summary>
        /// Keyed by functionIndex, with each list sorted by scan time in Initialize.
        /// </summary>
        Dictionary<int, List<SwitchList>> _switchList = new Dictionary<int,List<SwitchList>>();
        /// <summary>
        /// Indexed directly by PeakID; gaps between ids hold null.
        /// </summary>
        private PeakEx[] _lePeakEx;
        private PeakEx[] _hePeakEx;
    }
}
