/*
 * Unit tests for ViewCustomerPresenter, written with NMock2 mocks of the customer task, the view
 * and a lookup list. Setup builds a fresh Mockery and presenter before each test. Each test
 * records its expected calls and then invokes one presenter method. TearDown checks that every
 * recorded expectation was met, so a test fails if the presenter skips a call as well as if it
 * makes an unexpected one.
 */
using BRADADEX.Task;
using BRADADEX.DTO;
using NUnit.Framework;
using NMock2;

namespace BRADADEX.Presentation.Test
{
    [TestFixture]
    public class ViewCustomerPresenterTest
    {
        private Mockery mockery;
        private ICustomerTask mockCustomerTask;
        private IViewCustomerView mockViewCustomerView;
        /// <summary>
        /// Lookup list handed out by the view's CustomerList property in both tests; the presenter
        /// binds to it and reads the selection from it.
        /// </summary>
        private ILookupList mockCustomerLookupList;
        private ViewCustomerPresenter presenter;

        [SetUp]
        public void Setup()
        {
            mockery = new Mockery();
            mockCustomerTask = mockery.NewMock<ICustomerTask>();
            mockViewCustomerView = mockery.NewMock<IViewCustomerView>();
            mockCustomerLookupList = mockery.NewMock<ILookupList>();
            presenter = new ViewCustomerPresenter(mockViewCustomerView, mockCustomerTask);
        }

        [Test]
        public void ShouldLoadListOfCustomersOnInitialize()
        {
            // The test never reads this collection's contents; the presenter is only expected to
            // bind it to the view's list.
            ILookupCollection mockLookupCollection = mockery.NewMock<ILookupCollection>();

            Expect.Once.On(mockCustomerTask)
                .Method("GetCustomerList")
                .Will(Return.Value(mockLookupCollection));

            Expect.Once.On(mockViewCustomerView)
                .GetProperty("CustomerList")
                .Will(Return.Value(mockCustomerLookupList));

            Expect.Once.On(mockLookupCollection)
                .Method("BindTo")
                .With(mockCustomerLookupList);

            // Built here over the same mocks. Initialize must call GetCustomerList once, read
            // CustomerList once and pass that list to BindTo. Each expectation is Once, so a
            // second call to any of them fails.
            ViewCustomerPresenter initializedPresenter = new ViewCustomerPresenter(mockViewCustomerView, mockCustomerTask);
            initializedPresenter.Initialize();
        }

        [TearDown]
        public void TearDown()
        {
            // Runs after every test; any expectation that was set but never triggered fails the
            // test here.
            mockery.VerifyAllExpectationsHaveBeenMet();
        }

        [Test]
        public void ShouldDisplayCustomerDetails()
        {
            // GetDetailsForCustomer is expected with the integer 1, and the only 1 in this test is
            // this item's "1". The presenter must therefore turn the selected item's string into a
            // number before calling the task.
            SimpleLookupDTO blahCustomerSelectedItem = new SimpleLookupDTO("1", "JPBOO");

            CustomerDTO blahCustomerDTO = new CustomerDTO(
                "BLAH",
                "BLAHCOMPNAME",
                "BLAHCONTACTNAME",
                "BLAHCONTACTTILE",
                "ADDRESS" ,
                "CITY",
                "REGION",
                "POSTALCODE",
                ValueObject.Country.CANADA,
                "4444444",
                "4444444");

            // The presenter reaches the selection through view.CustomerList.SelectedItem, so both
            // reads are expected once.
            Expect.Once.On(mockViewCustomerView)
                .GetProperty("CustomerList")
                .Will(Return.Value(mockCustomerLookupList));

            Expect.Once.On(mockCustomerLookupList)
                .GetProperty("SelectedItem")
                .Will(Return.Value(blahCustomerSelectedItem));

            Expect.Once.On(mockCustomerTask)
                .Method("GetDetailsForCustomer")
                .With(1)
                .Will(Return.Value(blahCustomerDTO));

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("CompanyName")
                .To(blahCustomerDTO.CompanyName);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("ContactName")
                .To(blahCustomerDTO.ContactName);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("ContactTitle")
                .To(blahCustomerDTO.ContactTitle);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("Address")
                .To(blahCustomerDTO.Address);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("City")
                .To(blahCustomerDTO.City);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("Region")
                .To(blahCustomerDTO.Region);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("PostalCode")
                .To(blahCustomerDTO.PostalCode);

            // Country receives the Name of the country value object, not the object itself.
            Expect.Once.On(mockViewCustomerView)
                .SetProperty("Country")
                .To(blahCustomerDTO.CountryOfResidence.Name);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("Phone")
                .To(blahCustomerDTO.Phone);

            Expect.Once.On(mockViewCustomerView)
                .SetProperty("Fax")
                .To(blahCustomerDTO.Fax);

            presenter.DisplayCustomerDetails();
        }

    }
}
