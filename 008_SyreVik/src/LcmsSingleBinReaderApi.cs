/*
 * Registers the LCMS single-bin reader with a fixed identifier, plus an LCMS import method that
 * advertises the same identifier and names a built-in method that it overrides.
 */
using System.ComponentModel.Composition;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderClient;

namespace SyreVik
{
    [Export(typeof(ILcmsSingleBinRawSampleReader2))]
    public class LcmsSingleBinReaderApi : SingleBinReaderApi, ILcmsSingleBinRawSampleReader2
    {
        /// <summary>
        /// LcmsDriftTimeReaderApi.MethodIdentifierOfSingleBinEquivalent also returns this, so the
        /// two stay linked.
        /// </summary>
        internal const string Identifier = "3D61AF57-977B-4427-B2C2-E1DB99BED546";

        public override string MethodIdentifier
        {
            get
            {
                return Identifier;
            }
        }
    }

    [Export("Nonlinear.Rothbury.Lcms.MsDataImportCreateJobMethod6")]
    [ExportMetadata("Name", "Talrelor .RAW folder")]
    [ExportMetadata("OverrideBuiltInMethod", "4EB3583D-EA01-4773-A2D0-01C30E40C5B8")]
    [ExportMetadata("MethodIdentifier", LcmsSingleBinReaderApi.Identifier)]
    public class LcmsReaderApi : SingleBinGenericDataReader<LcmsSingleBinReaderApi>, ILcmsDataReader
    {
    }
}
