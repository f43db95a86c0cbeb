/*
 * Reads MOL/SD records one at a time from a stream. Each record passes through the header, counts
 * line, atom block, bond block, properties block and data fields. Every line goes through a
 * CachingStreamReader, so the record's raw text can be stored with the result and handed to
 * recordCompoundSdfs. Parse errors of any kind become a CompoundException inside the returned
 * SdRecord instead of escaping. Subclasses choose the data-field strategy and can override line
 * reading, salvaging, final-line validation and the record loop. CompoundsPlusData wraps the loop
 * as an observable that can drop records whose id was already seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JetBrains.Annotations;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
	public abstract class MolAndSdFileReader : IDisposable
	{
		/// <summary>
		/// The first line after the bond block must start with one of these characters, or the
		/// properties block counts as missing its terminator.
		/// </summary>
		private static readonly char[] supportedPropertyTypes = new[] {'M', 'A', 'G', 'V'};

		protected readonly LineByLineReader Stream;
		/// <summary>
		/// Receives each parsed compound's id and raw cached text; only records that parse fully
		/// reach it.
		/// </summary>
		private readonly IRecordCompoundSdfs recordCompoundSdfs;

		public const string FirstLineAsFieldName = "{name}";
		public const string DefaultIdFieldName = "ID";

		protected abstract IDataFieldsReadingStrategy GetDataFieldsReadingStrategy(Dictionary<string, string> dataFields);

		public string DefaultId { get; set; }

		protected MolAndSdFileReader(Stream input, [NotNull]IRecordCompoundSdfs recordCompoundSdfs)
		{
			Stream = new LineByLineReader(input);
			this.recordCompoundSdfs = recordCompoundSdfs;
		}

		/// <summary>
		/// Passes each line's number from the cache so warnings and errors point at the right line.
		/// </summary>
		private IList<T> ReadLines<T>(List<Warning> warnings, CachingStreamReader streamReader, int count, LineParser<T> parser)
		{
			var ret = new List<T>();
			for (int i = 0; i < count; i++)
			{
				var add = parser(warnings, ReadNextLine(streamReader), streamReader.Line);
				ret.Add(add);
			}
			return ret;
		}

		public delegate T LineParser<out T>(List<Warning> warnings, string input, int lineNo);

		/// <summary>
		/// Dispatches each line on its first character until a trimmed "M  END". M lines feed the
		/// Sgroup parser, and A lines go to the alias reader with the stream. A G line is followed
		/// by one more line, which is read and discarded, and other lines are skipped. The returned
		/// groups are the ones the M lines built.
		/// </summary>
		private IEnumerable<Sgroup> ReadProperties(List<Warning> warnings, CachingStreamReader streamReader, IList<MolfileAtom> atoms)
		{
			var line = ReadNextLine(streamReader);

			var mPropertyParser = new MPropertyParser(atoms);
			var aliasReader = new AtomAliasReader(atoms);
			if (line.Length == 0 || !supportedPropertyTypes.Contains(line[0]))
				throw new CompoundException("Properties block is missing a terminator.", 0, line.Length);

			while (line != null && !line.Trim().Equals("M  END"))
			{
				if (line.Length > 0)
				{
					switch (line[0])
					{
						case 'M':
							mPropertyParser.Parse(warnings, line, streamReader.Line);
							break;
						case 'A':
							aliasReader.Parse(line, streamReader);
							break;
						case 'G':
							ReadNextLine(streamReader);
							break;
					}
				}

				line = ReadNextLine(streamReader);
			}
			if (line == null || !line.Trim().Equals("M  END"))
				throw new CompoundException("Properties block is missing a terminator.", 0, line == null ? 0 : line.Length);
			return mPropertyParser.Sgroups.Values;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			Stream.Dispose();
		}

		public SdRecord ReadNextCompound()
		{
			StructuredCompound compound = null;
			IDictionary<string, string> data = null;
			var warnings = new List<Warning>();
			CompoundException problem = null;
			// Taken before reading, this is the count of lines consumed before the record starts.
			var line = Stream.Line;

			var cache = new CachingStreamReader(Stream);
			try
			{
				// Ignore the first three lines.
				string header = ReadNextLine(cache);
				ReadNextLine(cache);
				ReadNextLine(cache);

				// Blank lines before the counts line are skipped, so extra empty lines after the
				// header are tolerated.
				string countsLineString = string.Empty;
				while (string.IsNullOrEmpty(countsLineString))
					countsLineString = ReadNextLine(cache);

				var counts = new CountsLine(warnings, countsLineString, cache.Line);

				IList<MolfileAtom> atoms = ReadLines(warnings, cache, counts.AtomCount, MolfileAtom.Parse);
				IList<MolfileBond> bonds = ReadLines(warnings, cache, counts.BondCount, MolfileBond.Parse);
				IEnumerable<Sgroup> sgroups = ReadProperties(warnings, cache, atoms);

				// Atoms get zero-based indices here, while bond lines use one-based atom numbers
				// that ToBond checks against this list.
				var sAtoms = atoms.Select((a, i) => a.ToAtom(i)).ToList();
				var sBonds = bonds.Select(b => b.ToBond(sAtoms)).ToList();
				var sGroups = sgroups.Select(g => g.ToGroup(sAtoms)).ToList();

				compound = StructuredCompound.Create(sAtoms, sBonds, sGroups);
				// DefaultId is only a starting value; the data-field strategy in ReadData may
				// replace it before the id is recorded below.
				compound.CompoundId = DefaultId;
				compound.Description = compound.OriginalDescription = header;
				data = ReadData(compound, cache);

				recordCompoundSdfs.RecordSdf(compound.CompoundId, cache.Cache);
			}
			catch (CompoundException ce)
			{
				// A line already set by the thrower, as ToBond does, is kept; otherwise the
				// current stream line is used.
				if (ce.Line == 0)
					ce.Line = Stream.Line;
				problem = ce;
				ce.CompoundId = compound == null ? "Unknown" : compound.CompoundId ?? "Unknown";
				// The base Salvage drains everything left in the stream into this cache, so the
				// raw text of the failed record goes into the SdRecord.
				Salvage(cache);
			}
			catch (InvalidOperationException e)
			{
				var ce = new CompoundException(e, Stream.Line);
				problem = ce;
				ce.CompoundId = compound == null ? "Unknown" : compound.CompoundId ?? "Unknown";
				Salvage(cache);
			}
			catch (Exception e)
			{
				var ce = new CompoundException(e, Stream.Line);
				problem = ce;
				ce.CompoundId = compound == null ? "Unknown" : compound.CompoundId ?? "Unknown";
				Salvage(cache);
			}

			return new SdRecord(compound, data, warnings, Stream.Progress, cache.Cache, line, problem);
		}
		
		/// <summary>
		/// Keeps only records that parsed without a problem and emits their compounds.
		/// </summary>
		public IObservable<IStructuredCompound> Compounds(bool requireRetentionTime, CancellationToken isCanceled, bool ignoreDups = true)
		{
			return CompoundsPlusData(requireRetentionTime, isCanceled, true, true).Where(c => c.Problem == null).Select(c => c.Identification);
		}

		public IObservable<SdRecord> CompoundsPlusData(bool requireRetentionTime, CancellationToken isCanceled, bool throwOnCancellation, bool ignoreDups = true, HashSet<string> ids = null)
		{
			// A caller-supplied set lets duplicate detection cover several calls.
			if (ids == null)
				ids = new HashSet<string>();
			// All reading happens inside the subscribe call before OnCompleted, and the returned
			// disposable does nothing, so only the token can stop the loop.
			return Observable.Create<SdRecord>
				(observer =>
				{
					CompoundsPlusDataLooper(isCanceled, () =>
					{
						if (throwOnCancellation)
							isCanceled.ThrowIfCancellationRequested();
					}, record => RecordCompound(observer, record, ignoreDups, ids));

					Stream.Dispose();
					observer.OnCompleted();
					return Disposable.Empty;
				});
		}

		/// <summary>
		/// The base version reads a single record; overrides decide how many records to read and
		/// when to check for cancellation.
		/// </summary>
		protected virtual void CompoundsPlusDataLooper(CancellationToken isCanceled, Action throwIfCancelled, Action<SdRecord> record)
		{
			throwIfCancelled();
			record(ReadNextCompound());
		}

		/// <summary>
		/// Failed records with no compound are always passed on. With ignoreDups, only the first
		/// record for each compound id gets through.
		/// </summary>
		private static void RecordCompound(IObserver<SdRecord> observer, SdRecord sdRecord, bool ignoreDups, ISet<string> ids)
		{
			if (sdRecord.Identification == null)
				observer.OnNext(sdRecord);
			else if (!ignoreDups || !ids.Contains(sdRecord.Identification.CompoundId))
			{
				ids.Add(sdRecord.Identification.CompoundId);
				observer.OnNext(sdRecord);
			}
		}

		/// <summary>
		/// Unlike ReadNextLine, this returns null at end of file, so a data section may end without
		/// a separator.
		/// </summary>
		protected virtual string ReadNextDataLine(CachingStreamReader streamReader)
		{
			return streamReader.ReadLine();
		}

		/// <summary>
		/// End of file inside the structure blocks throws FileFormatException, which
		/// ReadNextCompound wraps into a CompoundException.
		/// </summary>
		protected virtual string ReadNextLine(CachingStreamReader streamReader, bool canBeSdfSeperator = false)
		{
			var ret = streamReader.ReadLine();
			if (ret == null)
				throw new FileFormatException("Unexpected end of file. Are you missing a terminator (M  END)?");
			return ret;
		}

		protected virtual void Salvage(CachingStreamReader cachingStream)
		{
			while (!Stream.EndOfStream)
				cachingStream.ReadLine();
		}

		/// <summary>
		/// A header line opens a field only when the line before it was empty or it is the first
		/// line read. Other lines, blank ones included, build the current field's value. Example:
		/// header A, "42", blank, header B, "x", separator gives A = "42" and B = "x" after
		/// trimming. Text before the first header is dropped, and for a repeated field name the
		/// first value wins.
		/// </summary>
		private IDictionary<string, string> ReadData(StructuredCompound compound, CachingStreamReader streamReader)
		{
			var dataFields = new Dictionary<string, string>();
			string line = ReadNextDataLine(streamReader);
			string lastLine = string.Empty;
			string fieldName = string.Empty;
			var currentField = new StringBuilder();
			while (line != null && !line.Trim().Equals(SdfFormat.RecordSeparator))
			{
				var dataLine = SdfFormat.DataLineHeaderFormat.Match(line);
				if (dataLine.Success && lastLine.Length == 0)
				{
					if (!string.IsNullOrWhiteSpace(fieldName) && !dataFields.ContainsKey(fieldName))
						dataFields.Add(fieldName, currentField.ToString().Trim());
					currentField = new StringBuilder();
					fieldName = dataLine.Groups["fieldname"].Value;
				}
				else
					currentField.AppendLine(line);

				lastLine = line;
				line = ReadNextDataLine(streamReader);
			}

			// Receives the separator line or null, so overrides can reject a missing separator.
			ValidateFinalLine(line);

			if (!string.IsNullOrWhiteSpace(fieldName) && !dataFields.ContainsKey(fieldName))
				dataFields.Add(fieldName, currentField.ToString().Trim());

			// The strategy can set compound details such as the id from the collected fields.
			var strategy = GetDataFieldsReadingStrategy(dataFields);
			strategy.PopulateCompoundDetails(compound, dataFields);

			return dataFields;
		}

		protected virtual void ValidateFinalLine(string finalLine)
		{
		}
	}
}
