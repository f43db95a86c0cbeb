using System;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    /// <summary>Type safe representation of a monosaccharide unit.</summary>
    public enum MonoSaccharide { Pentose, DeoxyHexose, Man, HexA, HexNAc, NeuAc, NeuGc }
}
