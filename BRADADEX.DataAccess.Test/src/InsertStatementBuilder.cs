using System.Collections.Generic;
using System;
using System.Text;

namespace BRADADEX.DataAccess.Test
{
  /// <summary>
  /// This class Builds a Sql Insert Command
  /// </summary>
  public class InsertStatementBuilder
  {
    /// <summary>
    /// This is a helper class for Insert Statements
    /// </summary>
    public class Parameter
    {
      private string name;
      private object value;

      /// <summary>
      /// Constructor for parameter
      /// </summary>
      /// <param name="name">name of parameter</param>
      /// <param name="value">value of parameter</param>
      public Parameter(string name, object value)
      {
        this.name = name;
        this.value = value;
      }

      /// <summary>
      /// Retrieve the parameter name as a formated string
      /// </summary>
      public string ParameterName
      {
        get { return string.Format("@{0}",name); }
      }

      /// <summary>
      /// Access the Name of the paramter
      /// </summary>
      public string Name
      {
        get { return name; }
      }

      /// <summary>
      /// Accesses the value of the paramter
      /// </summary>
      public object Value
      {
        get { return value; }
      }
    }

    /// <summary>
    /// The dictionary is keyed on column name, so adding the same name twice replaces the earlier
    /// value instead of adding a second column.
    /// </summary>
    private IDictionary<string, Parameter> parameters;
    private string tableName;
    
    /// <summary>
    /// Constructor for InsertStatementBuilder
    /// </summary>
    /// <param name="tableName">the name of the table to insert into</param>
    public InsertStatementBuilder(string tableName)
    {
      this.tableName = tableName;
      this.parameters = new Dictionary<string,Parameter>();
    }

    /// <summary>
    /// Access all the parameters that have been added
    /// </summary>
    public IList<Parameter> Parameters
    {
      // This returns a new list each call, so changes to it do not reach the builder.
      get { return new List<Parameter>(parameters.Values); }
    }

    /// <summary>
    /// Access to the table name
    /// </summary>
    public string TableName
    {
      get{ return this.tableName; }
    }

    /// <summary>
    /// Adds a parameter to the Statment Builder
    /// </summary>
    /// <param name="name">name of the parameter</param>
    /// <param name="value">value of the paramter</param>
    public void AddParameter(string name, object value)
    {
      // The indexer assigns rather than adds, so a duplicate name overwrites instead of throwing.
      this.parameters[name] = new Parameter(name, value);
    }

    /// <summary>
    /// This is the string representation of the insert statement
    /// </summary>
    /// <returns>the Sql Insert Statement</returns>
    public override string ToString()
    {
      StringBuilder insertStatement = new StringBuilder();

      // The same list is built twice, bare for columns and with "@" for placeholders; both walk
      // the same dictionary, so the names line up.
      insertStatement.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2});", tableName, GetParameterNames(String.Empty), GetParameterNames("@"));
      return insertStatement.ToString();
    }

    /// <summary>
    /// With no parameters the loop appends nothing and the Remove call below gets a start index of
    /// -1.
    /// </summary>
    private string GetParameterNames(string prefix)
    {
      StringBuilder names = new StringBuilder();
      foreach(Parameter parameter in parameters.Values)
      {
        // Example: prefix "@" with A and B gives "@A,@B," before the trailing comma is cut.
        names.AppendFormat("{0}{1},",prefix,parameter.Name);
      }
      //remove last comma
      names.Remove(names.Length-1, 1);
      return names.ToString();
    }
  }
}
