using System.Text;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Reads lines for one record and keeps their text, so a record can be written back or
    /// shown as it was read.
    /// </summary>
    public class CachingStreamReader
    {
        private readonly LineByLineReader reader;
        private readonly StringBuilder cache = new StringBuilder();

        public CachingStreamReader(LineByLineReader reader)
        {
            this.reader = reader;
        }

        public string ReadLine()
        {
            LastLine = reader.ReadLine();
            if (LastLine != null)
                cache.AppendLine(LastLine);
            return LastLine;
        }

        public int Line
        {
            get { return reader.Line; }
        }

        public string LastLine { get; private set; }

        public string Cache
        {
            get { return cache.ToString(); }
        }
    }
}
