/*
 * Command-line entry point: builds InputParams from the arguments and, if they are valid, runs
 * Peptide3D.Process inside a using block so it is disposed. The exit code is 0 on success and -1
 * for invalid arguments or any exception, which is printed to standard error.
 */
using System;
using System.IO;

namespace Talrelor.Processing.Math.Isotope3D
{
    internal class Program
    {
        static int Main(string[] args)
        {
            try
            {
                var ip = new InputParams(args);
                if (!ip.IsValid)
                {
                    if (!String.IsNullOrEmpty(ip.Errors))
                    {
                        Console.Error.WriteLine("Error processing arguments:");
                        Console.Error.WriteLine(ip.Errors);
                    }
                    ip.Usage(Console.Error);
                    return -1;
                }

                using (var p = new Peptide3D(ip))
                {
                    p.Process();
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Program terminated on unexpected error:{0}{1}", Environment.NewLine, e);
                return -1;
            }
        }
    }
}
