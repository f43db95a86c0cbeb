/*
 * Groups peptide subsequences by content, using SubSequenceCompare on the keys, and collects each
 * peptide's distinct occurrences, using SequenceCompare on the values. AddMatch fills the groups,
 * SetLowKeyFirst trims them, and the lookups read a group's first member.
 * CalculateProteinHomologDictionary derives from the groups which protein keys share peptides.
 * HasHomologs and GetHomologs read that map as it stood at the last calculation, so it has to be
 * calculated first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    internal class HomologMatches
    {
        /// <summary>
        /// The protein map is also cleared at the start of every calculation, so it never keeps
        /// entries from groups that are gone.
        /// </summary>
        public void Clear()
        {
            _matchedSequences.Clear();
            _homologDict.Clear();
        }

        /// <summary>
        /// Re-orders the Matches to always show the LOWEST KEY first.
        /// </summary>
        public void SetLowKeyFirst()
        {
            // Create a new Dictionary since we are changing the order (aka hashcode) of some of the items.
            var matched = new ConcurrentDictionary<ProteinData.SubSequence, ConcurrentComposite<ProteinData.SubSequence>>(new SubSequenceCompare());
            ConcurrentComposite<ProteinData.SubSequence> others;

            IOrderedEnumerable<ProteinData.SubSequence> reordered;
            // Every group is rebuilt into a fresh container under its existing key object.
            foreach (var match in _matchedSequences)
            {
                others = new ConcurrentComposite<ProteinData.SubSequence>(new SequenceCompare());
                if (match.Value.Count > 1)
                {
                    // Order by the type (Regular first), then order by the Key next.
                    reordered = match.Value.OrderBy(seq => (int)seq.Protein.Type).ThenBy(seq => seq.Protein.Key);
                    // Re-order the DbReferences so we always have the lowest key first.
                    bool first = true; // This is used for homologous peptides which are at different starts
                    // The first sorted member is always kept; later members are kept only while
                    // they are Regular, and the first non-Regular one ends the walk. With Regular
                    // key 3, Regular key 7, then non-Regular key 2, the group becomes {3, 7}.
                    foreach (var seq in reordered)
                    {
                        if (first)
                        {
                            others.Add(seq);
                            first = false;
                        }
                        else if (seq.Protein.Type != ProteinData.DBType.Regular)
                            break;
                        else
                            others.Add(seq);
                    }
                }
                else
                    others.Add(match.Value.First());
                matched.TryAdd(match.Key, others);
            }
            // The whole dictionary is swapped in, so the protein map stays stale until it is
            // recalculated.
            _matchedSequences = matched;
        }

        /// <summary>
        /// Adds an entry to the UNIQUE result set
        /// </summary>
        /// <param name="sequence"></param>
        public bool AddMatch(ProteinData.SubSequence sequence)
        {
            bool result = false;

            ConcurrentComposite<ProteinData.SubSequence> subSequence;
            // The first sequence stored for a peptide becomes its key, and later sequences with
            // equal content join its group; the result is whatever the group's Add reports.
            if (_matchedSequences.TryGetValue(sequence, out subSequence))
            {
                result = subSequence.Add(sequence);
            }
            else
            {
                subSequence = new ConcurrentComposite<ProteinData.SubSequence>(new SequenceCompare());
                subSequence.Add(sequence);
                // TryAdd fails when another caller stored a group for this peptide after the
                // lookup, so the new group is dropped and the sequence joins the stored one.
                if (_matchedSequences.TryAdd(sequence, subSequence))
                    result = true;
                else
                {
                    subSequence = _matchedSequences[sequence];
                    result = subSequence.Add(sequence);
                }
            }

            return result;
        }

        /// <summary>
        /// Realizes this is a peptide we've already seen in another place: true unless the
        /// peptide was matched and its first match is elsewhere.
        /// </summary>
        /// <param name="sequence"></param>
        /// <returns></returns>
        public bool IsFirstMatch(ProteinData.SubSequence sequence)
        {
            ConcurrentComposite<ProteinData.SubSequence> subSequence;
            if (!_matchedSequences.TryGetValue(sequence, out subSequence))
                return true;
            ProteinData.SubSequence saw = subSequence.First();
            // An empty group returns true.
            if (saw == null)
                return true;
            // The result is whether the group's first member is this same occurrence: same protein
            // key, start and length.
            return new SequenceCompare().Equals(saw, sequence);
        }

        /// <summary>
        /// Looks up the versin in our cache or returns null
        /// </summary>
        /// <param name="sequence"></param>
        /// <returns></returns>
        public ProteinData.SubSequence FirstMatch(ProteinData.SubSequence sequence)
        {
            ConcurrentComposite<ProteinData.SubSequence> subSequence;
            if (!_matchedSequences.TryGetValue(sequence, out subSequence))
                return null;
            return subSequence.First();
        }

        public IEnumerable<ProteinData.SubSequence> GetHomologousPeptides(ProteinData.SubSequence peptide)
        {
            ConcurrentComposite<ProteinData.SubSequence> matches;
            if (_matchedSequences.TryGetValue(peptide, out matches))
                foreach (ProteinData.SubSequence match in matches)
                    yield return match;
        }

        /// <summary>
        /// Each read recalculates and returns the live dictionary, not a copy, so later
        /// calculations change it in place.
        /// </summary>
        public Dictionary<int, Set<int>> HomologDictionary
        {
            get
            { 
                CalculateProteinHomologDictionary();
                return _homologDict;
            }
        }

        public void CalculateProteinHomologDictionary()
        {
            _homologDict.Clear();
            Set<int> homologSet = null;

            // The map is cleared only once above, so a protein's set gathers the regular keys from
            // every peptide it appears in.
            foreach (var hits in _matchedSequences)
            {
                List<int> regularProtKeys = hits.Value
                    .Where(x => x.Protein.Type == ProteinData.DBType.Regular)
                    .Select(x => x.Protein.Key)
                    .ToList();

                List<int> proteinGroupKeys = hits.Value
                    .Where(x => x.Protein.Type != ProteinData.DBType.Regular)
                    .Select(x => x.Protein.Key)
                    .ToList();

                // For a peptide found in regular proteins 5 and 9, the entries for 5 and 9 each
                // gain {5, 9}.
                foreach (int prot in regularProtKeys)
                {
                    if (!_homologDict.TryGetValue(prot, out homologSet))
                    {
                        homologSet = new Set<int>();
                        _homologDict[prot] = homologSet;
                    }

                    homologSet.AddRange(regularProtKeys);
                }

                //The following properly handles the case where reg prot is NOT found, but multiple protein group are mapped to the peptide
                if (regularProtKeys.Count == 0 && proteinGroupKeys.Count > 0)
                {
                    // With no regular protein, only the lowest group key gets an entry, mapped to
                    // itself: for group keys 12 and 4, entry 4 gains {4}.
                    proteinGroupKeys.Sort();
                    int firstProteinGroupKey = proteinGroupKeys.First();
                    if (!_homologDict.TryGetValue(firstProteinGroupKey, out homologSet))
                    {
                        homologSet = new Set<int>();
                        _homologDict[firstProteinGroupKey] = homologSet;
                    }

                    homologSet.Add(firstProteinGroupKey);
                }
            }
        }

        /// <summary>
        /// Every entry is created just before a key is added to it, so this is true exactly when
        /// the last calculation gave protKey an entry.
        /// </summary>
        public bool HasHomologs(int protKey)
        {
            Set<int> homologSet;
            return _homologDict.TryGetValue(protKey, out homologSet)
                && homologSet.Count > 0;
        }

        /// <summary>
        /// The yielded keys include protKey itself.
        /// </summary>
        public IEnumerable<int> GetHomologs(int protKey)
        {
            Set<int> homologSet;
            if (_homologDict.TryGetValue(protKey, out homologSet))
                foreach (int prot in homologSet)
                    yield return prot;
        }

        /// <summary>
        /// Equal peptides from different proteins share one group here.
        /// </summary>
        private ConcurrentDictionary<ProteinData.SubSequence, ConcurrentComposite<ProteinData.SubSequence>> _matchedSequences
            = new ConcurrentDictionary<ProteinData.SubSequence, ConcurrentComposite<ProteinData.SubSequence>>(new SubSequenceCompare());
        private Dictionary<int, Set<int>> _homologDict = new Dictionary<int, Set<int>>();

        /// <summary>
        /// Two subsequences count as one peptide when their lengths match and CompareTo returns
        /// zero.
        /// </summary>
        public class SubSequenceCompare : IEqualityComparer<Talrelor.IADBs.ProteinData.SubSequence>
        {
            #region IEqualityComparer<ProteinData.SubSequence> Members

            public bool Equals(ProteinData.SubSequence x, ProteinData.SubSequence y)
            {
                return x.Length == y.Length && x.CompareTo(y) == 0;
            }

            public int GetHashCode(ProteinData.SubSequence seq)
            {
                return seq.GetHashCode();
            }
            #endregion
        }

        /// <summary>
        /// Identifies a single occurrence by protein key, start and length.
        /// </summary>
        public class SequenceCompare : IEqualityComparer<Talrelor.IADBs.ProteinData.SubSequence>
        {
            #region IEqualityComparer<ProteinData.SubSequence> Members

            public bool Equals(ProteinData.SubSequence x, ProteinData.SubSequence y)
            {
                return x.Length == y.Length
                    && x.Protein.Key == y.Protein.Key
                    && x.Start == y.Start;
            }

            public int GetHashCode(ProteinData.SubSequence seq)
            {
                return seq.GetHashCode();
            }
            #endregion
        }
    }
}
