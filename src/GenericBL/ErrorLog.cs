using System;
using System.IO;

namespace LORVETRO.GenericBL
{
    /// <summary>
    /// Appends lines to a daily log file in the Logs folder beside the application.
    /// </summary>
    public class ErrorLog
    {
        private static readonly object objLock = new object();

        public static void WriteLog(string strFileName, string strMethodName, string strMessage)
        {
            string strFolder = Path.Combine(AppContext.BaseDirectory, "Logs");
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + strFileName + " | " + strMethodName + " | " + strMessage + Environment.NewLine;
            lock (objLock)
            {
                Directory.CreateDirectory(strFolder);
                File.AppendAllText(Path.Combine(strFolder, "PGBL_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), strLine);
            }
        }

        /// <summary>
        /// With bStackTrace the whole exception is written, otherwise its message alone.
        /// </summary>
        public static void WriteLog(string strFileName, string strMethodName, bool bStackTrace, Exception ex)
        {
            WriteLog(strFileName, strMethodName, bStackTrace ? ex.ToString() : ex.Message);
        }
    }
}
