using System.Collections.Generic;
using System.Linq;
using Talrelor.Schema;
using BinaryFormat;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Processing.Math.Models;
using AMRT = Talrelor.Schema.AMRT;

namespace Talrelor.IADBs
{
	/// <summary>
	/// Class for seen mass ion data
	/// This is the basic class for IADB data storage in memory
	/// </summary>
	public class AmrtData
	{
		/// <summary>
		/// Converts a Gaussian sigma to full width at half maximum: 2*sqrt(2*ln 2). For example,
		/// sigma 0.01 Da gives an FWHM of 0.0235 Da.
		/// </summary>
		private const double FWHMPerSigma = 2.3548200450309493;
		private State _status;
		/// <summary>
		/// Set only on clones made by LinkCharge. It points back to the source bin, so that clone
		/// shares Status with it.
		/// </summary>
		private AmrtData _original;
		private static readonly PeptideIsotopeModel _isoModel = new PeptideIsotopeModel();
		/// <summary>
		/// Constructor for object to be used in building bins from lists or arrays of other objects
		/// </summary>
		public AmrtData()
		{
			// Goes through the Status setter. With _original null here, it writes _status.
			Status = State.Free;
		}

		/// <summary>
		/// Constructor for a new bin object. Does not link to a precursor
		/// </summary>
		/// <param name="id">Unique (within the database) bin identifier</param>
		/// <param name="mass">Calibrated monoisotopic mass (Da)</param>
		/// <param name="retT">Apex elution time (min)</param>
		/// <param name="counts">Integrated raw ion counts (unknown charge state)</param>
		/// <param name="response">Integrated response counts (intensity, unknown charge state)</param>
		/// <param name="aveCharge">Average charge observed</param>
		/// <param name="fidZ">Fiducial charge (charge of the ion that represents this bin)</param>
		/// <param name="fwhmIn">Chromatographic peak width as defined by inflection points</param>
		/// <param name="liftOff">Time (min) where peak count signal begins to rise</param>
		/// <param name="infUp">Leading inflection point elution time (min)</param>
		/// <param name="infDown">Following inflection point elution time (min)</param>
		/// <param name="touchDown">Time where peak count signal falls below LO signal level</param>
		/// <param name="ifraction">Fractionation number (1 through n) for original data, -1 if no fractionation</param>
		/// <param name="iNumFrac">Total number of fractions (0 if no fractionation)</param>
		public AmrtData(int id, double mass, float retT, int counts, int response,
			float aveCharge, int fidZ, float fwhmIn, float liftOff, float infUp, float infDown, float touchDown,
			int ifraction, int iNumFrac)
		{
			ID = id;
			MassCal = mass;
			MassOrig = mass;
			RetT = retT;
			Counts = counts;
			Response = response;
			Charge = aveCharge;
			FidZ = fidZ;
			Fwhm = fwhmIn;
			LoRT = liftOff;
			InfUpRT = infUp;
			InfDownRT = infDown;
			TdRT = touchDown;
			iFrac = ifraction;
			numFrac = iNumFrac;
			Status = State.Free;
		}

		/// <summary>
		/// Constructor for a new bin object. Does not link to a precursor
		/// </summary>
		/// <param name="amrtBin">Bin record to copy the ion values from</param>
		public AmrtData(AMRT amrtBin)
		{
			ID = amrtBin.amrtID;
			IsLE = amrtBin.isPrecursor;
			Charge = amrtBin.aveCharge;
			Counts = amrtBin.counts;
			errCounts = amrtBin.errCounts;
			Response = amrtBin.response;
			errResponse = amrtBin.errResponse;
			MassOrig = amrtBin.mhPlus;
			MassCal = amrtBin.mhPlus;
			errMHPlus = amrtBin.errMHPlus;
			RetT = amrtBin.rt;
			errRetT = amrtBin.errRt;
			Mobility = (float)amrtBin.fidDrift;
			FidZ = amrtBin.fidCharge;
			MobilitySD = (float)amrtBin.errDrift;
			Fwhm = amrtBin.fwhm;
			LoRT = amrtBin.liftOffRT;
			InfUpRT = amrtBin.inflectionUpRT;
			InfDownRT = amrtBin.inflectionDownRT;
			TdRT = amrtBin.touchdownRT;
			iFrac = -1;
			numFrac = 0;
			IsIon = false;

			// The record stores sigma, but this class keeps the mass spread as an FWHM.
			MassFwhm = amrtBin.sigmaAMU * FWHMPerSigma;
		}

