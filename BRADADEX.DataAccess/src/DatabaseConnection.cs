using System.Configuration;
using System.Data;
using Npgsql;

namespace BRADADEX.DataAccess
{
    /// <summary>
    /// A PostgreSQL connection, opened on creation, to the database named by the "BRADADEX" connection
    /// string of the application's config file. Inside a TransactionScope it enlists in the ambient
    /// transaction; connections opened one after another in the same scope then share one server
    /// session, so each sees the rows the others wrote until the scope rolls them back or commits.
    /// </summary>
    public class DatabaseConnection : IDatabaseConnection
    {
        public const string CONNECTION_STRING_NAME = "BRADADEX";

        private IDbConnection underlyingConnection;

        public DatabaseConnection()
        {
            underlyingConnection = new NpgsqlConnection(GetConnectionString());
            underlyingConnection.Open();
        }

        public IDbConnection UnderlyingConnection
        {
            get { return underlyingConnection; }
        }

        public IDbCommand CreateCommandFor(string sql)
        {
            IDbCommand command = underlyingConnection.CreateCommand();
            command.CommandText = sql;
            return command;
        }

        public void Close()
        {
            underlyingConnection.Close();
        }

        public void Dispose()
        {
            if (underlyingConnection != null)
            {
                underlyingConnection.Dispose();
                underlyingConnection = null;
            }
        }

        private static string GetConnectionString()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[CONNECTION_STRING_NAME];
            if (settings == null)
            {
                throw new ConfigurationErrorsException(string.Format("No connection string named '{0}' in the config file.", CONNECTION_STRING_NAME));
            }
            return settings.ConnectionString;
        }
    }
}
