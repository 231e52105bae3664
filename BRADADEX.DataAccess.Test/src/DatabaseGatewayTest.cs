/*
 * Runs the gateways against the database, each test inside a transaction scope. The scope is
 * disposed without Complete, so inserted rows are rolled back. Each test inserts one row and then
 * checks either the row count or the returned id.
 */
using System.Data;
using System.Transactions;
using NUnit.Framework;

namespace BRADADEX.DataAccess.Test
{
  /// <summary>
  /// Test the data access layer database gateway
  /// </summary>
  [TestFixture]
  public class DatabaseGatewayTest : DataAccessTest
  {
    [Test]
    public void ShouldBeAbleToRetrieveDatatable()
    {
      using (TransactionScope scope = CreateScope())
      {
        TestDatabaseGateway gateway = new TestDatabaseGateway();
        // The count is taken before the insert, so the assertion holds whatever rows the table
        // already holds. For example, 91 rows before the insert means 92 are expected.
        int startCount = gateway.GetRowCountFor("Customers");
        string sql = "INSERT INTO Customers VALUES('EXMPL','Example Beverages','Sample Contact','Sales Representative','Fauntleroy Circus','Canada',NULL,'EC2 5NT','UK','(171) 555-1212',NULL)";
        gateway.ExecuteStatement(sql);

        // The query runs on another gateway inside the same scope as the insert. The startCount +
        // 1 assertion depends on that query seeing the inserted row.
        DatabaseGateway databaseGateway = new DatabaseGateway();
        DataTable table = databaseGateway.QueryForDataTable("SELECT * FROM Customers");
        Assert.AreEqual(startCount + 1, table.Rows.Count);
      }
    }

    [Test]
    public void ShouldBeAbleToExecuteInsertWithInsertStatementBuilder()
    {
      using(TransactionScope scope = CreateScope())
      {
        InsertStatementBuilder builder = new InsertStatementBuilder("Region");
        builder.AddParameter("RegionDescription", "SomeDescription");
        builder.AddParameter("RegionMnemonic", "MNEM");
        TestDatabaseGateway gateway = CreateTestDatabaseGateway();
        // The count is read before InsertRowUsing, so only the single new row is checked.
        int startCount = gateway.GetRowCountFor("Region");
        gateway.InsertRowUsing(builder);
        Assert.AreEqual(startCount + 1, gateway.GetRowCountFor("Region"));
      }      
    }

    [Test]
    public void ShouldBeAbleToExecuteInsertForIdWithInsertStatementBuilder()
    {
      using(TransactionScope scope = CreateScope())
      {
        InsertStatementBuilder builder = new InsertStatementBuilder("Region");
        builder.AddParameter("RegionDescription", "SomeDescription");
        builder.AddParameter("RegionMnemonic", "SMNEM");
        TestDatabaseGateway gateway = CreateTestDatabaseGateway();
        int id = gateway.InsertRowAndRetrieveIdUsing(builder, "RegionId");
        // Only a positive id is required, because the id is the largest RegionId the gateway reads
        // back after its insert.
        Assert.Greater(id, 0);
      }      
    }

  }
}
