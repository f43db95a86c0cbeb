/*
 * A StringWriter that formats with invariant culture and reports UTF-8, so XML declarations
 * written through it name UTF-8.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace SyreVik
{
    public class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter() : base(CultureInfo.InvariantCulture)
        {
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
