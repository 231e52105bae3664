/*
 * Base for the data access tests. CreateScope opens an ambient transaction that rolls back when it
 * is disposed without Complete, and row counts are read through a new TestDatabaseGateway.
 */
using System.Transactions;

namespace BRADADEX.DataAccess.Test
{
  public abstract class DataAccessTest
  {
    protected TransactionScope CreateScope()
    {
      return new TransactionScope();
    }
    protected int GetRowCountFor(string tableName)
    {
      return CreateTestDatabaseGateway().GetRowCountFor(tableName);
    }
    protected TestDatabaseGateway CreateTestDatabaseGateway()
    {
      return new TestDatabaseGateway();
    }
  }


}
