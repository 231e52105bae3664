/*
 * Adds extension methods on CrmService that fetch one record of a named entity by testing a single
 * field for equality. Each method builds a QueryExpression that asks for every column, wraps it in
 * a RetrieveMultipleRequest set to return DynamicEntity objects, and runs it through the service.
 * The first row comes back, or null when nothing matches. The two methods differ only in the type
 * of the value being compared.
 */
namespace Microsoft.CRM.ThirdParty.Extensions
{
    using System;
    using Microsoft.Crm.Sdk;
    using Microsoft.Crm.Sdk.Query;
    using Microsoft.Crm.SdkTypeProxy;

    public static class CrmServiceExtensions
    {
        public static DynamicEntity GetEntityByIdentity(this CrmService crmService, string entityName, string identityFieldName, Guid identity)
        {
            var queryEntity = new QueryExpression
            {
                EntityName = entityName,
                ColumnSet = new AllColumns()
            };

            // The condition tests for equality only, and the query sets no ordering, so if several
            // records match, which one comes first depends on the server.
            queryEntity.Criteria.AddCondition(identityFieldName, ConditionOperator.Equal, identity);

            var crmRequest = new RetrieveMultipleRequest()
            {
                ReturnDynamicEntities = true,
                Query = queryEntity
            };

            var crmResponse = (RetrieveMultipleResponse)crmService.Execute(crmRequest);

            // An empty result gives null rather than an exception, so callers must check for null
            // before reading properties.
            if (crmResponse.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                return (DynamicEntity)crmResponse.BusinessEntityCollection.BusinessEntities[0];
            }

            return null;
        }

        public static DynamicEntity GetEntityByColumn(this CrmService crmService, string entityName, string columnName, object value)
        {
            var queryEntity = new QueryExpression
            {
                EntityName = entityName,
                ColumnSet = new AllColumns()
            };

            // The value is passed as object, so its runtime type must suit the column's type for
            // the query to match.
            queryEntity.Criteria.AddCondition(columnName, ConditionOperator.Equal, value);

            var crmRequest = new RetrieveMultipleRequest()
            {
                ReturnDynamicEntities = true,
                Query = queryEntity
            };

            var crmResponse = (RetrieveMultipleResponse)crmService.Execute(crmRequest);

            if (crmResponse.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                return (DynamicEntity)crmResponse.BusinessEntityCollection.BusinessEntities[0];
            }

            return null;
        }
    }
}
