/*
 * Wraps a string parameter value with its SQL type options and adds it to a command as a typed
 * parameter. Callers set the properties, then call AddParameter once per command and parameter
 * name.
 */
using System;
using System.Data;

namespace Dapper
{
    /// <summary>
    /// sql's DbString
    /// Usage: call repo.method(1, new DbString { Value = "abc", Length = 100, IsFixedLength = true});
    /// </summary>
    public sealed class DbString
    {
        /// <summary>
        /// A Length of -1 means no length was given.
        /// </summary>
        public DbString() => Length = -1;

        public bool IsAnsi { get; set; }
        public bool IsFixedLength { get; set; }
        public int Length { get; set; }
        public string Value { get; set; }

        public void AddParameter(IDbCommand command, string name)
        {
            if (this.IsFixedLength && this.Length == -1)
            {
                throw new InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }

            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = this.Value ?? (object)DBNull.Value;

            // Default the size estimate to 4000 if it's <= 4000 characters
            if (this.Length == -1 && this.Value != null && this.Value.Length <= 4000)
            {
                param.Size = 4000;
            }
            else
            {
                // This branch runs when a Length was given, when Value is null, or when Value is
                // longer than 4000 characters; with Length -1 the size stays -1, while "abc" with
                // no Length gets 4000 above.
                param.Size = this.Length;
            }

            // IsAnsi picks the Ansi family and IsFixedLength picks the fixed variant, e.g. both
            // true gives AnsiStringFixedLength.
            param.DbType = this.IsAnsi ? (this.IsFixedLength ? DbType.AnsiStringFixedLength : DbType.AnsiString) : (this.IsFixedLength ? DbType.StringFixedLength : DbType.String);

            command.Parameters.Add(param);
        }
    }
}
