/*
 * Creates three account entities with typed setters and stores each through the service. It then
 * reads them back three ways: by identity, by one column value and by a list of conditions. Print
 * shows the typed getters. The last line reads an attribute that no account was given.
 */
using System;
using System.Collections.Generic;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;
using Microsoft.CRM.ThirdParty.Extensions;

// Fills the in-memory CRM service stand-in with three accounts, then fetches them through the
// extensions and reads and assigns typed values.
class Program
{
    static void Main()
    {
        var service = new CrmService();
        var owner = new Lookup("contact", Guid.NewGuid());
        // Only the id of the first account (Contoso) is kept, for the lookup by identity below.
        Guid firstId = Guid.Empty;
        string[] names = { "Contoso", "Fabrikam", "Northwind" };
        for (int i = 0; i < names.Length; i++)
        {
            var account = new DynamicEntity("account");
            account.AssignStringValueForField("name", names[i]);
            // i < 2 puts Contoso and Fabrikam in Seattle and Northwind in Boston, so two of the
            // three accounts carry the city the later Seattle condition names.
            account.AssignStringValueForField("address1_city", i < 2 ? "Seattle" : "Boston");
            // Picklist codes come out 1, 2, 3 and revenue 1000, 2000, 3000 for i = 0, 1, 2.
            account.AssignPicklistValueForField("industrycode", i + 1);
            account.AssignMoneyValueForField("revenue", 1000m * (i + 1));
            // All three accounts share one contact lookup, so every printed contact Guid is the
            // same.
            account.AssignLookupValueForField("primarycontactid", owner);
            account.AssignDateTimeValueForField("lastusedincampaign", new DateTime(2008, 1, i + 1, 12, 0, 0, DateTimeKind.Utc));
            Guid id = service.Create(account);
            if (i == 0)
            {
                firstId = id;
            }
        }

        DynamicEntity byId = service.GetEntityByIdentity("account", "accountid", firstId);
        Console.WriteLine("by id: {0}", byId.GetStringValueOfPropertyFor("name"));

        DynamicEntity byColumn = service.GetEntityByColumn("account", "name", "Fabrikam");
        Print("by column", byColumn);

        // These assignments change only the fetched entity object; nothing is passed back to the
        // service, and the next Print shows the new values.
        byColumn.AssignMoneyValueForField("revenue", 2500m);
        byColumn.AssignPicklistValueForField("industrycode", 7);
        Print("assigned", byColumn);

        var conditions = new List<ConditionExpression>
        {
            new ConditionExpression("address1_city", ConditionOperator.Equal, "Seattle")
        };
        foreach (DynamicEntity account in service.SelectManyDynamicEntityWithSpecifiedConditions("account", conditions, new AllColumns()))
        {
            Console.WriteLine("in Seattle: {0}", account.GetStringValueOfPropertyFor("name"));
        }

        // No account was given a fax attribute, so this shows what the string and money getters
        // return for an absent attribute.
        Console.WriteLine("missing attribute: '{0}', {1}", byId.GetStringValueOfPropertyFor("fax"), byId.GetMoneyValueFor("fax"));
    }

    static void Print(string label, DynamicEntity account)
    {
        // The date is converted with ToUniversalTime and written with the "u" format, the
        // universal sortable form ending in Z.
        Console.WriteLine("{0}: {1}, industry {2}, revenue {3}, contact {4}, last campaign {5:u}",
            label,
            account.GetStringValueOfPropertyFor("name"),
            account.GetPicklistValueOfPropertyFor("industrycode"),
            account.GetMoneyValueFor("revenue"),
            account.GetLookupAsGuidValueOfPropertyFor("primarycontactid"),
            account.GetDateTimeValueFor("lastusedincampaign").ToUniversalTime());
    }
}
