/*
 * Parses the command-line arguments. When they are valid, it logs them, opens a status reporter
 * that writes to a log file in the output directory and to the console, then runs the ion
 * accounting search. Invalid arguments print the banner, any errors and the usage to standard
 * error.
 */
using System;
using System.IO;

namespace Talrelor.IADBs
{
    internal class Program
    {
        /// <summary>
        /// Returns 0 only after the search completes; invalid arguments, -help or any exception
        /// return -1.
        /// </summary>
        static int Main(string[] args)
        {
            var rValue = -1;
            // Stays null until the reporter is built, so a failure while parsing arguments or
            // building the reporter reaches only standard error.
            StatusReporterAdapter reporter = null;
            try
            {
                var ip = new InputParams(args);
                if (ip.IsValid)
                {
                    ip.LogParameters(Console.Out);
                    var io = ip.InputOutputParams;
                    // For example, a Basefile of "run1" gives "run1_IA_Log.txt" inside
                    // UserOutputDir.
                    string logFile = Path.Combine(io.UserOutputDir, io.Basefile + "_IA_Log.txt");
                    reporter = new StatusReporterAdapter("IADBs", logFile, Console.Out, Console.Error);
                    new IonAccounting(ip, reporter).Process();
                    rValue = 0;
                }
                else
                {
                    ip.ProgBanner(Console.Error);
                    if (!String.IsNullOrEmpty(ip.Errors))
                    {
                        Console.Error.WriteLine("Error processing arguments:");
                        Console.Error.WriteLine(ip.Errors);
                    }
                    ip.Usage(Console.Error);
                }
            }
            catch (Exception e)
            {
                var msg = string.Format("Program terminated on unexpected error:{0}{1}{0}{2}",
                    Environment.NewLine, e.Message, e.StackTrace);
                if (reporter != null)
                {
                    reporter.ReportError(msg);
                }
                Console.Error.WriteLine(msg);
            }
            return rValue;
        }
    }
}
