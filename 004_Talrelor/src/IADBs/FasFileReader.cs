/*
 * Reads a FASTA protein file into a list of ProteinData, fills each protein's accession, entry and
 * description from its header, and can append decoy proteins and write the list back out as FASTA.
 * The constructor drives everything in a fixed order: it resolves the header layout, streams
 * records through EnumProteins, parses every header with ParseFastHeader, and then lets
 * CreateDistractions decide whether to append reversed or random copies. The counter
 * _nextProteinKey is shared by reading and decoy creation. It starts at 0 and rises in the order
 * proteins are added, so each protein's key equals its index in _proteins, which WriteSubDB relies
 * on. CreateDistractions may also overwrite the caller's _parameters.dbType to record which kind
 * of decoy the list holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Collections;

namespace Talrelor.IADBs
{
    public class FasFileReader
    {
        /// <summary>
        /// Header layouts that ParseFastHeader can apply to every regular protein; AUTO and UNKNOWN
        /// both route to ParseProteinNameAuto.
        /// </summary>
        public enum FastAHeaderType // fASTA header format names comes from http://ca.expasy.org/cgi-bin/blast/new.pl?cmd=newseqrpt&database=sp&format=fasta
        {
            STANDARD, // >ID AC DE[SO]
            NCBI_EXPASY_STANDARD, // These are the completely open, free, and unrestricted nr sequence databases including UniProt databases (SWISSPROT, TrEMBL, and UniProtKB), PIR, PRF, PDB and many other microbial databases.
            NCBI_PRF_PIR, // >gi|gi-number|ref|accession|locus nameDE[OS]
            NCBI_PDB, // >gi|gi-number|pdb|entry or entry_chainDE[OS]
            NCBI_PATENT, // >gi|gi-number|pat|country|patent-number|seq-numberDE[OS]
            NCBI_GENINFO, // >gi|gi-numberDE[OS]
            NCBI_GENERAL, // >gnl|moltype|name DE[OS]
            NCBI_LOCAL, // >lcl|sequence-IDDE[OS]
            PDB, // >entry:chainDE[OS]
            PIR, // >entry_nameDE[OS]
            SRS, // >source:entry_nameDE[OS]
            ARABIDOPSIS_GENOME, // >gnl|lab|clone|name DE[OS]
            NRDB, // MMDB and NRL-3D also uses a variant: >gnl|database|id | chain | database | accession | usrtitle >gnl|database|id | chain ( no trailing |)
            UNIGENE,
            STANDARD_SPACED, /* >A10_HUMAN ID=A product A10 (gene-6435);
								>template id # product name # STT301-01G06 trimmed BAC_human STS GB_HTGS07365667 * * # 207 bp # 305 # */
            LONG_DESCRIPTION, /* >CP8 HUMAN This is very long protein description    */
            ACCESSION_ONLY, /*>"P123456","P987654","A05350"*/
            DEF,/* >protein_gi_number |protein_accession|(Definition Line) DKFZg211G0320 hypothetical protein [Chromobacterium violaceum]
                   P0CJS9|RLPB_CHRVO|Rare lipoprotein B OS=Chromobacterium violaceum (strain ATCC 12472 / DSM 30191 / JCM 1249 / CCUG 213 / NBRC 12614 / NCIMB 9131 / NCTC 9757 / MK) GN=rlpB PE=3 SV=1 */
            IPI, /*>ID:accession|Gene_Symbol protein name*/
            UNIPROT, /*sp|accession|entry_name protein name*/
            UNKNOWN,
            /// <summary>
            /// Fallback that GetFastAHeaderType returns when the name does not parse.
            /// </summary>
            AUTO,
            /// <summary>
            /// Not a layout but the end marker for GetFastAHeaderTypes, so any new layout must be
            /// declared before it.
            /// </summary>
            COUNT
        }

        #region Members
        /// <summary>
        /// Fixed at construction; selects the switch branch in ParseFastHeader for every protein
        /// not flagged as a decoy.
        /// </summary>
        private FastAHeaderType _headerType;
        /// <summary>
        /// Held by reference, and CreateDistractions writes dbType back into it, so the caller's
        /// object sees which decoy kind ended up in the list.
        /// </summary>
        private ProteinReaderParams _parameters;
        /// <summary>
        /// Key counter shared by EnumProteins, CreateReverseProteins and CreateRandomProteins;
        /// incrementing it in add order keeps key equal to list index.
        /// </summary>
        private int _nextProteinKey = 0;
        /// <summary>
        /// Reseeded with the same value in CreateRandomProteins before each random decoy run.
        /// </summary>
        private NRRan2 _rand = new NRRan2( -1 );
        /// <summary>
        /// Set only when this reader appended decoys itself, not when the file already held enough
        /// of them.
        /// </summary>
        private bool _createdDistractions = false;
        private readonly List<ProteinData> _proteins = new List<ProteinData>( 20000 );
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: the header type must be known before ReadProteins parses, and decoys are
        /// built last because their count, lengths and residue composition come from the proteins
        /// just read.
        /// </summary>
        public FasFileReader( ProteinReaderParams parameters )
        {
            _parameters = parameters;
            // An unrecognised layout name falls back to AUTO rather than failing.
            _headerType = GetFastAHeaderType( _parameters.FastAFormat );
            ReadProteins();
            _proteins.TrimExcess();
            // produce random or distraction proteins only if there were no distractions in the protein file.
            // distractions are flagged by using "RANDOM" or "REVERSE" at beginning of protein accession, case doesn't matter
            CreateDistractions();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Yields every value from STANDARD up to but excluding COUNT in declaration order, so
        /// UNKNOWN and AUTO are included.
        /// </summary>
        public static IEnumerable<FastAHeaderType> GetFastAHeaderTypes()
        {
            for ( int i = 0; i < (int)FastAHeaderType.COUNT; i++ )
            {
                yield return (FastAHeaderType)i;
            }
            yield break;
        }
        public bool CreatedDistractions { get { return _createdDistractions; } }
        /// <summary>
        /// Spaces become underscores and case is ignored, so "ncbi pdb" resolves to NCBI_PDB; a
        /// parse failure is swallowed and leaves AUTO, while a null name throws at Replace before
        /// the try is reached.
        /// </summary>
        public static FastAHeaderType GetFastAHeaderType( string strType )
        {
            string typeName = strType.Replace( ' ', '_' );
            FastAHeaderType headerType = FastAHeaderType.AUTO;
            try
            {
                headerType = ( FastAHeaderType )Enum.Parse( typeof( FastAHeaderType ), typeName, true );
            }
            catch ( Exception )
            {
            }
            return headerType;
        }
        /// <summary>
        /// i stays at the last index while j walks forward, so the loop runs Length times and
        /// copies from the end: "MKV" becomes "VKM", and an empty string stays empty.
        /// </summary>
        private string ReverseString( string inStr )
        {
            char[] cArray = new char[inStr.Length];
            for ( int i = cArray.Length - 1, j = 0; (j <= i); j++ )
            {
                cArray[j] = inStr[i - j];
            }
            return new string( cArray );
        }
        /// <summary>
        /// Appends one reversed copy of each current protein, numbered REVERSE1..n in list order
        /// with keys continuing the counter; the copies are gathered in a separate list because
        /// adding to _proteins inside its own foreach would throw.
        /// </summary>
        private void CreateReverseProteins()
        {
            StringBuilder temp = new StringBuilder();
            List<ProteinData> reverseProts = new List<ProteinData>( _proteins.Count );
            int procCount = 1;
            // uniquify accessions and descriptions.
            foreach ( ProteinData prot in _proteins )
            {
                String newSeq = ReverseString( prot.Sequence );
                ProteinData newProt = new ProteinData( _nextProteinKey++, newSeq );
                newProt.Type = ProteinData.DBType.Reverse;
                newProt.Accession = "REVERSE" + procCount;
                newProt.Entry = newProt.Accession;
                newProt.Description = "Reversed Sequence " + procCount;
                // Reuses the builder; the resulting header, for example "REVERSE3 Reversed
                // Sequence 3", starts with REVERSE, so ParseFastHeader flags it as Reverse if the
                // written file is read again.
                temp.Length = 0;
                temp.Append( newProt.Accession );
                temp.Append( " " );
                temp.Append( newProt.Description );
                newProt.Header = temp.ToString();
                reverseProts.Add( newProt );
                procCount++;
            }
            _proteins.AddRange( reverseProts );
        }

        /// <summary>
        /// writes the sub database that taxonomy search creates. 
        /// This should be created after taxonomy search and before distractions are generated.
        /// </summary>
        /// <param name="outDir"></param>
        public void WriteSubDB( string outDir, List<int> keys )
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( Path.GetFileNameWithoutExtension( _parameters.ProteinFastAFile ) );
            sb.Append( "_subset.fas" );
            string outPath = Path.Combine( outDir, sb.ToString() );
            try
            {
                using ( StreamWriter subFasta = new StreamWriter( outPath ) )
                {
                    foreach ( int key in keys )
                    {
                        ProteinData prot = Proteins[ key ];
                        // The space after '>' is harmless on re-reading because EnumProteins trims
                        // the start of each header.
                        subFasta.WriteLine( "> {0}", prot.Header );
                        int seqLength = prot.Sequence.Length;
                        int consumed = 0;
                        int toBeRead = seqLength;
                        // Wraps the sequence at 60 residues: 130 residues give lines of 60, 60 and
                        // 10, and an empty sequence writes only the header.
                        while ( toBeRead > 0 )
                        {
                            int count = Math.Min( 60, toBeRead );
                            subFasta.WriteLine( prot.Sequence.Substring( consumed, count ) );
                            consumed = consumed + count;
                            toBeRead = seqLength - consumed;
                        }
                    }
                }
            }
            catch ( Exception )
            {
                Console.Error.WriteLine( "Unable To open output file: \"{0}\" for writing:", outPath );
            }
        }
        /// <summary>
        /// Writes every protein, decoys included, to the input file's base name with a suffix taken
        /// from dbType: Random with multiplier 2 turns "db" into "db_random_2.fas", Reverse gives
        /// "db_reverse.fas", and any other type adds nothing.
        /// </summary>
        public void WriteDB( string outDir )
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( Path.GetFileNameWithoutExtension( _parameters.ProteinFastAFile ) );
            switch ( _parameters.dbType )
            {
                case ProteinData.DBType.Random:
                    sb.AppendFormat( "_random_{0}", _parameters.RandomMultipler );
                    break;
                case ProteinData.DBType.Reverse:
                    sb.AppendFormat( "_reverse" );
                    break;
            }
            sb.Append( ".fas" );
            string outPath = Path.Combine( outDir, sb.ToString() );

            try
            {
                using ( StreamWriter writer = new StreamWriter( outPath ) )
                {
                    foreach ( ProteinData prot in _proteins )
                    {
                        writer.WriteLine( ">{0}", prot.Header );
                        int seqLength = prot.Sequence.Length;
                        int maxLineLength = 60;
                        // Only regular proteins longer than 60 residues are wrapped at 58; a
                        // 100-residue regular protein is written as 58 then 42, while decoys and
                        // short sequences keep 60.
                        if ( prot.Type == ProteinData.DBType.Regular && seqLength > 60 )
                        {
                            // indicated that the database was generated by this program.
                            maxLineLength = 58;
                        }
                        int consumed = 0;
                        int toBeRead = seqLength;
                        while ( toBeRead > 0 )
                        {
                            int count = Math.Min( maxLineLength, toBeRead );
                            writer.WriteLine( prot.Sequence.Substring( consumed, count ) );
                            consumed = consumed + count;
                            toBeRead = seqLength - consumed;
                        }
                    }
                }
            }
            catch ( Exception )
            {
                Console.Error.WriteLine( "Unable To open output file: \"{0}\" for writing:", outPath );
            }
        }
        /// <summary>
        /// Draws residues in proportion to their frequency across all current proteins and makes
        /// RandomMultipler rounds. Each round gives every protein a random sequence of the same
        /// length. Numbering runs across rounds, so 3 proteins with multiplier 2 become RANDOM1 to
        /// RANDOM6.
        /// </summary>
        private void CreateRandomProteins()
        {

            StringBuilder tmpSB = new StringBuilder();
            List<AAProbabilty> sumCountPerAA = new List<AAProbabilty>();
            // Resolution of the lookup table: 1000 buckets, each mapping to an index in
            // sumCountPerAA.
            const int capacity = 1000;
            // this array is used to take quick pick source random AAs.
            int[] areaToIndex = new int[ capacity ];
            uint totalAA = 0;
            // Must run before any RandomAA call because it fills both lookup structures and the
            // residue total from _proteins as it stands, before any random decoys are added.
            CalculateAreaProbability( sumCountPerAA, areaToIndex, ref totalAA );
            _rand.SetSeed( -1 );
            // Capacity is the exact number of decoys the two loops will add.
            List<ProteinData> randProteins = new List<ProteinData>( _parameters.RandomMultipler * _proteins.Count );
            int procCount = 1;
            for ( int i = 0; i < _parameters.RandomMultipler; i++ )
            {
                foreach ( ProteinData prot in _proteins )
                {
                    int seqLength = prot.Sequence.Length;
                    ProteinData newProt = new ProteinData( _nextProteinKey++, RandomSequence( seqLength, sumCountPerAA, areaToIndex, totalAA ) );
                    newProt.Type = ProteinData.DBType.Random;
                    newProt.Accession = "RANDOM" + procCount;
                    newProt.Entry = newProt.Accession;
                    newProt.Description = "Random Sequence " + procCount;
                    tmpSB.Length = 0;
                    tmpSB.Append( newProt.Accession );
                    tmpSB.Append( " " );
                    tmpSB.Append( newProt.Description );
                    newProt.Header = tmpSB.ToString();
                    randProteins.Add( newProt );
                    procCount++;
                }
            }
            _proteins.AddRange( randProteins );
        }
        /// <summary>
        /// One RandomAA draw per position, so the result always has exactly seqLength residues.
        /// </summary>
        private string RandomSequence( int seqLength, List<AAProbabilty> sumCountPerAA, int[] areaToIndex, uint totalAA )
        {
            char[] randSeq = new char[ seqLength ];
            for ( int i = 0; i < seqLength; i++ )
            {
                randSeq[ i ] = RandomAA( sumCountPerAA, areaToIndex, totalAA );
            }
            return new string( randSeq );

        }
        /// <summary>
        /// A single draw r is used twice: round(r*999) picks a bucket that gives a starting index
        /// near the answer, and round(r*totalAA) is the target cumulative count. The two loops then
        /// walk to the entry whose range [sum, next sum) holds the target. With sums A=0, C=300,
        /// D=700 and r=0.5, the target is 500. Starting at index 1, the first loop stops at 0, the
        /// second moves back to 1 and stops because 700 is not below 500, so C is returned.
        /// </summary>
        private char RandomAA( List<AAProbabilty> sumCountPerAA, int[] areaToIndex, uint totalAA )
        {
            double random = _rand.Rand();
            int capacity = areaToIndex.Length;
            int lowerIndexModifier = ( int )Math.Round( random * ( capacity - 1 ) );
            int startingIndex = areaToIndex[ lowerIndexModifier ];
            uint hitValue = ( uint )Math.Round( random * totalAA );
            // Steps down while the current entry's range starts at or above the target; the prefix
            // decrement also runs on the failing test, and the prefix increment in the next loop
            // makes up for it.
            while ( ( --startingIndex > 0 ) && ( sumCountPerAA[ startingIndex ].sum >= hitValue ) )
            {
            }
            // Steps up while the next entry's range still starts below the target, stopping at the
            // last entry at most.
            while ( ( ++startingIndex < ( sumCountPerAA.Count - 1 ) ) && ( sumCountPerAA[ startingIndex + 1 ].sum < hitValue ) )
            {
            }
            return sumCountPerAA[ startingIndex ].aminoAcid;
        }
        /// <summary>
        /// One residue character, its share of all residues read, and sum, the count of all
        /// residues with a lower character code, which is where its cumulative range starts.
        /// </summary>
        private class AAProbabilty
        {
            public char aminoAcid;
            public double frequency;
            public uint sum;

            public AAProbabilty()
            {
                aminoAcid = ' ';
                frequency = 1;
                sum = 0;
            }
            public AAProbabilty( char aa, double freq, uint count )
            {
                aminoAcid = aa;
                frequency = freq;
                sum = count;
            }
        }
        /// <summary>
        /// Counts residues by the low byte of each character, then lists the residues that occur in
        /// character-code order with their frequency and exclusive running sum. For counts A=3,
        /// C=1, G=4 (total 8) this gives A(0.375, 0), C(0.125, 3) and G(0.5, 4). The buckets are
        /// then split 375/125/500, so A fills 0..374, C 375..499 and G 500..999.
        /// </summary>
        private void CalculateAreaProbability( List<AAProbabilty> sumCountPerAA, int[] areaToIndex, ref uint totalAA )
        {
            // Reset because the caller's value is passed by reference and summed into.
            totalAA = 0;
            uint[] aaCounts = new uint[255]; // 255 capacity for ASCII character encoding

            foreach ( ProteinData prot in _proteins )
            {
                string seq = prot.Sequence;
                for ( int i = 0; i < seq.Length; i++ )
                {
                    char currentAA = seq[ i ];
                    aaCounts[ ( byte )currentAA ]++;
                    totalAA++;
                }
            }
            // No more than one entry per possible byte value can be added.
            sumCountPerAA.Capacity = aaCounts.Length;
            uint sum = 0;
            for ( int i = 0; i < aaCounts.Length; i++ )
            {
                if ( aaCounts[ i ] != 0 )
                {
                    sumCountPerAA.Add( new AAProbabilty( ( char )i, ( double )aaCounts[ i ] / ( double )totalAA, sum ) );
                    sum += aaCounts[ i ];
                }
            }
            int capacity = areaToIndex.Length;
            int lowerIndex = 0;
            for ( int i = 0; i < sumCountPerAA.Count; i++ )
            {
                // segment capacity to hold the amino acid frequency. For example if it were 22%, then 22% of the buckets should hold this amino acid.
                int target = ( int )Math.Round( sumCountPerAA[ i ].frequency * capacity );
                // assign the next _target amino acids to hold this i'th amino acid
                for ( int k = 0; k < target; k++ )
                {
                    int targetIndex = lowerIndex + k;
                    // Rounding up can ask for more buckets than remain; those extra assignments
                    // are dropped.
                    if ( targetIndex < capacity )
                    {
                        areaToIndex[ targetIndex ] = i;
                    }
                }
                // indicate where the last array position was last assigned.
                lowerIndex = lowerIndex + target;
            }
            // this is due to round off errors which will get then get assigned the last element, this should be a inconsequential number.
            for ( ; lowerIndex < capacity; lowerIndex++ )
            {
                areaToIndex[ lowerIndex ] = sumCountPerAA.Count - 1;
            }
        }
        /// <summary>
        /// Does nothing when DoNotProduceRandomProteins is set. Otherwise it counts proteins by the
        /// type ParseFastHeader gave them. If decoys number fewer than half the regular proteins,
        /// it builds new decoys of the kind in dbType: reversed for Reverse, random for anything
        /// else. If there are enough decoys, it keeps them and records their kind in dbType: Random
        /// if any random one exists, otherwise Reverse. For example, 100 regular with 40 reverse
        /// regenerates, while 100 with 50 keeps. An empty list keeps nothing new and sets Reverse.
        /// </summary>
        private void CreateDistractions()
        {
            if ( !_parameters.DoNotProduceRandomProteins )
            {
                int randProtCount = 0;
                int revProtCount = 0;
                int regProtCount = 0;
                foreach ( ProteinData protein in _proteins )
                {
                    if ( protein.Type == ProteinData.DBType.Reverse )
                    {
                        revProtCount++;
                    }
                    else if ( protein.Type == ProteinData.DBType.Random )
                    {
                        randProtCount++;
                    }
                    else
                    {
                        regProtCount++;
                    }
                }
                int shuffleProtCount = randProtCount + revProtCount;
                if ( shuffleProtCount < regProtCount * 0.5f )
                {
                    _createdDistractions = true;
                    // The existing decoys are relabelled Regular before generation, so they are
                    // themselves copied into new decoys and counted in the residue composition.
                    if ( shuffleProtCount > 0 )
                    {
                        // cleanup previously misenterpreted distraction protein types. 
                        IEnumerable<ProteinData> distractionProteins = _proteins.Where( ( prot ) =>
                        {
                            return prot.Type != ProteinData.DBType.Regular;
                        } );
                        foreach ( ProteinData prot in distractionProteins )
                        {
                            prot.Type = ProteinData.DBType.Regular;
                        }
                    }
                    if ( _parameters.dbType == ProteinData.DBType.Reverse )
                    {
                        CreateReverseProteins();
                    }
                    else
                    {
                        CreateRandomProteins();
                    }
                }
                else if ( randProtCount > 0 )
                {
                    _parameters.dbType = ProteinData.DBType.Random;
                }
                else
                {
                    _parameters.dbType = ProteinData.DBType.Reverse;
                }
            }
        }

        /// <summary>
        /// Lazy reader that skips text until a line starting with '&gt;' and takes the rest of that
        /// line, without leading whitespace, as the header. It joins all following lines into the
        /// sequence until the next header or the end of input, dropping blank lines and lines
        /// starting with ';'. The line that ends one record is kept in curLine and starts the next,
        /// and a header with no sequence lines yields an empty sequence.
        /// </summary>
        private IEnumerable<ProteinData> EnumProteins( StreamReader reader )
        {
            string curLine = reader.ReadLine();
            StringBuilder seqSB = new StringBuilder();
            while ( curLine != null )
            {
                // Lines are trimmed, so headers indented with spaces are still recognised.
                curLine = curLine.Trim();
                // if not header read till a header is encountered.
                while ( ( curLine != null ) && ( ( curLine.Length == 0 ) || ( curLine[ 0 ] != '>' ) ) )
                {
                    curLine = reader.ReadLine();
                    if ( curLine != null )
                    {
                        curLine = curLine.Trim();
                    }
                }
                // no more proteins found.
                if ( curLine == null ) break;

                string header = curLine.Substring( 1 ).TrimStart();
                // read the sequence
                seqSB.Length = 0;
                curLine = reader.ReadLine();
                if ( curLine != null ) curLine = curLine.Trim();
                while ( ( curLine != null ) && ( ( curLine.Length == 0 ) || ( curLine[ 0 ] != '>' ) ) )
                {
                    if ( ( curLine.Length > 0 ) && ( curLine[ 0 ] != ';' ) )
                    {
                        seqSB.Append( curLine );
                    }
                    //else ignore comments
                    curLine = reader.ReadLine();
                    if ( curLine != null ) curLine = curLine.Trim();
                }

                // The key is taken as each record is yielded; ReadProteins consumes the records in
                // order, so keys match list positions.
                yield return new ProteinData( _nextProteinKey++, header, seqSB.ToString() );
                // do not read next line here. we have already done that at the begininng to find a header.
                // reading here might cause the system to miss a valid header.
            }
            yield break;
        }

        /// <summary>
        /// Returns the live list itself, so changes through it affect WriteDB, WriteSubDB and the
        /// decoy counts.
        /// </summary>
        public List<ProteinData> Proteins { get { return _proteins; } }
        /// <summary>
        /// Reads list of proteins from .fas FASTA format file.
        /// </summary>
        private void ReadProteins()
        {
            // A missing file is not an error: the list stays empty and construction continues.
            if ( File.Exists( _parameters.ProteinFastAFile ) )
            {
                using ( StreamReader reader = new StreamReader( _parameters.ProteinFastAFile ) )
                {
                    // update the description and accession fields
                    _proteins.AddRange( EnumProteins( reader ) );
                    // Headers are parsed only after every record is read, since EnumProteins sets
                    // only key, header and sequence.
                    _proteins.ForEach( ( prot ) =>
                    {
                        ParseFastHeader( prot );
                    } );
                }
            }
        }

        /// <summary>
        /// Consumes the rest of the tokenizer and joins the tokens with single spaces; it returns
        /// an empty string when no tokens remain.
        /// </summary>
        private string GenerateDescription( StringTokenizer tokenizer )
        {
            StringBuilder sb = new StringBuilder();
            while ( tokenizer.HasMoreTokens )
            {
                sb.Append( tokenizer.NextToken() );
                sb.Append( ' ' );
            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Parses the header field from Protein class and fills in accession, description, and entry fields based on the header format. 
        /// </summary>
        /// <param name="prot"></param>
        private void ParseFastHeader( ProteinData prot )
        {
            prot.Type = ProteinData.DBType.Regular;
            if ( prot.Header.StartsWith( "RANDOM", true, CultureInfo.CurrentCulture ) )
            {
                prot.Type = ProteinData.DBType.Random;
            }
            else if ( prot.Header.StartsWith( "REVERSE" ) )
            {
                prot.Type = ProteinData.DBType.Reverse;
            }
            else
            {
                prot.Type = ProteinData.DBType.Regular;
            }
            if ( prot.Type != ProteinData.DBType.Regular )
            {
                StringTokenizer st = new StringTokenizer( prot.Header );
                prot.Accession = prot.Entry = st.NextToken();
                prot.Description = GenerateDescription( st );
            }
            else
            {
                //small hack to deal with uniprot sequence databases. Since it has three modes:
                // >Accession ID, >ID Acessession ID, these to are coalesced into one mode with further parsing within. 
                if ( prot.Header.IndexOf( "Sequence", System.StringComparison.OrdinalIgnoreCase ) != -1 )
                {
                    if ( prot.Header.IndexOf( "RANDOM", System.StringComparison.OrdinalIgnoreCase ) != -1 )
                    {
                        prot.Type = ProteinData.DBType.Random;
                    }
                    else if ( prot.Header.IndexOf( "REVERSE", System.StringComparison.OrdinalIgnoreCase ) != -1 )
                    {
                        prot.Type = ProteinData.DBType.Reverse;
                    }
                    else
                    {
                        prot.Type = ProteinData.DBType.Regular;
                    }
                }
                switch ( _headerType )
                {
                    case FastAHeaderType.STANDARD:
                        // >ID AC DE[OS]
                        {
                            // Splits the first word on '|': "ID|AC rest of text" gives entry ID,
                            // accession AC and description "rest of text"; with no bar the
                            // accession is an empty string.
                            StringTokenizer tokenizer = new StringTokenizer( prot.Header );
                            StringTokenizer idToken = new StringTokenizer( tokenizer.NextToken(), new char[] { '|' } );
                            prot.Entry = idToken.NextToken();
                            prot.Accession = idToken.NextToken();
                            prot.Description = GenerateDescription( tokenizer );
                        }
                        break;
                    case FastAHeaderType.DEF:
                        {
                            // Skips the first two bar fields and splits the third on whitespace,
                            // so "a|b|X Y more" gives accession X, entry Y and description "more";
                            // text after a third bar is not used.
                            StringTokenizer tokenizer = new StringTokenizer( prot.Header, new char[] { '|' } );
                            tokenizer.NextToken();
                            tokenizer.NextToken();
                            StringTokenizer all = new StringTokenizer( tokenizer.NextToken() );
                            prot.Accession = all.NextToken();
                            prot.Entry = all.NextToken();
                            prot.Description = GenerateDescription( all );
                        }
                        break;
                    case FastAHeaderType.IPI:       // >ID:accession|Gene_Symbol protein name
                        {
                            // The part after ':' in the first bar field is the accession and
                            // entry. The description comes from the last bar field, after its
                            // final '=', with the first word dropped. So "x:ACC|f|k=v n=SYM long
                            // name" gives accession ACC and description "long name".
                            StringTokenizer tokenizer = new StringTokenizer( prot.Header, new char[] { '|' } );
                            StringTokenizer idAccnSym = new StringTokenizer( tokenizer.NextToken(), new char[] { ':' } );
                            idAccnSym.NextToken();
                            prot.Accession = prot.Entry = idAccnSym.NextToken();
                            StringTokenizer protEqNames = new StringTokenizer( tokenizer[ tokenizer.Count - 1 ], new char[] { '=' } );
                            StringTokenizer protName = new StringTokenizer( protEqNames[ protEqNames.Count - 1 ] );
                            protName.NextToken();
                            prot.Description = GenerateDescription( protName );
                        }
                        break;
                    case FastAHeaderType.UNIPROT: // sp|accession|entry_name protein name
                        {
                            // Delimiters are not kept as tokens, so the field after "sp" is the
                            // accession.
                            StringTokenizer st = new StringTokenizer( prot.Header, new char[] { '|' } );
                            st.NextToken(); // this is "sp" or "tr" static
                            prot.Accession = st.NextToken();
                            StringTokenizer restSt = new StringTokenizer( st.NextToken() );
                            prot.Entry = restSt.NextToken();
                            prot.Description = GenerateDescription( restSt );
                        }
                        break;
                    case FastAHeaderType.NCBI_EXPASY_STANDARD:
                    case FastAHeaderType.NRDB:
                    case FastAHeaderType.UNIGENE:
                    // these are the completely open, free, and unrestricted nr sequence databases including UniProt databases (SWISSPROT, TrEMBL, and UniProtK)
                    // PIR, PRF, PDB and many other microbial databases.
                    // MMDB and NRL-3D also uses the variant: >gnl|database|id | chain | database | accession | usrtitle >gnl|database|id | chain ( no trailing |)
                    {
                        // Splits the first word on '|' with the bars kept as tokens, so count
                        // includes the bars. For "gi|123|ref|NP_1|" the tokens are
                        // gi,|,123,|,ref,|,NP_1,| and a final empty one. That makes count 9 and
                        // barCount 4, so the accession is index 6 (NP_1) and the entry is index 8
                        // (empty), which then takes NP_1.
                        StringTokenizer tokenizer = new StringTokenizer( prot.Header );
                        string headerTag = tokenizer.NextToken();

                        StringTokenizer headerFields = new StringTokenizer( headerTag, new char[] { '|' }, true );
                        int count = headerFields.Count;
                        int barCount = 0;
                        while ( headerFields.HasMoreTokens )
                        {
                            if ( headerFields.NextToken() == "|" ) barCount++; //subtract pipes from the count.
                        }
                        if ( headerFields[ count - 1 ] == "|" )
                        {
                            prot.Accession = prot.Entry = headerFields[ count - 2 ];
                        }
                        else
                        {
                            // With exactly two bars the accession is the last field instead of the
                            // third from the end.
                            int acnIndex = count - ( ( barCount == 2 ) ? 1 : 3 );
                            int entryIndex = count - 1;
                            // A word with no bars gives count 1 and an accession index of -2, so
                            // only the entry is set and the accession later copies it.
                            if ( entryIndex >= 0 )
                            {
                                prot.Entry = headerFields[ entryIndex ];
                            }
                            if ( acnIndex >= 0 )
                            {
                                prot.Accession = headerFields[ acnIndex ];
                            }
                        }
                        // Each empty or bar-only field falls back to the other one; if both were
                        // bars, the whole tag with its bars removed is used.
                        if ( ( string.IsNullOrEmpty( prot.Entry ) ) || ( prot.Entry == "|" ) ) prot.Entry = prot.Accession;
                        if ( ( string.IsNullOrEmpty( prot.Accession ) ) || ( prot.Accession == "|" ) ) prot.Accession = prot.Entry;
                        if ( ( prot.Entry == "|" ) || ( prot.Accession == "|" ) )
                        {
                            string idInfo = headerTag.Replace( "|", "" );
                            if ( prot.Entry == "|" ) prot.Entry = idInfo;
                            if ( prot.Accession == "|" ) prot.Accession = idInfo;
                        }
                        prot.Description = GenerateDescription( tokenizer );
                    }
                    break;
                    case FastAHeaderType.NCBI_PRF_PIR:
                    case FastAHeaderType.NCBI_PDB:
                    case FastAHeaderType.NCBI_PATENT:
                    {
                        // Drops the first bar field and joins the next two with '_':
                        // "gi|123|ref|NP_1" gives entry and accession "123_ref".
                        StringTokenizer tokenizer = new StringTokenizer( prot.Header );
                        StringTokenizer headerFields = new StringTokenizer( tokenizer.NextToken(), new char[] { '|' } );
                        headerFields.NextToken();
                        prot.Entry = headerFields.NextToken();
                        if ( headerFields.HasMoreTokens )
                        {
                            prot.Entry = prot.Entry + "_" + headerFields.NextToken();
                        }
                        prot.Accession = prot.Entry;
                        prot.Description = GenerateDescription( tokenizer );
                    }
                    break;
                    case FastAHeaderType.NCBI_GENINFO:
                    case FastAHeaderType.NCBI_GENERAL:
                    case FastAHeaderType.NCBI_LOCAL:
                    {
                        // Takes the last bar field of the first word, so "gi|123" gives 123 and
                        // "lcl|abc" gives abc; a trailing bar leaves it empty.
                        StringTokenizer tokenizer = new StringTokenizer( prot.Header );
                        StringTokenizer headerFields = new StringTokenizer( tokenizer.NextToken(), new char[] { '|' } );
                        //get the last one
                        if ( headerFields.Count > 0 )
                        {
                            prot.Entry = headerFields[ headerFields.Count - 1 ];
                        }
                        else
                        {
                            prot.Entry = string.Empty;
                        }
                        prot.Accession = prot.Entry;
                        prot.Description = GenerateDescription( tokenizer );
                    }
                    break;
                    case FastAHeaderType.PDB:
                    case FastAHeaderType.PIR:
                    case FastAHeaderType.SRS:
                    case FastAHeaderType.ARABIDOPSIS_GENOME:
                    case FastAHeaderType.LONG_DESCRIPTION:            // tread long descriptions as a normal descriptions
                    case FastAHeaderType.ACCESSION_ONLY: /* >"P123456","P987654","A05350" */
                    {
                        // The first word is the entry and accession, and when nothing follows it
                        // the entry doubles as the description.
                        StringTokenizer tokenizer = new StringTokenizer( prot.Header );
                        prot.Entry = tokenizer.NextToken();
                        prot.Accession = prot.Entry;
                        prot.Description = GenerateDescription( tokenizer );
                        if ( prot.Description.Length == 0 )
                        {
                            prot.Description = prot.Entry;
                        }
                    }
                    break;
                    case FastAHeaderType.STANDARD_SPACED: // >A10_HUMAN ID=A product A10 (gene-6435);
                    // >template id # product name # STT301-01G06 trimmed BAC_human STS GB_HTGS07365667 * * # 207 bp # 305 #
                    {
                        // The first two words are entry and accession: "A10_HUMAN ID=A product"
                        // gives entry A10_HUMAN, accession "ID=A" and description "product".
                        StringTokenizer tokenizer = new StringTokenizer( prot.Header );
                        prot.Entry = tokenizer.NextToken();
                        prot.Accession = tokenizer.NextToken();
                        prot.Description = GenerateDescription( tokenizer );
                        if ( prot.Description.Length == 0 )
                        {
                            prot.Description = prot.Entry;
                        }
                    }
                    break;
                    case FastAHeaderType.UNKNOWN:
                    {
                        // same as auto.
                        ParseProteinNameAuto( prot );
                    }
                    break;
                    case FastAHeaderType.AUTO:
                    default:
                    {
                        ParseProteinNameAuto( prot );
                    }
                    break;
                }
            }
            char[] trimChars = new char[] { '(', ')' };// some databases don't provide room for additional information, so in those cases, we seed it with '(' and ')' characters.
            // Commas become underscores in all three fields, and '(' and ')' are trimmed from both
            // ends of the accession only.
            prot.Accession = prot.Accession.Replace( ',', '_' ).Trim( trimChars );
            prot.Entry = prot.Entry.Replace( ',', '_' );
            prot.Description = prot.Description.Replace( ',', '_' );
        }

        /// <summary>
        /// Splits the string once at construction into a token list. NextToken and HasMoreTokens
        /// walk a cursor over that list, while the indexer reads any position without moving the
        /// cursor. Both return an empty string past the end instead of throwing.
        /// </summary>
        private class StringTokenizer
        {
            /// <summary>
            /// Whitespace delimiters with runs collapsed, so "a   b" yields "a" and "b".
            /// </summary>
            public StringTokenizer( string str )
                : this( str, new char[] { ' ', '\t', '\n', '\r', '\f', '\u000b' }, false, true )
            {
            }
            /// <summary>
            /// Every delimiter ends a token, so "a||b" yields "a", an empty token and "b".
            /// </summary>
            public StringTokenizer( string str, char[] delims )
                : this( str, delims, false, false )
            {
            }
            public StringTokenizer( string str, char[] delims, bool keepDelim )
                : this( str, delims, keepDelim, false )
            {
            }

            private List<string> _tokens = new List<string>();
            public StringTokenizer( string str, char[] delims, bool keepDelim, bool treatMultipleAsOne )
            {
                Tokenize( str, delims, keepDelim, treatMultipleAsOne );
            }

            public string this[ int index ]
            {
                get
                {
                    if ( index < _tokens.Count )
                    {
                        return _tokens[ index ];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            public int Count { get { return _tokens.Count; } }

            /// <summary>
            /// Always adds the text after the last delimiter as the final token, so an empty string
            /// gives one empty token and a trailing delimiter gives a final empty token even in
            /// collapse mode. With keepDelim, each delimiter is added as its own one-character
            /// token right after the text before it.
            /// </summary>
            private void Tokenize( string str, char[] delims, bool keepDelim, bool treatMultipleAsOne )
            {
                int pos = 0;
                int newPos;
                while ( true )
                {
                    if ( treatMultipleAsOne )
                    {
                        while ( true )
                        {
                            newPos = str.IndexOfAny( delims, pos );
                            // A delimiter right at the current position is skipped, which drops
                            // leading whitespace and collapses runs before the next search.
                            if ( newPos == pos )
                            {
                                pos++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        newPos = str.IndexOfAny( delims, pos );
                    }
                    if ( newPos == -1 )
                    {
                        _tokens.Add( str.Substring( pos ) );
                        break;
                    }
                    else
                    {
                        _tokens.Add( str.Substring( pos, newPos - pos ) );
                        if ( keepDelim )
                        {
                            _tokens.Add( str.Substring( newPos, 1 ) );
                        }
                    }
                    // Moves past the delimiter just found; at the end of the string the next
                    // search returns -1 and the remainder is added.
                    pos = newPos + 1;
                }
            }
            /// <summary>
            /// reset to read tokens again
            /// </summary>
            public void Reset()
            {
                _curTokenIndex = 0;
            }

            private int _curTokenIndex = 0;
            public bool HasMoreTokens { get { return _curTokenIndex < _tokens.Count; } }

            public string NextToken()
            {
                if ( HasMoreTokens )
                {
                    return _tokens[ _curTokenIndex++ ];
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Leaves all fields untouched for an empty header, and otherwise starts with the whole
        /// header as the description. Without a '|', the first word is the entry and the second the
        /// accession, falling back to the entry. With a bar, the first word, or the second if the
        /// first has no bar, is split on '|', and the first field picks how the other fields are
        /// read.
        /// </summary>
        private void ParseProteinNameAuto( ProteinData prot )
        {
            string header = prot.Header;
            if ( header.Length > 0 )
            {
                prot.Description = prot.Header;
                StringTokenizer st = new StringTokenizer( prot.Header );
                if ( prot.Description.IndexOf( '|' ) == -1 )
                {
                    prot.Entry = st.NextToken();
                    prot.Accession = st.NextToken();
                    if ( prot.Accession.Length == 0 )
                    {
                        prot.Accession = prot.Entry;
                    }
                }
                else
                {
                    StringTokenizer barTokens = new StringTokenizer( st.NextToken(), new char[] { '|' } );
                    int tokenCount = barTokens.Count;
                    // The bar is not in the first word, so the second word is split instead; if
                    // there is none, the split holds one empty token.
                    if ( tokenCount == 1 )
                    {
                        barTokens = new StringTokenizer( st.NextToken(), new char[] { '|' } );
                        tokenCount = barTokens.Count;
                    }
                    if ( tokenCount > 0 )
                    {
                        // Always true because a split yields at least one token, so the
                        // description becomes the words after those consumed.
                        prot.Description = GenerateDescription( st );
                    }
                    string dbKey = barTokens[ 0 ];
                    // Ends-with test in any case: "gi|123|ref|NP_1|" gives entry 123 and accession
                    // NP_1.
                    if ( dbKey.EndsWith( "gi", true, CultureInfo.InvariantCulture ) )
                    {
                        prot.Entry = barTokens[ 1 ];
                        prot.Accession = barTokens[ 3 ];
                    }
                    else if ( string.Compare( dbKey, "pir", true ) == 0
                    || string.Compare( dbKey, "prf", true ) == 0
                    || string.Compare( dbKey, "ref", true ) == 0
                    || string.Compare( dbKey, "bbs", true ) == 0
                    || string.Compare( dbKey, "bbm", true ) == 0
                    || string.Compare( dbKey, "tpg", true ) == 0
                    || string.Compare( dbKey, "tpe", true ) == 0
                    || string.Compare( dbKey, "tpd", true ) == 0
                    || string.Compare( dbKey, "gim", true ) == 0
                    || string.Compare( dbKey, "dbj", true ) == 0
                    || ( string.Compare( dbKey, "gnl", true ) == 0 && string.Compare( barTokens[ 1 ], "db", true ) != 0 )
                    || string.Compare( dbKey, "gb", true ) == 0
                    || string.Compare( dbKey, "emb", true ) == 0
                    || string.Compare( dbKey, "lcl", true ) == 0
                   )
                    {
                        // For these keys, and gnl when the second field is not "db", field 1 is
                        // the accession and field 2 the entry: "ref|NP_1|LOCUS" gives accession
                        // NP_1 and entry LOCUS.
                        prot.Accession = barTokens[ 1 ];
                        prot.Entry = barTokens[ 2 ];
                    }
                    else if ( string.Compare( dbKey, "pdb", true ) == 0
                    || string.Compare( dbKey, "pat", true ) == 0
                   )
                    {
                        prot.Entry = barTokens[ 1 ];
                        prot.Accession = barTokens[ 2 ];
                    }
                    else if ( string.Compare( dbKey, "gnl", true ) == 0 && string.Compare( barTokens[ 1 ], "db", true ) == 0 )
                    {
                        // The accession is field 2, and the first word of the remaining
                        // description becomes the entry.
                        prot.Accession = barTokens[ 2 ];
                        st = new StringTokenizer( prot.Description );
                        prot.Entry = st.NextToken();
                        prot.Description = GenerateDescription( st );
                    }
                    else if ( string.Compare( dbKey, "sp", true ) == 0 )
                    {
                        prot.Accession = barTokens[ 1 ];
                        prot.Entry = barTokens[ 2 ];
                        // The description is taken only from a fourth bar field of the same word,
                        // replacing the word-based one; "sp|P1|NAME rest" therefore ends with an
                        // empty description.
                        st = new StringTokenizer( barTokens[ 3 ] );
                        prot.Description = GenerateDescription( st );
                    }
                    else if ( dbKey.StartsWith( "IPI" ) )
                    {
                        // The cursor has not moved yet, so NextToken returns field 0; the part
                        // after ':' is the accession and entry, parsed like the IPI branch in
                        // ParseFastHeader.
                        StringTokenizer idAccnSym = new StringTokenizer( barTokens.NextToken(), new char[] { ':' } );
                        idAccnSym.NextToken();
                        prot.Accession = prot.Entry = idAccnSym.NextToken();
                        StringTokenizer protEqNames = new StringTokenizer( barTokens[ barTokens.Count - 1 ], new char[] { '=' } );
                        st = new StringTokenizer( protEqNames[ protEqNames.Count - 1 ] );
                        st.NextToken();
                        prot.Description = GenerateDescription( st );
                    }
                    else
                    {
                        prot.Entry = barTokens[ 1 ];
                        prot.Accession = barTokens[ 2 ];
                    }
                    // Fills an empty entry or accession from the other, so a single found
                    // identifier serves as both.
                    if ( string.IsNullOrEmpty( prot.Entry ) ) prot.Entry = prot.Accession;
                    if ( string.IsNullOrEmpty( prot.Accession ) ) prot.Accession = prot.Entry;
                }
            }
        }
        #endregion
    }
}
