namespace Talrelor.Processing.Math.Isotope3D.Peptide3Dv2
{
    using System.Collections.Generic;

	/// <summary>
	/// Compares ions based on m/z values from low to high.
	/// </summary>
	public class CompareIonMzLe : IComparer<IonData>
	{
		// Compare in increasing order for m/z

		public int Compare( IonData x, IonData y )
		{
			// Sign turns the double difference into -1, 0 or 1, so small m/z differences are not
			// truncated to 0 the way an int cast would truncate them. A NaN m/z makes Sign throw.
			return System.Math.Sign( x.M_z - y.M_z );
		}
	}

	/// <summary>
	/// Data related to one ion.
	/// </summary>
	public class IonData
	{
		/// <summary>
		/// Non-null if an isotope in this peptide is using the ion.
		/// </summary>
		public Isotope UseList;

		/// <summary>
		/// The source Peak
		/// </summary>
		public Models.MassPeak Peak
		{
			get;
			set;
		}

		/// <summary>
		/// LiftOff retention time
		/// </summary>
		public float LiftOffRT
		{
			get
			{
				// Every derived property reads through Peak. An instance made with the
				// parameterless constructor throws on these properties until Peak is assigned.
				return (float)Peak.RetentionTimeStart;
			}
		}

		/// <summary>
		/// TouchDown retention time
		/// </summary>
		public float TouchDownRT
		{
			get
			{
				return (float)Peak.RetentionTimeEnd;
			}
		}

		/// <summary>
		/// OR of peak filter reasons.
		/// </summary>
		public uint FilterReason
		{
			get
			{
				return Peak.filterFlags;
			}
		}
			
		/// <summary>
		/// Inflection up retention time
		/// </summary>
		public float InfUpRT
		{
			get
			{
				return (float)Peak.RetentionTimeInflectionUp;
			}
		}

		/// <summary>
		/// Inflection down retention time
		/// </summary>
		public float InfDownRT
		{
			get
			{
				return (float)Peak.RetentionTimeInflectionDown;
			}
		}

		/// <summary>
		/// Number of counts in this peak.
		/// </summary>
		public float Counts
		{
			get
			{
				return (float)Peak.Counts;
			}
		}

		/// <summary>
		/// Response of this ion
		/// </summary>
		public float Response
		{
			get
			{
				return (float)Peak.Intensity;
			}
		}

		/// <summary>
		/// Response StdDev
		/// </summary>
		public float ErrIntensity
		{
			get
			{
				return (float)Peak.IntensitySD;
			}
		}

		/// <summary>
		/// fwhm of ion
		/// </summary>
		public float Fwhm
		{
			get
			{
				return (float)Peak.RetentionTimeFWHM;
			}
		}

		/// <summary>
		/// User provided index to identify the ion.
		/// </summary>
		public uint IonID
		{
			get
			{
				return Peak.MassPeakID;
			}
		}

		/// <summary>
		/// If true, we already have a match for this ion
		/// </summary>
		public bool IsMatched
		{
			get;
			set;
		}

		/// <summary>
		/// m/z value
		/// cn be m/z or timebin
		/// </summary>
		public double M_z
		{
			get
			{
				return Peak.Mass;
			}
		}

		/// <summary>
		/// StdDev of m/z estimate
		/// </summary>
		public double ErrMz
		{
			get
			{
				return Peak.MassSD;
			}
		}

		/// <summary>
		/// Full Width of the peak at 1% of the peak height.
		/// </summary>
		public double MSPeakWidth
		{
			get
			{
				return Peak.MSPeakWidth;
			}
		}

		/// <summary>
		/// Retention time
		/// </summary>
		public float RetTime
		{
			get
			{
				return (float)Peak.RetentionTime;
			}
		}

		/// <summary>
		/// StdDev of retention time estimate
		/// </summary>
		public float ErrRetTime
		{
			get
			{
				return (float)Peak.RetentionTimeSD;
			}
		}

