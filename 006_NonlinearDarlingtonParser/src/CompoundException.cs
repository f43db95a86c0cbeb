using System;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// A fault in one compound's record; the reader reports it on the record and goes on with
    /// the next one.
    /// </summary>
    public class CompoundException : Exception
    {
        public CompoundException(string message, int column, int length)
            : base(message)
        {
            Column = column;
            Length = length;
        }

        public CompoundException(Exception inner, int line)
            : base(inner.Message, inner)
        {
            Line = line;
        }

        public int Line { get; set; }

        public int Column { get; private set; }

        public int Length { get; private set; }

        public string CompoundId { get; set; }
    }
}
