/*
 * Recognises files by name pattern and parses the first line of a record into a compound id and a
 * description.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Nonlinear.Darlington.Parser
{
	public class MCardFormat
	{
		public static Regex FilenamePattern = 
			new Regex(@"^mcard_[a-z0-9_]+\.sdf");

		/// <summary>
		/// The id must be uppercase letters or digits. "Beginning of SDF File of AB12  some text"
		/// yields ("AB12", "some text").
		/// </summary>
		private static readonly Regex firstLineFormat = new Regex(@"^Beginning of SDF File of ([A-Z0-9]+)\s+(.+)$");

		public static bool TryGetCompoundIdAndDescription(string firstLine, out Tuple<string, string> compoundIdAndDescription)
		{
			var m = firstLineFormat.Match(firstLine);
			if(!m.Success)
			{
				compoundIdAndDescription = null;
				return false;
			}
			compoundIdAndDescription = new Tuple<string, string>(m.Groups[1].Value, m.Groups[2].Value);
			return true;
		}
	}
}
