/*
 * Wraps a StreamReader to count lines read and to report how far through the underlying stream
 * reading has got.
 */
using System.IO;

namespace Nonlinear.Darlington.Parser
{
	public class LineByLineReader : System.IDisposable
	{
		private readonly StreamReader reader;

		public int Line
		{
			get; private set;
		}

		/// <returns>Amount of file consumed.</returns>
		public double Progress
		{
			// Uses the base stream's byte position, which StreamReader's buffering can put ahead
			// of the lines actually returned.
			get { return ((double) reader.BaseStream.Position)/((double) reader.BaseStream.Length); }
		}

		public LineByLineReader(string file)
		{
			reader = new StreamReader(file);
			Line = 0;
		}

		public LineByLineReader(Stream stream)
		{
			reader = new StreamReader(stream);
			Line = 0;
		}

		public string ReadLine()
		{
			// The counter rises even when the read hits end of stream and returns null.
			++Line;
			return reader.ReadLine();
		}

		public bool EndOfStream { get { return reader.EndOfStream; } }

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			reader.Dispose();
		}
	}
}
