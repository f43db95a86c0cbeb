/*
 * Holds a recorded user action's name, optional duration and XML attributes. A null name becomes
 * an empty string and null attributes become an empty sequence, so neither starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;

namespace SyreVik
{
    public class RecordPluginUserAction : IRecordPluginUserAction
    {
        public RecordPluginUserAction(string name, TimeSpan? timeTaken = null, IEnumerable<XAttribute> attributes = null)
        {
            Name = name ?? string.Empty;
            TimeTaken = timeTaken;
            Attributes = attributes ?? Enumerable.Empty<XAttribute>();
        }

        public string Name { get; protected set; }

        public TimeSpan? TimeTaken { get; protected set; }

        public IEnumerable<XAttribute> Attributes { get; protected set; }
    }
}
