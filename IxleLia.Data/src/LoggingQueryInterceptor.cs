/*
 * Hooks into NHibernate's statement preparation to append every non-select statement to a daily
 * text file in the query log folder, together with the app version and time. The statement is
 * returned unchanged. The file write runs on a background task, so the query does not wait for it,
 * and any exception while logging is discarded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NHibernate;
using NHibernate.SqlCommand;

namespace IxleLia.Data
{
    public class LoggingQueryInterceptor : EmptyInterceptor, IInterceptor
    {
        [Serializable]
        private class QueryLog
        {
            public Guid Id { get; set; }
            public string Query { get; set; }
            public DateTime DateCreated { get; set; }
            public string AppVersion { get; set; }

            public override string ToString() => $"{DateCreated} - {AppVersion} - {Query}";
              
        }

        private static readonly object LogLock = new object();

        private readonly string _applicationVersion;

        public LoggingQueryInterceptor(string applicationVersion)
        {
            _applicationVersion = applicationVersion;
        }

        SqlString IInterceptor.OnPrepareStatement(SqlString sql)
        {

            // The check is case-insensitive, so inserts, updates, deletes and schema statements
            // are logged while reads are not.
            if (!sql.StartsWithCaseInsensitive("select"))
            {
                Task.Factory.StartNew(() =>
                {
                    //Log to directory, one statement at a time, since all go to the same daily file
                    lock (LogLock)
                    try
                    {
                        // There is one file per day, named by day, month and year, so all
                        // statements of a day go to the same file.
                        var logfileName = Path.Combine(ApplicationPaths.QueryLogDir,
                            DateTime.Now.ToString("dd_MM_yyyy") + "-queryLog.txt");
                        if (!File.Exists(logfileName))
                        {
                            using (File.CreateText(logfileName))
                            {
                            }
                        }
                        using (StreamWriter sw = File.AppendText(logfileName))
                        {
                            var log = new QueryLog
                            {
                                AppVersion = _applicationVersion,
                                DateCreated = DateTime.Now,
                                Id = Guid.NewGuid(),
                                Query = sql.ToString()
                            };
                            // Each entry is one line of the form "time - version - query",
                            // followed by a dashed separator line.
                            sw.WriteLine(log.ToString());
                            sw.WriteLine("-----------------------------------");
                        }
                    }
                    catch (Exception)
                    {
                    }

                });
            }

            return sql;
        }
    } 
}
