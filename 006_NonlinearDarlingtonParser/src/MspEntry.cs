/*
 * Holds one MSP record: named text fields that can each carry several values, and the list of
 * peaks read for the record. SetField appends rather than replaces, so a repeated key keeps every
 * value in order. GetField returns an empty sequence for an absent key instead of failing, and
 * field names match regardless of case. Adduct is worked out again by GuessAdduct on each read,
 * and CompoundIds returns the values of the named field.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nonlinear.Darlington.Parser
{
    public class MspEntry : IMspEntry
    {
        public void SetField(string key, string value)
        {
            List<string> values;
            if (!fields.TryGetValue(key, out values))
            {
                values = new List<string>();
                fields.Add(key, values);
            }
            values.Add(value);
        }

        public IEnumerable<string> GetField(string key)
        {
            List<string> values;
            if (!fields.TryGetValue(key, out values))
                return Enumerable.Empty<string>();
            return values;
        }

        public bool HasField(string key)
        {
            return fields.ContainsKey(key);
        }

        public void AppendPeakData(IEnumerable<DatabaseMsmsFragment> peaksData)
        {
            peaks.AddRange(peaksData);
        }

        public IEnumerable<DatabaseMsmsFragment> Peaks { get { return peaks; } }

        public string Adduct
        {
            get
            {
                return this.GuessAdduct();
            }
        }

        public IEnumerable<string> CompoundIds(string candidateIdFieldName)
        {
            return GetField(candidateIdFieldName);
        }

        private readonly IDictionary<string, List<string>> fields = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);
        private readonly List<DatabaseMsmsFragment> peaks = new List<DatabaseMsmsFragment>();
    }
}
