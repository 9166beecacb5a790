/*
 * Holds the values a messaging window needs: patient name, ID and mobile number, a GP number, a
 * practice code, and SMS size and page figures.
 */
namespace TordeNia.Widget.Manager
{
    public class MessageWindowValues
    {
        public MessageWindowValues() { }
        public string patientName { get; set; }
        public string mobilePhoneNumber { get; set; }
        public string patientID { get; set; }
        public string myGPNumber { get; set; }
        public int messageSizeLimit { get; set; }
        public int totalSMSPages { get; set; }
        public int smsPageSize { get; set; }
        public string practiceNameCode { get; set; }
    }
}
