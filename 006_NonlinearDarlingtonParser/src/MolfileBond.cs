/*
 * Parses one fixed-column bond line into one-based atom numbers, a bond type and a stereo value.
 * ToBond later resolves those numbers against the atom list and links the new bond into both
 * atoms.
 */
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
	// http://accelrys.com/products/informatics/cheminformatics/ctfile-formats/no-fee/ctfile-formats.php
	public class MolfileBond
	{
		public readonly int SourceAtom;

		public readonly int DestinationAtom;

		public BondType Type { get; private set; }

		public BondStereo Stereo { get; private set; }

		/// <summary>
		/// Kept so ToBond, which runs after all lines are read, can report the bond's own line.
		/// </summary>
		private readonly int lineNo;

		private MolfileBond(List<Warning> warnings, string input, int lineNo)
		{
			this.lineNo = lineNo;
			var line = new FixedLengthLineReader(input);
			// Needs at least 12 characters; anything other than exactly 21 only adds a warning.
			line.CheckLength(warnings, "Bonds block", 12, 21, lineNo);

			SourceAtom = line.ReadInt(3, "the number of the first atom in the bond");		// 1-3
			DestinationAtom = line.ReadInt(3, "the number of the second atom in the bond");	// 4-6
			// The integer is cast to the enum without checking, so a value outside the defined
			// members is stored as is.
			Type = (BondType) line.ReadInt(3, "a number indicating the type of bond (see FAQ)");			// 7-9
			Stereo = (BondStereo) line.ReadInt(3, "a number indicating the bond's stereo value (see FAQ)");			// 10-12
			// I'm ignoring the rest of the stuff. It's all about reaction crap that nobody uses.
		}

		public static MolfileBond Parse(List<Warning> warnings, string input, int lineNo)
		{
			return new MolfileBond(warnings, input, lineNo);
		}

		public IStructuredBondModel ToBond(IList<IStructuredAtomModel> atoms)
		{
			// Atom numbers are one-based: with 5 atoms, 1 to 5 are valid and 0 or 6 throw with
			// this line's number already set.
			if (SourceAtom < 1 || SourceAtom > atoms.Count)
				throw new CompoundException(string.Format("Source atom number must be between 1 and {0}.", atoms.Count), 0, 3) { Line = lineNo };
			if (DestinationAtom < 1 || DestinationAtom > atoms.Count)
				throw new CompoundException(string.Format("Destination atom number must be between 1 and {0}.", atoms.Count), 3, 6) { Line = lineNo };
			var ret = new StructuredBondModel
				{
					Source = atoms[SourceAtom - 1],
					Destination = atoms[DestinationAtom - 1],
					Stereo = Stereo,
					Type = Type
				};
			// Each call adds the bond to both atoms' lists, so calling ToBond twice on one
			// instance would link it twice.
			ret.Source.Bonds.Add(ret);
			ret.Destination.Bonds.Add(ret);
			return ret;
		}
	}
}
