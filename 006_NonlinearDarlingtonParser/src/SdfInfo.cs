/*
 * Mutable set of summary values for a compound: identifier, description, formula, neutral mass as
 * text, URL and optional retention time.
 */
using System;

namespace Nonlinear.Darlington.Parser
{
    public class SdfInfo
    {
        public CompoundIdentifier Id { get; set; }
        public string Description { get; set; }
        public string Formula { get; set; }
        public string NeutralMass { get; set; }
        public string Url { get; set; }
        public TimeSpan? RetentionTime { get; set; }
    }
}
