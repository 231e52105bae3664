/*
 * NUnit tests checking that WebLookupList passes ILookupList calls through to the DropDownList it
 * wraps: Add appends a ListItem, Clear empties the control's Items, and SelectedItem reads the
 * control's selection back as an ILookupDTO. Each test builds its own control, so the empty Setup
 * and TearDown share no state.
 */
using System.Web.UI.WebControls;
using BRADADEX.DTO;
using BRADADEX.Web.Controls.Test;
using NUnit.Framework;

namespace BRADADEX.Web.Controls.Test
{
    [TestFixture]
    public class WebLookupListTest
    {
        [SetUp]
        public void Setup()
        {

        }

        [TearDown]
        public void TearDown()
        {

        }

        [Test]
        public void ShouldAddItemToUnderlyingList()
        {
            ListControl listControl = new DropDownList();
            ILookupList lookupList = new WebLookupList(listControl);
            var testItem = new SimpleLookupDTO("1", "1");

            lookupList.Add(testItem);

            Assert.AreEqual(1, listControl.Items.Count);
            Assert.AreEqual(testItem.Value, listControl.Items[0].Value);
            Assert.AreEqual(testItem.Text, listControl.Items[0].Text);
        }

        [Test]
        public void ShouldClearUnderlyingList()
        {
            var listControl = new DropDownList();
            ILookupList lookupList = new WebLookupList(listControl);
            // The item goes straight into the control, not through the wrapper, so the test shows
            // that Clear also removes items the wrapper never added.
            listControl.Items.Add(new ListItem("1","1"));

            lookupList.Clear();

            Assert.AreEqual(0, listControl.Items.Count);
        }

        [Test]
        public void ShouldBeAbleToGetSelectedItemAsLookupDTO()
        {
            var listControl = new DropDownList();
            ILookupList lookupList = new WebLookupList(listControl);
            var testItem = new ListItem("1", "1");
            listControl.Items.Add(testItem);
            // The selection is set on the control itself, so SelectedItem must read the control's
            // current state.
            listControl.SelectedIndex = 0;

            ILookupDTO result = lookupList.SelectedItem;

            Assert.AreEqual(testItem.Text, result.Text);
            Assert.AreEqual(testItem.Value, result.Value);
        }
    }
}
