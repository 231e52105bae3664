namespace Ticketing.Web.Models
{
    /// <summary>
    /// Has no members here; Ticket stores an instance as its assignee.
    /// </summary>
    public class User
    {
    }
}
