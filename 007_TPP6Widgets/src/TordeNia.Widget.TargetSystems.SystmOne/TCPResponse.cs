/*
 * Plain data holder for a call result, raw response text and error message.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class TCPResponse
    {
		public TCPResponse() { }

		public TordeNia.Common.CALL_RESULT callresult { get; set; }
		public string Response { get; set; }
		public string ErrorMessage { get; set; }
	}
}
