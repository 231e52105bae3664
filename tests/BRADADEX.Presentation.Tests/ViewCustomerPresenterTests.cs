using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using BRADADEX.DTO;
using BRADADEX.Presentation;
using BRADADEX.Task;
using BRADADEX.Web.Controls;
using NUnit.Framework;

namespace BRADADEX.Presentation.Tests
{
    /// <summary>
    /// The presenter joined as the page joins it: the real task and mapper on the database created
    /// from BRADADEX.DataAccess's BRADADEX.sql, the customer list a WebLookupList over a drop-down.
    /// </summary>
    [TestFixture]
    public class ViewCustomerPresenterTests
    {
        /// <summary>
        /// Records each value the presenter sets under its property name. There are only setters,
        /// so a property never set has no key, and reading it throws KeyNotFoundException.
        /// </summary>
        private class CustomerView : IViewCustomerView
        {
            public readonly DropDownList List = new DropDownList();
            public readonly Dictionary<string, string> Shown = new Dictionary<string, string>();

            /// <summary>
            /// A new WebLookupList on every read, but always over the same DropDownList, so the
            /// items the presenter fills are the ones Pick selects.
            /// </summary>
            public ILookupList CustomerList { get { return new WebLookupList(List); } }
            public string CompanyName { set { Shown["CompanyName"] = value; } }
            public string ContactName { set { Shown["ContactName"] = value; } }
            public string ContactTitle { set { Shown["ContactTitle"] = value; } }
            public string Address { set { Shown["Address"] = value; } }
            public string City { set { Shown["City"] = value; } }
            public string Region { set { Shown["Region"] = value; } }
            public string PostalCode { set { Shown["PostalCode"] = value; } }
            public string Country { set { Shown["Country"] = value; } }
            public string Phone { set { Shown["Phone"] = value; } }
            public string Fax { set { Shown["Fax"] = value; } }
        }

        private CustomerView view;
        private ViewCustomerPresenter presenter;

        [SetUp]
        public void Setup()
        {
            view = new CustomerView();
            presenter = new ViewCustomerPresenter(view, new CustomerTask());
        }

        [Test]
        public void InitializeListsTheSeededCustomers()
        {
            presenter.Initialize();

            List<string> shown = view.List.Items.Cast<ListItem>().Select(item => item.Text).ToList();
            CollectionAssert.IsSubsetOf(new[] { "ALFKI", "ANATR", "AROUT", "BOTTM", "GREAL" }, shown);
        }

        [Test]
        public void PickingTwoCustomersInTurnShowsTheDetailsOfEach()
        {
            presenter.Initialize();

            Pick("AROUT");
            presenter.DisplayCustomerDetails();
            Assert.AreEqual("Around the Horn", view.Shown["CompanyName"]);
            Assert.AreEqual("London", view.Shown["City"]);
            Assert.AreEqual("UK", view.Shown["Country"]);
            // The key is present, so the presenter did set Region, and it passed the customer's
            // null through unchanged.
            Assert.IsNull(view.Shown["Region"]);

            // A second pick checks that each field is replaced rather than kept from the first
            // customer, e.g. Region goes from null to "BC".
            Pick("BOTTM");
            presenter.DisplayCustomerDetails();
            Assert.AreEqual("Bottom-Dollar Markets", view.Shown["CompanyName"]);
            Assert.AreEqual("Elizabeth Lincoln", view.Shown["ContactName"]);
            Assert.AreEqual("BC", view.Shown["Region"]);
            Assert.AreEqual("Canada", view.Shown["Country"]);
            Assert.AreEqual("(604) 555-3745", view.Shown["Fax"]);
        }

        private void Pick(string mnemonic)
        {
            // Without this the earlier pick would stay selected too. A DropDownList then reports
            // the first selected item, which would be AROUT again.
            view.List.ClearSelection();
            view.List.Items.FindByText(mnemonic).Selected = true;
        }
    }
}
