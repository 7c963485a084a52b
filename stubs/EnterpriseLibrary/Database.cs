// Stand-in for Enterprise Library's Data block (Microsoft.Practices.EnterpriseLibrary.Data) over
// SQL Server, which NuGet does not serve and this machine cannot run: it hands the commands on to
// PostgreSQL through Npgsql, after turning the T-SQL that src/ sends into PostgreSQL.
// Only what src/ calls.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string connectionString;

        /// <summary>
        /// A SQL Server database is a schema of the BELVATRO_DB database: its connections search
        /// that schema, then public.
        /// </summary>
        public Database(string schema)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("BELVATRO_DB"));
            builder.SearchPath = schema + ",public";
            connectionString = builder.ConnectionString;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return new NpgsqlCommand(Translate(query));
        }

        /// <summary>
        /// DbType.DateTime is PostgreSQL's timestamp without time zone, as SQL Server's datetime.
        /// </summary>
        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            NpgsqlParameter parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
            if (dbType == DbType.DateTime)
                parameter.NpgsqlDbType = NpgsqlDbType.Timestamp;
            else
                parameter.DbType = dbType;
            command.Parameters.Add(parameter);
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = Open(command))
            {
                return command.ExecuteScalar();
            }
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            return ExecuteScalar(GetCommand(commandType, commandText));
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = Open(command))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The reader holds its own connection and closes it when disposed, so other commands can
        /// run while it is open.
        /// </summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = Open(command);
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            return ExecuteReader(GetCommand(commandType, commandText));
        }

        private DbCommand GetCommand(CommandType commandType, string commandText)
        {
            DbCommand command = GetSqlStringCommand(commandText);
            command.CommandType = commandType;
            return command;
        }

        private DbConnection Open(DbCommand command)
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            connection.Open();
            command.Connection = connection;
            return connection;
        }

        /// <summary>
        /// Turns the T-SQL that src/ uses into PostgreSQL: [name], DB.dbo.Table, with(nolock),
        /// TOP n, COUNT(*) as int, and the Declare @T TABLE ... OUTPUT inserted.Col INTO @T batch.
        /// </summary>
        private static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\[(\w+)\]", "$1");
            sql = Regex.Replace(sql, @"\b(\w+)\.dbo\.(\w+)", "$1.$2", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\s*with\s*\(\s*nolock\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bcount\(\*\)", "CAST(COUNT(*) AS int)", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"\btop\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length).TrimEnd() + " LIMIT " + top.Groups[1].Value;
            return Regex.Replace(sql,
                @"^\s*Declare\s+@(\w+)\s+TABLE\s*\((?:[^()]|\([^()]*\))*\)\s*(UPDATE\s.*?)\s*OUTPUT\s+inserted\.(\w+)\s+INTO\s+@\1\s+(WHERE\s.*?)\s*(SELECT\s.*?FROM\s+)@\1\s*$",
                "WITH $1 AS ($2 $4 RETURNING $3) $5$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
