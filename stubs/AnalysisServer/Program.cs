// Stand-in for the remote analysis service: runs AnalysisService over HTTP until Enter is pressed.
// The program reaches it through its AnalysisServiceUrl setting, e.g.
//   mono AnalysisServer.exe http://127.0.0.1:8731/Services/Analysis/
// (the program's client speaks HTTPS only, so for it the prefix is https://127.0.0.1:<port>/...,
// with a certificate bound to that port).
using System;

namespace AnalysisServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/Services/Analysis/";
            using (new AnalysisHttpServer(prefix, new AnalysisService()))
            {
                Console.WriteLine("Analysis server stand-in listening on " + prefix + "; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
