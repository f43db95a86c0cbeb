/*
 * Turns a named compound's data fields, atoms and bonds into an SdfInfo, and reports the
 * formatter's name.
 */
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public interface ISdfFormatter
    {
        SdfInfo Format(string name, IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<IStructuredBondModel> bonds);
        string FormatterName { get; }
    }
}
