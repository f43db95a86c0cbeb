/*
 * Lists the Description of each video controller that WMI reports, returning an empty sequence
 * when the WMI query throws NotImplementedException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace SyreVik
{
    public class GpuList : IGpuList
    {
        public IEnumerable<string> InstalledGpuDescriptions
        {
            get
            {
                // A new searcher is made on every read of the property.
                var managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_VideoController");
                try
                {
                    // Get runs the query inside the try, but the Select projection runs only when
                    // the caller enumerates the result, outside this try.
                    return managementObjectSearcher.Get().Cast<ManagementObject>().Select(managementObject => managementObject["Description"].ToString());
                }
                catch (System.NotImplementedException)
                {
                    // Mono has no WMI, so no GPU is found there.
                    return Enumerable.Empty<string>();
                }
            }
        }
    }
}
