/*
 * Fills a compound's details from one SD record by running the configured formatter over its
 * description, data fields, atoms and bonds. It then copies the id, id field name, description,
 * formula, neutral mass, URL and retention time from the result. Description and URL are also
 * saved as the original values. LoadedFW comes straight from the FW data field, or is empty when
 * that field is absent.
 */
using System.Collections.Generic;

namespace Nonlinear.Darlington.Parser
{
    public class SdFileDataFieldsReadingStrategy : IDataFieldsReadingStrategy
    {
        private readonly ISdfFormatter formatter;

        public SdFileDataFieldsReadingStrategy(ISdfFormatter formatter)
        {
            this.formatter = formatter;
        }

        public void PopulateCompoundDetails(StructuredCompound compound, Dictionary<string, string> dataFields)
        {
            var sdf = formatter.Format(compound.Description, dataFields, compound.Atoms, compound.Bonds);
            compound.CompoundId = sdf.Id.Value;
            compound.CompoundIdFieldName = sdf.Id.FieldName;
            compound.Description = sdf.Description;
            compound.OriginalDescription = sdf.Description;
            compound.LoadedFormula = sdf.Formula;
            compound.LoadedFW = dataFields.ContainsKey("FW") ? dataFields["FW"] : string.Empty;
            compound.LoadedMass = sdf.NeutralMass;
            compound.Url = sdf.Url;
            compound.OriginalUrl = sdf.Url;
            compound.TheoreticalRetentionTime = sdf.RetentionTime;
        }
    }
}
