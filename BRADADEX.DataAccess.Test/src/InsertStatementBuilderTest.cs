/*
 * Checks InsertStatementBuilder without a database. It compares the SQL text the builder renders
 * and the parameter list it exposes.
 */
using NUnit.Framework;
using BRADADEX.DataAccess;

namespace BRADADEX.DataAccess.Test
{
  [TestFixture]
  public class InsertStatementBuilderTest
  {
    /// <summary>
    /// These shared constants feed both AddParameter and the expected strings, so the names on each
    /// side always match.
    /// </summary>
    private const string REGION_TABLE_NAME = "Region";
    private const string REGION_MNEMONIC_COLUMN_NAME = "RegionMnemonic";
    private const string REGION_DESCRIPTION_COLUMN_NAME = "RegionDescripton";

    [SetUp]
    public void Setup()
    {
    }

    [TearDown]
    public void TearDown()
    {
    }

    [Test]
    public void ShouldBeAbleToCreateInsertStatement()
    {
      InsertStatementBuilder builder = new InsertStatementBuilder(REGION_TABLE_NAME);
      builder.AddParameter(REGION_MNEMONIC_COLUMN_NAME, "REGMN");
      builder.AddParameter(REGION_DESCRIPTION_COLUMN_NAME, "SomeNewRegion");
      // For two parameters, the column list has no prefix and the value list prefixes each name
      // with @. Here that gives INSERT INTO Region (RegionMnemonic,RegionDescripton) VALUES
      // (@RegionMnemonic,@RegionDescripton);.
      Assert.AreEqual(
        string.Format("INSERT INTO {0} ({1},{2}) VALUES (@{1},@{2});", REGION_TABLE_NAME, REGION_MNEMONIC_COLUMN_NAME, REGION_DESCRIPTION_COLUMN_NAME), 
        builder.ToString());
    }

    [Test]
    public void ShouldBeAbleToAccessAllParameters()
    {
      InsertStatementBuilder builder = new InsertStatementBuilder(REGION_TABLE_NAME);
      builder.AddParameter(REGION_MNEMONIC_COLUMN_NAME, "REGMN");
      builder.AddParameter(REGION_DESCRIPTION_COLUMN_NAME, "SomeNewRegion");
      // The indexed checks below expect Parameters to list the entries in the order they were
      // added.
      Assert.AreEqual(2, builder.Parameters.Count);
      Assert.AreEqual(REGION_MNEMONIC_COLUMN_NAME, builder.Parameters[0].Name);
      Assert.AreEqual("REGMN", builder.Parameters[0].Value);
      Assert.AreEqual(REGION_DESCRIPTION_COLUMN_NAME, builder.Parameters[1].Name);
      Assert.AreEqual("SomeNewRegion", builder.Parameters[1].Value);
    }
    
  }
}
