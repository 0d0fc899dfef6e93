using System;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LORVETRO.GenericBL
{
    public class CommonMethods
    {
        /// <summary>
        /// The bitwise OR of the periodicity ids of all the user's exchanges for the manager version.
        /// </summary>
        public static Int64 GetAllExchangeCombinedPeriodicity(string strPGConnection, string strUserId, string strManagerVersion)
        {
            Database db = DatabaseFactory.CreateDatabase(strPGConnection, true);
            return Convert.ToInt64(db.ExecuteScalar("stp_GetAllExchangeCombinedPeriodicity", strUserId, strManagerVersion));
        }
    }
}