		private double MHPlusToMz(double mhPlus, int charge, int isotope)
		{
			// 1.007276466 is the proton mass and 1.0033548378 the spacing between isotope peaks.
			// For example, MH+ 1001.0 at charge 2, isotope 0, gives (1001.0 - 1.007276466) / 2 +
			// 1.007276466 = 501.003638233.
			return (mhPlus - 1.007276466 + 1.0033548378 * isotope) / charge + 1.007276466;
		}

		private double MzToMHPlus(double m_z, int charge, int isotope)
		{
			// Inverse of MHPlusToMz. A positive isotope index moves the result down to the
			// monoisotopic MH+.
			return (m_z - 1.007276466) * charge - 1.0033548378 * isotope + 1.007276466;
		}

		/// <summary>
		/// Makes a clone that re-expresses this bin at newCharge, keeping the same m/z peak. The
		/// clone's Status reads and writes this bin's state, so matching either one marks both.
		/// </summary>
		public AmrtData LinkCharge(int newCharge, int newHEID)
		{
			// MemberwiseClone is shallow. Clusters and any other reference fields stay shared with
			// this bin.
			AmrtData newBin = (AmrtData)this.MemberwiseClone();
			newBin.ID = newHEID;
			// Points to the root bin, so a clone of a clone shares state with the root bin and
			// every other clone linked to it.
			newBin._original = this._original ?? this;

			// use m/z of FidMh+1
			double m_z = MassOrig;
			// The test uses the average Charge, but the conversion uses FidZ. A bin with an
			// average charge of 1 or less keeps MassOrig unchanged as the m/z.
			if (Charge > 1)
				m_z = MHPlusToMz(MassOrig, FidZ, 0);

			double mhPlusNewCharge = MzToMHPlus(m_z, newCharge, 0);

			// modify MH+ only, isotope will not be changed so MassOrig and MassCal will be the same
			IIsotopePattern pattern = _isoModel.GetIsotopePatternByMass(mhPlusNewCharge);
			int iToModel = pattern.ModelFiducialIonIsotope();
			if (iToModel > 0) // not the monoisotopic, so re-calc
				mhPlusNewCharge = MzToMHPlus(m_z, newCharge, iToModel);
			// else already the monoisotopic, keep that one

			// use the same m_z to preserve modified ion's mass
			// Since the same site is always modified, we want the final charge state to always represent the same m_z peak,
			// regardless of the intensity distribution along charge state,
			// so always use the same re-calculated isotopic peak
			newBin.MassOrig = newBin.MassCal = mhPlusNewCharge;

			return newBin;
		}

		/// <summary>
		/// Gets or sets number of precursors linked to this ion (m_z groups such as 1+, 2+, 3+, etc.)
		/// If one ion is present with 3 charges, that will yield 3 "Precursor" non-ion entities.
		/// </summary>
		public int NumIons { get; set; }

