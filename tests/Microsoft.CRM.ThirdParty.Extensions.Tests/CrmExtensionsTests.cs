using System;
using System.Collections.Generic;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;
using NUnit.Framework;

namespace Microsoft.CRM.ThirdParty.Extensions.Tests
{
    [TestFixture]
    public class CrmServiceExtensionsTests
    {
        private CrmService service;
        private Guid contosoId;

        [SetUp]
        public void SetUp()
        {
            // Each test starts from three accounts (two in Seattle, one in Boston) and one Seattle
            // contact.
            service = new CrmService();
            contosoId = service.Create(Account("Contoso", "Seattle"));
            service.Create(Account("Fabrikam", "Seattle"));
            service.Create(Account("Northwind", "Boston"));
            // The contact shares the Seattle city but has no name. Lookups and counts below must
            // keep to the named entity and not pick it up.
            var contact = new DynamicEntity("contact");
            contact.AssignStringValueForField("address1_city", "Seattle");
            service.Create(contact);
        }

        private static DynamicEntity Account(string name, string city)
        {
            var account = new DynamicEntity("account");
            account.AssignStringValueForField("name", name);
            account.AssignStringValueForField("address1_city", city);
            return account;
        }

        [Test]
        public void single_lookups_return_the_matching_record_or_null()
        {
            Assert.That(service.GetEntityByIdentity("account", "accountid", contosoId).GetStringValueOfPropertyFor("name"), Is.EqualTo("Contoso"));
            Assert.That(service.GetEntityByIdentity("account", "accountid", Guid.NewGuid()), Is.Null);
            Assert.That(service.GetEntityByColumn("account", "name", "Northwind").GetStringValueOfPropertyFor("address1_city"), Is.EqualTo("Boston"));
            // The contact has no name attribute, so the column lookup finds nothing and returns
            // null.
            Assert.That(service.GetEntityByColumn("contact", "name", "Northwind"), Is.Null);
        }

        [Test]
        public void criteria_must_all_hold_and_an_empty_list_matches_every_record_of_the_entity()
        {
            var criteria = new List<ConditionExpression>
            {
                new ConditionExpression("address1_city", ConditionOperator.Equal, "Seattle"),
                new ConditionExpression("name", ConditionOperator.Equal, "Fabrikam")
            };

            Assert.That(service.GetEntityByCriteria("account", criteria).GetStringValueOfPropertyFor("name"), Is.EqualTo("Fabrikam"));
            // An empty criteria list matches every account, and Contoso, created first, is the one
            // returned.
            Assert.That(service.GetEntityByCriteria("account", new List<ConditionExpression>()).GetStringValueOfPropertyFor("name"), Is.EqualTo("Contoso"));
            // With the city criterion alone, Contoso and Fabrikam match. The Seattle contact is
            // not counted because it is not an account.
            Assert.That(service.SelectManyDynamicEntityWithSpecifiedConditions("account", criteria.GetRange(0, 1), new AllColumns()).Count, Is.EqualTo(2));
        }

        [Test]
        public void select_many_filters_only_when_name_and_value_are_given()
        {
            Assert.That(service.SelectManyDynamicEntity("account", "address1_city", "Boston", new AllColumns()).Count, Is.EqualTo(1));
            // An empty value, like a null name below, turns the filter off, so all three accounts
            // come back.
            Assert.That(service.SelectManyDynamicEntity("account", "address1_city", "", new AllColumns()).Count, Is.EqualTo(3));
            Assert.That(service.SelectManyDynamicEntity("account", null, "Boston", new AllColumns()).Count, Is.EqualTo(3));
            // No match gives an empty collection rather than null.
            Assert.That(service.SelectManyDynamicEntity("account", "address1_city", "Paris", new AllColumns()), Is.Empty);
        }
    }

