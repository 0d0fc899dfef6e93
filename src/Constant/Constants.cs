/*
 * Depository names; GenericMethods compares against C_S_NSDL to pick the NSDL reply fields.
 */
namespace LORVETRO.Constant
{
    public class Constants
    {
        public const string C_S_CDSL = "CDSL";
        public const string C_S_NSDL = "NSDL";
    }
}
