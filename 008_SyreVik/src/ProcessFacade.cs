/*
 * Wraps a Process behind IProcessFacade so monitoring code sees only exit state, name and memory
 * figures. Process caches these values until Refresh is called, so monitors should call Refresh
 * before reading them.
 */
using System.Diagnostics;

namespace SyreVik
{
    public class ProcessFacade : IProcessFacade
    {
        private readonly Process process;

        public ProcessFacade(Process process)
        {
            this.process = process;
        }

        public bool HasExited => process.HasExited;

        public string ProcessName => process.ProcessName;

        public long VirtualMemorySize64 => process.VirtualMemorySize64;

        public long PeakVirtualMemorySize64 => process.PeakVirtualMemorySize64;

        public long WorkingSet64 => process.WorkingSet64;

        public long PeakWorkingSet64 => process.PeakWorkingSet64;

        public void Refresh()
        {
            process.Refresh();
        }
    }
}
