/*
 * Formats a record whose name line matches the MCard first-line pattern into SdfInfo with id,
 * description, retention time and link. Any other name is passed to the default formatter.
 */
using System;
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
	public class McardFormatter : ISdfFormatter
	{
		public SdfInfo Format(string name, IDictionary<string, string> data, IList<IStructuredAtomModel> atoms, IList<IStructuredBondModel> bonds)
		{
			Tuple<string, string> idAndDescription;
			// A non-matching name is not an error here; it gets default formatting.
			if(!MCardFormat.TryGetCompoundIdAndDescription(name, out idAndDescription))
				return SdfFormatters.DefaultFormatter.Format(name, data, atoms, bonds);

			var id = idAndDescription.Item1;
			// The database parameter depends only on whether the id starts with "HMDB", ignoring
			// case.
			var db = id.StartsWith("HMDB", StringComparison.InvariantCultureIgnoreCase) ? "hmdb" : "rmdb";
			var url = string.Format("http://vendor.example/redirect/outbound?p={0}&param={1}", db, id);
			return new SdfInfo
			{
				Id = new CompoundIdentifier(id, "Compound Id"),
				Description = idAndDescription.Item2,
				RetentionTime = StandardSdfFormatter.ParseRetentionTime(StandardSdfFormatter.Scan(data, new[] {"RETENTION_TIME_MINS"})),
				Url = url
			};
		}

		public string FormatterName { get { return "Mcard"; } }

		public override string ToString()
		{
			return FormatterName;
		}
	}
}
