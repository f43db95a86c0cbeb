/*
 * Mirrors System.Diagnostics.Process members for exit state, name and memory, plus Refresh.
 */
namespace SyreVik
{
    public interface IProcessFacade
    {
        bool HasExited { get; }
        string ProcessName { get; }
        long VirtualMemorySize64 { get; }
        long PeakVirtualMemorySize64 { get; }
        long WorkingSet64 { get; }
        long PeakWorkingSet64 { get; }
        void Refresh();
    }
}
