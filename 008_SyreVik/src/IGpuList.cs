/*
 * Supplies text descriptions of the installed GPUs as a string sequence.
 */
using System.Collections.Generic;

namespace SyreVik
{
    public interface IGpuList
    {
        IEnumerable<string> InstalledGpuDescriptions { get; }
    }
}
