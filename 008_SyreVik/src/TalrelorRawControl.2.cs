using System.IO;

namespace SyreVik
{
    public static partial class TalrelorRawControl
    {
        public static FileInfo CrossSectionAreaCalibrationFile(FileSystemInfo folder)
        {
            return new FileInfo(Path.Combine(folder.FullName, "mob_cal.csv"));
        }
    }
}
