using System;
using System.Data;
using LORVETRO.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LORVETRO.TradingBL
{
    /// <summary>
    /// A trading user with the order manager that serves it, read from the WebAdmin database.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Every caller passes false, true, "", "" after the user and group ids; those four are not
        /// used here.
        /// </summary>
        public User(string strUserId, string strGroupId, bool bIsDealer, bool bLoadDetails, string strSessionId, string strClientIP)
        {
            UserId = strUserId;
            GroupId = strGroupId;
            UserInfo = new UserInfo();
            UserInfo.PGWDBConString = GenericConfigManager.PG_CONN_STRING;
            UserInfo.WEBADMINConString = GenericConfigManager.WEBADMIN_CONN_STRING;

            DataRow drUser = DatabaseFactory.CreateDatabase(UserInfo.WEBADMINConString, true)
                .ExecuteDataSet("stp_GetUserDetails", strUserId, strGroupId).Tables[0].Rows[0];
            UserInfo.OMIP = Convert.ToString(drUser["sManagerIP"]);
            UserInfo.PGMsmqpath = Convert.ToString(drUser["sMsmqPath"]);
            UserInfo.OMConString = Convert.ToString(drUser["sOMConString"]);
            ManagerVersion = Convert.ToString(drUser["sManagerVersion"]);
            OdinUser = Convert.ToBoolean(drUser["bOdinUser"]);
        }

        public string UserId { get; set; }
        public string GroupId { get; set; }
        public bool OdinUser { get; set; }
        public string ManagerVersion { get; set; }
        public UserInfo UserInfo { get; set; }
    }

    public class UserInfo
    {
        /// <summary>
        /// The queue of the user's order manager.
        /// </summary>
        public string PGMsmqpath { get; set; }
        public string OMIP { get; set; }
        /// <summary>
        /// The order manager's (ODIN) database.
        /// </summary>
        public string OMConString { get; set; }
        public string PGWDBConString { get; set; }
        public string WEBADMINConString { get; set; }
    }

    /// <summary>
    /// A standing-instruction template: the manager version and queue its messages go to.
    /// </summary>
    public class SITemplate
    {
        public string ManagerVersion { get; set; }
        public string PGMsmqpath { get; set; }
    }
}
