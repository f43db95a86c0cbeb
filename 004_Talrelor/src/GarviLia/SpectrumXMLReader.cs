/*
 * Loads a spectrum XML file into lists of low-energy (LE) and high-energy (HE) peak records and
 * links them through precursor-product bins. The constructor runs Read, which walks the top level.
 * FORMAT elements fill column maps for LE or HE rows, and MS is handed to ReadData. ReadData sends
 * DATA and HE_DATA text to ReadFunction, which streams each block line by line through
 * ContentStreamer and stores each row at the index given by its ID, and sends
 * PRECURSOR_PRODUCT_BINS to ReadBins. ReadBins relies on those filled lists, so FORMAT must come
 * before MS, and DATA and HE_DATA before the bins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.IADBs;

namespace Talrelor.GarviLia
{
    /// <summary>
    /// All parsing happens in the constructor. Afterwards the properties hand out the internal
    /// lists and arrays themselves, not copies.
    /// </summary>
    public class SpectrumXMLReader : ISpectrumReader
    {
        private readonly string _filename;
        /// <summary>
        /// Number of distinct HE entries that received at least one parent in ReadBins. It is
        /// incremented only when a child's table entry is first created.
        /// </summary>
        private int _binnedHECount;
        /// <summary>
        /// Set by ReadFunction when a format has both FRACTION and NUMFRACTIONS columns, and never
        /// cleared.
        /// </summary>
        private bool _bHasFrac;

        public List<Calibrator> Calibrators { get { return _calibrators; } }
        private readonly List<Calibrator> _calibrators = new List<Calibrator>();
        private readonly List<IonData> _leIons = new List<IonData>();
        public List<IonData> LEIons { get { return _leIons; } }

        private readonly List<IonData> _heIons = new List<IonData>();
        public List<IonData> HEIons { get { return _heIons; } }

        /// <summary>
        /// Indexed by row identifier, not by file order. Slots for IDs that never appeared hold
        /// null, which is why ReadBins checks for null.
        /// </summary>
        private readonly List<AmrtData> _le = new List<AmrtData>();
        private readonly List<AmrtData> _he = new List<AmrtData>();

        public List<AmrtData> LE { get { return _le; } }
        public List<AmrtData> HE { get { return _he; } }

        /// <summary>
        /// Sorted by SortParentChildLEMass at the end of ReadBins, and stays empty when the file
        /// has no bins.
        /// </summary>
        private ParentChild[] _bins = new ParentChild[0];
        private ParentChild[] _empty = new ParentChild[0];
        /// <summary>
        /// Sized to HE.Count and indexed by HE ID. Entries stay null for HE rows that belong to no
        /// bin.
        /// </summary>
        private ChildParent[] _childParentTable = new ChildParent[0];
        /// <summary>
        /// Both flags start true and are adjusted by ReadFunction. The profile flag can only be
        /// cleared, while the mobility flag is overwritten by each call, so the last data block
        /// decides it.
        /// </summary>
        private bool _bHasProfileData = true;
        private bool _bHasMobilityData = true;

        /// <summary>
        /// A missing file returns without error and leaves every list and array empty.
        /// </summary>
        public SpectrumXMLReader(string filename)
        {
            _filename = filename;
            Read();
        }

        /// <summary>
        /// Consumes the whole FORMAT element via XNode.ReadFrom, leaving the reader on the node
        /// after it, so Read must not advance again. Names are upper-cased so lookups ignore the
        /// file's casing, and a repeated name overwrites the earlier position. POSITION is 1-based;
        /// ReadFunction subtracts one. A FIELD without POSITION makes Value throw
        /// InvalidOperationException.
        /// </summary>
        private static void ParseFormat(XmlReader reader, IDictionary<string,int> format)
        {
            var fields = from el in ((XElement) XNode.ReadFrom(reader)).Elements("FIELD")
                         select new {Name = el.Attribute("NAME").Value, Position = (int?) el.Attribute("POSITION")};
            foreach (var field in fields)
            {
                format[field.Name.ToUpper()] = field.Position.Value;
            }
        }

        private void Read()
        {
            if (!File.Exists(_filename))
            {
                return;
            }

            var settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = false;

            using (var reader = XmlReader.Create(_filename, settings))
            {
                var dataFormatLE = new Dictionary<string,int>();
                var dataFormatHE = new Dictionary<string,int>();

                // MoveToContent lands on the root element and Read steps to its first child, so
                // the loop below sees only the root's children.
                reader.MoveToContent();
                reader.Read();

                while (!reader.EOF)
                {
                    // Each branch either consumes its whole element (ParseFormat, Skip, ReadData)
                    // or, for non-elements, advances one node, so the loop always makes progress.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName.ToUpper())
                        {
                            case "FORMAT":
                                var fraglevel = reader.GetAttribute("FRAGMENTATION_LEVEL");
                                var nfraglevel = 0;
                                // A missing or unparseable FRAGMENTATION_LEVEL leaves 0 and
                                // selects the LE map; any other number selects HE.
                                if (fraglevel != null)
                                {
                                    int.TryParse(fraglevel, out nfraglevel);
                                }
                                if (nfraglevel == 0)
                                {
                                    ParseFormat(reader,dataFormatLE);
                                }
                                else
                                {
                                    ParseFormat(reader,dataFormatHE);
                                }
                                break;
                            case "FRACTIONS":
                                reader.Skip();
                                break;
                            // Uses whichever format maps have been filled so far, so a FORMAT
                            // after MS has no effect on its rows.
                            case "MS":
                                ReadData(reader, dataFormatLE, dataFormatHE);
                                break;
                            case "PROCESSING_PARAMETERS":
                                reader.Skip();
                                break;
                            case "PARAMS":
                                reader.Skip();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    else
                    {
                        reader.Read();
                    }                    
                }
            }
        }

        /// <summary>
        /// Walks the children of MS until its matching end tag, leaving the reader just past it. An
        /// empty MS element is stepped over with no data.
        /// </summary>
        private void ReadData(XmlReader reader, IDictionary<string, int> leDataFormat, IDictionary<string, int> heDataFormat)
        {
            var name = reader.LocalName;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read(); //move inside element

            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == name)
                {
                    reader.Read(); //move out of element
                    return;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName.ToUpper())
                    {
                        // DATA rows go to LE and HE_DATA rows to HE. The bins must come after
                        // both, because ReadBins validates IDs against their current lengths.
                        case "DATA":
                            ReadFunction(_le, reader, leDataFormat);
                            break;
                        case "HE_DATA":
                            ReadFunction(_he, reader, heDataFormat);
                            break;
                        case "PRECURSOR_PRODUCT_BINS":
                            ReadBins(reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Splits a comma-separated list of non-negative decimal integers by accumulating digits,
        /// with no validation. For example, "3,17" yields 3, then 17 (1*10+7). An empty string
        /// yields a single 0, and a trailing comma adds a final 0.
        /// </summary>
        private IEnumerable<int> CsvToInts(string line)
        {
            var value = 0;
            foreach (var c in line)
            {
                if (c == ',')
                {
                    yield return value;
                    value = 0;
                }
                else
                {
                    value = value*10 + c - '0';
                }
            }
            yield return value;
        }

        public ParentChild[] Bins
        {
            get { return _bins; }
        }

        /// <summary>
        /// Always an empty array, since this reader never fills in-source bins.
        /// </summary>
        public ParentChild[] InSourceBins
        {
            get { return _empty; }
        }

        public int BinnedHECount
        {
            get { return _binnedHECount; }
        }

        public ChildParent[] ChildParentTable
        {
            get { return _childParentTable; }
        }

        /// <summary>
        /// Builds parent-to-child bins from PRECURSOR_BIN elements, then inverts them into the
        /// child-to-parent table. It reads LE and HE as filled by ReadFunction, so both must
        /// already be loaded.
        /// </summary>
        private void ReadBins(XmlReader reader)
        {
            var sorter = new SortIonDataLEMass();
            var buffer = new List<AmrtData>(100);
            var children = new List<int>(100);

            var name = reader.LocalName;

            var parent2children = new Dictionary<int, Set<int>>();
            // Replaces any earlier table, sized so that any valid HE ID indexes it.
            _childParentTable = new ChildParent[_he.Count];

            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.Read(); //move inside element
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == name)
                    {
                        reader.Read(); //move out of element
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "PRECURSOR_BIN")
                    {
                        var parentId = 0;
                        var id = reader.GetAttribute("LE_ID");
                        // A parent is kept only if its ID is in range and its slot holds a row. A
                        // bin with a bad LE_ID is dropped whole.
                        if (int.TryParse(id, out parentId) && parentId >= 0 && parentId < _le.Count && _le[parentId] != null)
                        {
                            children.Clear();
                            var childIds = reader.GetAttribute("HE_ID");
                            foreach (var chid in CsvToInts(childIds))
                            {
                                // Each child ID must also point to a stored HE row. Invalid ones
                                // are dropped individually.
                                if (chid >= 0 && chid < _he.Count && _he[chid] != null)
                                {
                                    children.Add(chid);
                                }
                            }
                            // Children for the same parent across several PRECURSOR_BIN elements
                            // are merged into one set.
                            if (children.Count > 0)
                            {
                                Set<int> childSet;
                                if (!parent2children.TryGetValue(parentId, out childSet))
                                {
                                    childSet = new Set<int>();
                                    parent2children[parentId] = childSet;
                                }
                                childSet.AddMany(children);
                            }
                        }
                    }
                    // Advances one node per iteration, whether or not it was a bin, until the end
                    // tag of the bins element.
                    reader.Read();
                }
            }

            // First pass: counts parents per HE child so that each Parents array can be sized
            // exactly in the second pass.
            var parentCounts = new int[_he.Count];
            _bins = new ParentChild[parent2children.Count];
            var bin = 0;
            foreach (var kvp in parent2children)
            {
                var parentId = kvp.Key;

                var pc = new ParentChild(_le[parentId]);
                _bins[bin++] = pc;

                buffer.Clear();
                if (buffer.Capacity < kvp.Value.Count)
                {
                    buffer.Capacity = kvp.Value.Count;
                }
                foreach (var cid in kvp.Value)
                {
                    buffer.Add(_he[cid]);
                    parentCounts[cid]++;
                }
                // The children are sorted with SortIonDataLEMass once they are set.
                pc.SetChildren(buffer);
                Array.Sort(pc.Children, sorter);
            }

            // Second pass: filled[id] is the next free slot in that child's Parents. For example,
            // if HE 5 sits in the bins of LE 2 and LE 7, parentCounts[5] is 2, the array gets
            // length 2, and the two parents land in slots 0 and 1 in bin order.
            var filled = new int[_he.Count];
            foreach (var pc in _bins)
            {
                foreach (var he in pc.Children)
                {
                    var cp = _childParentTable[he.ID];
                    if (cp == null)
                    {
                        cp = new ChildParent(he);
                        cp.Parents = new AmrtData[parentCounts[he.ID]];
                        _childParentTable[he.ID] = cp;
                        _binnedHECount++;
                    }
                    cp.Parents[filled[he.ID]++] = pc.Parent;
                }
            }
            // Bins are sorted only after the table is built, so each Parents array follows the
            // dictionary's enumeration order, not mass order.
            Array.Sort(_bins, new SortParentChildLEMass());
        }

        public bool HasFraction
        {
            get { return _bHasFrac; }
        }

        public bool HasProfileData
        {
            get { return _bHasProfileData; }
        }

        public bool HasMobilityData
        {
            get { return _bHasMobilityData; }
        }

        /// <summary>
        /// Streams the value of the current text node in 4096-character chunks, cutting each chunk
        /// at its last line break so lines are not split between chunks, as long as a chunk has a
        /// break past its first character. The reader must already sit on the text node.
        /// </summary>
        private class ContentStreamer
        {
            private readonly char[] _buffer = new char[4096];
            /// <summary>
            /// Length of the text carried over from the previous chunk, kept at the start of
            /// _buffer.
            /// </summary>
            private int _bufferOffset;
            private readonly XmlReader _reader;

            public ContentStreamer(XmlReader reader)
            {
                _reader = reader;
            }

            public IEnumerable<string> Lines()
            {
                string chunk;
                while ((chunk = GetNextChunk()) != null)
                {
                    // Both CR and LF split lines, and empty entries are dropped. CRLF endings and
                    // the line break carried at the start of a chunk therefore yield no blank
                    // lines.
                    var lines = chunk.Split( new char[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries );
                    foreach(var line in lines)
                    {
                        yield return line;
                    }
                }
            }

            private string GetNextChunk()
            {
                // Returns null once the reader is not on a node with a value, which ends Lines.
                if (!_reader.CanReadValueChunk || !_reader.HasValue)
                {
                    return null;
                }

                // New text is appended after the carried-over tail.
                var charsRead = _reader.ReadValueChunk(_buffer, _bufferOffset, _buffer.Length - _bufferOffset);
                var length = _bufferOffset + charsRead;
                _bufferOffset = 0;
                // ReadValueChunk returns 0 at the end of the value. Any remaining tail is returned
                // as the last chunk; the next call then finds length 0 and returns null.
                if (charsRead == 0)
                {
                    return length == 0 ? null : new string(_buffer, 0, length);
                }

                // Finds the last CR or LF. For example, if the buffer holds "1 2\n3 4", i is 3.
                // Then "1 2" is returned and "\n3 4" (4 chars) is moved to the front for the next
                // read.
                int i = length-1;
                for (; i >= 0; i--)
                {
                    var c = _buffer[i];
                    if (c == '\n' || c == '\r')
                    {
                        break;
                    }
                }
                // If there is no break, or only one at index 0, the whole buffer is returned as
                // one chunk with nothing carried.
                if (i <= 0)
                {
                    return new string(_buffer, 0, length);
                }
                var ret = new string(_buffer, 0, i);
                var carryLength = length - i;
                Array.Copy(_buffer, i, _buffer, 0, carryLength);
                _bufferOffset = carryLength;

                return ret;
            }
        }

        /// <summary>
        /// Parses one DATA or HE_DATA block. It resolves the 1-based column positions from the
        /// format map, then reads whitespace-separated rows and stores each one in amrts at its
        /// identifier.
        /// </summary>
        private void ReadFunction(List<AmrtData> amrts, XmlReader reader, IDictionary<string,int> dataFormat)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // MASS, RT, INTENSITY, AVERAGECHARGE, RTSD, MASSSD and INTENSITYSD are read with the
            // indexer and throw KeyNotFoundException if the format lacks them. The other columns
            // use TryGetValue, so a missing one becomes 0 and then -1 after the decrement, meaning
            // absent.
            var iMass = dataFormat["MASS"]-1;
            var rt = dataFormat["RT"]-1;
            // fieldcount tracks the largest 0-based column used, so a row needs more than
            // fieldcount tokens to be read.
            var fieldcount = System.Math.Max(iMass, rt);
            var iIntensity = dataFormat["INTENSITY"]-1;
            fieldcount = System.Math.Max(fieldcount, iIntensity);
            var adc = 0;
            dataFormat.TryGetValue("ADCRESPONSE", out adc);
            adc--;
            fieldcount = System.Math.Max(fieldcount, adc);
            var iAveCharge = dataFormat["AVERAGECHARGE"]-1;
            fieldcount = System.Math.Max(fieldcount, iAveCharge);
            int id = 0;
            // The identifier column is LE_ID when present, otherwise HE_ID.
            dataFormat.TryGetValue("LE_ID", out id);
            if (id == 0)
            {
                dataFormat.TryGetValue("HE_ID", out id);    
            }
            id--;
            fieldcount = System.Math.Max(fieldcount, id);

            var charge = 0;
            dataFormat.TryGetValue("Z", out charge);
            charge--;
            fieldcount = System.Math.Max(fieldcount, charge);

            var fwhm = 0;
            dataFormat.TryGetValue("FWHM", out fwhm);
            fwhm--;
            fieldcount = System.Math.Max(fieldcount, fwhm);

            var iMobility = 0;
            dataFormat.TryGetValue("MOBILITY", out iMobility);
            iMobility--;
            fieldcount = System.Math.Max(fieldcount, iMobility);
            var iMobilitySD = 0;
            dataFormat.TryGetValue("MOBILITYSD", out iMobilitySD);
            iMobilitySD--;
            fieldcount = System.Math.Max(fieldcount, iMobilitySD);
            // Overwritten on every call, so the last block parsed decides HasMobilityData.
            _bHasMobilityData = iMobility >= 0 && iMobilitySD >= 0;

            var iLifeOffRT = 0;
            dataFormat.TryGetValue("LIFTOFFRT", out iLifeOffRT);
            iLifeOffRT--;
            fieldcount = System.Math.Max(fieldcount, iLifeOffRT);
            var iInfUpRT = 0;
            dataFormat.TryGetValue("INFUPRT", out iInfUpRT);
            iInfUpRT--;
            fieldcount = System.Math.Max(fieldcount, iInfUpRT);
            var iInfDownRT = 0;
            dataFormat.TryGetValue("INFDOWNRT", out iInfDownRT);
            iInfDownRT--;
            fieldcount = System.Math.Max(fieldcount, iInfDownRT);
            var iTouchDownRT = 0;
            dataFormat.TryGetValue("TOUCHDOWNRT", out iTouchDownRT);
            iTouchDownRT--;
            
            
            var iRTsd = dataFormat["RTSD"] - 1;
            fieldcount = System.Math.Max(fieldcount, iRTsd);

            var iMASsd = dataFormat["MASSSD"] - 1;
            fieldcount = System.Math.Max(fieldcount, iMASsd);

            var iITYsd = dataFormat["INTENSITYSD"] - 1;
            fieldcount = System.Math.Max(fieldcount, iITYsd);

            fieldcount = System.Math.Max(fieldcount, iTouchDownRT);

            // If any profile column is missing, the shared flag is cleared and never set back, so
            // later blocks also skip their profile columns.
            if (fwhm < 0 || iLifeOffRT < 0 || iInfUpRT < 0 || iInfDownRT < 0 || iTouchDownRT < 0)
            {
                _bHasProfileData = false;
            }

            int iFraction = 0;
            dataFormat.TryGetValue("FRACTION", out iFraction);
            iFraction--;
            int iFractions = 0;
            dataFormat.TryGetValue("NUMFRACTIONS", out iFractions);
            iFractions--;
            fieldcount = System.Math.Max(fieldcount, iFractions);

            // Fractions are reported only when both columns exist.
            if (iFraction >= 0 && iFractions >= 0)
            {
                _bHasFrac = true;
            }

            fieldcount = System.Math.Max(fieldcount, iFraction);

            var maxId = 0;

            // Skips to the first Text node. Whitespace-only content has a different node type and
            // is passed over.
            while (!reader.EOF && reader.NodeType != XmlNodeType.Text)
                reader.Read();

            var rowdata = new SpectrumXMLReader.ContentStreamer(reader);
            var delimiters = new[] {' ', '\t'};
            foreach (var line in rowdata.Lines())
            {
                var pieces = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                // Rows with too few tokens are ignored. A failed parse leaves its field at 0.
                if (pieces.Length > fieldcount)
                {
                    double m;
                    // Floating-point columns use the invariant culture, so "." is the decimal
                    // separator and "," a thousands separator.
                    double.TryParse(pieces[iMass], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out m);
                    float r;
                    float.TryParse(pieces[rt], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r);
                    int counts;
                    int.TryParse(pieces[iIntensity], out counts);
                    float aveCharge;
                    float.TryParse(pieces[iAveCharge], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out aveCharge);
                    float ity;
                    float.TryParse(pieces[iITYsd], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ity);
                    float rts;
                    float.TryParse(pieces[iRTsd], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out rts);
                    double mas;
                    double.TryParse(pieces[iMASsd], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mas);
                    int identifier;
                    int.TryParse(pieces[id], out identifier);
                    // Negative identifiers are skipped, so they never index the list.
                    if (identifier < 0)
                    {
                        continue;
                    }
                    int ch;
                    if (charge >= 0)
                    {
                        int.TryParse(pieces[charge], out ch);
                    }
                    else
                    {
                        // Without a Z column, the charge is taken from the digits of AVERAGECHARGE
                        // past the second decimal. For example, 2.003 truncates to 2.00, and
                        // 1000*0.003+0.5 gives 3.5, so ch is 3. When those digits are zero, as for
                        // 2.5, ch is the truncated value rounded: (int)(2.5+0.5) = 3.
                        var truncatedCharge = (int)(aveCharge * 100) / 100f;
                        ch = (int)((0.5+ 1000f * (aveCharge - truncatedCharge)));
                        if (ch == 0)
                        {
                            ch = (int)(truncatedCharge + 0.5);
                        }
                    }
                    
                    var response = counts;
                    // A failed TryParse writes 0 to response, so it is reset to the intensity
                    // count. With no ADCRESPONSE column, the count is used.
                    if (adc >= 0 && !int.TryParse(pieces[adc], out response))
                    {
                        response = counts;
                    }

                    var fw = 0f;
                    var liftOffRT = 0f;
                    var infUpRT = 0f;
                    var infDownRT = 0f;
                    var touchDownRT = 0f;
                    if (_bHasProfileData)
                    {
                        float.TryParse(pieces[fwhm], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fw);
                        float.TryParse(pieces[iLifeOffRT], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out liftOffRT);
                        float.TryParse(pieces[iInfUpRT], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out infUpRT);
                        float.TryParse(pieces[iInfDownRT], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out infDownRT);
                        float.TryParse(pieces[iTouchDownRT], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out touchDownRT);
                    }

                    var mobility = 0f;
                    var mobilitySD = 0f;
                    if (_bHasMobilityData)
                    {
                        float.TryParse(pieces[iMobility], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mobility);
                        float.TryParse(pieces[iMobilitySD], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mobilitySD);
                    }
                    
                    // When the columns are absent, the defaults are fraction 0 of 1.
                    var iFraction2 = 0;
                    var iFractions2 = 1;
                    if (iFraction >= 0)
                    {
                        int.TryParse(pieces[iFraction], out iFraction2);
                    }
                    if (iFractions >= 0)
                    {
                        int.TryParse(pieces[iFractions], out iFractions2);
                    }

                    // INTENSITYSD feeds both errResponse and errCounts.
                    var amrt = new AmrtData(identifier, m, r, counts, response, aveCharge, ch, fw, liftOffRT, infUpRT, infDownRT, touchDownRT, iFraction2, iFractions2)
                        {
                            Mobility = mobility,
                            MobilitySD = mobilitySD,
                            errResponse = ity,
                            errCounts = ity,
                            errRetT = rts,
                            errMHPlus = mas
                        };
                    if (identifier >= amrts.Count)
                    {
                        // The list is grown with null slots up to identifier+50000, capped at
                        // int.MaxValue, so rows can be stored at their ID in any order and growth
                        // happens in large steps. For example, ID 10 on an empty list adds 50010
                        // nulls.
                        var pad = (int)System.Math.Min((long)identifier + 50000, int.MaxValue) - amrts.Count;
                        var padding = new AmrtData[pad];
                        amrts.AddRange(padding);
                    }
                    if (identifier > maxId)
                    {
                        maxId = identifier;
                    }
                    amrts[identifier] = amrt;
                }
            }

            if (amrts.Count > 0)
            {
                // Drops the unused padding after the highest ID. For example, if only ID 0 was
                // read, Count drops from 50000 to 1.
                amrts.RemoveRange(maxId + 1, amrts.Count - maxId - 1); //be careful if amrt.Count == 0.
            }

            // Releases the capacity left over from padding.
            amrts.TrimExcess();
        }
    }
}
