// Stand-in for Enterprise Library's container (Microsoft.Practices.EnterpriseLibrary.Common),
// which NuGet does not serve: it hands out the Database of a name, one PostgreSQL schema of the
// database that the setting BELVATRO_DB points at. Only what src/ calls.
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Npgsql;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class EnterpriseLibraryContainer
    {
        private static readonly EnterpriseLibraryContainer current = new EnterpriseLibraryContainer();

        public static EnterpriseLibraryContainer Current
        {
            get { return current; }
        }

        /// <summary>
        /// Returns the Database named name. A name with no schema throws, as Enterprise Library
        /// does for a name it has no connection for.
        /// </summary>
        public T GetInstance<T>(string name) where T : Database
        {
            string schema = name.ToLowerInvariant();
            using (NpgsqlConnection connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("BELVATRO_DB")))
            using (NpgsqlCommand command = new NpgsqlCommand("select count(*) from pg_namespace where nspname = @schema", connection))
            {
                command.Parameters.AddWithValue("schema", schema);
                connection.Open();
                if ((long)command.ExecuteScalar() == 0)
                    throw new InvalidOperationException("Nessuna connessione configurata per " + name);
            }
            return (T)new Database(schema);
        }
    }
}
