namespace SolriLia.Apps.Domain
{
    /// <summary>
    /// A handbook on the portal: its company code (Id), the name taken from its page title, and
    /// the credentials the app logs in with.
    /// </summary>
    public class Handbook
    {
        public Handbook(string id, string userName, string password)
        {
            Id = id;
            UserName = userName;
            Password = password;
        }

        public string Id { get; }
        public string Name { get; set; }
        public string UserName { get; }
        public string Password { get; }
    }
}
