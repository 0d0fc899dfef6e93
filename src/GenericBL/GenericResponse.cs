/*
 * Outcome and message text, as returned by BankFundHoldUpload.HoldRequest.
 */
namespace LORVETRO.GenericBL
{
    public class GenericResponse
    {
        public bool ResponseStatus { get; set; }
        public string ResponseString { get; set; }
    }
}