		/// <summary>
		/// Mobility value
		/// </summary>
		public double Mobility
		{
			get
			{
				return Peak.DriftTime;
			}
		}

		/// <summary>
		/// Mobility fwhm
		/// </summary>
		public double MobilityFWHM
		{
			get
			{
				return Peak.DriftFWHM;
			}
		}

		/// <summary>
		/// StdDev of Mobility estimate
		/// </summary>
		public double ErrMobility
		{
			get
			{
				return Peak.DriftTimeSD;
			}
		}

		/// <summary>
		/// Earliest retention time that we want to match with anything using this ion.
		/// </summary>
		public float MinMatchTime
		{
			get;
			set;
		}

		/// <summary>
		/// Latest retention time that we want to match with anything using this ion.
		/// </summary>
		public float MaxMatchTime
		{
			get;
			set;
		}

		/// <summary>
		/// Create with a given peak
		/// </summary>
		public IonData(Models.MassPeak peak)
		{
			Peak = peak;
		}

		public IonData()
		{
		}
	}

	/// <summary>
	/// Represents a peptide
	/// </summary>
	public class Peptide
	{
		/// <summary>
		/// How well have we matched the peptide to the data?
		/// </summary>
		public enum MatchState : byte
		{
			/// <summary>
			/// The isotope strings are assigned, but we have not tried to match any ions.
			/// </summary>
			Raw,
			/// <summary>
			/// This peptide has been matched to the raw data.
			/// Ions may be double or unmatched.
			/// </summary>
			Matched,
			/// <summary>
			/// This peptide has been matched to the raw data, but doubly matched ions are
			/// explicitly marked.
			/// </summary>
			Depleted
		};

		/// <summary>
		/// This is the isotope string with the lowest isotope falling on our fiducial peak.
		/// </summary>
		public IsotopeString FiducialCharge
		{
			get;
			set;
		}

		/// <summary>
		/// if true, ions used by this peptide have been "marked"
		/// </summary>
		public bool IsDepleted
		{
			get
			{
				return State == MatchState.Depleted;
			}
		}

		/// <summary>
		/// True after running matcher.
		/// </summary>
		public bool IsMatched
		{
			get
			{
				return State == MatchState.Matched;
			}
		}

		/// <summary>
		/// True until running matcher.
		/// </summary>
		public bool IsRaw
		{
			get
			{
				return State == MatchState.Raw;
			}
		}

		/// <summary>
		/// Sum of all the counts from ions which make up this Peptide
		/// </summary>
		public float Counts;

		/// <summary>
		/// Lowest isotope charge string
		/// </summary>
		public IsotopeString LowestCharge
		{
			get;
			set;
		}

		/// <summary>
		/// Number of ions used by this peptide.
		/// </summary>
		public int NumIons
		{
			get;
			set;
		}

		/// <summary>
		/// Computed MH+
		/// </summary>
		public double MHPlus
		{
			get;
			set;
		}

		/// <summary>
		/// What sate the match is currently in
		/// </summary>
		public MatchState State
		{
			get;
			set;
		}

		/// <summary>
		/// The matching score.
		/// </summary>
		public double Score
		{
			get;
			set;
		}

		/// <summary>
		/// Create.
		/// </summary>
		public Peptide()
		{
			// A new peptide starts as Raw. IsRaw, IsMatched and IsDepleted each test one value of
			// State, so exactly one of them is true.
			State = MatchState.Raw;
		}

		/// <summary>
		/// Iterate over each isotope in every charge string for this peptide.
		/// </summary>
		public IEnumerable<Isotope> Isotopes()
		{
			foreach( var charge in IsotopeStrings() )
			{
				foreach( var isotope in charge.Isotopes() )
				{
					yield return isotope;
				}
			}
		}

		/// <summary>
		/// Iterate over each charge string for this peptide.
		/// </summary>
		public IEnumerable<IsotopeString> IsotopeStrings()
		{
			// Follows NextCharge from LowestCharge. If LowestCharge is null, this yields nothing.
			for( var charge = LowestCharge ; charge != null ; charge = charge.NextCharge )
			{
				yield return charge;
			}
		}

	};

