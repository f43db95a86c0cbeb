/*
 * Starts the unhandled exception reporter, then hands the arguments to the shared data reader
 * program with a factory that creates a DacServerRun from f. When Start returns, the process kills
 * itself, which ends any threads still running.
 */
using System;
using System.Diagnostics;
using Nonlinear.CustomerService.Reporting;
using SyreVik;

namespace DalroVoService
{
    internal static class Program
    {
        private static UnhandledExceptionReporter exceptionReporter;
        
        [STAThread]
        static void Main(string[] args) {
            exceptionReporter = new UnhandledExceptionReporter("DalroVoService");
            exceptionReporter.Start();

            TalrelorDataReaderProgram.Start(args, f => new DacServerRun(f));

            Process.GetCurrentProcess().Kill();
        }
    }
}
