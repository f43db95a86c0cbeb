/*
 * Reads a single fixed-column text line field by field, left to right. Each read removes the
 * consumed characters from a working buffer and advances Position, so calls must follow the column
 * order of the record. Numeric fields pass through a shared parse routine that returns a default
 * for blank fields and throws CompoundException with the field's start column and width when the
 * text does not parse. CheckLength validates the raw line before any field is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Nonlinear.Darlington.Parser
{
	public class FixedLengthLineReader
	{
		/// <summary>
		/// Holds only the unread remainder of the line; Input keeps the full original text for
		/// length checks.
		/// </summary>
		private StringBuilder line;

		public readonly string Input;

		private int position;

		public FixedLengthLineReader(string input)
		{
			Input = input;
			line = new StringBuilder(input);
		}

		/// <summary>
		/// Takes exactly length characters and trims them, so padded columns come back without
		/// spaces; asking for more than remains makes StringBuilder throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string ReadString(int length)
		{
			var ret = line.ToString(0, length).Trim();
			line = line.Remove(0, length);
			position += length;
			return ret;
		}

		public FixedLengthLineReader Skip(int length)
		{
			line = line.Remove(0, length);
			position += length;
			return this;
		}

		public string ReadToEnd()
		{
			return ReadString(line.Length);
		}

		public string Current { get { return line.ToString(); } }

		public delegate bool TryParser<T>(string input, out T value);

		/// <summary>
		/// Records the start column before reading so the exception can point at the whole field,
		/// e.g. a 10-wide field at Position 20 reports start 20, length 10.
		/// </summary>
		private T ReadWithParser<T>(int length, string expectedFileContent, T defaultValue, TryParser<T> parser)
		{
			var start = position;
			var s = ReadString(length);
			if (s.Equals(string.Empty))
				return defaultValue;
			T output;
			if (!parser(s, out output))
				throw new CompoundException(string.Format("Expected {0}, but the text was '{1}' instead.", expectedFileContent, s), start, length);
			return output;
		}

		public int ReadInt(int length, string expectedFileContent, int defaultValue = 0)
		{
			return ReadWithParser(length, expectedFileContent, defaultValue, int.TryParse);
		}

		/// <summary>
		/// Invariant culture with only sign, decimal point and leading spaces allowed, so "-1.5"
		/// parses but exponents or thousands separators fail.
		/// </summary>
		private static bool TryParseDouble(string input, out double output)
		{
			return double.TryParse(input,
			                       NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign |
			                       NumberStyles.AllowLeadingWhite, CultureInfo.InvariantCulture,
			                       out output);
		}

		public double ReadDouble(int length, string expectedFileContent, int defaultValue = 0)
		{
			return ReadWithParser<double>(length, expectedFileContent, defaultValue, TryParseDouble);
		}

		/// <summary>
		/// Null or empty input throws FileFormatException, and input shorter than minimum throws.
		/// An expected value of 0 turns off length warnings. A short line gets a warning over the
		/// whole line, and a long line gets one over the extra part only: with expected 69 and a
		/// 75-character line, the warning starts at column 69 and spans 6.
		/// </summary>
		public void CheckLength(List<Warning> warnings, string lineType, int minimum, int expected, int lineNo)
		{
			if (string.IsNullOrEmpty(Input))
				throw new FileFormatException(string.Format("Compound did not have expected line: {0}.", lineType));
			if (Input.Length < minimum)
				throw new CompoundException(string.Format(Resources.LineTooShort, lineType, minimum, Input.Length), 0, Input.Length);
			if (expected != 0 && Input.Length < expected)
				warnings.Add(new Warning(lineNo, 0, Input.Length, string.Format(Resources.LineLengthUnexpected, lineType, expected, Input.Length)));
			else if (expected != 0 && Input.Length > expected)
				warnings.Add(new Warning(lineNo, expected, Input.Length - expected, string.Format(Resources.LineLengthUnexpected, lineType, expected, Input.Length)));
		}

		public int Position
		{
			get { return position; }
		}
	}
}
