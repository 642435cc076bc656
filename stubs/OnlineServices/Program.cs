// Stand-in for the vendor's online services (licence check, analysis service, feedback, analytics,
// usage metrics, news, update check): runs OnlineServicesServer until Enter is pressed.
//   mono OnlineServices.exe http://127.0.0.1:8732/ ./received
// The program reaches it through its settings (OnlineServicesBaseUrl, AnalysisServiceUrl,
// FeedbackServiceUrl, AnalyticsUrl, NewsServerUrl, UpdateCheckUrl) set to addresses under that
// prefix (AnalysisServiceUrl: <prefix>Services/Analysis; the program's analysis client speaks
// HTTPS only, so for it the prefix is https://127.0.0.1:<port>/, with a certificate bound to that port).
using System;

namespace OnlineServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8732/";
            var store = args.Length > 1 ? args[1] : "received";
            using (new OnlineServicesServer(prefix, store))
            {
                Console.WriteLine("Online services stand-in listening on " + prefix + ", storing requests under " + store + "; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
