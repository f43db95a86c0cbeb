/*
 * Holds one parse message with warning severity: its line, column, length and text. Message adds
 * the line number in front of the text and is also what ToString returns, while ShortMessage gives
 * the text alone.
 */
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class Warning : IParsingMessage
    {
        private readonly int line;
        private readonly int column;
        private readonly int length;
        private readonly string message;

        public Warning(int line, int column, int length, string message)
        {
            this.line = line;
            this.column = column;
            this.length = length;
            this.message = message;
        }

        public int Line { get { return line; } }
        public int Column { get { return column; } }
        public int Length { get { return length; } }

        public string Message { get { return $"Line {line}: {message}"; } }
        public string ShortMessage { get { return message; } }
        public Severity Severity { get { return Severity.Warning; } }

        public override string ToString()
        {
            return Message;
        }
    }
}