	/// <summary>
	/// Represents one charge state.
	/// </summary>
	public class IsotopeString
	{
		/// <summary>
		/// Charge state number of this string.
		/// </summary>
		public int ZNum;

		/// <summary>
		/// Width of mobility peaks in this charge state.
		/// </summary>
		public double MobilityFWHM;

		/// <summary>
		/// Estimated average retention time for this charge state
		/// </summary>
		public float RetTime;

		/// <summary>
		/// Estimated Standard Deviation of RetTime
		/// </summary>
		public float ErrRetTime;

		/// <summary>
		/// Estimated average fwhm for this charge state
		/// </summary>
		public float Fwhm;

		/// <summary>
		/// Estimated average mobility for this charge state
		/// </summary>
		public double Mobility;

		/// <summary>
		/// Estimated Standard Deviation of Mobility
		/// </summary>
		public double ErrMobility;

		/// <summary>
		/// Each charge irepresents a separate estimate of the mass of this peptide.
		/// </summary>
		public double MHPlus;

		/// <summary>
		/// Standard deviation of the mass measurement.
		/// </summary>
		public double ErrMHPlus;

		/// <summary>
		/// Fwhm in m/z space
		/// </summary>
		public double MassSigmaWidth;

		/// <summary>
		/// Standard deviation of intensities.
		/// </summary>
		public float ErrInten;

		/// <summary>
		/// This is the isotope we matched on .. 
		/// </summary>
		public Isotope FiducialIsotope
		{
			get;
			set;
		}

		/// <summary>
		/// First Isotope in the string.
		/// </summary>
		public Isotope FirstIsotope
		{
			get;
			set;
		}

		/// <summary>
		/// When running in GUI, this allows drawing of the string pan
		/// in a manner that makes it more likely that charge state strings
		/// a sufficiently far apart that the user is likely to see them.
		/// </summary>
		public float FwhmMax
		{
			get;
			set;
		}

		/// <summary>
		/// m/z value of the Isotopes involved in this charge string.
		/// </summary>
		public double m_zFid
		{
			get;
			set;
		}

		/// <summary>
		/// Next isotope string (i.e. for the next higher charge, next higher ZNum)
		/// </summary>
		public IsotopeString NextCharge
		{
			get;
			set;
		}

		/// <summary>
		/// Number of isotopes messaured for this string
		/// </summary>
		public int NumIsotopes
		{
			get;
			set;
		}

		/// <summary>
		/// Parent peptide * this charge state.
		/// </summary>
		public Peptide ParentPeptide
		{
			get;
			set;
		}

		/// <summary>
		/// Prev isotope string (i.e. for the next lower charge, next lower ZNum)
		/// </summary>
		public IsotopeString PrevCharge
		{
			get;
			set;
		}

		/// <summary>
		/// This value is the sum of the intensities of ions in the top two isotopes.
		/// </summary>
		public float TopTwoIntensity
		{
			get;
			set;
		}

		/// <summary>
		/// True if any ion in this string is likely to be affected by ion saturation
		/// </summary>
		public bool HasSaturatedIons
		{
			get;
			set;
		}

		/// <summary>
		/// Create
		/// </summary>
		/// <param name="zNum"></param>
		public IsotopeString( int zNum )
		{
			ZNum = zNum;
		}

