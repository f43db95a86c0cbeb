/*
 * Parses one fixed-column atom line into coordinates, element symbol, mass difference and a
 * decoded charge/radical key, and converts it to an atom model. A failed numeric field throws
 * CompoundException from the line reader. Text after the charge column is read past and ignored.
 */
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
	// http://accelrys.com/products/informatics/cheminformatics/ctfile-formats/no-fee/ctfile-formats.php
	public class MolfileAtom
	{
		public readonly double X;

		public readonly double Y;

		public readonly double Z;

		public string Atom { get; internal set; }

		public int Charge { get; set; }

		public int Radical { get; set; }

		public int MassDifference { get; set; }

		public string Alias { get; set; }

		private MolfileAtom(List<Warning> warnings, string input, int lineNo)
		{
			var line = new FixedLengthLineReader(input);
			// Needs at least 39 characters; anything other than exactly 69 only adds a warning.
			line.CheckLength(warnings, "Atom block", 39, 69, lineNo);

			X = line.ReadDouble(10, "the atom's X coordinate"); // Cols 1-10
			Y = line.ReadDouble(10, "the atom's Y coordinate"); // Cols 11-20
			Z = line.ReadDouble(10, "the atom's Z coordinate"); // Cols 21-30
			Atom = line.ReadString(4);              // Cols 31-35
			MassDifference = line.ReadInt(2, "the atom's mass difference from that in the Periodic Table"); // Cols 36-37
			int chargeKey = line.ReadInt(3, "the atom's charge key (see FAQ)");	// Cols 38-39
			// Key 0 means no charge or radical, and 4 means radical 2 with no charge. Any other
			// key gives charge 4 - key, so 3 gives +1 and 5 gives -1; Radical stays 0 in that
			// case.
			switch(chargeKey)
			{
				case 0:
					Charge = Radical = 0;
					break;
				case 4:
					Charge = 0;
					Radical = 2;
					break;
				default:
					Charge = 4 - chargeKey;
					break;
			}
			// We ignore the rest; it's all about queries and other crap like that.
			// Nobody is using it.
		}

		public static MolfileAtom Parse(List<Warning> warnings, string input, int lineNo)
		{
			return new MolfileAtom(warnings, input, lineNo);
		}

		public IStructuredAtomModel ToAtom(int index)
		{
			// Y is negated for the model's coordinates while the Original values keep the file's
			// values.
			return new StructuredAtomModel(index)
			{
				OriginalX = X,
				OriginalY = Y,
				OriginalZ = Z,
				X = X,
				Y = -Y,
				Z = Z,
				Symbol = Atom,
				Alias = Alias,

				Charge = Charge,
				Radical = Radical,
				MassDifference = MassDifference,
			};
		}
	}
}
