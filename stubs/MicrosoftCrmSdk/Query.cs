// Stand-in for the Dynamics CRM 4.0 SDK (Microsoft.Crm.Sdk.Query), which no registry serves.
// A query names an entity, the columns to return and the conditions a record must meet.
using System.Collections.Generic;

namespace Microsoft.Crm.Sdk.Query
{
    public enum ConditionOperator
    {
        Equal
    }

    public class ConditionExpression
    {
        public ConditionExpression(string attributeName, ConditionOperator conditionOperator, object value)
        {
            AttributeName = attributeName;
            Operator = conditionOperator;
            Values = new[] { value };
        }

        public string AttributeName { get; private set; }

        public ConditionOperator Operator { get; private set; }

        public object[] Values { get; private set; }
    }

    /// <summary>
    /// The conditions of a query; a record must meet all of them.
    /// </summary>
    public class FilterExpression
    {
        private readonly List<ConditionExpression> conditions = new List<ConditionExpression>();

        public List<ConditionExpression> Conditions
        {
            get { return conditions; }
        }

        public void AddCondition(ConditionExpression condition)
        {
            conditions.Add(condition);
        }

        public void AddCondition(string attributeName, ConditionOperator conditionOperator, object value)
        {
            conditions.Add(new ConditionExpression(attributeName, conditionOperator, value));
        }
    }

    public abstract class ColumnSetBase
    {
    }

    /// <summary>
    /// Every column of the record.
    /// </summary>
    public class AllColumns : ColumnSetBase
    {
    }

    public class QueryExpression
    {
        private readonly FilterExpression criteria = new FilterExpression();

        public string EntityName { get; set; }

        public ColumnSetBase ColumnSet { get; set; }

        public FilterExpression Criteria
        {
            get { return criteria; }
        }
    }
}
