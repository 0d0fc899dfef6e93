/*
 * Checks a hold file of comma-separated client code and amount lines, sorts it into accepted and
 * rejected rows, and bulk-copies both sets into the web admin database under one batch id.
 * HoldRequest drives the whole path. It first asks CheckBOBTCPConnection whether the service is
 * up, then reads and validates every line, writes the rejected rows through BulkUploadError and
 * UpdateErrorCount, and stores the accepted rows through BulkUploadHoldDetails. Only when that
 * last copy reports success is a pipe-separated message with the batch id posted to a message
 * queue. Failures are logged and turned into a response text rather than thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Text;
using System.Net.Sockets;
using System.Messaging;
using System.Data.SqlClient;

using LORVETRO.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LORVETRO.PGBL
{
    public class BankFundHoldUpload
    {
        /// <summary>
        /// Read from configuration when an instance is made; the static HoldRequest creates an
        /// instance to reach these fields and the instance methods.
        /// </summary>
        private string PGConnString = LORVETRO.GenericBL.GenericConfigManager.PG_CONN_STRING;
        private string WEBADMINConnString = LORVETRO.GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING;
        #region Fund Hold

        /// <summary>
        /// strDestFileName must point to a readable file. strUploadType, strddlBank and
        /// strProductType are not checked here and are only copied into the queue message. The
        /// returned response has ResponseStatus true only after that message was sent.
        /// </summary>
        public static LORVETRO.GenericBL.GenericResponse HoldRequest(string strDestFileName, string strUploadType, string strProductType, string strddlBank)
        {
            FileStream oFs = null;
            StreamReader oSr = null;
            LORVETRO.GenericBL.GenericResponse oResponse = new LORVETRO.GenericBL.GenericResponse();
            // Accepted rows keep the amount as the original text rather than the parsed double, so
            // it reaches the database exactly as written in the file.
            DataTable dtFileDetails = new DataTable("HoldDetails");
            dtFileDetails.Columns.Add("nRecordNo", typeof(string));
            dtFileDetails.Columns.Add("sUserId", typeof(string));
            dtFileDetails.Columns.Add("nAmount", typeof(string));
            dtFileDetails.Columns.Add("sBatchId", typeof(string));

            DataRow dr;
            DataTable dtErrorDetails = new DataTable("ErrorDetails");
            dtErrorDetails.Columns.Add("nRecordNo", typeof(string));
            dtErrorDetails.Columns.Add("sUserId", typeof(string));
            dtErrorDetails.Columns.Add("nAmount", typeof(string));
            dtErrorDetails.Columns.Add("sErrorMsg", typeof(string));
            dtErrorDetails.Columns.Add("dLastUpdateTime", typeof(string));
            dtErrorDetails.Columns.Add("sBatchId", typeof(string));

            DataRow drErr;

            string strBatchId = string.Empty;
            string strResponseString = string.Empty;
            bool bResponseStatus = false;

            BankFundHoldUpload objFundHold = new BankFundHoldUpload();

            try
            {
                // Only the first element, the status flag, decides whether the file is processed,
                // and the check always uses the fixed id "AXISHOLD" whatever bank strddlBank
                // names.
                string[] arrResult = objFundHold.CheckBOBTCPConnection(objFundHold.PGConnString, "AXISHOLD");

                if (arrResult.Length > 0 && arrResult[0] == "true")
                {
                    // The lines are counted in a first pass so the loop knows how many times to
                    // call ReadLine. Blank lines still count, so record numbers match line numbers
                    // in the file, and the total passed to UpdateErrorCount includes them.
                    var count = File.ReadLines(strDestFileName).Count();
                    // The timestamp has one-second resolution, so two uploads started in the same
                    // second get the same batch id.
                    strBatchId = "PGADMIN_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    oFs = new FileStream(strDestFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    oSr = new StreamReader(oFs);
                    string UserId = string.Empty;
                    double Amount = 0;
                    string strAmt = string.Empty;
                    for (int RecordCounter = 0; RecordCounter < count; RecordCounter++)
                    {
                        Amount = 0;
                        string[] arrRow;
                        string strLine = oSr.ReadLine();
                        // Blank or whitespace-only lines are skipped without an error row.
                        if (strLine.Trim().Length > 0)
                        {
                            arrRow = strLine.Split(',');
                            // A line needs exactly one comma: "C001,250.50" passes, while "C001"
                            // or "C001,250,50" becomes an Invalid format error row holding
                            // whatever fields were present.
                            if (arrRow.Length == 2)
                            {
                                bool bError = false;
                                string strError = string.Empty;
                                UserId = arrRow[0];
                                // An empty client code is accepted; only codes longer than 20
                                // characters are rejected.
                                if (!String.IsNullOrEmpty(UserId))
                                {
                                    if (UserId.Length > 20)
                                    {
                                        bError = true;
                                        strError = string.Format("Record No {0} : Client Code should have max 20 characters", (RecordCounter + 1));
                                    }
                                }
                                strAmt = arrRow[1];
                                double dblParsedAmount;
                                // Each later check overwrites strError, so only the last failing
                                // check's message is kept. For example, "abc" fails parsing here,
                                // and then, with Amount still 0, it is reported as "Amount should
                                // be greater than zero".
                                if (!double.TryParse(arrRow[1], out dblParsedAmount))
                                {
                                    bError = true;
                                    strError = string.Format("Record No {0} : Amount should be in 10,2 decimal format", (RecordCounter + 1));
                                }
                                else
                                {
                                    Amount = arrRow[1] != "" ? Convert.ToDouble(arrRow[1]) : 0;

                                }
                                if (!String.IsNullOrEmpty(strAmt))
                                {
                                    // Eleven characters fit ten digits plus a decimal point, as in
                                    // "12345678.90". A longer amount such as "123456789.123" is
                                    // cut to "123456789.1", but only for the error row.
                                    if (strAmt.Length > 11)
                                    {
                                        strAmt = strAmt.Substring(0, 11);
                                        bError = true;
                                        strError = string.Format("Record No {0} : Amount should be in 10,2 decimal format", (RecordCounter + 1));
                                    }
                                    else if (Amount > 0 && !GenericMethods.IsDecimalDigits(Amount, 2))
                                    {
                                        bError = true;
                                        strError = string.Format("Record No {0} : Amount should have max 2 decimals", (RecordCounter + 1));
                                    }
                                    else if (Amount <= 0)
                                    {
                                        bError = true;
                                        strError = string.Format("Record No {0} : Amount should be greater than zero", (RecordCounter + 1));
                                    }
                                }
                                else
                                {
                                    bError = true;
                                    strError = string.Format("Record No {0} : Amount should not be blank. It should be in 10,2 decimal format", (RecordCounter + 1));
                                }

                                if (bError)
                                {
                                    // Error rows share the batch id with accepted rows. The
                                    // timestamp is stored as formatted text because the column is
                                    // typed string.
                                    drErr = dtErrorDetails.NewRow();
                                    drErr["nRecordNo"] = (RecordCounter + 1);
                                    drErr["sUserId"] = UserId;
                                    drErr["nAmount"] = strAmt;
                                    drErr["sErrorMsg"] = strError;
                                    drErr["sBatchId"] = strBatchId;
                                    drErr["dLastUpdateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    dtErrorDetails.Rows.Add(drErr);
                                }
                                else
                                {
                                    dr = dtFileDetails.NewRow();
                                    dr["nRecordNo"] = (RecordCounter + 1);
                                    dr["sUserId"] = UserId;
                                    dr["nAmount"] = strAmt;
                                    dr["sBatchId"] = strBatchId;
                                    dtFileDetails.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                drErr = dtErrorDetails.NewRow();
                                drErr["nRecordNo"] = (RecordCounter + 1);
                                drErr["sUserId"] = arrRow.Length >= 1 ? arrRow[0] : "";
                                drErr["nAmount"] = arrRow.Length >= 2 ? arrRow[1] : "";
                                drErr["sErrorMsg"] = string.Format("Record No {0} : Invalid format", (RecordCounter + 1));
                                drErr["sBatchId"] = strBatchId;
                                drErr["dLastUpdateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                dtErrorDetails.Rows.Add(drErr);
                            }
                        }
                    }

                    // Rejected rows are written before the accepted rows are copied, and they stay
                    // written even if that copy later fails. UpdateErrorCount runs only when at
                    // least one row was rejected.
                    if (dtErrorDetails.Rows.Count > 0)
                    {
                        BulkUploadError(dtErrorDetails);
                        UpdateErrorCount(strBatchId, count, dtErrorDetails.Rows.Count, "WebAdmin", "PENDING");
                    }

                    // BulkUploadHoldDetails also returns true when no row was accepted, so a file
                    // in which every line failed still sends the queue message and reports
                    // success.
                    if (objFundHold.BulkUploadHoldDetails(dtFileDetails, "WA"))
                    {
                        MessageQueue objQueue = new System.Messaging.MessageQueue(LORVETRO.GenericBL.PGConfigManager.FUND_UPLOAD_HOLD_QUEUEPATH);
                        StringBuilder sbMsg = new StringBuilder();

                        // The message holds the batch id, the fixed text WebAdmin, a fresh
                        // timestamp, the upload type, the bank and the product type, each followed
                        // by a pipe, so it ends with one. This timestamp can differ from the one
                        // inside the batch id.
                        sbMsg.Append(strBatchId).Append('|');
                        sbMsg.Append("WebAdmin").Append('|');
                        sbMsg.Append(DateTime.Now.ToString("yyyyMMddHHmmss")).Append('|');
                        sbMsg.Append(strUploadType).Append('|');
                        sbMsg.Append(strddlBank).Append('|');
                        sbMsg.Append(strProductType).Append('|');                        

                        objQueue.Formatter = new BinaryMessageFormatter(System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple, System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded);
                        System.Messaging.Message objMsgSample = new System.Messaging.Message();
                        // The body is the raw ASCII bytes of the text, so any non-ASCII character
                        // in the fields becomes a question mark.
                        objMsgSample.BodyStream = new MemoryStream(Encoding.ASCII.GetBytes(sbMsg.ToString()));
                        objQueue.Send(objMsgSample);

                        bResponseStatus = true;
                        strResponseString = "File uploaded successfully, Please click refresh button to view status.";
                    }
                    else
                    {
                        strResponseString = "Error occurred while uploading details.";
                    }
                }
                else
                {
                    // Reached when the status flag is anything other than "true", including when
                    // the check itself failed.
                    strResponseString = "AXISService is not running, Please contact administrator.";
                }
            }
            catch (Exception e)
            {
                strResponseString = "Error occurred while uploading details.";
                ErrorLog.WriteLog("BankFundHoldUpload.cs", "HoldRequest", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }
            finally
            {
                // Both are closed whatever happened; closing the reader already closes the file
                // stream.
                if (oSr != null)
                {
                    oSr.Close();
                    oSr.Dispose();
                }
                if (oFs != null)
                {
                    oFs.Close();
                    oFs.Dispose();
                }
            }
            oResponse.ResponseStatus = bResponseStatus;
            oResponse.ResponseString = strResponseString;
            return oResponse;
        }

        /// <summary>
        /// Returns three strings taken from the first row of the stored procedure's first result
        /// table: the status flag "true" or "false", a description, and a message mode. Defaults
        /// are set before the call, so an empty result keeps the generic error text. An exception,
        /// such as a result table with no rows, also keeps the defaults, with the flag forced to
        /// "false".
        /// </summary>
        public string[] CheckBOBTCPConnection(string strPGConnString, string strBankID)
        {
            string[] arrResult = new string[3];
            try
            {
                arrResult[0] = "false";
                arrResult[1] = "Error occurred, kindly try after some time";
                arrResult[2] = "1";
                // The Enterprise Library Database matches the object array to the stored
                // procedure's parameters by position.
                DataSet objResult = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteDataSet("stp_PGBOBCheckTCPConnection", new object[] { strBankID });
                if (objResult != null && objResult.Tables.Count > 0)
                {
                    if (Convert.ToBoolean(objResult.Tables[0].Rows[0]["bStatus"]))
                    {
                        arrResult[0] = "true";
                    }
                    arrResult[1] = Convert.ToString(objResult.Tables[0].Rows[0]["sErrorDesc"]);
                    arrResult[2] = Convert.ToString(objResult.Tables[0].Rows[0]["nMessageMode"]);
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("BankFundHoldUpload.cs", "CheckBOBTCPConnection", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
                arrResult[0] = "false";
            }
            return arrResult;
        }

        /// <summary>
        /// Copies accepted rows into the bulk table only when the target code is "WA" and there is
        /// at least one row; otherwise nothing is written and true is returned. False means the
        /// copy, or setting it up, threw.
        /// </summary>
        private bool BulkUploadHoldDetails(DataTable dtFileDetails, string strFireInWhichDatabase)
        {
            bool bStatus = true;
            try
            {

                if (strFireInWhichDatabase == "WA" && dtFileDetails.Rows.Count > 0)
                {
                    SqlBulkCopy copy = new SqlBulkCopy(WEBADMINConnString);
                    copy.DestinationTableName = "tbl_AxisHoldUploadBulk";

                    copy.ColumnMappings.Add("nRecordNo", "nRecordNo");
                    copy.ColumnMappings.Add("sUserId", "sUserId");
                    copy.ColumnMappings.Add("nAmount", "nAmount");
                    copy.ColumnMappings.Add("sBatchId", "sBatchId");
                    // A timeout of 0 lets the copy run without a time limit, and rows are sent in
                    // batches of 5000.
                    copy.BulkCopyTimeout = 0;
                    copy.BatchSize = 5000;
                    try
                    {
                        copy.WriteToServer(dtFileDetails);
                    }
                    catch (Exception ex)
                    {
                        bStatus = false;
                        ErrorLog.WriteLog("BankFundHoldUpload.cs", "BulkUploadHoldDetails", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }

                    // Close is still reached after a failed write, because the inner catch handles
                    // that failure.
                    copy.Close();
                }

            }
            catch (Exception e)
            {
                bStatus = false;
                ErrorLog.WriteLog("BankFundHoldUpload.cs", "BulkUploadHoldDetails", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }

            return bStatus;
        }

        /// <summary>
        /// Writes rejected rows to the error table. Failures are only logged, so the caller cannot
        /// tell whether the rows were stored. A null or empty table writes nothing.
        /// </summary>
        public static void BulkUploadError(DataTable dtErrosResult)
        {
            try
            {
                if (dtErrosResult != null && dtErrosResult.Rows.Count > 0)
                {
                    SqlBulkCopy copy = new SqlBulkCopy(GenericConfigManager.WEBADMIN_CONN_STRING);
                    copy.DestinationTableName = "tbl_AxisHoldUploadError";
                    copy.ColumnMappings.Add("nRecordNo", "nRecordNo");
                    copy.ColumnMappings.Add("sUserId", "sUserId");
                    copy.ColumnMappings.Add("nAmount", "nAmount");
                    copy.ColumnMappings.Add("sBatchId", "sBatchId");
                    copy.ColumnMappings.Add("sErrorMsg", "sErrorMsg");
                    copy.ColumnMappings.Add("dLastUpdateTime", "dLastUpdateTime");
                    copy.BulkCopyTimeout = 0;
                    copy.BatchSize = 5000;
                    try
                    {
                        copy.WriteToServer(dtErrosResult);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteLog("BankFundHoldUpload.cs", "BulkUploadError", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }
                    copy.Close();
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("BankFundHoldUpload.cs", "BulkUploadError", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }
        }

        /// <summary>
        /// Records the batch totals through a stored procedure. TotalCount is the number of lines
        /// in the file and FailedCount the number of rejected rows; a negative count is raised to
        /// 0.
        /// </summary>
        public static void UpdateErrorCount(string BatchId, int TotalCount, int FailedCount, string EnterBy,string Status)
        {
            try
            {
                FailedCount = FailedCount > 0 ? FailedCount : 0;
                Database database = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                // Formatting and then parsing drops the fractional seconds, so a time such as
                // 10:15:30.742 is stored as 10:15:30.
                DateTime dtUpdated = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                DateTime dtUploaded = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                database.ExecuteDataSet("stp_WAUpdateAXISHoldUpload", new object[] { BatchId, TotalCount, FailedCount, dtUpdated, dtUploaded, EnterBy,Status});
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("BankFundHoldUpload.cs", "UpdateErrorCount", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }
        }
        #endregion
    }
}
