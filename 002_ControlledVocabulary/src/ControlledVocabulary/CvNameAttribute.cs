/*
 * Gives an enum field the readable term text that ToCvName returns in place of the field's
 * identifier.
 */
using System;
using Nonlinear;

namespace ControlledVocabulary
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CvNameAttribute : Attribute
    {
        public string Name { get; }

        public CvNameAttribute(string name)
        {
            Name = name;
        }
    }
}
