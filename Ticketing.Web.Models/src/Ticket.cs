namespace Ticketing.Web.Models
{
    public class Ticket
    {
        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Only AssignTo sets this; assigning null leaves the ticket unassigned.
        /// </summary>
        public User AssignedTo { get; private set; }

        public void AssignTo(User user)
        {
            AssignedTo = user;
        }
    }
}
