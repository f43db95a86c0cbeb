/*
 * Registers two MEF exports for the CoMet single-bin method: a reader that reports a fixed
 * identifier, and a metabolomics import method whose metadata reuses that same constant, so both
 * resolve to one identifier.
 */
using System.ComponentModel.Composition;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderClient;

namespace SyreVik
{
    [Export(typeof(ICoMetSingleBinRawSampleReader2))]
    public class CoMetSingleBinReaderApi : SingleBinReaderApi, ICoMetSingleBinRawSampleReader2
    {
        /// <summary>
        /// CoMetDriftTimeReaderApi.MethodIdentifierOfSingleBinEquivalent also returns this, so
        /// changing it moves both.
        /// </summary>
        internal const string Identifier = "4E65433A-745D-4430-B4E4-BD3972D667A3";

        public override string MethodIdentifier
        {
            get
            {
                return Identifier;
            }
        }
    }

    [Export("Nonlinear.Rothbury.Metabolomics.MsDataImportCreateJobMethod6")]
    [ExportMetadata("Name", "Talrelor .RAW folder")]
    [ExportMetadata("MethodIdentifier", CoMetSingleBinReaderApi.Identifier)]
    public class CoMetReaderApi : SingleBinGenericDataReader<CoMetSingleBinReaderApi>, IMetabolomicsDataReader
    {
    }
}
