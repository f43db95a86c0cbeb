/*
 * For a molfile, names the id field "ID" and writes the compound's existing CompoundId into the
 * data fields under that name, replacing any value already there.
 */
using System.Collections.Generic;

namespace Nonlinear.Darlington.Parser
{
    public class MolFileDataFieldsReadingStrategy : IDataFieldsReadingStrategy
    {
        public void PopulateCompoundDetails(StructuredCompound compound, Dictionary<string, string> dataFields)
        {
            compound.CompoundIdFieldName = "ID";
            dataFields[compound.CompoundIdFieldName] = compound.CompoundId;
        }
    }
}
