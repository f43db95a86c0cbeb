/*
 * Exported through MEF as IEnvironment, this reports whether the operating system is 64-bit by
 * reading Environment.
 */
using System;
using System.ComponentModel.Composition;

namespace SyreVik
{
    [Export(typeof(IEnvironment))]
    public class SystemEnvironment : IEnvironment
    {
        public bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
