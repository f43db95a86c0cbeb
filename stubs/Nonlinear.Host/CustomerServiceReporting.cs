// Stand-in for the maker's Nonlinear.CustomerService.Reporting library, which is not here: the
// unhandled-exception reporter that the service (009) starts. It writes the exception to the error
// output instead of reporting it to the maker.
using System;

namespace Nonlinear.CustomerService.Reporting
{
    public class UnhandledExceptionReporter
    {
        private readonly string applicationName;

        public UnhandledExceptionReporter(string applicationName)
        {
            this.applicationName = applicationName;
        }

        public void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                Console.Error.WriteLine("{0}: unhandled exception: {1}", applicationName, e.ExceptionObject);
        }
    }
}
