/*
 * Wraps CrmService.Execute with RetrieveMultipleRequest queries that fetch records of one entity
 * type as DynamicEntity objects. Each method builds a QueryExpression for the named entity, adds
 * equality conditions or caller-supplied conditions to the query's top-level Criteria filter, and
 * sends exactly one request. Setting ReturnDynamicEntities is what lets every result be cast to
 * DynamicEntity. The three GetEntityBy methods request all columns and return only the first
 * match, or null when nothing matches. The two SelectMany methods take the caller's column set and
 * copy every returned entity into a new list, which is empty when nothing matches. No state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;

namespace Microsoft.CRM.ThirdParty.Extensions
{
    public static class CrmServiceExtensions
    {
        /// <summary>
        /// Finds one record whose identityFieldName column equals the given Guid and returns it
        /// with all columns loaded.
        /// </summary>
        public static DynamicEntity GetEntityByIdentity(this CrmService crmService, string entityName,
                                                        string identityFieldName, Guid identity)
        {
            var queryExpression = new QueryExpression
                                      {
                                          EntityName = entityName,
                                          ColumnSet = new AllColumns()
                                      };
            queryExpression.Criteria.AddCondition(identityFieldName, ConditionOperator.Equal, identity);

            // ReturnDynamicEntities must stay true, because the server then returns DynamicEntity
            // objects; with typed entities the cast below would throw InvalidCastException.
            var request = new RetrieveMultipleRequest
                              {
                                  ReturnDynamicEntities = true,
                                  Query = queryExpression
                              };

            var response = (RetrieveMultipleResponse) crmService.Execute(request);

            // No sort order is added to the query, so when several records match, the one at index
            // 0 is whichever the server lists first. No match gives null rather than an exception.
            if (response.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                return (DynamicEntity) response.BusinessEntityCollection.BusinessEntities[0];
            }
            return null;
        }

        /// <summary>
        /// Has the same query shape as GetEntityByIdentity, but the compared value is any object,
        /// so it can match string or numeric columns as well as ids.
        /// </summary>
        public static DynamicEntity GetEntityByColumn(this CrmService crmService, string entityName,
                                                        string columnName, object value)
        {
            var queryExpression = new QueryExpression
            {
                EntityName = entityName,
                ColumnSet = new AllColumns()
            };
            queryExpression.Criteria.AddCondition(columnName, ConditionOperator.Equal, value);

            var request = new RetrieveMultipleRequest
            {
                ReturnDynamicEntities = true,
                Query = queryExpression
            };

            var response = (RetrieveMultipleResponse)crmService.Execute(request);

            if (response.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                return (DynamicEntity)response.BusinessEntityCollection.BusinessEntities[0];
            }
            return null;
        }

        /// <summary>
        /// Every ConditionExpression is added to the same top-level filter, so the conditions
        /// combine under that filter's operator. searchCriteria must not be null, because Count is
        /// read before anything else.
        /// </summary>
        public static DynamicEntity GetEntityByCriteria(this CrmService crmService, string entityName, List<ConditionExpression> searchCriteria)
        {
            var queryExpression = new QueryExpression
                                      {
                                          EntityName = entityName,
                                          ColumnSet = new AllColumns()
                                      };
            // With an empty list the query has no condition at all, so the method returns the
            // first record of the entity type that the server lists.
            if (searchCriteria.Count > 0)
            {
                foreach (var conditionExpression in searchCriteria)
                {
                    queryExpression.Criteria.AddCondition(conditionExpression);
                }
            }
            var request = new RetrieveMultipleRequest
                              {
                                  ReturnDynamicEntities = true,
                                  Query = queryExpression
                              };

            var response = (RetrieveMultipleResponse) crmService.Execute(request);

            if (response.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                return (DynamicEntity) response.BusinessEntityCollection.BusinessEntities[0];
            }
            return null;
        }

        /// <summary>
        /// Returns every record whose searchAttributeName equals the string value, with only the
        /// columns in columnSet filled.
        /// </summary>
        public static List<DynamicEntity> SelectManyDynamicEntity(this CrmService crmService,string entityName, string searchAttributeName, string searchAttributeValue, ColumnSetBase columnSet)
        {
            var dynEntityList = new List<DynamicEntity>();
            var queryExpression = new QueryExpression
            {
                EntityName = entityName,
                ColumnSet = columnSet
            };
            // The filter applies only when both the name and the value are non-empty. For example,
            // ("account", "name", "", cols) sends a query with no condition and lists every
            // account the server returns.
            if (!string.IsNullOrEmpty(searchAttributeName) && !string.IsNullOrEmpty(searchAttributeValue))
            {
                queryExpression.Criteria.AddCondition(searchAttributeName, ConditionOperator.Equal, searchAttributeValue);
            }
            var request = new RetrieveMultipleRequest
            {
                ReturnDynamicEntities = true,
                Query = queryExpression
            };

            var response = (RetrieveMultipleResponse)crmService.Execute(request);

            if (response.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                // Each item is cast to DynamicEntity, which relies on ReturnDynamicEntities; the
                // list is created anew on each call.
                foreach (var businessEntity in response.BusinessEntityCollection.BusinessEntities)
                {
                    dynEntityList.Add((DynamicEntity)businessEntity);
                }
            }
            return dynEntityList;
        }

        /// <summary>
        /// Takes several conditions instead of one name/value pair; they are combined as in
        /// GetEntityByCriteria, and an empty list means no filter.
        /// </summary>
        public static List<DynamicEntity> SelectManyDynamicEntityWithSpecifiedConditions(this CrmService crmService,
                                                                                         string entityName,
                                                                                         List<ConditionExpression>
                                                                                             conditionExpressions,
                                                                                         ColumnSetBase columnSet)
        {
            var dynamicEntityList = new List<DynamicEntity>();
            var queryExpression = new QueryExpression
                                      {
                                          EntityName = entityName,
                                          ColumnSet = columnSet
                                      };
            if (conditionExpressions.Count > 0)
            {
                foreach (var conditionExpression in conditionExpressions)
                {
                    queryExpression.Criteria.AddCondition(conditionExpression);
                }
            }
            var request = new RetrieveMultipleRequest
            {
                ReturnDynamicEntities = true,
                Query = queryExpression
            };

            var response = (RetrieveMultipleResponse)crmService.Execute(request);

            if (response.BusinessEntityCollection.BusinessEntities.Count > 0)
            {
                foreach (var businessEntity in response.BusinessEntityCollection.BusinessEntities)
                {
                    dynamicEntityList.Add((DynamicEntity)businessEntity);
                }
            }
            return dynamicEntityList;
        }
    }
}
