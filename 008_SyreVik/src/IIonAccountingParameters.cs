using System;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    /// <summary>
    /// Ion Accounting parameters abstraction.
    /// </summary>
    public interface IIonAccountingParameters
    {
        /// <summary>
        /// Writes the parameters to a temporary file, passes it to the operation and returns its
        /// result.
        /// </summary>
        bool ExecuteWithTmpParamsFile(Func<IFileInfo, bool> operation);
    }
}
