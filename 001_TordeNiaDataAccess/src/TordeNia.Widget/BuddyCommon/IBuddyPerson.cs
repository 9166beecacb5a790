/*
 * A person's id, title, first, last and full name.
 */
namespace TordeNia.Widget.BuddyCommon
{
    public interface IBuddyPerson
    {
        string Id { get; }
        string FirstName { get; }
        string LastName { get; }
        string Title { get; }
        string FullName { get; }
    }
}