		/// <summary>
		/// Gets or sets how this ion is related to MS/MS (used in ion accounting to say identified is better than matched)
		/// </summary>
		public State Status
		{
			// Linked clones never use their own _status, so state set through any clone is seen by
			// the original and by every clone linked to it.
			get
			{
				if (_original == null)
				{
					return _status;
				}
				return _original._status;
			}
			set
			{
				if (_original != null)
					_original._status = value;
				else
					_status = value;
			}
		}
		/// <summary>
		/// Gets unique id for linked bin
		/// </summary>
		public int ID { get; private set; }
		/// <summary>
		/// Gets unique id for any "original" ion corresponding to this linked bin
		/// </summary>
		public int OriginalID
		{
			// Stays the same for the source bin and every clone linked to it, while ID differs per
			// clone.
			get
			{
				if (_original == null)
					return ID;
				return _original.ID;
			}
		}
		/// <summary>
		/// Gets if this bin is a precursor
		/// </summary>
		public bool IsLE { get; private set; }
		/// <summary>
		/// Gets if this instance describes an actual ion (it has values for drift, PARENT_RT_DURATION, PARENT_RT_START, etc.)
		/// Does not indicate if it is a precursor ion (which also describes an ion)
		/// </summary>
		public bool IsIon { get; private set; }
		/// <summary>
		/// Gets or sets calibrated monoisotopic mass (Da)
		/// </summary>
		public double MassCal { get; set; }
		/// <summary>
		/// Gets or sets uncalibrated monoisotopic mass (Da)
		/// </summary>
		public double MassOrig { get; set; }
		/// <summary>
		/// 3DPeak-generated error for monoisotopic mass
		/// </summary>
		public double errMHPlus { get; set; }
		/// <summary>
		/// Gets or sets apex elution time (min)
		/// </summary>
		public float RetT { get; set; }
		/// <summary>
		/// 3DPeak-generated error for RetT
		/// </summary>
		public float errRetT { get; set; }
		/// <summary>
		/// Gets integrated ion counts
		/// </summary>
		public float Counts { get; private set; }
		/// <summary>
		/// 3DPeak-generated error for Counts
		/// </summary>
		public float errCounts { get; set; }
		/// <summary>
		/// Gets ion signal intensity
		/// </summary>
		public float Response { get; private set; }
		/// <summary>
		/// 3DPeak-generated error for intensity
		/// </summary>
		public float errResponse { get; set; }
		/// <summary>
		/// Gets or sets average charge
		/// </summary>
		public float Charge { get; set; }
		/// <summary>
		/// Gets the ion's fiducial charge (aka representative charge)
		/// </summary>
		public int FidZ { get; private set; }
		/// <summary>
		/// Gets the ion's elution region width
		/// </summary>
		public float Fwhm { get; private set; }
		/// <summary>
		/// Gets elution initiation time
		/// </summary>
		public float LoRT { get; private set; }
		/// <summary>
		/// Gets elution inflection time (leading edge)
		/// </summary>
		public float InfUpRT { get; private set; }
		/// <summary>
		/// Gets elution inflection time (trailing edge)
		/// </summary>
		public float InfDownRT { get; private set; }
		/// <summary>
		/// Gets elution end time
		/// </summary>
		public float TdRT { get; private set; }
		/// <summary>
		/// Gets or sets originating file's fraction number (if ion is in first file, fraction number = 1)
		/// </summary>
		public int iFrac { get; set; }
		/// <summary>
		/// Gets the number of fractions in the originating file (0 if 1-dimensional experiment)
		/// </summary>
		public int numFrac { get; set; }
		/// <summary>
		/// Gets or sets centroided drift time (ms)
		/// </summary>
		public float Mobility { get; set; }
		/// <summary>
		/// Gets or sets ion drift time SD
		/// </summary>
		public float MobilitySD { get; set; }
		/// <summary>
		/// Gets or sets mass FWHM
		/// </summary>
		public double MassFwhm { get; set; }

