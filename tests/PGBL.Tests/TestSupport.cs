/*
 * Gives xUnit tests helpers to seed and read MySQL databases named in app settings, to read queued
 * messages kept as files in folders, and to catch one HTTP form post. Db.Query opens a new
 * connection per call and binds values by position; Exec and AddUser both go through it. Queues
 * turns a queue path into a folder under a root and reads its .msg files in name order. A Callback
 * starts listening as soon as it is built, so it must exist before the post is triggered. Parallel
 * test runs are turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PGBL.Tests
{
    /// <summary>
    /// Direct access to the test databases, to set up rows and read what the library wrote.
    /// </summary>
    internal static class Db
    {
        public static string PG { get { return ConfigurationManager.AppSettings["PG_CONN_STRING"]; } }
        public static string WebAdmin { get { return ConfigurationManager.AppSettings["WEBADMIN_CONN_STRING"]; } }
        public static string ODIN { get { return ConfigurationManager.AppSettings["ODIN_CONN_STRING"]; } }

        public static DataTable Query(string strConnection, string strSql, params object[] arrValues)
        {
            using (MySqlConnection connection = new MySqlConnection(strConnection))
            using (MySqlCommand command = new MySqlCommand(strSql, connection))
            {
                connection.Open();
                for (int i = 0; i < arrValues.Length; i++)
                {
                    command.Parameters.AddWithValue("@" + i, arrValues[i]);
                }
                DataTable dtResult = new DataTable();
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    dtResult.Load(reader);
                }
                return dtResult;
            }
        }

        /// <summary>
        /// Runs a statement through Query and discards the result table.
        /// </summary>
        public static void Exec(string strConnection, string strSql, params object[] arrValues)
        {
            Query(strConnection, strSql, arrValues);
        }

        /// <summary>
        /// A manager at strManagerIp serving the user, with its queue and ODIN database.
        /// </summary>
        public static void AddUser(string strUserId, string strGroupId, string strManagerIp, string strVersion, string strQueue, bool bOdinUser, string strStatus = "0")
        {
            // REPLACE INTO swaps out any row that clashes on a unique key, so repeated calls for
            // the same manager or user don't fail as duplicates. The manager row carries the ODIN
            // connection string and the fixed dealer id 'PGNK'.
            Exec(WebAdmin, "REPLACE INTO tbl_WAManager (sManagerIP, sManagerVersion, sMsmqPath, sOMConString, sDealerId, sStatus) VALUES (@0, @1, @2, @3, 'PGNK', @4)",
                strManagerIp, strVersion, strQueue, ODIN, strStatus);
            Exec(WebAdmin, "REPLACE INTO tbl_WAUser (sUserId, sGroupId, sManagerIP, bOdinUser) VALUES (@0, @1, @2, @3)", strUserId, strGroupId, strManagerIp, bOdinUser);
        }

        public static string UniqueRef(string strPrefix)
        {
            // With prefix "T" at 14:05:09.123 and a random 42, this gives "T14050912342". The
            // random part runs from 0 to 999 without padding, so lengths vary.
            return strPrefix + DateTime.Now.ToString("HHmmssfff") + new Random().Next(1000);
        }
    }

    /// <summary>
    /// Reads the folders that the System.Messaging stand-in keeps each queue in.
    /// </summary>
    internal static class Queues
    {
        public static string Folder(string strPath)
        {
            string strRoot = Environment.GetEnvironmentVariable("PGBL_QUEUE_ROOT") ?? Path.Combine(Path.GetTempPath(), "pgbl-queues");
            // Each character other than a letter, digit, '.' or '-' becomes '_', so
            // ".\private$\q1" maps to "._private__q1". The root comes from PGBL_QUEUE_ROOT, or
            // else a folder under the temp path.
            return Path.Combine(strRoot, new string(strPath.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray()));
        }

        public static void Clear(string strPath)
        {
            if (Directory.Exists(Folder(strPath)))
            {
                // The recursive delete removes the folder with all its stored messages.
                Directory.Delete(Folder(strPath), true);
            }
        }

        public static List<byte[]> Read(string strPath)
        {
            if (!Directory.Exists(Folder(strPath)))
            {
                return new List<byte[]>();
            }
            // Files are sorted by their full path as plain strings, and each one is returned as
            // raw bytes.
            return Directory.GetFiles(Folder(strPath), "*.msg").OrderBy(f => f).Select(File.ReadAllBytes).ToList();
        }

        public static string Text(byte[] arrMessage, int iOffset, int iLength)
        {
            // Drops trailing NUL padding, so a fixed-width field "AB\0\0" reads as "AB". An offset
            // or length outside the array throws.
            return Encoding.ASCII.GetString(arrMessage, iOffset, iLength).TrimEnd('\0');
        }
    }

    /// <summary>
    /// Listens at the pledge callback URL of the settings for one post and answers it.
    /// </summary>
    internal sealed class Callback : IDisposable
    {
        private readonly HttpListener objListener = new HttpListener();
        private readonly Task<string> tskPost;

        public Callback()
        {
            objListener.Prefixes.Add(ConfigurationManager.AppSettings["PLEDGE_POST_RESPONSE_URL"]);
            objListener.Start();
            // Starting Receive here means the listener is already waiting when the test triggers
            // the post. It handles only the first request.
            tskPost = Receive();
        }

        private async Task<string> Receive()
        {
            HttpListenerContext context = await objListener.GetContextAsync();
            string strBody = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.Close();
            return strBody;
        }

        /// <summary>
        /// The JSON of the post's Response form field.
        /// </summary>
        public JObject Posted()
        {
            // Waits at most 10 seconds before failing. The body must start with "Response=" and is
            // then decoded as a URL-encoded form.
            Assert.True(tskPost.Wait(10000), "nothing was posted to the callback");
            Assert.StartsWith("Response=", tskPost.Result);
            return JObject.Parse(System.Web.HttpUtility.ParseQueryString(tskPost.Result)["Response"]);
        }

        public void Dispose()
        {
            // Closing frees the URL prefix so the next test's Callback can register it.
            objListener.Close();
        }
    }
}
