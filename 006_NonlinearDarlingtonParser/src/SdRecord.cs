/*
 * Immutable holder for one parsed SD record: the structure model, its data fields, warnings, read
 * progress, the record's raw text, a line offset and any parse problem. The writer uses Cache as
 * its source of original lines and writes that text unchanged when Problem is set.
 */
using System.Collections.Generic;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class SdRecord
    {
        private readonly IStructuredCompound identification;
        private readonly IDictionary<string, string> data;
        private readonly IList<Warning> warnings;
        private readonly double progress;
        private readonly string cache;
        private readonly CompoundException problem;
        private readonly int lineOffset;

        /// <summary>
        /// Stores the given references as they are. Problem defaults to null, which the writer
        /// treats as a normally parsed record.
        /// </summary>
        public SdRecord(IStructuredCompound identification, IDictionary<string, string> data, IList<Warning> warnings, double progress, string cache, int lineOffset, CompoundException problem = null)
        {
            this.identification = identification;
            this.data = data;
            this.warnings = warnings;
            this.progress = progress;
            this.cache = cache;
            this.lineOffset = lineOffset;
            this.problem = problem;
        }

        public IStructuredCompound Identification
        {
            get { return identification; }
        }

        public IDictionary<string, string> Data
        {
            get { return data; }
        }

        public IList<Warning> Warnings
        {
            get { return warnings; }
        }

        public double Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// Raw text of the record as read; on export it is split into lines and consumed in order.
        /// </summary>
        public string Cache
        {
            get { return cache; }
        }

        public CompoundException Problem
        {
            get { return problem; }
        }

        public int LineOffset
        {
            get { return lineOffset; }
        }
    }
}
