/*
 * Declares the metadata placed on a field or property to describe a command-line style option: its
 * name and group, help text, file or directory hints, argument counts, and a default argument that
 * OptionBinding uses when the option is given with no values.
 */
namespace Talrelor.Processing.Math.Isotope3D
{
    using System;

    /// <summary>
    /// AllowMultiple lets one field or property carry several OptionAttribute instances.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    internal class OptionAttribute : Attribute
    {
        public string Option { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public string ArgumentDescription { get; set; }
        public string Title { get; set; }
        public string Format { get; set; }
        public bool IsRequired { get; set; }
        public bool ListInHelp { get; set; }
        public bool IsFile { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsInput { get; set; }
        public int MinArgs { get; set; }
        public int MaxArgs { get; set; }
        public string DefaultArgument { get; set; }

        /// <summary>
        /// Both constructors start with ListInHelp true and exactly one argument expected, while
        /// the other flags stay false.
        /// </summary>
        public OptionAttribute()
        {
            ListInHelp = true;
            MinArgs = MaxArgs = 1;
        }

        public OptionAttribute(string option, string group, string description, string argumentDescription)
        {
            Option = option;
            Group = group;
            Description = description;
            ArgumentDescription = argumentDescription;
            ListInHelp = true;
            MinArgs = MaxArgs = 1;
        }
    }
}
