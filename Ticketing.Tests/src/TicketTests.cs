/*
 * NUnit tests for the Ticket model: one builds a ticket with a title and description, the other
 * checks that AssignTo records the given user in AssignedTo.
 */
namespace Ticketing.Tests
{
    using Ticketing.Web.Models;
    using NUnit.Framework;

    [TestFixture]
    public class TicketTests
    {
        [Test]
        public void a_ticket_has_a_title_and_a_description()
        {
            Ticket ticket;

            // Nothing is asserted here, so the test passes as long as this construction throws no
            // exception.
            ticket = new Ticket()
            {
                Title = "t",
                Description = "d"
            };
        }

        [Test]
        public void can_assign_a_ticket_to_a_user()
        {
            var user = new User();
            var ticket = new Ticket();
            ticket.AssignTo(user);

            Assert.That(ticket.AssignedTo, Is.EqualTo(user));
        }
    }
}
