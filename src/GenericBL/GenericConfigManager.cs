using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace LORVETRO.GenericBL
{
    /// <summary>
    /// Settings shared by every module, read from the application's config file (appSettings).
    /// </summary>
    public class GenericConfigManager
    {
        public static string PG_CONN_STRING
        {
            get { return ConfigurationManager.AppSettings["PG_CONN_STRING"]; }
        }

        public static string WEBADMIN_CONN_STRING
        {
            get { return ConfigurationManager.AppSettings["WEBADMIN_CONN_STRING"]; }
        }

        /// <summary>
        /// True writes an exception's whole stack trace to the log, false its message alone.
        /// </summary>
        public static bool EXCEPTION_STACKTRACE_STATUS
        {
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"] ?? "false"); }
        }

        /// <summary>
        /// Manager versions, comma separated in the setting, looked up with ContainsKey.
        /// </summary>
        public static Dictionary<string, string> MANAGER_VERSION_10XPLUS_LIST
        {
            get { return VersionList("MANAGER_VERSION_10XPLUS_LIST"); }
        }

        public static Dictionary<string, string> MANAGER_VERSION_INTEGRATED_10X_LIST
        {
            get { return VersionList("MANAGER_VERSION_INTEGRATED_10X_LIST"); }
        }

        private static Dictionary<string, string> VersionList(string strKey)
        {
            return (ConfigurationManager.AppSettings[strKey] ?? "").Split(',').Select(v => v.Trim()).Where(v => v.Length > 0)
                .Distinct().ToDictionary(v => v, v => v);
        }
    }
}
