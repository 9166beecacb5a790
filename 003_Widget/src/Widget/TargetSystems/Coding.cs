/*
 * Groups the read code and term pairs used to tag SMS and email messages, together with the read
 * code version they belong to.
 */
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems
{
	/// <summary>
	/// Defines the coding of inbound and outbound communications to factilitate tagging of conversations in GP systems
	/// </summary>

	public class Coding
	{
        /// <summary>
        /// Each code is paired with its term by argument position; only SMS gets both incoming and
        /// outgoing entries, while both email kinds are outgoing only.
        /// </summary>
        public Coding(string smsReadCodeIncoming, string smsReadCodeOutgoing, string smsTermIncoming, string smsTermOutgoing, string emailReadCodeOutgoing, string emailTermOutgoing, string clinicianEmailReadCodeOutgoing, string clinicianEmailTermOutgoing, ReadCodeVersion readCodeVersion)
        {
            SmsReadCodeIncoming = new CodingEntry { ReadCode = smsReadCodeIncoming, Term = smsTermIncoming };
            SmsReadCodeOutgoing = new CodingEntry{ ReadCode = smsReadCodeOutgoing, Term = smsTermOutgoing };
            EmailReadCodeOutgoing = new CodingEntry { ReadCode = emailReadCodeOutgoing, Term = emailTermOutgoing };
            ClinicianEmailReadCodeOutgoing = new CodingEntry { ReadCode = clinicianEmailReadCodeOutgoing, Term = clinicianEmailTermOutgoing };
            ReadCodeVersion = readCodeVersion;
        }

		public CodingEntry SmsReadCodeIncoming { get; set; }
		public CodingEntry SmsReadCodeOutgoing { get; set; }
		public CodingEntry EmailReadCodeOutgoing { get; set; }
		public CodingEntry ClinicianEmailReadCodeOutgoing { get; set; }

		public ReadCodeVersion ReadCodeVersion { get; set; }
	}

	/// <summary>
	/// One read code with its descriptive term; the parameterless constructor leaves both null
	/// until they are set.
	/// </summary>
	public class CodingEntry
	{
	    public CodingEntry()
	    {}

		public string ReadCode { get; set; }
		public string Term { get; set; }
	}

}
