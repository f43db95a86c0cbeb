using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    [Export(typeof(IAssemblyInfo))]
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
