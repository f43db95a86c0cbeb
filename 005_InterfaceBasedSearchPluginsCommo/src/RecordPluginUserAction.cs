using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;

namespace InterfaceBasedSearchPluginsCommon
{
    /// <summary>
    /// One user action for the host's usage data: a name and attributes, with no time taken.
    /// </summary>
    public class RecordPluginUserAction : IRecordPluginUserAction
    {
        public RecordPluginUserAction(string name, IEnumerable<XAttribute> attributes = null)
        {
            Name = name ?? string.Empty;
            Attributes = attributes ?? Enumerable.Empty<XAttribute>();
        }

        public string Name { get; }

        public TimeSpan? TimeTaken => null;

        public IEnumerable<XAttribute> Attributes { get; }

        /// <summary>
        /// Each public property of the object becomes an attribute of that name holding its value,
        /// e.g. new { Id = 3 } gives Id="3".
        /// </summary>
        public static RecordPluginUserAction FromAnonymousType(string name, object values)
        {
            return new RecordPluginUserAction(name,
                values.GetType().GetProperties().Select(property => new XAttribute(property.Name, property.GetValue(values, null) ?? string.Empty)).ToList());
        }
    }
}