		/// <summary>
		/// Copy constructor.  If allCharges is true, also copy all ohter charge states
		/// for this peptide.
		/// </summary>
		public IsotopeString( IsotopeString src, bool allCharges )
		{
			ZNum = src.ZNum;
			MobilityFWHM = src.MobilityFWHM;
			RetTime = src.RetTime;
			ErrRetTime = src.ErrRetTime;
			Fwhm = src.Fwhm;
			Mobility = src.Mobility;
			ErrMobility = src.ErrMobility;
			MHPlus = src.MHPlus;
			ErrMHPlus = src.ErrMHPlus;
			MassSigmaWidth = src.MassSigmaWidth;
			ErrInten = src.ErrInten;
			FwhmMax = src.FwhmMax;
			m_zFid = src.m_zFid;
			NumIsotopes = src.NumIsotopes;
			TopTwoIntensity = src.TopTwoIntensity;
			HasSaturatedIons = src.HasSaturatedIons;

			if( src.FiducialIsotope != null )
			{
				// Copies the complete isotope chain around the fiducial isotope, with this string
				// as its parent. FirstIsotope is then found by walking back from the fiducial
				// copy. If the source has no fiducial isotope, FirstIsotope stays null and the
				// copy has no isotopes even when the source does.
				FiducialIsotope = new Isotope( this, src.FiducialIsotope, true );

				var scan = FiducialIsotope;

				while( scan.PrevIsotope != null )
				{
					scan = scan.PrevIsotope;
				}

				FirstIsotope = scan;
			}

			if( allCharges )
			{
				// Find fist ...
				var first = src;

				// Rewinds to the lowest charge so that every charge state linked to src is copied,
				// not only the higher ones.
				while( first.PrevCharge != null )
				{
					first = first.PrevCharge;
				}

				// Work from the lowest to the highest ..
				IsotopeString prior = null;

				for( IsotopeString curr = first ; curr != null ; curr = curr.NextCharge )
				{
					// Each other charge is copied with allCharges false so that the copy does not
					// recurse. The entry for src's own charge is this instance, so its PrevCharge
					// and NextCharge link into the new chain.
					var newCharge = ReferenceEquals( curr, src )
						? this
						: new IsotopeString( curr, false );

					newCharge.PrevCharge = prior;

					if( prior != null )
					{
						prior.NextCharge = newCharge;
					}

					prior = newCharge;
				}
			}
		}

		/// <summary>
		/// Iterate over Isotopes in this charge string.
		/// </summary>
		public IEnumerable<Isotope> Isotopes()
		{
			// Starts at FirstIsotope, not at FiducialIsotope, so isotopes below the fiducial are
			// included. If FirstIsotope is null, this yields nothing.
			for( var scan = FirstIsotope ; scan != null ; scan = scan.NextIsotope )
			{
				yield return scan;
			}
		}

		/// <summary>
		/// Used as an additional sort to make sorted lists come out in an 
		/// identical order on different runs.  Note that this sort
		/// is only a secondary.
		/// </summary>
		// Compare in increasing order for Ion Ids
		public static int Compare( IsotopeString left, IsotopeString right )
		{
			if( left == null )
			{
				// Null sorts after any non-null string.
				return right == null ? 0 : 1;
			}

			if( right == null )
			{
				return -1;
			}

			var l = left.FirstIsotope;
			var r = right.FirstIsotope;

			while( l != null && r != null )
			{
				// The ID difference is taken in uint and then cast to int. For example, ID 3 minus
				// ID 5 wraps to 4294967294, which becomes -2, so the sign is correct. Differences
				// of 2^31 or more flip sign.
				var temp = (int)(l.Ion.IonID - r.Ion.IonID);

				if( temp != 0 )
				{
					return temp;
				}

				l = l.NextIsotope;
				r = r.NextIsotope;
			}

			// Both strings match over their common length. The longer string sorts first here.
			if( l != null )
			{
				return -1;
			}

			if( r != null )
			{
				return 1;
			}

			return 0;
		}

	}

	/// <summary>
	/// isotope data
	/// </summary>
	public class Isotope
	{
		private Isotope _nextUseThisIon;

		/// <summary>
		/// Ion assinged to this isotope
		/// </summary>
		public IonData Ion
		{
			get
			{
				return _ion;
			}
		}

		private readonly IonData _ion;

		/// <summary>
		/// Which isotope number in an isotope distribution this ion represents
		/// 0 = fiducial, -1 = lower in mass, 1 = higher in mass.
		/// </summary>
		public int IsotopeIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Corrected m/z value based on adjustements made during the LM matching phase.
		/// </summary>
		public double lmCorrectedM_Z
		{
			get;
			set;
		}

