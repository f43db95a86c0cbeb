/*
 * Creates process runners that all share the one cancellation token given at construction, so
 * cancelling its source affects every runner made here.
 */
using System.Threading;

namespace SyreVik
{
    public class CancellableProcessRunnerFactory : ICancellableProcessRunnerFactory
    {
        private readonly CancellationToken cancellationToken;

        public CancellableProcessRunnerFactory(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public IProcessRunner CreateRunner()
        {
            return new CancelableProcessRunner(cancellationToken);
        }
    }
}
