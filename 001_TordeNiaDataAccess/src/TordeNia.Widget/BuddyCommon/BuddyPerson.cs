/*
 * Holds a person's id and name parts, with an optional title that the constructor turns from null
 * into an empty string.
 */
namespace TordeNia.Widget.BuddyCommon
{
    public class BuddyPerson : IBuddyPerson
    {
        public BuddyPerson(string id, string firstName, string lastName, string title = null)
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            Title = title ?? string.Empty;
        }

        public string Id { get; }
        public string Title { get; set; }
        public string FirstName { get; }
        public string LastName { get; }
        /// <summary>
        /// Always joins with single spaces, so an empty Title gives a leading space, e.g. " Ann
        /// Lee".
        /// </summary>
        public string FullName => $"{Title} {FirstName} {LastName}";
        public object TitleDisplayText => string.IsNullOrEmpty(Title) ? string.Empty : $"({Title})";
    }
}
