/*
 * Builds a molecule from drawn atoms, bonds and groups and derives its formulas and masses. Create
 * moves atoms and group boundaries so that their combined bounding box starts at (0,0), then drops
 * the members of None-type groups to get the ungrouped atoms. The grouped formula and the grouped
 * mass treat each None group as a repeat unit, while FullFormula and NeutralMass count every atom
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class StructuredCompound : IStructuredCompound, IMolecule
    {
        /// <summary>
        /// Atoms left after None-group members are removed; fixed at construction and the base for
        /// both grouped mass values.
        /// </summary>
        private readonly IEnumerable<IStructuredAtomModel> ungroupedAtoms;

        public string GroupedMass { get; private set; }
        public string LoadedMass { get; set; }
        public string LoadedFormula { get; set; }
        public string LoadedFW { get; set; }
        public string FullFormula { get; private set; }
        public string CompoundId { get; set; }
        public string CompoundIdFieldName { get; set; }

        public double NeutralMass { get; set; }
        public string Description { get; set; }
        public string OriginalDescription { get; set; }

        private readonly string formula;

        public string Formula
        {
            get { return formula; }
        }

        public TimeSpan? TheoreticalRetentionTime { get; set; }

        public string Url { get; set; }
        public string OriginalUrl { get; set; }

        public IList<IStructuredAtomModel> Atoms { get; protected set; }
        public IList<IStructuredBondModel> Bonds { get; protected set; }
        public IList<IStructuredGroupModel> Groups { get; protected set; }

        /// <summary>
        /// Groups of types other than None keep their atoms in the ungrouped set, so those atoms
        /// appear in the grouped formula.
        /// </summary>
        public static StructuredCompound Create(IList<IStructuredAtomModel> atoms, IList<IStructuredBondModel> bonds, IList<IStructuredGroupModel> groups)
        {
            ShiftAtoms(atoms, groups);

            var groupedAtoms = GroupAtoms(atoms, groups).ToArray();
            return new StructuredCompound
                (
                HillRepresentation.GroupedHillFormula(groupedAtoms, groups.Where(group => group.Type == StructuredGroupType.None).ToArray()),
                atoms,
                bonds,
                groups,
                groupedAtoms
                );
        }

        /// <summary>
        /// Groups and ungroupedAtoms must be assigned before CalculateGroupedMass runs, because it
        /// reads both; NeutralMass uses every atom, so grouped atoms count once.
        /// </summary>
        private StructuredCompound(string formula, IList<IStructuredAtomModel> atoms, IList<IStructuredBondModel> bonds, IList<IStructuredGroupModel> groups, IEnumerable<IStructuredAtomModel> ungroupedAtoms)
        {
            this.formula = formula;
            this.Atoms = atoms;
            this.Bonds = bonds;
            this.Groups = groups;
            this.ungroupedAtoms = ungroupedAtoms;
            FullFormula = HillRepresentation.GetHillFormula(atoms);
            GroupedMass = CalculateGroupedMass();
            NeutralMass = CalculateMass(atoms);
        }

        public static Rect GetBounds(IList<IStructuredAtomModel> atoms, IList<IStructuredGroupModel> groups)
        {
            if (!atoms.Any() && !groups.Any()) return new Rect(0, 0, 10, 10);

            var rMinX = double.MaxValue;
            var rMaxX = double.MinValue;
            var rMinY = double.MaxValue;
            var rMaxY = double.MinValue;
            foreach (var atom in atoms)
            {
                rMinX = Math.Min(rMinX, atom.X);
                rMaxX = Math.Max(rMaxX, atom.X);
                rMinY = Math.Min(rMinY, atom.Y);
                rMaxY = Math.Max(rMaxY, atom.Y);
            }

            // Groups without boundary points are skipped, since Min and Max throw on an empty
            // sequence. For example, atoms at (2,3) and (5,7) with no groups give Rect(2,3,3,4).
            foreach (var group in groups.Where(group => group.Boundary.Any()))
            {
                rMinX = Math.Min(rMinX, group.Boundary.Min(b => b.X));
                rMaxX = Math.Max(rMaxX, group.Boundary.Max(b => b.X));
                rMinY = Math.Min(rMinY, group.Boundary.Min(b => b.Y));
                rMaxY = Math.Max(rMaxY, group.Boundary.Max(b => b.Y));
            }
            return new Rect(rMinX, rMinY, rMaxX - rMinX, rMaxY - rMinY);
        }

        /// <summary>
        /// The casts require the concrete StructuredAtomModel and StructuredGroupModel types and
        /// throw InvalidCastException otherwise. Shifting by the negated corner puts the smallest X
        /// and Y at zero, and the caller's objects are changed in place.
        /// </summary>
        private static void ShiftAtoms(IList<IStructuredAtomModel> atoms, IList<IStructuredGroupModel> groups)
        {
            var bounds = GetBounds(atoms, groups);
            foreach (var atom in atoms)
            {
                ((StructuredAtomModel)atom).Shift(-bounds.X, -bounds.Y);
            }
            foreach (var group in groups)
            {
                ((StructuredGroupModel)group).Shift(-bounds.X, -bounds.Y);
            }
        }

        private static IEnumerable<IStructuredAtomModel> GroupAtoms(IEnumerable<IStructuredAtomModel> atoms, IEnumerable<IStructuredGroupModel> groups)
        {
            var list = atoms.ToList();
            // Remove deletes the first matching entry and quietly skips atoms that are not in the
            // list.
            foreach (var atom in groups.Where(group => group.Type == StructuredGroupType.None).SelectMany(group => group.Atoms))
            {
                list.Remove(atom);
            }

            return list;
        }

        /// <summary>
        /// Implicit hydrogens are added at the mass of the most abundant hydrogen isotope; for
        /// example, an atom of mass 12 with 3 implicit hydrogens contributes 12 plus three hydrogen
        /// masses.
        /// </summary>
        public double CalculateMass(IEnumerable<IStructuredAtomModel> atoms)
        {
            var hydrogen = Parser.Element.FromSymbol("H").MostAbundantIsotope().Mass;
            return atoms.Sum(a => a.Mass + a.ImplicitHydrogen * hydrogen);
        }

        /// <summary>
        /// For example, an ungrouped mass of 100 and one None group of mass 14 with n = 3 give 142.
        /// </summary>
        public double CalculateTotalMass(int n)
        {
            // Only None groups are multiplied by n, matching the ungrouped base, which excludes only
            // None-group atoms.
            return CalculateMass(ungroupedAtoms) + Groups.Where(group => group.Type == StructuredGroupType.None).Sum(group => CalculateMass(group.Atoms) * n);
        }

        /// <summary>
        /// Produces text such as 28.0313+[14.0157]n: the ungrouped mass, then each None group's
        /// mass in brackets followed by its subscript, with four decimals in the current culture.
        /// </summary>
        public string CalculateGroupedMass()
        {
            var result = new StringBuilder();
            result.Append(CalculateMass(ungroupedAtoms).ToString("0.0000"));

            foreach (var group in Groups.Where(group => group.Type == StructuredGroupType.None))
            {
                result.Append("+[")
                    .Append(CalculateMass(group.Atoms).ToString("0.0000"))
                    .Append("]");
                result.Append(group.Subscript);
            }

            return result.ToString();
        }

        public override string ToString()
        {
            return $"{Formula}: {NeutralMass}";
        }

        /// <summary>
        /// Width and height are the largest atom X and Y, measured from the origin that Create set;
        /// group boundaries are ignored here, and a compound with no atoms gives 10 by 10.
        /// </summary>
        public Size GetBounds()
        {
            return (Atoms.Count != 0)
                ? new Size(Atoms.Max(a => a.X), Atoms.Max(a => a.Y))
                : new Size(10, 10);
        }
    }
}
