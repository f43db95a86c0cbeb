using System.Text.RegularExpressions;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Defines how a SDF is composed. 
    /// </summary>
    public class SdfFormat
    {
        /// <summary>
        /// Gets the record separator. At the end of this line delineates a single SDF.
        /// </summary>
        public const string RecordSeparator="$$$$";

        /// <summary>
        /// Regular expression which defines the format of lines that preceed data.
        /// </summary>
        public static readonly Regex DataLineHeaderFormat = new Regex(@"^>.*<(?<fieldname>[^<>]+)>");
    }
}
