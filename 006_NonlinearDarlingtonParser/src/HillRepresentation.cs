/*
 * Builds Hill-order molecular formula strings from atom models, with optional isotope labels and
 * an overall charge suffix. One HillRepresentation per element symbol tallies atom counts keyed by
 * mass difference, and ToString renders that element's part. GetHillFormula fills these tallies
 * from a set of atoms, then joins them with carbon and hydrogen first when carbon is present and
 * the rest alphabetically. GroupedHillFormula calls it once for ungrouped atoms and once per
 * group, then moves each group's charge outside a bracketed group formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
	public class HillRepresentation
	{
		/// <summary>
		/// Matches a charge at the end of a chemical formula.
		/// Should have a format of [+-][0-9]*$
		/// </summary>
		private static readonly Regex overallCharge = new Regex("[+-][0-9]*$");

		/// <summary>
		/// Maps mass difference from the periodic-table value to the number of atoms with that
		/// difference.
		/// </summary>
		private readonly Dictionary<int, int> isotopes = new Dictionary<int, int>();
		private readonly string symbol;

		/// <summary>
		/// Zero when Element.FromSymbol returns null, so isotope labels for unknown symbols show
		/// just the difference.
		/// </summary>
		private readonly int massNumber;

		public HillRepresentation(string symbol)
		{
			this.symbol = symbol;

			var element = Element.FromSymbol(symbol);
			massNumber = element == null ? 0 : element.AtomicMassNumber;
		}

		private void AddIsotope(StringBuilder str, KeyValuePair<int, int> isotope)
		{
			str.Append(symbol);

			// Once any positive difference exists, every entry of this element is labelled,
			// including difference 0; with massNumber 12 and difference 1 it writes C[13].
			if (isotopes.Any(i => i.Key > 0))
				str.AppendFormat("[{0}]", this.massNumber + isotope.Key);

			if (isotope.Value > 1)
				str.Append(isotope.Value);
		}

		public void Increment(int difference, int count = 1)
		{
			if (isotopes.ContainsKey(difference))
				isotopes[difference] += count;
			else
				isotopes.Add(difference, count);
		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			// Zero counts are skipped, so a hydrogen tally fed only zeros adds nothing; heavier
			// isotopes are written first.
			foreach (var isotope in isotopes.Where(iso => iso.Value > 0).OrderByDescending(iso => iso.Key))
				AddIsotope(str, isotope);

			return str.ToString();
		}

		public int Count { get { return isotopes.Sum(iso => iso.Value); } }

		/// <summary>
		/// C and H are seeded so their lookups never fail. Example: two carbons with 3 implicit
		/// hydrogens each plus one oxygen with 1 gives C2H6O.
		/// </summary>
		public static string GetHillFormula(ICollection<IStructuredAtomModel> atoms)
		{
			var elements = new Dictionary<string, HillRepresentation>
				{
					{"C", new HillRepresentation("C")},
					{"H", new HillRepresentation("H")}
				};
			bool hasR = false;
			foreach (IStructuredAtomModel atom in atoms)
			{
				if (!atom.IsElement)
					hasR = true;
				else if (elements.ContainsKey(atom.Symbol))
					elements[atom.Symbol].Increment(atom.MassDifference);
				else
				{
					elements.Add(atom.Symbol, new HillRepresentation(atom.Symbol));
					elements[atom.Symbol].Increment(atom.MassDifference);
				}

				// Implicit hydrogens are added for every atom, including non-element atoms, and
				// always as difference 0.
				elements["H"].Increment(0, atom.ImplicitHydrogen);
			}
			StringBuilder key = new StringBuilder();
			// Carbon and hydrogen lead only when carbon is present; otherwise H stays in the
			// dictionary and is sorted alphabetically with the rest.
			if (elements["C"].Count > 0)
			{
				key.Append(elements["C"]);
				key.Append(elements["H"]);
				elements.Remove("C");
				elements.Remove("H");
			}
			foreach (var element in elements.Select(e => e.Key).OrderBy(e => e))
			{
				key.Append(elements[element]);
			}
			if (hasR)
				key.Append("?");
			// The sign is written first and the magnitude only above 1, so -1 gives "-" and +2
			// gives "+2".
			int charge = atoms.Sum(a => a.Charge);
			if (charge != 0)
			{
				key.Append(charge > 0 ? "+" : "-");
				int chargeMagnitude = Math.Abs(charge);
				if (chargeMagnitude > 1)
					key.Append(chargeMagnitude);
			}

			return key.ToString();
		}

		private static string GetCharge(string formula)
		{
			var match = overallCharge.Match(formula);
			return match.Success ? match.Value : string.Empty;
		}

		public static string GroupedHillFormula(ICollection<IStructuredAtomModel> ungroupedAtoms, ICollection<IStructuredGroupModel> groups)
		{
			StringBuilder b = new StringBuilder();
			string ungroupedFormula = GetHillFormula(ungroupedAtoms);
			bool appended = false;
			// A formula that is only "?" is dropped when groups exist; with no groups it is still
			// written.
			if (!ungroupedFormula.Equals("?", StringComparison.InvariantCultureIgnoreCase) ||
				!groups.Any())
			{
				// If the formula is greater than just an "R" then add it to the front.
				b.Append(GetHillFormula(ungroupedAtoms));
				appended = true;
			}

			// Ignore empty groups
			foreach (var group in groups.Where(g => g.Atoms.Any()))
			{
				string groupFormula = GetHillFormula(group.Atoms);
				string charge = GetCharge(groupFormula);
				// Charge text is cut off the end so it can go outside the brackets. A group
				// formula ending in "+" is written as "([...]+)" followed by the subscript.
				groupFormula = groupFormula.Substring(0, groupFormula.Length - charge.Length);
				if(appended)
					b.Append('.');
				if (charge.Any())
					b.AppendFormat("([{0}]{1}){2}", groupFormula, charge, group.Subscript);
				else
					b.AppendFormat("[{0}]{1}", groupFormula, group.Subscript);
				appended = true;
			}

			return b.ToString();
		}
	}
}
