using System;

namespace Talrelor.IADBs
{
    /// <summary>
    /// A theoretical product ion of a peptide: its kind, its length in residues from the cleaved
    /// end (position), its MH+ and any neutral loss.
    /// </summary>
    public class Fragment
    {
        [Flags]
        public enum Type
        {
            None = 0,
            A = 0x1,
            B = 0x2,
            C = 0x4,
            X = 0x8,
            Y = 0x10,
            Z = 0x20,
            B_type = A | B | C,
            All_Y_type = X | Y | Z,
            AM = 0x40,
            BM = 0x80,
            CM = 0x100,
            XM = 0x200,
            YM = 0x400,
            ZM = 0x800,
            GD = 0x1000,
            GF = 0x2000,
            GP = 0x4000,
            GP203 = 0x8000,
            StartCluster = 0x10000,
            EndCluster = 0x20000
        }

        public Fragment()
        {
        }

        public Fragment(Fragment src)
        {
            Mass = src.Mass;
            Kind = src.Kind;
            position = src.position;
            Loss = src.Loss;
            DeltaMass = src.DeltaMass;
            IsSecondary = src.IsSecondary;
        }

        public double Mass { get; set; }
        public Type Kind { get; set; }
        public ushort position { get; set; }
        public Neutral.LossType Loss { get; set; }
        /// <summary>
        /// Mass of a glycan tell added to the peptide, for peptide tells.
        /// </summary>
        public double DeltaMass { get; set; }
        /// <summary>
        /// Set for fragments of the second peptide of a linked pair.
        /// </summary>
        public bool IsSecondary { get; set; }

        /// <summary>
        /// One letter for the ion series, upper case for internal (M) kinds.
        /// </summary>
        public char Rep
        {
            get
            {
                switch (Kind)
                {
                    case Type.A: return 'a';
                    case Type.B: return 'b';
                    case Type.C: return 'c';
                    case Type.X: return 'x';
                    case Type.Y: return 'y';
                    case Type.Z: return 'z';
                    case Type.AM: return 'A';
                    case Type.BM: return 'B';
                    case Type.CM: return 'C';
                    case Type.XM: return 'X';
                    case Type.YM: return 'Y';
                    case Type.ZM: return 'Z';
                    default: return 'g';
                }
            }
        }

        /// <summary>
        /// The ion name, e.g. "y7", followed by the loss symbol when withLoss is set.
        /// </summary>
        public string FragmentRepresentation(bool withLoss)
        {
            string rep = Rep + position.ToString();
            if (withLoss && Loss != Neutral.LossType.None)
            {
                rep += Neutral.LossTypeToString(Loss);
            }
            return rep;
        }

        public override string ToString()
        {
            return FragmentRepresentation(true);
        }
    }
}
