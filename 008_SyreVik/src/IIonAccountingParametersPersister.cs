/*
 * Saves ion accounting parameters into an analysis folder and reads them back from it.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IIonAccountingParametersPersister
    {
        void Persist(IonAccountingParameters parameters, IDirectoryInfo analysisFolder);
        IonAccountingParameters Load(IDirectoryInfo analysisFolder);
    }
}
