namespace TordeNia.Widget.Email
{
    /// <summary>
    /// The recipient chosen for a clinician email: an individual or an organisation of the address book, or an address typed in.
    /// </summary>
    public class RecipientViewModel
    {
        public RecipientViewModel(string type, string displayName, string emailAddress)
        {
            Type = type;
            DisplayName = displayName;
            EmailAddress = emailAddress;
        }

        public string Type { get; }

        public string DisplayName { get; }

        public string EmailAddress { get; }

        /// <summary>The address book entry, none for an address typed in.</summary>
        public string PhonebookId { get; set; }
    }
}
