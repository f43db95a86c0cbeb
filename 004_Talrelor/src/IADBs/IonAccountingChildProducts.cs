using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        /// <summary>
        /// Return the products (taken in ascending mass order) that are also
        /// children of the given parent, matched on calibrated mass and ID.
        /// </summary>
        private static IEnumerable<Pair<Fragment, AmrtData>> ProductsMatchingChildren(ParentChild pc,
                                                                                    List<Pair<Fragment, AmrtData>> massSortedProducts)
        {
            int searchStart = 0;
            foreach (Pair<Fragment, AmrtData> product in massSortedProducts)
            {
                int index = IonDataExtensions.BinarySearchMass(pc.Children, searchStart, pc.Children.Length, product.Second.MassCal);
                // Products ascend in mass and pc.Children must be sorted by MassCal too, so when
                // the search runs off the end for this product, no later product can match either.
                if (index >= pc.Children.Length) yield break;

                // Products are mass sorted, so later searches can start here.
                searchStart = index;
                while (index < pc.Children.Length)
                {
                    AmrtData child = pc.Children[index];
                    if (child.MassCal != product.Second.MassCal) break;

                    if (child.ID == product.Second.ID)
                    {
                        yield return product;
                        // Stop after the first ID match, so each product is yielded at most once
                        // even if several children share its mass and ID.
                        break;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// N-terminally processed digest of a matched protein, starting from
        /// the earliest start of its matched peptides.
        /// </summary>
        private IEnumerable<Digest.DigestResult> NTermProcessedDigest(ProteinMatched matchedProt)
        {
            // With no matches this stays int.MaxValue, so every digest counts as starting before
            // the first match.
            int firstMatched = int.MaxValue;
            foreach (PepPrecursorProductMatch match in matchedProt.matches)
            {
                if (match.pepData.sequence.Start < firstMatched)
                {
                    firstMatched = match.pepData.sequence.Start;
                }
            }

            foreach (Digest.DigestResult digest in NTermProcessedDigest(firstMatched, matchedProt.protein))
            {
                yield return digest;
            }
        }

        /// <summary>
        /// C-terminally processed digest of a matched protein, starting after
        /// the latest end of its matched peptides.
        /// </summary>
        private IEnumerable<Digest.DigestResult> CTermProcessedDigest(ProteinMatched matchedProt)
        {
            // With no matches this stays int.MinValue, so every digest counts as starting after
            // the last match.
            int lastMatchEnd = int.MinValue;
            foreach (PepPrecursorProductMatch match in matchedProt.matches)
            {
                // The end is inclusive: Start 10 and Length 5 give 14.
                int matchEnd = match.pepData.sequence.Start + match.pepData.sequence.Length - 1;
                if (matchEnd > lastMatchEnd)
                {
                    lastMatchEnd = matchEnd;
                }
            }

            foreach (Digest.DigestResult digest in CTermProcessedDigest(lastMatchEnd, matchedProt.protein))
            {
                yield return digest;
            }
        }

        /// <summary>
        /// Processed digestion generator for digests that end at or after the
        /// last matched residue: peptides are shortened from the C-terminus and
        /// proposed both unmodified and with C-terminal amidation.
        /// </summary>
        private IEnumerable<Digest.DigestResult> CTermProcessedDigest(
           int lastMatchEnd, ProteinData protein)
        {
           // One empty inner list means no modifications. The same instance is passed to every
           // unmodified result.
           var ntermDegradationList = new List<List<Modification>>() { new List<Modification>() }; 
           
            foreach (Digest.DigestResult digest in
               _digest.CreateDigest(protein, false)
                      .Concat(_digest.CreateDigest(protein, true)))
            {
               // Only digests starting after the last matched residue.
               if (digest.Sequence.Start <= lastMatchEnd) continue;

               // j starts at 1, so the unshortened digest is never yielded. Length 12 with a
               // minimum of 7 gives j 1..5 and lengths 11..7. A digest no longer than the minimum
               // yields nothing.
               int maxJ = digest.Sequence.Length - _processingParams.PepMinNumAAcids;

               for (int j = 1; j <= maxJ; j++)
               {
                  // Unmodified peptide shortened from the C-terminus.
                  protein.GetPepSequence(digest.Sequence.Start, digest.Sequence.Length - j);
                  yield return new Digest.DigestResult(protein,
                                                       new Pair<int, int>(digest.Sequence.Start,
                                                                          digest.Sequence.Length - j),
                                                       _aaDB, ntermDegradationList);

                  // Then propose amidation at the end of the shortened peptide.
                  var modification = new Modification()
                                  {
                                     position = digest.Sequence.Length - j - 1,
                                     iModDescription = _iCTermAmidationMod
                                  };
                  // For each j the unmodified result comes first, then the amidated one.
                  yield return new Digest.DigestResult(protein,
                                                       new Pair<int, int>(digest.Sequence.Start,
                                                                          digest.Sequence.Length - j),
                                                       _aaDB, new List<List<Modification>>() { new List<Modification>() { modification } });
               }
            }
        }

        /// <summary>
        /// Processed digestion generator for digests that start before the
        /// first matched residue: peptides are shortened from the N-terminus and
        /// proposed both unmodified and with N-terminal acetylation.
        /// </summary>
        private IEnumerable<Digest.DigestResult> NTermProcessedDigest(int firstMatched, ProteinData protein)
        {
         var ntermDegradationList = new List<List<Modification>>() { new List<Modification>() };

         foreach (Digest.DigestResult digest in
                  _digest.CreateDigest(protein, false)
                         .Concat(_digest.CreateDigest(protein, true)))
         {
            // Only digests starting before the first matched residue.
            if (digest.Sequence.Start >= firstMatched) continue;

            // Keep going with decreasing sizes of length, removing residues from the N-terminus.
            long maxJ = digest.Sequence.Length - _processingParams.PepMinNumAAcids;

            for (int j = 1; j <= maxJ; j++)
            {
               // Unmodified peptide shortened from the N-terminus.
               yield return new Digest.DigestResult(protein, digest.Sequence.Start + j, digest.Sequence.Length - j, _aaDB, ntermDegradationList);

               // Then propose acetylation at the start of the shortened peptide.
               yield return new Digest.DigestResult(protein, digest.Sequence.Start + j, digest.Sequence.Length - j, _aaDB, new List<List<Modification>>() { _ntermAcetylationList });
            }
         }
       }

        /// <summary>
        /// Processed digestion generator over the whole protein of a match:
        /// each digest is shortened from the C-terminus (unmodified and amidated)
        /// and from the N-terminus (unmodified and acetylated).
        /// </summary>
        private IEnumerable<Digest.DigestResult> ProcessedDigest(ProteinMatched matchedProt)
        {
            var ntermDegradationList = new List<List<Modification>>() { new List<Modification>() };
            ProteinData protein = matchedProt.protein;

            foreach (Digest.DigestResult digest in
                     _digest.CreateDigest(protein, false)
                            .Concat(_digest.CreateDigest(protein, true)))
            {
                // The same rule for j applies here, with four results per j in a fixed order:
                // C-trimmed, C-trimmed amidated, N-trimmed, N-trimmed acetylated.
                int maxJ = digest.Sequence.Length - _processingParams.PepMinNumAAcids;

                for (int j = 1; j <= maxJ; j++)
                {
                    int length = digest.Sequence.Length - j;

                    // Shortened from the C-terminus, unmodified.
                    protein.GetPepSequence(digest.Sequence.Start, length);
                    yield return new Digest.DigestResult(protein, new Pair<int, int>(digest.Sequence.Start, length), _aaDB, ntermDegradationList);

                    // Shortened from the C-terminus, amidated.
                    var modification = new Modification()
                                       {
                                           position = digest.Sequence.Length - j - 1,
                                           iModDescription = _iCTermAmidationMod
                                       };
                    yield return new Digest.DigestResult(protein, new Pair<int, int>(digest.Sequence.Start, length),
                                                         _aaDB, new List<List<Modification>>() { new List<Modification>() { modification } });

                    // Shortened from the N-terminus, unmodified.
                    int start = digest.Sequence.Start + j;
                    yield return new Digest.DigestResult(protein, start, length, _aaDB, ntermDegradationList);

                    // Shortened from the N-terminus, acetylated.
                    yield return new Digest.DigestResult(protein, start, length, _aaDB, new List<List<Modification>>() { _ntermAcetylationList });
                }
            }
        }

        /// <summary>
        /// Merge overlapping or touching intervals.
        /// The input list is sorted in place.
        /// </summary>
        /// <param name="inRanges">the inputs</param>
        /// <returns>
        /// The merged intervals in order of their start, as few
        /// ranges as possible.
        /// </returns>
        private IEnumerable<Tuple<int, int>> MergedIntervals(List<Tuple<int, int>> inRanges)
        {
            // Sort by beginning of interval, then by interval end.
            inRanges.Sort((Tuple<int, int> x, Tuple<int, int> y) =>
                          x.Item1 == y.Item1 ? x.Item2 - y.Item2 : x.Item1 - y.Item1);

            // As an iterator, the in-place sort above runs only once enumeration starts. An empty
            // list yields nothing.
            if (inRanges.Count > 0)
            {
                // Running combination of ranges that overlap or are adjacent.
                Tuple<int, int> combined = inRanges[0];

                for (int i = 1; i < inRanges.Count; i++)
                {
                    Tuple<int, int> next = inRanges[i];

                    // Not adjacent/overlapping, so yield the interval and reset.
                    if (combined.Item2 < next.Item1)
                    {
                        yield return combined;

                        combined = next;
                        continue;
                    }

                    // Replace the range with an extended one.
                    combined = Tuple.Create(combined.Item1, Math.Max(next.Item2, combined.Item2));
                }

                // The loop yields only when it hits a gap, so the last running range must be
                // yielded here.
                yield return combined;
            }
        }
    }
}
