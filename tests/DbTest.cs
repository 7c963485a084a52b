using System;
using System.IO;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelvaTro.Tests
{
    /// <summary>
    /// Each test starts with BELVATRO_COMMON and the company database made anew from sql/, and a
    /// client file of its own holding the till 7.
    /// </summary>
    public abstract class DbTest
    {
        protected const string Company = "TESTAZIENDA";
        private static readonly string clientFile = Path.Combine(Path.GetTempPath(), "belvatro-tests-clients.xml");

        static DbTest()
        {
            Environment.SetEnvironmentVariable("BELVATRO_CLIENTS", clientFile);
        }

        protected DbTest()
        {
            File.WriteAllText(clientFile, "<clients><client><id>7</id><user>cassa7</user><password>segreta</password>" +
                "<defdb>TESTAZIENDA</defdb><application>RETAIL</application><clientcode>C0007</clientcode><active>y</active></client></clients>");
            Sql("public", "DROP SCHEMA IF EXISTS belvatro_common, testazienda CASCADE; CREATE SCHEMA belvatro_common; CREATE SCHEMA testazienda");
            Sql("belvatro_common", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "common.sql")));
            Sql("testazienda", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "company.sql")));
        }

        /// <summary>
        /// The licence and the registration codes need the vendor's key, which is never set here.
        /// </summary>
        protected static void AssertNeedsTheKey(Action job)
        {
            Assert.Contains("BELVATRO_KEY", Assert.Throws<InvalidOperationException>(job).Message);
        }

        /// <summary>
        /// Runs sql in the schema with the values as the parameters @p0, @p1, ...
        /// </summary>
        protected static object Sql(string schema, string sql, params object[] values)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("BELVATRO_DB"));
            builder.SearchPath = schema + ",public";
            using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
