/*
 * Reuses the base mol/SD reader and only decides which strategy reads a record's data fields.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Nonlinear.Darlington.Parser
{
    public class MolfileReader : MolAndSdFileReader
    {
        public MolfileReader(System.IO.Stream input, [NotNull] IRecordCompoundSdfs recordCompoundSdfs)
            : base(input, recordCompoundSdfs) {}

        protected override IDataFieldsReadingStrategy GetDataFieldsReadingStrategy(Dictionary<string, string> dataFields)
        {
            // Any entry selects SD-file reading with the default formatter, an empty dictionary
            // molfile reading; the cast gives both branches one type.
            return dataFields.Any() ? new SdFileDataFieldsReadingStrategy(SdfFormatters.DefaultFormatter) : (IDataFieldsReadingStrategy)new MolFileDataFieldsReadingStrategy();
        }
    }
}
