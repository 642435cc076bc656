/*
 * Logs every SQL statement NHibernate prepares that does not start with select to a text file per
 * day, and returns the statement unchanged. The writing runs on a background task, so the query
 * goes back to NHibernate straight away. A static lock serializes writes from concurrent tasks so
 * entries do not interleave. Each entry is a QueryLog rendered as date, app version and SQL,
 * followed by a separator line.
 */
using NHibernate;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using NHibernate.SqlCommand;
using IxleLia.Data;

namespace IxleLia.Services
{
    internal class QueryInterceptor: EmptyInterceptor, IInterceptor
    {
        private static readonly object LogLock = new object();
        SqlString IInterceptor.OnPrepareStatement(SqlString sql)
        {
            // The check looks only at how the statement starts, ignoring case. Inserts, updates,
            // deletes and anything else not starting with select are logged.
            if (!sql.StartsWithCaseInsensitive("select"))
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        lock (LogLock)
                        {
                        // One file per local calendar day, named day_month_year followed by
                        // -queryLog.txt in the query log directory.
                        var filename = Path.Combine(ApplicationPaths.QueryLogDir, DateTime.Now.ToString("dd_MM_yyyy") + "-queryLog.txt");
                        if (!File.Exists(filename))
                        {
                            File.CreateText(filename).Dispose();
                        }
                        using (var sw = File.AppendText(filename))
                        {
                            var queryLog = new QueryLog
                            {
                                AppVersion = ApplicationHelpers.GetApplicationVersion(),
                                DateCreated = DateTime.Now,
                                Id = Guid.NewGuid(),
                                Query = sql.ToString()
                            };

                            sw.WriteLine(queryLog.ToString());
                            sw.WriteLine("-----------------------------------");
                        }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging failures are traced and never reach the caller, whose statement
                        // has already been returned.
                        Tracing.TraceHandledError("Failed to write SQL log", ex);
                    }
                });
            }

            return sql;
        }
    }

    [Serializable]
    public class QueryLog
    {
        public Guid Id { get; set; }
        public string Query { get; set; }
        public DateTime DateCreated { get; set; }
        public string AppVersion { get; set; }

        public override string ToString()
        {
            // The 5 is only the initial capacity; the builder grows to fit the full query text.
            var sb = new StringBuilder(5);
            sb.Append(DateCreated);
            sb.Append(" - ");
            sb.Append(AppVersion);
            sb.Append(" - ");
            sb.Append(Query);
            
            return sb.ToString();
        }
    }
}
