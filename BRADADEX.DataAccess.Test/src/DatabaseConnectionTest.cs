/*
 * Checks the DatabaseConnection life cycle: the underlying connection is Open right after
 * construction, reports Closed after Close while the object is still in use, and is null once the
 * object is disposed.
 */
using System.Data;
using NUnit.Framework;

namespace BRADADEX.DataAccess.Test
{
  /// <summary>
  /// Test the Database Connection
  /// </summary>
  [TestFixture]
  public class DatabaseConnectionTest
  {  
    [Test]
    public void DatabaseConnectionShouldBeOpenAfterCreation()
    {
      using(DatabaseConnection connection = new DatabaseConnection())
      {
        Assert.AreEqual(ConnectionState.Open, connection.UnderlyingConnection.State);
      }
    }

    [Test]
    public void UnderlyingConnectionShouldBeNullAfterDispose()
    {
      // The variable is declared outside the using statement so that it can still be read after
      // Dispose has run.
      DatabaseConnection connection = null;
      using(connection = new DatabaseConnection()){}
      Assert.IsNull(connection.UnderlyingConnection);
    }

    [Test]
    public void UnderlyingConnectionShouldClose()
    {
      using(DatabaseConnection connection = new DatabaseConnection())
      {
        connection.Close();
        Assert.AreEqual(ConnectionState.Closed, connection.UnderlyingConnection.State);
      }
    }
  }
}
