/*
 * Object helpers. Map applies a function to a value so calls can chain. ToVerboseString follows
 * the InnerException chain and writes each level's type, message and stack trace, with a numbered
 * separator before every inner level.
 */
using System;
using System.Text;

namespace LANRAVAN.Infrastructure.Extensions
{
    public static class ObjectExtensions
    {
        public static TResult Map<T, TResult>(this T value, Func<T, TResult> func)
        {
            return func(value);
        }

        /// <summary>
        /// Type, message and stack trace of the exception and of each inner exception.
        /// </summary>
        public static string ToVerboseString(this Exception exception)
        {
            var builder = new StringBuilder();
            var level = 0;
            for (var current = exception; current != null; current = current.InnerException, level++)
            {
                if (level > 0)
                    builder.AppendLine("--- Inner exception " + level + " ---");
                builder.AppendLine(current.GetType().FullName + ": " + current.Message);
                // StackTrace is null for an exception that was never thrown, so that line is
                // skipped.
                if (current.StackTrace != null)
                    builder.AppendLine(current.StackTrace);
            }
            return builder.ToString();
        }
    }
}
