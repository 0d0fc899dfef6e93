/*
 * Exposes each payment gateway setting as a static property that rereads appSettings on every
 * access, so a missing key gives null rather than an error.
 */
using System.Configuration;

namespace LORVETRO.GenericBL
{
    /// <summary>
    /// Payment gateway settings, read from the application's config file (appSettings).
    /// </summary>
    public class PGConfigManager
    {
        /// <summary>
        /// The tests find AXIS fund hold messages on this queue, 130 bytes each, with the request
        /// id in the first 10.
        /// </summary>
        public static string PG_AXIS_WRITE_QUEUEPATH { get { return ConfigurationManager.AppSettings["PG_AXIS_WRITE_QUEUEPATH"]; } }
        public static string PG_AXIS_BALANCE_INQUIRY_REQUEST_ID { get { return ConfigurationManager.AppSettings["PG_AXIS_BALANCE_INQUIRY_REQUEST_ID"]; } }
        /// <summary>
        /// The tests expect this id back from the first 10 bytes of a hold message.
        /// </summary>
        public static string PG_AXIS_FUND_HOLD_REQUEST_ID { get { return ConfigurationManager.AppSettings["PG_AXIS_FUND_HOLD_REQUEST_ID"]; } }
        public static string PG_AXIS_FUND_RELEASE_REQUEST_ID { get { return ConfigurationManager.AppSettings["PG_AXIS_FUND_RELEASE_REQUEST_ID"]; } }
        /// <summary>
        /// BOB release messages land here as 120 bytes, one 10-byte field shorter than AXIS ones.
        /// </summary>
        public static string PG_BOB_WRITE_QUEUEPATH { get { return ConfigurationManager.AppSettings["PG_BOB_WRITE_QUEUEPATH"]; } }
        public static string PG_BOB_BALANCE_INQUIRY_REQUEST_ID { get { return ConfigurationManager.AppSettings["PG_BOB_BALANCE_INQUIRY_REQUEST_ID"]; } }
        public static string PG_BOB_FUND_HOLD_REQUEST_ID { get { return ConfigurationManager.AppSettings["PG_BOB_FUND_HOLD_REQUEST_ID"]; } }
        public static string PG_BOB_FUND_RELEASE_REQUEST_ID { get { return ConfigurationManager.AppSettings["PG_BOB_FUND_RELEASE_REQUEST_ID"]; } }
        /// <summary>
        /// Receives one '|'-separated message per uploaded fund-hold file.
        /// </summary>
        public static string FUND_UPLOAD_HOLD_QUEUEPATH { get { return ConfigurationManager.AppSettings["FUND_UPLOAD_HOLD_QUEUEPATH"]; } }
        public static string PG_FUNDALLOC_MSGCODE { get { return ConfigurationManager.AppSettings["PG_FUNDALLOC_MSGCODE"]; } }
        /// <summary>
        /// Counters come back as raw text; nothing here checks that they are numbers.
        /// </summary>
        public static string PG_FALOOPS_COUNTER { get { return ConfigurationManager.AppSettings["PG_FALOOPS_COUNTER"]; } }
        public static string PG_FVLOOPS_COUNTER { get { return ConfigurationManager.AppSettings["PG_FVLOOPS_COUNTER"]; } }
    }
}
