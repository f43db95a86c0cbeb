/*
 * Writes parsed records back out as SD file text, reusing each record's original raw lines
 * wherever possible. Export drives the loop and reports progress through an observable.
 * ExportRecord rebuilds one record: it copies the raw text verbatim when the record failed to
 * parse, and otherwise regenerates the counts, atom, bond and property lines, with WriteFromCache
 * filling '*' columns from the matching original line. Original lines are consumed in order from
 * one queue per record, so the header, counts, atom, bond and property steps must run in exactly
 * this sequence. ExportData writes each data field and keeps its original header line when one
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class SdFileWriter
    {
        /// <summary>
        /// Snapshot taken once in the constructor with ToList, so later changes to the source
        /// sequence do not affect an export.
        /// </summary>
        private readonly IList<SdRecord> compounds;
    
        public SdFileWriter(IEnumerable<SdRecord> compounds)
        {
            this.compounds = compounds.ToList();
        }
        /// <summary>
        /// All work runs synchronously when the observable is subscribed. After each record is
        /// written, the fraction done is pushed as index/count, so 3 records yield 0, 0.333 and
        /// 0.667. The writer is disposed at the end. The returned disposable is empty, so
        /// unsubscribing does not stop the loop. Cancellation is checked only when
        /// throwOnCancellationRequested is true, and it then surfaces through OnError.
        /// </summary>
        public IObservable<double> Export(TextWriter sw, System.Threading.CancellationToken isCancelled, bool throwOnCancellationRequested)
        {
            return Observable.Create<double>(
                observer =>
                {
                    try
                    {
                        using (sw)
                        {
                            for (var index = 0; index < compounds.Count; index++)
                            {
                                if(throwOnCancellationRequested) isCancelled.ThrowIfCancellationRequested();
                                ExportRecord(compounds[index], sw);
                                observer.OnNext(index / (double) compounds.Count);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                    }
                    observer.OnCompleted();
                    return System.Reactive.Disposables.Disposable.Empty;
                }
            );
        }
        /// <summary>
        /// Formats the template, then replaces every '*' with the character in the same column of
        /// the next queued original line, padding that line with spaces when it is shorter. For
        /// example, cached line 'ab' against output '***' gives 'ab '. An empty queue yields all
        /// spaces. One cached line is consumed per call even when nothing is replaced.
        /// </summary>
        private static void WriteFromCache(Queue<string> cache, TextWriter sw, string format, params object[] args)
        {
            var chars = string.Format(CultureInfo.InvariantCulture, format, args).ToArray();
            var cached = cache.DequeueOrDefault(string.Empty).PadRight(chars.Length);
            for (var index = 0; index < chars.Length; index++)
            {
                if (chars[index] == '*')
                {
                    chars[index] = cached[index];
                }
            }
            sw.WriteLine(chars);
        }

        private void ExportRecord(SdRecord compound, TextWriter sw)
        {
            
            var data = compound.Cache;
            // Records that failed to parse are written back exactly as read, trimmed at the end,
            // with a separator line added only if the text does not already end with one.
            if (compound.Problem != null)
            {
                var t = data.TrimEnd();
                sw.WriteLine(t);
                if (!t.EndsWith(SdfFormat.RecordSeparator, StringComparison.Ordinal))
                {
                    sw.WriteLine(SdfFormat.RecordSeparator);
                }
                return;
            }
            // The raw text becomes a queue of lines that every following write consumes in order.
            var cache = new Queue<string>(data.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
            var info = compound.Identification;
            // The three header lines are copied verbatim.
            sw.WriteLine(cache.DequeueOrDefault(string.Empty));
            sw.WriteLine(cache.DequeueOrDefault(string.Empty));
            sw.WriteLine(cache.DequeueOrDefault(string.Empty));
            // Counts line: atom and bond counts in 3-column fields, with starred columns keeping
            // the original line's content.
            WriteFromCache(cache, sw, "{0,3}{1,3}************************999 V2000", info.Atoms.Count, info.Bonds.Count);
            foreach (var a in info.Atoms)
            {
                // Mass differences outside -3..4 are written as 0 here; ChargeForExport turns
                // charge and radical into the atom-block code.
                WriteFromCache(cache, sw, "{0,10:0.0000}{1,10:0.0000}{2,10:0.0000} {3,-3}{4,2}{5,3}***{6,3}************************", a.OriginalX, a.OriginalY, a.OriginalZ, a.Symbol, (a.MassDifference >= -3 && a.MassDifference <= 4) ? a.MassDifference : 0, ChargeForExport(a.Charge, a.Radical), a.ImplicitHydrogen);
            }
            foreach (var b in info.Bonds)
            {
                // Atom indices are stored 0-based and written 1-based.
                WriteFromCache(cache, sw, "{0,3}{1,3}{2,3}{3,3}*********", b.Source.OriginalIndex+1, b.Destination.OriginalIndex+1, (int)b.Type, (int)b.Stereo);
            }
            // Property lines list at most eight atoms each, so 10 charged atoms produce one line
            // of 8 and one of 2.
            foreach(var atomBatch in info.Atoms.Where(a => a.Charge != 0).Buffer(8))
            {
                sw.WriteLine("M  CHG{0,3}{1}",atomBatch.Count,string.Join("", atomBatch.Select(a => string.Format(CultureInfo.InvariantCulture," {0,3} {1,3}", a.OriginalIndex+1, a.Charge))));
            }
            foreach (var atomBatch in info.Atoms.Where(a => (a.Radical != 0)).Buffer(8))
            {
                sw.WriteLine("M  RAD{0,3}{1}", atomBatch.Count, string.Join("", atomBatch.Select(a => string.Format(CultureInfo.InvariantCulture, " {0,3} {1,3}", a.OriginalIndex + 1, a.Radical))));
            }
            foreach (var atomBatch in info.Atoms.Where(a => a.MassDifference != 0).Buffer(8))
            {
                // Unlike the atom block, the isotope line holds the absolute mass, which is the
                // mass difference plus the atom's mass number.
                sw.WriteLine("M  ISO{0,3}{1}", atomBatch.Count, string.Join("", atomBatch.Select(a => string.Format(CultureInfo.InvariantCulture, " {0,3} {1,3}", a.OriginalIndex+1, a.MassDifference + a.AtomicMassNumber))));
            }
            string curLine;
            // Copies the remaining original property lines up to and including M  END. Charge,
            // radical and isotope lines are skipped because they were just regenerated. If the
            // queue runs out, DequeueOrDefault yields M  END, which ends the loop and still closes
            // the block.
            do
            {
                curLine = cache.DequeueOrDefault("M  END");
                if (new[] { "M  CHG", "M  RAD", "M  ISO" }.Any(curLine.StartsWith)) continue;
                sw.WriteLine(curLine);
            } while (!curLine.Equals("M  END"));
            var descriptionWritten = false;
            var urlWritten = false;
            // What remains after M  END is the original data section, which ExportData searches
            // for header lines.
            var cacheCopy = cache.ToList();
            foreach (var pair in compound.Data)
            {
                // Description and URL fields are written with the compound's current values, not
                // the value stored in the dictionary.
                if (pair.Key == StandardSdfFormatter.PreferredDescriptionFieldName)
                {
                    ExportData(cacheCopy,sw,StandardSdfFormatter.PreferredDescriptionFieldName, compound.Identification.Description);
                    descriptionWritten = true;
                    continue;
                }
                if (pair.Key == StandardSdfFormatter.PreferredUrlFieldName)
                {
                    ExportData(cacheCopy, sw, StandardSdfFormatter.PreferredUrlFieldName, compound.Identification.Url);
                    urlWritten = true;
                    continue;
                }
                if (pair.Key == MolAndSdFileReader.FirstLineAsFieldName)
                {//this guy's in the wrong format -- don't export, and things'll be better
                    continue;
                }
                ExportData(cacheCopy, sw, pair.Key, pair.Value);
            }
            // An edited description or URL that had no existing field is appended as a new field.
            if (!descriptionWritten && compound.Identification.Description != compound.Identification.OriginalDescription)
            {
                ExportData(cacheCopy, sw, StandardSdfFormatter.PreferredDescriptionFieldName, compound.Identification.Description);
            }
            if (!urlWritten && compound.Identification.Url != compound.Identification.OriginalUrl)
            {
                ExportData(cacheCopy, sw, StandardSdfFormatter.PreferredUrlFieldName, compound.Identification.Url);
            }
            sw.WriteLine(SdfFormat.RecordSeparator);
        }

        private void ExportData(IEnumerable<string> dataCache, TextWriter sw, string fieldName, string value)
        {
            // Reuses the first original header line naming this field, so any extra header text
            // survives; otherwise it writes '> <name>'. Each field ends with a blank line.
            var headerLine = dataCache.Select(line => dataLineHeader.Match(line)).Where(match => match.Success && match.Groups["header"].Value.Equals(fieldName)).Select(m => m.Value).FirstOrDefault()??string.Format(CultureInfo.InvariantCulture,"> <{0}>",fieldName);
            sw.WriteLine(headerLine);
            sw.WriteLine(value);
            sw.WriteLine();
        }

        /// <summary>
        /// The greedy '.*&lt;' makes the header group capture the last &lt;...&gt; on a line, so
        /// '&gt; &lt;A&gt; &lt;B&gt;' gives B.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex dataLineHeader = new System.Text.RegularExpressions.Regex("^>.*<(?<header>[^<>]+)>.*$");

        /// <summary>
        /// Maps charge to the atom-block code: +1 gives 3, +3 gives 1, -1 gives 5 and -3 gives 7.
        /// Charges beyond plus or minus 3 give 0, and an uncharged atom with radical 2 gives 4.
        /// </summary>
        public static int ChargeForExport(int charge, int radical)
        {
            if(charge > 3 || charge < -3) return 0;
            if(charge > 0) return 4-charge;
            if(charge < 0) return -charge+4;
            return radical == 2 ? 4 : 0;
        }
    }
}