		/// <summary>
		/// Next isotope appearing at a higher m_z value
		/// </summary>
		public Isotope NextIsotope
		{
			get;
			set;
		}

		/// <summary>
		/// Score (some measure of quality of fit) for this isotope
		/// </summary>
		public double Score
		{
			get;
			set;
		}

		/// <summary>
		/// For every ion, this is the list of all isotopeds which are currently
		/// using this ion.
		/// </summary>
		public Isotope NextUseThisIon
		{
			get
			{
				return _nextUseThisIon;
			}
			set
			{
				_nextUseThisIon = value;
			}
		}

		/// <summary>
		/// Pointer back to containing charge string.
		/// </summary>
		public IsotopeString ParentString
		{
			get;
			set;
		}

		/// <summary>
		/// Previous isotope
		/// </summary>
		public Isotope PrevIsotope
		{
			get;
			set;
		}

		/// <summary>
		/// Create ...
		/// </summary>
		/// <param name="parentString">The parent string</param>
		/// <param name="ion">The ion represented by this isotope</param>
		/// <param name="isotope">Which isotope number relative to the fiducial</param>
		public Isotope( IsotopeString parentString, IonData ion, int isotope )
		{
			_ion = ion;
			IsotopeIndex = isotope;
			ParentString = parentString;
			// The corrected m/z starts equal to the measured m/z and is changed only by later
			// adjustment. The ion must not be null.
			lmCorrectedM_Z = ion.M_z;
		}

		/// <summary>
		/// Copy Constructor - 
		/// If copyAll is true, also copy all isotopes in the
		/// parent charge string.
		/// </summary>
		public Isotope( IsotopeString parentString, Isotope src, bool copyAll )
		{
			_ion = src._ion;
			IsotopeIndex = src.IsotopeIndex;
			ParentString = parentString;
			// The Ion reference is shared, not duplicated, so the copy and the source both point
			// to the same IonData and its use list. Use-list membership is not copied.
			lmCorrectedM_Z = src.lmCorrectedM_Z;

			if( copyAll )
			{
				// Find first ...
				var first = src;

				// Rewinds to the lowest isotope so that the copy covers the whole chain, whatever
				// position src holds in it.
				while( first.PrevIsotope != null )
				{
					first = first.PrevIsotope;
				}

				// Work from the lowest to the higest ..
				Isotope prior = null;

				for( Isotope curr = first ; curr != null ; curr = curr.NextIsotope )
				{
					// The source isotope is replaced by this instance rather than copied again, so
					// the new chain contains the object being built. Every other node is copied
					// with copyAll false to avoid recursing back into this loop.
					var newIsotope = ReferenceEquals( curr, src )
						? this
							: new Isotope( parentString, curr, false );

					// PrevIsotope is always assigned, so the first node of the new chain ends with
					// a null PrevIsotope. The last node's NextIsotope is never set, so the chain
					// ends at null.
					newIsotope.PrevIsotope = prior;

					if( prior != null )
					{
						prior.NextIsotope = newIsotope;
					}

					prior = newIsotope;
				}
			}
		}

		/// <summary>
		/// adding an isotope to the ion's list of things that is used.
		/// </summary>
		public void AddToUseList()
		{
			// Pushes this isotope onto the head of the ion's use list in one atomic swap, so
			// concurrent callers never lose an entry. The previous head becomes this isotope's
			// successor. Calling it twice for the same isotope links it to itself and makes Used()
			// loop forever.
			NextUseThisIon = System.Threading.Interlocked.Exchange(
				ref Ion.UseList, this );
		}

		/// <summary>
		/// Places all Isotopes on the Ion's use list into the return value.
		/// </summary>
		public IEnumerable<Isotope> Used()
		{
			// Walks the whole use list of this isotope's ion, not just this isotope. The order is
			// newest first, because AddToUseList pushes at the head.
			for( var scan = Ion.UseList ; scan != null ; scan = scan.NextUseThisIon )
			{
				yield return scan;
			}
		}
	}
}