    [TestFixture]
    public class DynamicEntityExtensionsTests
    {
        [Test]
        public void assigned_values_read_back_and_a_second_assignment_replaces_the_first()
        {
            var entity = new DynamicEntity("account");
            var lookup = new Lookup("contact", Guid.NewGuid());
            var when = new DateTime(2008, 5, 1, 10, 30, 0, DateTimeKind.Utc);

            entity.AssignPicklistValueForField("industrycode", 1);
            // Assigning the same field again replaces the value: 3 and 12.5 are expected, not 1
            // and 10.
            entity.AssignPicklistValueForField("industrycode", 3);
            entity.AssignMoneyValueForField("revenue", 10m);
            entity.AssignMoneyValueForField("revenue", 12.5m);
            entity.AssignNumberValueForField("numberofemployees", 40);
            entity.AssignLookupValueForField("primarycontactid", lookup);
            entity.AssignDateTimeValueForField("lastusedincampaign", when);

            Assert.That(entity.GetPicklistValueOfPropertyFor("industrycode"), Is.EqualTo(3));
            Assert.That(entity.GetMoneyValueFor("revenue"), Is.EqualTo(12.5m));
            Assert.That(entity.GetIntegerValueFor("numberofemployees"), Is.EqualTo(40));
            Assert.That(entity.GetLookupAsGuidValueOfPropertyFor("primarycontactid"), Is.EqualTo(lookup.Value));
            Assert.That(entity.GetDateTimeValueFor("lastusedincampaign"), Is.EqualTo(when));
        }

        [Test]
        public void an_assigned_date_reads_back_as_the_same_universal_time()
        {
            var entity = new DynamicEntity("account");
            var when = new DateTime(2008, 5, 1, 10, 30, 0, DateTimeKind.Utc);
            entity.AssignDateTimeValueForField("lastusedincampaign", when);

            DateTime read = entity.GetDateTimeValueFor("lastusedincampaign");
            Assert.That(read, Is.EqualTo(when));
            // The value must come back with Kind still Utc, not converted to local time.
            Assert.That(read.Kind, Is.EqualTo(DateTimeKind.Utc));
        }

        [Test]
        public void a_missing_attribute_reads_as_the_sentinel()
        {
            var entity = new DynamicEntity("account");

            // Each missing attribute reads as a fixed sentinel: empty string, int.MinValue,
            // decimal.MinValue, Guid.Empty or DateTime.MinValue.
            Assert.That(entity.GetStringValueOfPropertyFor("name"), Is.Empty);
            Assert.That(entity.GetPicklistValueOfPropertyFor("industrycode"), Is.EqualTo(int.MinValue));
            Assert.That(entity.GetMoneyValueFor("revenue"), Is.EqualTo(decimal.MinValue));
            Assert.That(entity.GetLookupAsGuidValueOfPropertyFor("primarycontactid"), Is.EqualTo(Guid.Empty));
            Assert.That(entity.GetDateTimeValueFor("lastusedincampaign"), Is.EqualTo(DateTime.MinValue));
        }

        [Test]
        public void an_attribute_of_another_type_throws()
        {
            var entity = new DynamicEntity("account");
            // The attribute is stored as the string "3". The picklist getter throws instead of
            // converting it.
            entity.AssignStringValueForField("industrycode", "3");

            Assert.That(() => entity.GetPicklistValueOfPropertyFor("industrycode"), Throws.InstanceOf<InvalidCastException>());
        }

        /// <summary>
        /// Values "a" and "b" differ whenever both are set, yet the first case still expects
        /// existedButNotChanged. The values are not compared: it is false only when the old entity
        /// has the property and the current one lacks it. Added is true only for current without
        /// old, and both only when both have it.
        /// </summary>
        [TestCase(true, true, true, true, false)]
        [TestCase(true, false, false, false, false)]
        [TestCase(false, true, true, false, true)]
        [TestCase(false, false, true, false, false)]
        public void property_comparisons(bool inOld, bool inCurrent, bool existedButNotChanged, bool both, bool added)
        {
            var old = new DynamicEntity("account");
            var current = new DynamicEntity("account");
            if (inOld)
            {
                old.AssignStringValueForField("name", "a");
            }
            if (inCurrent)
            {
                current.AssignStringValueForField("name", "b");
            }

            // The arguments go current first, then old.
            Assert.That(DynamicEntityExtensions.PropertyExistedButNotChanged(current, old, "name"), Is.EqualTo(existedButNotChanged));
            Assert.That(DynamicEntityExtensions.BothContainProperty(current, old, "name"), Is.EqualTo(both));
            Assert.That(DynamicEntityExtensions.PropertyAdded(current, old, "name"), Is.EqualTo(added));
        }
    }
}
