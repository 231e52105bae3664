using System.Collections.Generic;
using System.Data;

namespace BRADADEX.DataAccess
{
    /// <summary>
    /// Runs queries on a fresh connection each and returns their rows as a DataTable.
    /// </summary>
    public class DatabaseGateway
    {
        public DataTable QueryForDataTable(string sql)
        {
            return QueryForDataTable(sql, new Dictionary<string, object>());
        }

        /// <summary>
        /// The keys are the "@name" placeholders the SQL uses.
        /// </summary>
        public DataTable QueryForDataTable(string sql, IDictionary<string, object> parameters)
        {
            using (IDatabaseConnection connection = new DatabaseConnection())
            {
                IDbCommand command = connection.CreateCommandFor(sql);
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    IDbDataParameter dParameter = command.CreateParameter();
                    dParameter.ParameterName = parameter.Key;
                    dParameter.Value = parameter.Value;
                    command.Parameters.Add(dParameter);
                }
                DataTable table = new DataTable();
                using (IDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }
    }
}
