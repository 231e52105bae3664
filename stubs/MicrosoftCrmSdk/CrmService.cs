// Stand-in for the Dynamics CRM 4.0 web service proxy (Microsoft.Crm.SdkTypeProxy), which no
// registry serves and whose server can't be had here. The service answers from an in-memory store
// of the DynamicEntity records that the caller adds with Create.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;

namespace Microsoft.Crm.SdkTypeProxy
{
    public abstract class Request
    {
    }

    public abstract class Response
    {
    }

    public class RetrieveMultipleRequest : Request
    {
        public bool ReturnDynamicEntities { get; set; }

        public QueryExpression Query { get; set; }
    }

    public class RetrieveMultipleResponse : Response
    {
        private readonly BusinessEntityCollection businessEntityCollection = new BusinessEntityCollection();

        public BusinessEntityCollection BusinessEntityCollection
        {
            get { return businessEntityCollection; }
        }
    }

    public class CrmService
    {
        private readonly List<DynamicEntity> records = new List<DynamicEntity>();

        /// <summary>
        /// Adds a record to the store. A record without its key attribute ("&lt;entity&gt;id")
        /// gets a new one; the key is returned.
        /// </summary>
        public Guid Create(DynamicEntity entity)
        {
            string keyName = entity.Name + "id";
            if (!entity.Properties.Contains(keyName))
            {
                entity.Properties[keyName] = new Key(Guid.NewGuid());
            }
            records.Add(entity);
            return ((Key)entity.Properties[keyName]).Value;
        }

        /// <summary>
        /// Answers a RetrieveMultipleRequest with the stored records of the query's entity that meet
        /// every condition, in the order they were added.
        /// </summary>
        public Response Execute(Request request)
        {
            var retrieve = request as RetrieveMultipleRequest;
            if (retrieve == null)
            {
                throw new NotSupportedException(request.GetType().Name);
            }

            var response = new RetrieveMultipleResponse();
            foreach (DynamicEntity record in records)
            {
                if (record.Name == retrieve.Query.EntityName && Matches(record, retrieve.Query.Criteria))
                {
                    response.BusinessEntityCollection.BusinessEntities.Add(record);
                }
            }
            return response;
        }

        private static bool Matches(DynamicEntity record, FilterExpression criteria)
        {
            foreach (ConditionExpression condition in criteria.Conditions)
            {
                if (!record.Properties.Contains(condition.AttributeName) ||
                    !AreEqual(record.Properties[condition.AttributeName], condition.Values[0]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares a stored value (plain or typed) with a condition value; a text condition value
        /// matches a value of any type whose text is the same, ignoring case as the server does.
        /// </summary>
        private static bool AreEqual(object stored, object value)
        {
            var wrapped = stored as IWrappedValue;
            if (wrapped != null)
            {
                stored = wrapped.PlainValue;
            }
            if (Equals(stored, value))
            {
                return true;
            }
            return stored != null && value is string &&
                   string.Equals(Convert.ToString(stored, CultureInfo.InvariantCulture), (string)value,
                                 StringComparison.OrdinalIgnoreCase);
        }
    }
}
