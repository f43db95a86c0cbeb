// Stand-in for the host's MsmsImportExport library, which is not here: the mass/charge value and the
// XML lookups that the plug-in (008) uses.
using System;
using System.Xml.Linq;

namespace MsmsImportExport
{
    public struct MassCharge
    {
        private const double ProtonMass = 1.007276466812;

        private MassCharge(double mz)
        {
            MZ = mz;
        }

        public double MZ { get; }

        /// <summary>
        /// MH+ is the singly protonated mass, so z protons give (MH+ + (z - 1) * proton) / z.
        /// </summary>
        public static MassCharge FromMHPlus(double mhPlus, int charge)
        {
            return new MassCharge((mhPlus + (charge - 1) * ProtonMass) / charge);
        }
    }

    public static class XElementExtensions
    {
        public static XElement RequiredElement(this XElement element, XName name)
        {
            var child = element.Element(name);
            if (child == null)
            {
                throw new FormatException(string.Format("Element {0} has no child element {1}.", element.Name, name));
            }
            return child;
        }

        public static XAttribute RequiredAttribute(this XElement element, XName name)
        {
            var attribute = element.Attribute(name);
            if (attribute == null)
            {
                throw new FormatException(string.Format("Element {0} has no attribute {1}.", element.Name, name));
            }
            return attribute;
        }
    }
}
