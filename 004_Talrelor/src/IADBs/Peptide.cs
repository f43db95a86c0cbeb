/*
 * Models a peptide or whole protein as a span of a protein sequence and derives its physical
 * properties from per-residue entries in an AminoAcidDB. Mass, isoelectric point, modifications
 * and volume are computed on first use and cached, a negative value (zero or below for volume)
 * meaning not yet computed. Fragment ladders are running sums of residue masses from either
 * terminus; GetFragments turns them into typed, 1-based fragments within limits and can then shift
 * them by variable modification masses. Terminal masses and fixed terminal modifications depend on
 * whether the span touches the protein's own ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    public class Peptide
    {
        private readonly AminoAcidDB _db;
        private readonly bool _isProtein;
        private readonly ProteinData.SubSequence _sequence;
        /// <summary>
        /// Null until Modifications is first read; the copy constructor resets it so the copy
        /// rebuilds only the sequence-derived list.
        /// </summary>
        private List<Modification> _modifications;
        /// <summary>
        /// Zero means not computed, see Volume.
        /// </summary>
        private double _volume;

        /// <summary>
        /// Reading src.Mass forces the source mass to be computed before the offset is added; the
        /// isoelectric point is copied, while volume and modifications are recomputed on demand.
        /// </summary>
        public Peptide(Peptide src, float deltaMass)
        {
            _sequence = src._sequence;
            _db = src._db;
            _isProtein = src._isProtein;
            _mass = src.Mass + deltaMass;
            _isoElectricPoint = src._isoElectricPoint;
            _modifications = null;
        }

        public Peptide(ProteinData.SubSequence sequence, AminoAcidDB db, bool isProtein)
        {
            _sequence = sequence;
            _isProtein = isProtein;
            _db = db;
        }

        public Peptide(ProteinData protein, AminoAcidDB db, bool isProtein)
        {
            _sequence = new ProteinData.SubSequence(protein, 0, protein.Sequence.Length);
            _isProtein = isProtein;
            _db = db;
        }

        public ProteinData.SubSequence Sequence { get { return _sequence; } }
        public List<Modification> Modifications
        {
            get
            {
                if (_modifications == null)
                {
                    _modifications = GetModifications();
                }
                return _modifications;
            }
        }

        /// <summary>
        /// -1 is the not-computed sentinel for both; a computed zero stays cached because only
        /// negatives trigger recomputation.
        /// </summary>
        private double _isoElectricPoint = -1.0;
        private double _mass = -1.0;

        public double Mass
        {
            get
            {
                if (_mass < 0)
                {
                    _mass = CalculateMass();
                }

                return _mass;
            }
        }

        public double IsoElectricPoint
        {
            get
            {
                if (_isoElectricPoint < 0)
                {
                    _isoElectricPoint = CalculateIsoElectricPoint();
                }

                return _isoElectricPoint;
            }
        }

        /// <summary>
        /// Reading Modifications first loads the sequence-derived list before the new entries are
        /// appended, and reading Mass makes sure the base mass exists before deltas are added. Only
        /// non-fixed mods change the mass: a base of 1000.5 plus a non-fixed +15.99 mod gives
        /// 1016.49.
        /// </summary>
        public void AddModifications(List<Modification> additionalMods)
        {
            List<Modification> mods = Modifications;
            mods.AddRange(additionalMods);
            double mass = Mass;
            foreach (Modification mod in additionalMods)
            {
                ModificationDescription modDescription = ModificationDescription.GetMod(mod.iModDescription);

                if (!modDescription.IsFixed)
                {
                    mass += modDescription.MassDifference;
                }
            }

            _mass = mass;
        }

        /// <summary>
        /// Single-item form of AddModifications, with the same load-then-adjust order.
        /// </summary>
        public void AddModification(Modification additionalMod)
        {
            List<Modification> mods = Modifications;
            mods.Add(additionalMod);
            double mass = Mass;
            ModificationDescription modDescription = ModificationDescription.GetMod(additionalMod.iModDescription);

            if (!modDescription.IsFixed)
            {
                mass += modDescription.MassDifference;
            }

            _mass = mass;
        }

        /// <summary>
        /// Holds 1-based fragment position limits per terminus; values of zero or below count back
        /// from the peptide length.
        /// </summary>
        public class FragLimits
        {
            public int cTermFragEnd;
            public int cTermFragStart;
            public int nTermFragEnd;
            public int nTermFragStart;

            /// <summary>
            /// With pepLen 10: start 1 and end -1 give 1..9, end 0 gives 10, end 12 is clamped to
            /// 10. The start is not clamped, so a start past pepLen yields an empty range.
            /// </summary>
            public void GetNLimits(int pepLen, out int startN, out int endN)
            {
                startN = nTermFragStart;
                endN = nTermFragEnd;
                if (startN <= 0)
                {
                    startN += pepLen;
                }

                if (endN <= 0)
                {
                    endN += pepLen;
                }

                if (endN > pepLen)
                {
                    endN = pepLen;
                }
            }

            public void GetCLimits(int pepLen, out int startC, out int endC)
            {
                startC = cTermFragStart;
                endC = cTermFragEnd;
                if (startC <= 0)
                {
                    startC += pepLen;
                }

                if (endC <= 0)
                {
                    endC += pepLen;
                }

                if (endC > pepLen)
                {
                    endC = pepLen;
                }
            }
        }

        /// <summary>
        /// Replaces the list's contents with unmodified fragments: a, b and c from the N-terminal
        /// ladder, x, y and z from the C-terminal one, each at a constant offset from the b or y
        /// mass. Positions count residues from the respective terminus.
        /// </summary>
        public void GetFragments(Fragment.Type enabledTypes, List<Fragment> fragments, FragLimits limits)
        {
            int pepLen = _sequence.Count;
            int startN, endN;
            limits.GetNLimits(pepLen, out startN, out endN);
            int startC, endC;
            limits.GetCLimits(pepLen, out startC, out endC);
            // Clamped at zero so an inverted range adds nothing to the capacity.
            int nCount = endN - startN + 1;
            if (nCount < 0)
            {
                nCount = 0;
            }

            int cCount = endC - startC + 1;
            if (cCount < 0)
            {
                cCount = 0;
            }

            // Each enabled type adds one fragment per position in its range, so the list is grown
            // once up front.
            int capacity = 0;
            if ((enabledTypes & Fragment.Type.B) != Fragment.Type.None)
            {
                capacity += nCount;
            }

            if ((enabledTypes & Fragment.Type.A) != Fragment.Type.None)
            {
                capacity += nCount;
            }

            if ((enabledTypes & Fragment.Type.C) != Fragment.Type.None)
            {
                capacity += nCount;
            }

            if ((enabledTypes & Fragment.Type.Y) != Fragment.Type.None)
            {
                capacity += cCount;
            }

            if ((enabledTypes & Fragment.Type.X) != Fragment.Type.None)
            {
                capacity += cCount;
            }

            if ((enabledTypes & Fragment.Type.Z) != Fragment.Type.None)
            {
                capacity += cCount;
            }

            fragments.Clear();
            if (fragments.Capacity < capacity)
            {
                fragments.Capacity = capacity;
            }

            if ((enabledTypes & Fragment.Type.B) != Fragment.Type.None && startN <= endN)
            {
                // Skip(startN - 1) aligns the ladder so the first mass taken belongs to position
                // startN; the loop stops once pos passes endN.
                int pos = startN;
                foreach (double mz in GetBFragmentMasses().Skip(startN - 1))
                {
                    fragments.Add(new Fragment() { Mass = mz, Kind = Fragment.Type.B, position = (ushort)pos });
                    pos += 1;
                    if (pos > endN)
                    {
                        break;
                    }
                }
            }

            if ((enabledTypes & Fragment.Type.A) != Fragment.Type.None && startN <= endN)
            {
                int pos = startN;
                // The ladder is enumerated again for each type, since GetBFragmentMasses is a lazy
                // iterator.
                foreach (double mz in GetBFragmentMasses().Skip(startN - 1))
                {
                    fragments.Add(new Fragment() { Mass = mz - 27.994914622099998, Kind = Fragment.Type.A, position = (ushort)pos });
                    pos += 1;
                    if (pos > endN)
                    {
                        break;
                    }
                }
            }

            if ((enabledTypes & Fragment.Type.C) != Fragment.Type.None && startN <= endN)
            {
                int pos = startN;
                foreach (double mz in GetBFragmentMasses().Skip(startN - 1))
                {
                    fragments.Add(new Fragment() { Mass = mz + 17.0265491015, Kind = Fragment.Type.C, position = (ushort)pos });
                    pos += 1;
                    if (pos > endN)
                    {
                        break;
                    }
                }
            }

            if ((enabledTypes & Fragment.Type.Y) != Fragment.Type.None && startC <= endC)
            {
                int pos = startC;
                foreach (double mz in GetYFragmentMasses().Skip(startC - 1))
                {
                    fragments.Add(new Fragment() { Mass = mz, Kind = Fragment.Type.Y, position = (ushort)pos });
                    pos += 1;
                    if (pos > endC)
                    {
                        break;
                    }
                }
            }

            if ((enabledTypes & Fragment.Type.X) != Fragment.Type.None && startC <= endC)
            {
                int pos = startC;
                foreach (double mz in GetYFragmentMasses().Skip(startC - 1))
                {
                    fragments.Add(new Fragment() { Mass = mz + 25.9792645579, Kind = Fragment.Type.X, position = (ushort)pos });
                    pos += 1;
                    if (pos > endC)
                    {
                        break;
                    }
                }
            }

            if ((enabledTypes & Fragment.Type.Z) != Fragment.Type.None && startC <= endC)
            {
                int pos = startC;
                foreach (double mz in GetYFragmentMasses().Skip(startC - 1))
                {
                    fragments.Add(new Fragment() { Mass = mz - 17.0265491015, Kind = Fragment.Type.Z, position = (ushort)pos });
                    pos += 1;
                    if (pos > endC)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds variable modification shifts to the fragments from the other overload; fixed mods
        /// and zero deltas are skipped. Fragment is a reference type, so changing Mass inside the
        /// foreach updates the list's entries.
        /// </summary>
        public void GetFragments(IEnumerable<Modification> modifications, Fragment.Type enabledTypes, List<Fragment> fragments, FragLimits limits)
        {
            int pepLen = _sequence.Count;
            GetFragments(enabledTypes, fragments, limits);
            if (modifications != null)
            {
                foreach (Modification mod in modifications)
                {
                    ModificationDescription description = ModificationDescription.GetMod(mod.iModDescription);
                    if (!description.IsFixed && description.MassDifference != 0)
                    {
                        int modPosition = mod.position;
                        if (modPosition < 0)
                        {
                            // Negative positions are stored complemented: ~(-1) is 0, ~(-4) is 3.
                            modPosition = ~modPosition;
                        }

                        double delta = description.MassDifference;
                        foreach (Fragment fragment in fragments)
                        {
                            if (fragment.Kind == Fragment.Type.A || fragment.Kind == Fragment.Type.B || fragment.Kind == Fragment.Type.C)
                            {
                                // An N-terminal fragment at position p covers residue indices
                                // 0..p-1, so it carries the mod when p-1 >= modPosition.
                                int modIndex = fragment.position - 1;
                                if (modIndex >= modPosition)
                                {
                                    fragment.Mass += delta;
                                }
                            }
                            else
                            {
                                int modIndex = fragment.position - 1;
                                // A C-terminal fragment at position p covers the last p residues.
                                // With pepLen 10 and a mod at index 7, rmodPos is 2, so y3
                                // (modIndex 2) and longer shift while y2 does not.
                                int rmodPos = pepLen - modPosition - 1;
                                if (modIndex >= rmodPos)
                                {
                                    fragment.Mass += delta;
                                }
                            }
                        }
                    }
                }
            }
        }

        public double Volume
        {
            get
            {
                if (_volume <= 0)
                {
                    _volume = CalcVolume();
                }

                return _volume;
            }
        }

        private double CalcVolume()
        {
            double sum = 0;
            foreach (AminoAcidDB.AminoAcid aa in _db.AminoAcids(_sequence))
            {
                sum += aa.residueVolume;
            }

            return sum;
        }

        public double CrossSectionalArea
        {
            get
            {
                // Scales volume to an area by the two-thirds power: volume 1000 gives 1.209 * 100
                // = 120.9.
                double area = 1.209 * Math.Pow(Volume, 2.0 / 3.0);
                return area;
            }
        }

        /// <summary>
        /// Linear in area over charge: area 120.9 at z 2 gives -40 + 241.8 / 2 = 80.9. A z of zero
        /// divides a double by zero and yields infinity instead of throwing.
        /// </summary>
        public double ModelDriftTime(int z)
        {
            double intercept = -40.0;
            double slope = 2.0;
            double distance = intercept + (slope * this.CrossSectionalArea) / z;
            return distance;
        }

        /// <summary>
        /// A span starting at protein index 0 uses the first residue's protein N-terminal mass,
        /// otherwise its peptide N-terminal mass.
        /// </summary>
        private double GetNTermMass()
        {
            if (_sequence.Start == 0)
            {
                return _db[_sequence[0]].proteinNTermMass;
            }

            return _db[_sequence[0]].NTermMass;
        }

        /// <summary>
        /// Protein C-terminal mass is used only when the span ends at the protein's last residue.
        /// </summary>
        private double GetCTermMass()
        {
            if (_sequence.Start + _sequence.Length == _sequence.Protein.Sequence.Length)
            {
                return _db[_sequence[_sequence.Length - 1]].proteinCTermMass;
            }

            return _db[_sequence[_sequence.Length - 1]].CTermMass;
        }

        /// <summary>
        /// Lazily yields running masses from the N-terminus; the i-th value (0-based) is the b
        /// fragment of length i+1. The start is the terminal mass adjusted by two fixed constants.
        /// </summary>
        public IEnumerable<double> GetBFragmentMasses()
        {
            int pepLen = _sequence.Count;
            if (pepLen > 0)
            {
                double mass = GetNTermMass() - 1.0078250321 + 1.007276466;
                for (int i = 0; i < pepLen; i++)
                {
                    mass += _db[_sequence[i]].rMonoMW;
                    yield return mass;
                }
            }
        }

        /// <summary>
        /// Walks from the last residue backwards from the C-terminal mass, so the i-th value is the
        /// y fragment of length i+1.
        /// </summary>
        public IEnumerable<double> GetYFragmentMasses()
        {
            int pepLen = _sequence.Count;
            if (pepLen > 0)
            {
                int end = pepLen - 1;
                double mass = GetCTermMass() + 1.0078250321 + 1.007276466;
                for (int i = 0; i < pepLen; i++)
                {
                    mass += _db[_sequence[end - i]].rMonoMW;
                    yield return mass;
                }
            }
        }

        /// <summary>
        /// Builds both ladders in one pass. Capacity is set only after Clear, since setting it
        /// below the current count would throw.
        /// </summary>
        public void GetBYFragmentMasses(List<double> bMu, List<double> yMu)
        {
            int pepLen = _sequence.Count;
            bMu.Clear();
            bMu.Capacity = pepLen;
            yMu.Clear();
            yMu.Capacity = pepLen;
            if (pepLen > 0)
            {
                int end = pepLen - 1;
                double mass = GetNTermMass() - 1.0078250321 + 1.007276466;
                double rMass = GetCTermMass() + 1.0078250321 + 1.007276466;
                for (int i = 0; i < pepLen; i++)
                {
                    mass += _db[_sequence[i]].rMonoMW;
                    bMu.Add(mass);
                    rMass += _db[_sequence[end - i]].rMonoMW;
                    yMu.Add(rMass);
                }
            }
        }

        /// <summary>
        /// Proteins sum average masses with no added constant; peptides sum monoisotopic residue
        /// masses.
        /// </summary>
        private double CalculateMass()
        {
            if (_isProtein)
            {
                return CalculateProteinMass();
            }

            return CalculatePeptideMass();
        }

        private double CalculateProteinMass()
        {
            double mass = 0;
            int pepLen = _sequence.Count;
            if (pepLen > 0)
            {
                if (_sequence.Start == 0)
                {
                    mass = _db[_sequence[0]].proteinAveNTermMass;
                }
                else
                {
                    mass = _db[_sequence[0]].aveNTermMass;
                }

                foreach (AminoAcidDB.AminoAcid aa in _db.AminoAcids(_sequence))
                {
                    mass += aa.averageMW;
                }

                if (_sequence.Start + _sequence.Length == _sequence.Protein.Sequence.Length)
                {
                    mass += _db[_sequence[pepLen - 1]].proteinAveCTermMass;
                }
                else
                {
                    mass += _db[_sequence[pepLen - 1]].aveCTermMass;
                }

            }

            return mass;
        }

        private double CalculatePeptideMass()
        {
            double mass = 0;
            int pepLen = _sequence.Count;
            if (pepLen > 0)
            {
                mass = GetNTermMass();

                foreach (AminoAcidDB.AminoAcid aa in _db.AminoAcids(_sequence))
                {
                    mass += aa.rMonoMW;
                }

                mass += GetCTermMass();
            }

            // Added even for an empty span, so an empty peptide's mass is this constant alone.
            return mass + 1.007276466;
        }

        /// <summary>
        /// Order of the result: N-terminal fixed mods at position 0, then the first listed mod of
        /// each residue the searcher finds, then C-terminal fixed mods at position pepLen-1.
        /// </summary>
        private List<Modification> GetModifications()
        {
            List<Modification> result = new List<Modification>();
            int pepLen = _sequence.Count;
            if (pepLen > 0)
            {
                AminoAcidDB.AminoAcid aa = _db[_sequence[0]];
                List<int> fixedMods = _sequence.Start == 0 ? aa.nTermProteinModification : aa.nTermModification;
                foreach (int index in fixedMods)
                {
                    result.Add(new Modification() { iModDescription = index, position = 0 });
                }

                {
                    // Starting at -1 makes the first search begin at index 0; the loop ends when
                    // the searcher returns -1 or a hit lands on the last residue.
                    int index = -1;
                    for (; index < pepLen - 1; )
                    {
                        index = _db.ModifiedAminoAcidSearcher.IndexOfAny(_sequence, index + 1);
                        if (index == -1)
                        {
                            break;
                        }

                        // A residue swapped for an unmodified entry (disulfide search) has none.
                        if (_db[_sequence[index]].modification.Count > 0)
                        {
                            result.Add(new Modification() { iModDescription = _db[_sequence[index]].modification[0], position = index });
                        }
                    }
                }
                {
                    AminoAcidDB.AminoAcid aa2 = _db[_sequence[pepLen - 1]];
                    List<int> fixedMods2 = _sequence.Start + _sequence.Length == _sequence.Protein.Sequence.Length ? aa2.cTermProteinModification : aa2.cTermModification;
                    foreach (int index2 in fixedMods2)
                    {
                        result.Add(new Modification() { iModDescription = index2, position = pepLen - 1 });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Net charge at the given pH: a positive term for the N-terminus, a negative one for the
        /// C-terminus, and each side chain with nonzero charge adds
        /// charge/(1+10^(charge*(pH-pKr))), which for charge +1 is 1/(1+10^(pH-pKr)). Reads the
        /// first and last residue, so the span must not be empty.
        /// </summary>
        public double CalculateCharge(double pH)
        {
            double pKc = _db[_sequence[_sequence.Length - 1]].pKc;
            double pKn = _db[_sequence[0]].pKn;
            double charge = 1.0 / (1.0 + Math.Pow(10.0, pH - pKn));
            charge -= 1.0 / (1.0 + Math.Pow(10.0, -(pH - pKc)));
            foreach (AminoAcidDB.AminoAcid aa in _db.AminoAcids(_sequence))
            {
                if (aa.charge != 0)
                {
                    charge += (aa.charge / (1.0 + Math.Pow(10.0, (aa.charge * (pH - aa.pKr)))));
                }
            }


            return charge;
        }

        /// <summary>
        /// Searches pH 0 to 14 with a step halved each round; pH moves only when the tested point's
        /// charge is zero or below, and pI takes the current pH whenever the tested charge
        /// magnitude beats the best so far.
        /// </summary>
        private double CalculateIsoElectricPoint()
        {
            double pH = 0;
            double charge = CalculateCharge(0);
            double absCharge = Math.Abs(charge);
            double pI = pH;

            double delta;
            // Non-positive charge at pH 0 starts the search upward from 0; otherwise it starts at
            // 14 and steps down.
            if (charge <= 0)
            {
                delta = 14.0;
                pH = 0;
            }
            else
            {
                delta = -14.0;
                pH = 14.0;
            }

            // The 100-round cap is never reached: 14 halved 18 times falls below 1e-4, so at most
            // 17 further charges are evaluated.
            for (int i = 0; i < 100; i++)
            {
                delta /= 2.0;
                if (Math.Abs(delta) < 1e-4f || absCharge < 1e-4f)
                {
                    break;
                }

                charge = CalculateCharge(pH + delta);
                double absChargeNew = Math.Abs(charge);
                if (absChargeNew < absCharge)
                {
                    absCharge = absChargeNew;
                    pI = pH;
                }

                if (charge <= 0)
                {
                    pH += delta;
                }
            }

            return pI;
        }
    }
}
