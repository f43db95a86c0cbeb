using System.IO;
using System.Reflection;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class ExecutingAssemblyInfo : IAssemblyInfo
    {
        public IDirectoryInfo Directory
        {
            get
            {
                return new DiskDirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
        }
    }
}
