/*
 * Runs raw SQL for tests, opening a new DatabaseConnection for each call. It supports row counts,
 * scalar reads, plain statements and parameterised inserts built by InsertStatementBuilder. Every
 * method disposes its connection before returning.
 */
using System.Data;

namespace BRADADEX.DataAccess.Test
{
  public class TestDatabaseGateway
  {
    public int GetRowCountFor(string tableName)
    {
      // The table name is formatted straight into the SQL text and is not bound as a parameter.
      return ExecuteScalar(string.Format("SELECT Count(*) FROM {0}", tableName));
    }

    public int ExecuteScalar(string expression)
    {
      using(IDatabaseConnection connection = new DatabaseConnection())
      {
        IDbCommand command = connection.CreateCommandFor(expression);
        // The scalar is converted, since PostgreSQL returns Count(*) as a 64-bit number; a null
        // result reads as 0.
        return System.Convert.ToInt32(command.ExecuteScalar());
      }
    }

    public int ExecuteStatement(string sql)
    {
      using (IDatabaseConnection connection = new DatabaseConnection())
      {
        // Returns the number of rows the statement affected.
        return connection.CreateCommandFor(sql).ExecuteNonQuery();
      }
    }

    public void InsertRowUsing(InsertStatementBuilder builder)
    {
      IDatabaseConnection connection = new DatabaseConnection();
      try
      {
        IDbCommand command = connection.CreateCommandFor(builder.ToString());
        // Each builder parameter becomes a provider parameter named @Name. This matches the @Name
        // placeholders that ToString writes into the VALUES list.
        foreach (InsertStatementBuilder.Parameter parameter in builder.Parameters)
        {
          IDbDataParameter dParameter = command.CreateParameter();
          dParameter.ParameterName = parameter.ParameterName;
          dParameter.Value = parameter.Value;
          command.Parameters.Add(dParameter);
        }
        command.ExecuteNonQuery();
      }
      finally
      {
        if (connection != null) connection.Dispose();
      }

    }

    public int InsertRowAndRetrieveIdUsing(InsertStatementBuilder builder, string idColumnName)
    {
      // After the insert, a second query on a new connection returns the largest value in the id
      // column. For example, existing ids 1 to 4 followed by the insert give 5.
      InsertRowUsing(builder);
      return ExecuteScalar(string.Format("SELECT Max({0}) FROM {1}", idColumnName, builder.TableName));
    }
  }
}
