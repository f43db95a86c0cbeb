/*
 * Names the record that a column member refers to, as Calibrations does with AcquisitionParameter.
 * Only the name string is stored.
 */
using System;

namespace BinaryFormat
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ForeignKeyAttribute : Attribute
    {
        public string RecordName { get; set; }

        public ForeignKeyAttribute(string foreignRecord)
        {
            RecordName = foreignRecord;
        }
    }
}
