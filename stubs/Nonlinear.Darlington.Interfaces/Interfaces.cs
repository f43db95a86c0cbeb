// Stand-in for the maker's Nonlinear.Darlington.Interfaces library, which is not here: only the types
// and members that the compound-file library (006) uses.
using System.Collections.Generic;
using System.Windows;

namespace Nonlinear.Darlington.Interfaces
{
    public interface IStructuredAtomModel
    {
        int OriginalIndex { get; }
        double OriginalX { get; }
        double OriginalY { get; }
        double OriginalZ { get; }
        double X { get; }
        double Y { get; }
        string Symbol { get; }
        int Charge { get; }
        int Radical { get; }
        int MassDifference { get; }
        int ImplicitHydrogen { get; }
        bool IsElement { get; }
        double Mass { get; }
        int AtomicMassNumber { get; }
        IList<IStructuredBondModel> Bonds { get; }
    }

    public interface IStructuredBondModel
    {
        IStructuredAtomModel Source { get; }
        IStructuredAtomModel Destination { get; }
        BondType Type { get; }
        BondStereo Stereo { get; }
        bool IsImplicit { get; }
    }

    public interface IStructuredGroupModel
    {
        StructuredGroupType Type { get; }
        IList<Point> Boundary { get; }
        IList<IStructuredAtomModel> Atoms { get; }
        string Subscript { get; }
    }

    public interface IStructuredCompound
    {
        string CompoundId { get; }
        string Description { get; }
        string OriginalDescription { get; }
        string Url { get; }
        string OriginalUrl { get; }
        IList<IStructuredAtomModel> Atoms { get; }
        IList<IStructuredBondModel> Bonds { get; }
    }

    public interface IMolecule
    {
    }

    public interface IParsingMessage
    {
    }

    public enum Severity
    {
        Warning
    }

    /// <summary>
    /// Molfile bond type codes; the library only casts them to and from int.
    /// </summary>
    public enum BondType
    {
    }

    /// <summary>
    /// Molfile bond stereo codes; the library only casts them to and from int.
    /// </summary>
    public enum BondStereo
    {
    }

    public enum StructuredGroupType
    {
        None,
        Repeat,
        Unknown
    }
}
