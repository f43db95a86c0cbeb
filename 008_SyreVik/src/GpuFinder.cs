/*
 * Checks the installed GPUs, read from an IGpuList, against a fixed list of approved models and
 * picks the preferred one. A GPU matches when its description contains an approved model name,
 * ignoring case, so short names like "Quadro P5" match longer descriptions. Lower priority numbers
 * are preferred.
 */
using System.Linq;
using Nonlinear.Atlanta;
using Nonlinear.Atlanta.Extensions;

namespace SyreVik
{
    public class GpuFinder
    {
        private readonly IGpuList gpuList;

        private static readonly GpuSpec[] approcedGpus =
        {
            new GpuSpec {Description = "Quadro P5", Priority = 1},
            new GpuSpec {Description = "Tesla K40", Priority = 2},
            new GpuSpec {Description = "Tesla K20", Priority = 3},
            new GpuSpec {Description = "Tesla C2075", Priority = 4},
            new GpuSpec {Description = "Tesla C2070", Priority = 5},
            new GpuSpec {Description = "Tesla C2050", Priority = 6}
        };

        private struct GpuSpec
        {
            public string Description { get; set; }
            public int Priority { get; set; }
        }

        /// <summary>
        /// Reads the machine's GPUs through GpuList; the other constructor accepts any IGpuList.
        /// </summary>
        public GpuFinder() : this(new GpuList())
        {
        }

        public GpuFinder(IGpuList gpuList)
        {
            this.gpuList = gpuList;
        }

        public bool HasApprovedGpu()
        {
            return gpuList.InstalledGpuDescriptions.Any(IsValid);
        }

        private static bool IsValid(string description)
        {
            return approcedGpus.Any(approvedGpu => CaseInsensitiveContains(description, approvedGpu.Description));
        }

        public string BestInstalledGpu()
        {
            // An installed GPU matching several approved names adds one entry per match, and the
            // approved spec is kept, not the installed text.
            var installedGpus = gpuList.InstalledGpuDescriptions.SelectMany(gpu => approcedGpus.Where(approved => CaseInsensitiveContains(gpu, approved.Description))).ToArray();
            if (!installedGpus.Any())
            {
                return null;
            }

            // Returns the approved description: with "NVIDIA Tesla K20c" and "Tesla C2050"
            // installed, priorities 3 and 6 give "Tesla K20".
            return installedGpus.MinElement(gpu => (double)gpu.Priority).Description;
        }

        private static bool CaseInsensitiveContains(string fullText, string subString)
        {
            return fullText.IndexOf(subString, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
