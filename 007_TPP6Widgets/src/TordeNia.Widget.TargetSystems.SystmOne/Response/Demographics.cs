/*
 * Plain data holder: every member is a settable string except Address, so DateOfBirth and Gender
 * stay unparsed text.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    /// <summary>
    /// The patient's details in a patient record
    /// </summary>
    public class Demographics
    {
        public string Title { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }

        public string DateOfBirth { get; set; }

        public string Gender { get; set; }

        /// <summary>
        /// Null until an address is set.
        /// </summary>
        public Address Address { get; set; }

        public string Mobile { get; set; }

        public string Email { get; set; }
    }
}
