/*
 * Entry point for the Select3D run. It parses the arguments into InputParams and echoes the
 * parameters to the console and the optional log. It then runs Select3D.Process and exits with 0
 * on success, or -1 on bad arguments or any exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Utilities;

namespace Talrelor.Select3D
{
    internal class Program
    {
        static int Main(string[] args)
        {
            var rValue = -1;
            TextWriter logWriter = null;
            try
            {
                var ip = new InputParams(args);

                logWriter = ip.Log;
                if (ip.IsValid)
                {
                    ip.LogParameters(Console.Out);
                    if (logWriter != null)
                    {
                        ip.LogParameters(logWriter);
                    }

                    var s = new Select3D(ip, logWriter);
                    s.Process();

                    rValue = 0;
                }
                else
                {
                    // Invalid arguments print the banner, any errors and the usage text to
                    // standard error, and also to the log when one exists.
                    ip.ProgBanner(Console.Error);
                    if (!String.IsNullOrEmpty(ip.Errors))
                    {
                        Console.Error.WriteLine("Error processing arguments:");
                        Console.Error.WriteLine(ip.Errors);
                    }
                    ip.Usage(Console.Error);
                    if (logWriter != null)
                    {
                        ip.ProgBanner(logWriter);
                        logWriter.WriteLine("Error processing arguments:");
                        logWriter.WriteLine(ip.Errors);
                        ip.Usage(logWriter);
                    }
                }
            }
            catch (Exception e)
            {
                // An unexpected exception is written with its stack trace to the log and shown in
                // a message box, and the exit code stays -1.
                var msg = string.Format("Program terminated on unexpected error:{0}{1}{0}{2}",
                    Environment.NewLine, e.Message, e.StackTrace);
                if (logWriter != null)
                {
                    logWriter.WriteLine(msg);
                }
                MessageBox.Show(msg);
            }
            finally
            {
                // The log writer is closed in every case, after any error text has been written to
                // it.
                if (logWriter != null)
                {
                    logWriter.Close();
                }
            }
            return rValue;
        }
    }
}
