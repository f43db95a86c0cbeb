/*
 * Factory contract whose CreateRunner hands out an IProcessRunner instance.
 */
namespace SyreVik
{
    public interface ICancellableProcessRunnerFactory
    {
        IProcessRunner CreateRunner();
    }
}
