// Stand-in for Enterprise Library's container (Microsoft.Practices.EnterpriseLibrary.Common),
// which NuGet does not serve: it hands out the Database of a name, one PostgreSQL schema of the
// database that the setting BELVATRO_DB points at. Only what src/ calls.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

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
            Database database = new Database(schema);
            using (DbCommand command = database.GetSqlStringCommand("select count(*) from pg_namespace where nspname = @schema"))
            {
                database.AddInParameter(command, "schema", DbType.String, schema);
                if ((int)database.ExecuteScalar(command) == 0)
                    throw new InvalidOperationException("Nessuna connessione configurata per " + name);
            }
            return (T)database;
        }
    }
}
