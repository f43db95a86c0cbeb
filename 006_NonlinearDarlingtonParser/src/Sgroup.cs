/*
 * Builds one structured group from fixed-width property lines, with each Read method consuming
 * fields from a FixedLengthLineReader positioned on that line. ToGroup then converts the collected
 * data into a group model. Atom numbers are checked against the atom count when read and stored
 * 0-based, so ToGroup must receive the atom list that count described.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class Sgroup
    {
        /// <summary>
        /// Signature matching the readers that take only the line reader, such as ReadType and
        /// ReadSubscript.
        /// </summary>
        public delegate void SgroupReader(FixedLengthLineReader reader);
        public string Type { get; private set; }
        public IList<Point> Points { get; private set; }
        public string Subscript { get; private set; }
        public Point SubscriptPoint { get; set; }
        private readonly List<int> groupAtoms = new List<int>();

        public Sgroup()
        {
            Points = new List<Point>();
            Subscript = string.Empty;
        }
        internal void ReadType(FixedLengthLineReader reader)
        {
            // Skips one column before the 3-character type.
            reader.ReadString(1);
            Type = reader.ReadString(3);
        }
        internal void ReadLine(FixedLengthLineReader reader, int count)
        {
            // Each line must carry exactly four coordinates, one bracket's start and end points.
            // The error marks the three columns before the reader's current position.
            if (count != 4)
            {
                throw new CompoundException(string.Format("Sgroup line definition invalid: Expected 4 values, but got {0}{2}(Original line: '{1}').",count,reader.Input,System.Environment.NewLine), reader.Position - 3, 3);
            }
            // Y values are negated when stored.
            Points.Add(new Point(reader.ReadDouble(10, "the Sgroup's bracket starting X coordinate"), -reader.ReadDouble(10, "the Sgroup's bracket starting Y coordinate")));
            Points.Add(new Point(reader.ReadDouble(10, "the Sgroup's bracket ending X coordinate"), -reader.ReadDouble(10, "the Sgroup's bracket ending Y coordinate")));
        }
        internal void ReadSubscript(FixedLengthLineReader reader)
        {
            reader.ReadString(1);
            Subscript = reader.ReadToEnd();
        }
        internal void ReadAtoms(FixedLengthLineReader reader, int count, int lineNo, int numAtoms)
        {
            for (var i = 0; i < count; i++)
            {
                // Each atom number takes 4 columns and is 1-based in the file. Out-of-range
                // numbers throw with the line number, and valid ones are stored 0-based, so atom 1
                // becomes index 0.
                var atomNumber = reader.ReadInt(4, "the index of an atom in this Sgroup");
                if (atomNumber < 1 || atomNumber > numAtoms)
                {
                    throw new CompoundException(string.Format("Atom number must be between 1 and {0}.", numAtoms), reader.Position - 4, 4) { Line = lineNo };
                }
                groupAtoms.Add(atomNumber-1);
            }
        }
        public IStructuredGroupModel ToGroup(IList<IStructuredAtomModel> atoms)
        {
            // Only SRU is recognised, as a repeat group; any other type becomes Unknown.
            var type = StructuredGroupType.Unknown;
            switch (Type)
            {
                    case "SRU": type = StructuredGroupType.Repeat;
                    break;
            }
            var groupAtomModels = groupAtoms.Select(atomIndex =>
                atoms[atomIndex]).ToList();
            // Points are copied into a new list, so the model does not share this list.
            var pts = Points.ToList();
            return new StructuredGroupModel(type,pts,groupAtomModels,Subscript);
        }
    }
}