		/// <summary>
		/// Gets if this instance links a member of a charge cluster to a precursor
		/// </summary>
		public bool IsLinked
		{
			get
			{
				if (_original == null)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Gets or sets a list of tolerance values and ion data
		/// </summary>
		public List<ChargeCluster> Clusters { get; set; }

		/// <summary>
		/// Gets a list of spectrum precursors (identified ions) to integrate child mass data to
		/// </summary>
		/// <param name="reader">Binary database reader</param>
		/// <returns></returns>
		public static IEnumerable<AmrtData> ReadFromBinary(BinaryFileReader reader)
		{
			// The field readers are fetched once before the loop and reused for every record. A
			// missing field would fail before any record is read.
			BinaryFileReader.FieldReaderHandler<int> idReader = reader.GetIntFieldReader("AMRT", "AmrtID");
			BinaryFileReader.FieldReaderHandler<bool> isLEReader = reader.GetBoolFieldReader("AMRT", "IsPrecursor");
			BinaryFileReader.FieldReaderHandler<float> avgChargeReader = reader.GetFloatFieldReader("AMRT", "AverageCharge");
			BinaryFileReader.FieldReaderHandler<float> countReader = reader.GetFloatFieldReader("AMRT", "Counts");
			BinaryFileReader.FieldReaderHandler<double> massReader = reader.GetDoubleFieldReader("AMRT", "MHPlus");
			BinaryFileReader.FieldReaderHandler<float> retReader = reader.GetFloatFieldReader("AMRT", "RetentionTime");
			BinaryFileReader.FieldReaderHandler<double> driftReader = reader.GetDoubleFieldReader("AMRT", "FidDrift");
			BinaryFileReader.FieldReaderHandler<double> errDriftReader = reader.GetDoubleFieldReader("AMRT", "ErrDrift");
			BinaryFileReader.FieldReaderHandler<int> fidChargeReader = reader.GetIntFieldReader("AMRT", "FidCharge");
			BinaryFileReader.FieldReaderHandler<float> fwhmReader = reader.GetFloatFieldReader("AMRT", "FWHM");
			BinaryFileReader.FieldReaderHandler<float> LORTReader = reader.GetFloatFieldReader("AMRT", "LiftOffRT");
			BinaryFileReader.FieldReaderHandler<float> UpRTReader = reader.GetFloatFieldReader("AMRT", "InflectionUpRT");
			BinaryFileReader.FieldReaderHandler<float> DownRTReader = reader.GetFloatFieldReader("AMRT", "InflectionDownRT");
			BinaryFileReader.FieldReaderHandler<float> TDRTReader = reader.GetFloatFieldReader("AMRT", "TouchDownRT");
			BinaryFileReader.FieldReaderHandler<double> sigmaAMUReader = reader.GetDoubleFieldReader("AMRT", "sigmaAMU");


			BinaryFileReader.FieldReaderHandler<float> intensityReader = reader.GetFloatFieldReader("AMRT", "Response");
			BinaryFileReader.FieldReaderHandler<float> errCountsReader = reader.GetFloatFieldReader("AMRT", "ErrCounts");
			BinaryFileReader.FieldReaderHandler<float> errResponseReader = reader.GetFloatFieldReader("AMRT", "ErrResponse");
			BinaryFileReader.FieldReaderHandler<double> errMHPlusReader = reader.GetDoubleFieldReader("AMRT", "ErrMHPlus");
			BinaryFileReader.FieldReaderHandler<float> errRetTReader = reader.GetFloatFieldReader("AMRT", "ErrRetentionTime");


			// The iterator is lazy, so records are read only while the caller enumerates, and the
			// reader must stay open until then.
			foreach (BinaryFileReader.RecordReader rr in reader.GetRecords("AMRT")) // iterate over bins (m_z scale)
			{
				// The parameterless constructor sets Status to Free. IsIon is left at false.
				AmrtData spec = new AmrtData();
				spec.ID = idReader(rr);
				spec.IsLE = isLEReader(rr);
				spec.Charge = avgChargeReader(rr);
				spec.Counts = countReader(rr);
				spec.Response = intensityReader(rr);				// integrated intensity
				spec.errCounts = errCountsReader(rr);
				spec.errResponse = errResponseReader(rr);
				spec.MassOrig = spec.MassCal = massReader(rr);
				spec.errMHPlus = errMHPlusReader(rr);
				spec.RetT = retReader(rr);
				spec.errRetT = errRetTReader(rr);
				spec.Mobility = (float)driftReader(rr);
				spec.FidZ = fidChargeReader(rr);
				spec.MobilitySD = (float)errDriftReader(rr);
				spec.Fwhm = fwhmReader(rr);
				spec.LoRT = LORTReader(rr);
				spec.InfUpRT = UpRTReader(rr);
				spec.InfDownRT = DownRTReader(rr);
				spec.TdRT = TDRTReader(rr);
				// Binary records carry no fraction data, so they are marked as unfractionated.
				spec.iFrac = -1;
				spec.numFrac = 0;
				spec.MassFwhm = sigmaAMUReader(rr) * FWHMPerSigma;

				yield return spec;
			}
		}

		/// <summary>
		/// Possible ion association states
		/// </summary>
		public enum State
		{
			/// <summary>
			/// Bin has not been handled during ID processing
			/// </summary>
			Free, 
			/// <summary>
			/// Bin was assigned to a search result
			/// </summary>
			Matched
		}
	}
}
