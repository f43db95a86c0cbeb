using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IAssemblyInfo
    {
        IDirectoryInfo Directory { get; }
    }
}
