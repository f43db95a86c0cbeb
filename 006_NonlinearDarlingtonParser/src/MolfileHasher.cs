/*
 * Builds a text fingerprint of a molecule and hashes it. DescribeMolecule writes each atom's
 * symbol, then its hydrogen count (implicit hydrogens plus implicit bonds, left out when zero and
 * never written for H atoms), then a colon, then one "source,destination,stereotype;" entry per
 * explicit bond using OriginalIndex values. Hash returns the Base64 form of the MD5 of the text's
 * ASCII bytes.
 */
using System.Linq;
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;
using System.Text;
using Nonlinear.Encryption;

namespace Nonlinear.Darlington.Parser
{
    public static class MolfileHasher
    {
        public static string DescribeMolecule(IList<IStructuredAtomModel> atoms,IList<IStructuredBondModel> bonds)
        {
            var builder=new StringBuilder();
            foreach (var atom in atoms)
            {
                builder.Append(atom.Symbol);
                var hydrogenCount = atom.Symbol.Equals("H") ? 0 : atom.ImplicitHydrogen + atom.Bonds.Count(b => b.IsImplicit);
                if (hydrogenCount > 0) builder.Append(hydrogenCount);
            }
            builder.Append(":");
            foreach (var bond in bonds.Where(b => !b.IsImplicit))
                builder.AppendFormat("{0},{1},{2}{3};", bond.Source.OriginalIndex, bond.Destination.OriginalIndex, (int) bond.Stereo, (int)bond.Type);
            return builder.ToString();
        }

        public static string Hash(string text)
        {
            return System.Convert.ToBase64String(Md5Hasher.HashBytes(Encoding.ASCII.GetBytes(text)));
        }
    }
}
