/*
 * Declares one operation that fills a StructuredCompound's details from a dictionary of named data
 * fields.
 */
using System.Collections.Generic;

namespace Nonlinear.Darlington.Parser
{
    public interface IDataFieldsReadingStrategy
    {
        void PopulateCompoundDetails(StructuredCompound compound, Dictionary<string, string> dataFields);
    }
}
