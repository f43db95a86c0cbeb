using System;
using System.Collections.Generic;
using Talrelor.Processing.Math.Models;
namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Interface describing classes that can read an APEX XMLBinary
    /// file and extract the information necessary for the Spectrum XML
    /// file format.
    /// </summary>
    internal interface IApexReader
    {
        List<Calibrator> Calibrators { get; }
        bool HasPeakProfile { get; }
        /// <summary>
        /// The values of the Function enum, 1 for LE and 2 for HE, select which set of ions is
        /// returned.
        /// </summary>
        List<MassPeak> GetIons(Function func);
		List<MassPeak> GetFilteredIons(Function func);
    }
}
