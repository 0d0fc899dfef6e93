/*
 * Turns a depository's pledge reply into stored records and follow-up messages. ProcessResponse
 * reads either an encrypted form field or a raw JSON string, depending on strDepository, and fills
 * a PledgeReqResp. It saves that object, with an ISIN detail XML, through
 * stp_WAInsertAndUpdatePledgeResp. The procedure's first table is then posted to a configured
 * callback URL by PledgeUnpledgeResponseSendToAPI, and for C_S_NSDL its accepted rows go to
 * updatePledgeQuantity. ProcessPledgeInquiryResponse follows the same path for inquiry results,
 * building its XML with PledgeInquiryDtlsXML. The quantity methods and ProcessUnpledgeRequest
 * build one PledgeQtyUpdation per qualifying row and send it with SendDataToOMS; only
 * ProcessResponse rethrows, and every other method logs exceptions and returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LORVETRO.GenericBL;
using System.Collections.Specialized;
using LORVETRO.Constant;
using System.Net;
using System.IO;
using System.Web;
using LORVETRO.TradingBL;

namespace LORVETRO.PGBL.PledgeProcess
{
    /// <summary>
    /// Holds only static methods with no shared fields; each call opens its own Database handle or
    /// User object, so calls do not depend on each other's order.
    /// </summary>
    public class ProcessPledgeResponse
    {
        /// <summary>
        /// strDepository picks the parsing branch. For C_S_CDSL the reply is taken from
        /// nvc["pledgeresdtls"], and for C_S_NSDL from strResponse, with strRequestReference as the
        /// request id. The returned set always has the one-row message table, and it gains a
        /// "Response" table when the procedure returns any table. With any other depository value
        /// neither branch runs, but the message row and the procedure call still happen with the
        /// object's unset fields.
        /// </summary>
        public static DataSet ProcessResponse(string strDepository, string strRequestReference = "", NameValueCollection nvc = null, string strResponse = "")
        {
            DataSet dsPledgeResponse = new DataSet();
            // Despite its name this holds the HTML message returned to the caller; only the
            // C_S_CDSL branch sets it, so the C_S_NSDL path returns an empty message.
            string strBrokerOrderNo = string.Empty;
            string Response = string.Empty;
            string strResKey = string.Empty;
            string strResponseJson = string.Empty;

            Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);

            DataSet dsPledgeResponseDetails = null;
            // Stays null when the reply carries no ISIN details, and is passed to the procedure as
            // null in that case.
            string strIsinResponseValue = null;

            DataTable dtMessage = new DataTable();
            // The returned DataSet exposes this table under the name exactly as written here, so
            // renaming it changes what readers of the result must look up.
            dtMessage.TableName = "Messge";
            dtMessage.Columns.Add("Message", typeof(string));

            PledgeReqResp objPledgeReqResp = new PledgeReqResp();

            try
            {
                if (strDepository == Constants.C_S_CDSL)
                {
                    Response = nvc["pledgeresdtls"];

                    // When the configured key is null or empty this whole block is skipped:
                    // nothing is decoded, Depository stays unset, and a record is still saved
                    // below.
                    if (ConfigManager.PLEDGE_CDSL_ENCDECR_KEY != null && ConfigManager.PLEDGE_CDSL_ENCDECR_KEY.Length > 0)
                    {
                        // The configured key is itself stored encoded; mode 'D' decodes it first,
                        // and the result is the AES key used on the form value.
                        strResKey = ConfigManager.AESEncodeDecode(ConfigManager.PLEDGE_CDSL_ENCDECR_KEY, 'D', "<AES_ENCRYPTION_KEY>");
                        strResponseJson = GenericMethods.AESDecryptData(Response, strResKey);
                        ErrorLog.WriteLog("ProcessPledgeResponse", "Pledge Response without encryption: ", strResponseJson);

                        // An empty decryption result is treated as either a wrong key or a
                        // malformed reply, both reported with one message.
                        if (strResponseJson != null && strResponseJson.Length > 0)
                        {
                            objPledgeReqResp.BrokerOrderNo = "";
                            objPledgeReqResp.Depository = Constants.C_S_CDSL;

                            // The typed result is held as dynamic, so member access below is
                            // resolved at run time; a missing member throws, which is logged and
                            // rethrown by the outer catch.
                            dynamic objPledgeResponse = JsonConvert.DeserializeObject<CDSLPledgeResponse>(strResponseJson);

                            if (objPledgeResponse != null && objPledgeResponse.pledgeresdtls != null)
                            {
                                objPledgeReqResp.Reqid = objPledgeResponse.pledgeresdtls.reqid;
                                objPledgeReqResp.Resid = objPledgeResponse.pledgeresdtls.resid;
                                objPledgeReqResp.Reserror = objPledgeResponse.pledgeresdtls.reserror;
                                objPledgeReqResp.Reserrmsg = objPledgeResponse.pledgeresdtls.reserrmsg;

                                // The ISIN list is converted to a JArray so the shared XML builder
                                // gets the same input shape as in the C_S_NSDL branch.
                                if (objPledgeResponse.pledgeresdtls.isinresdtls != null && objPledgeResponse.pledgeresdtls.isinresdtls.Count != 0)
                                {
                                    strIsinResponseValue = GenericMethods.CreatePledgeRespDetailsXML(Constants.C_S_CDSL, (JArray.FromObject(objPledgeResponse.pledgeresdtls.isinresdtls)));
                                }

                                // In this branch a resstatus of "0" is the only value treated as
                                // success.
                                if (objPledgeResponse.pledgeresdtls.resstatus == "0")
                                {
                                    objPledgeReqResp.Resstatus = objPledgeResponse.pledgeresdtls.resstatus == "0" ? "Success" : "Failure";
                                    if (objPledgeResponse.pledgeresdtls.resstatus == "0")
                                    {
                                        // The depository's own error text is replaced by fixed
                                        // wording, and that wording is what the procedure stores.
                                        objPledgeReqResp.Reserrmsg = "order captured successfully";
                                    }

                                    // The message embeds reqid and resid inside HTML markup, so
                                    // the caller must render it as HTML, not as plain text.
                                    strBrokerOrderNo = "Your Pledge Request is <b><span class=\"green-text\"> Successful </span> </b> with <br> Internal Reference number: <b>" + objPledgeResponse.pledgeresdtls.reqid + "</b> and <br> Pledge Reference number: <b>" + objPledgeResponse.pledgeresdtls.resid + "</b>.";
                                }
                                else
                                {
                                    objPledgeReqResp.Resstatus = "Failure";
                                    // The chained assignment stores the same HTML failure text as
                                    // both the saved error message and the returned message,
                                    // replacing the depository's reserrmsg.
                                    strBrokerOrderNo = objPledgeReqResp.Reserrmsg = "Your Pledge Request with <br> Internal Reference number: <b>" + objPledgeResponse.pledgeresdtls.reqid + "</b> is <b><span class=\"red-text\" > Failed </span></b> ";
                                }
                            }
                            else
                            {
                                objPledgeReqResp.Resstatus = "Failure";
                                // Reached when the JSON parsed but had no pledgeresdtls object;
                                // the reply is then saved as a failure with no ISIN XML.
                                strBrokerOrderNo = objPledgeReqResp.Reserrmsg = "Response Structure is not proper.";
                            }
                        }
                        else
                        {
                            objPledgeReqResp.Resstatus = "Failure";
                            strBrokerOrderNo = objPledgeReqResp.Reserrmsg = "Response Structure is not proper or invalid decryption Key for CDSL depository.";
                            ErrorLog.WriteLog("ProcessPledgeResponse.cs", "Pledge Response Exception: ", "Response Structure is not proper or invalid decryption Key for CDSL depository.");
                        }
                    }
                }
                else if (strDepository == Constants.C_S_NSDL)
                {
                    // The C_S_NSDL reply arrives as plain JSON, and its request id comes from the
                    // caller, not from the reply.
                    strResponseJson = strResponse;
                    objPledgeReqResp.Depository = Constants.C_S_NSDL;

                    // The untyped overload yields a JToken, so the properties read below come from
                    // the JSON names exactly as sent.
                    dynamic objPledgeResponse = JsonConvert.DeserializeObject(strResponse);

                    if (objPledgeResponse != null)
                    {
                        objPledgeReqResp.Reqid = strRequestReference;
                        objPledgeReqResp.Resid = objPledgeResponse.transactionRefNo;
                        objPledgeReqResp.Reserror = objPledgeResponse.status;
                        objPledgeReqResp.Reserrmsg = objPledgeResponse.description;

                        if (objPledgeResponse.orderDtls != null)
                        {
                            objPledgeReqResp.BrokerOrderNo = objPledgeResponse.orderDtls.brokerOrderNo;

                            if (objPledgeResponse.orderDtls.secDtls != null)
                            {
                                // secDtls is re-parsed from its text form into a JArray before
                                // being handed to the XML builder.
                                strIsinResponseValue = GenericMethods.CreatePledgeRespDetailsXML(Constants.C_S_NSDL, JArray.FromObject((JArray)JArray.Parse(objPledgeResponse.orderDtls.secDtls.ToString())));
                            }
                        }

                        // For this depository "00" marks success. On failure the reply's error
                        // field replaces its description, and the broker order number is cleared.
                        if (objPledgeResponse.status == "00")
                        {
                            objPledgeReqResp.Resstatus = objPledgeResponse.status == "00" ? "Success" : "Failure";
                            objPledgeReqResp.Reserrmsg = "order captured successfully";
                        }
                        else
                        {
                            objPledgeReqResp.Resstatus = "Failure";
                            objPledgeReqResp.Reserrmsg = objPledgeResponse.error;
                            objPledgeReqResp.BrokerOrderNo = "";
                        }
                    }
                    else
                    {
                        // Only the status is set here, so the record is saved with the remaining
                        // fields unset.
                        objPledgeReqResp.Resstatus = "Failure";
                    }
                }

                // The message row is added even when the text is empty, so the first table always
                // has exactly one row.
                DataRow drComment = dtMessage.NewRow();
                drComment["Message"] = strBrokerOrderNo;

                dtMessage.Rows.Add(drComment);
                dsPledgeResponse.Tables.Add(dtMessage);

                //To know how request was made, whether it was normal pledge or margin/passive; It will accordingly difference and fetch quantity from request
                dsPledgeResponseDetails = db.ExecuteDataSet("stp_WAInsertAndUpdatePledgeResp", "Add", 0, objPledgeReqResp.Reqid, objPledgeReqResp.BrokerOrderNo, objPledgeReqResp.Resid, objPledgeReqResp.Resstatus, objPledgeReqResp.Reserror, objPledgeReqResp.Reserrmsg, strIsinResponseValue, objPledgeReqResp.Depository);

                // Starts empty so that a procedure call returning no tables adds nothing to the
                // result.
                DataTable dtbl = new DataTable();
                if (dsPledgeResponseDetails != null && dsPledgeResponseDetails.Tables.Count > 0)
                {
                    // A copy is needed because a DataTable can belong to only one DataSet. The
                    // copy also leaves the procedure's table untouched for the C_S_NSDL filtering
                    // below.
                    dtbl = dsPledgeResponseDetails.Tables[0].Copy();
                    // Posted before the rename, and it carries every returned row, including
                    // failed ones. With zero rows that method fails on Rows[0], and it logs that
                    // failure itself.
                    PledgeUnpledgeResponseSendToAPI(dtbl);
                    dtbl.TableName = "Response";
                    dsPledgeResponse.Tables.Add(dtbl);
                }

                // Only C_S_NSDL replies trigger the quantity update here; C_S_CDSL updates come
                // through ProcessPledgeInquiryResponse.
                if (strDepository == Constants.C_S_NSDL && dsPledgeResponseDetails != null && dsPledgeResponseDetails.Tables.Count > 0 && dsPledgeResponseDetails.Tables[0].Rows.Count > 0)
                {
                    DataView dvPledgeResponseDetails = dsPledgeResponseDetails.Tables[0].DefaultView;
                    // ToTable builds a new table holding only the confirmed rows, so the edits in
                    // the loop below do not alter the table already posted.
                    dvPledgeResponseDetails.RowFilter = "ConfirmationStatus = 'Success'";
                    DataTable dtPledgeResponseDetails = dvPledgeResponseDetails.ToTable();
                    string sTransactionType = "";

                    // Each row is reshaped to pass updatePledgeQuantity's filter: ISINPSN must be
                    // non-empty and ISINStatus must equal "A". After the loop, sTransactionType
                    // holds only the last row's value.
                    for (int i = 0; i < dtPledgeResponseDetails.Rows.Count; i++)
                    {
                        //Actual PSN of PSN(ISIN) -and updating PSN(ISIN) for proper identification in updatepledgequantity method
                        dtPledgeResponseDetails.Rows[i]["ISINPSN"] = dtPledgeResponseDetails.Rows[i]["ISIN"];
                        if (dtPledgeResponseDetails.Rows[i]["ISINStatus"].ToString().ToUpper() == "SUCCESS")
                        {
                            dtPledgeResponseDetails.Rows[i]["ISINStatus"] = "A"; //Rejected, Confirmed, Accepted
                        }
                        sTransactionType = dtPledgeResponseDetails.Rows[i]["TransactionType"].ToString().Trim();
                    }

                    // MTFPLEDGE transactions are stored and posted but skip the quantity message;
                    // the check relies on the last row's transaction type.
                    if (dtPledgeResponseDetails.Rows.Count > 0 && sTransactionType != "MTFPLEDGE")
                    {
                        updatePledgeQuantity(dtPledgeResponseDetails);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so callers see the original
                // error and stack.
                ErrorLog.WriteLog("ProcessPledgeResponse.cs", "Pledge Response Exceeption: ", ex.ToString());
                throw;
            }

            return dsPledgeResponse;
        }

        /// <summary>
        /// Saves an inquiry result in "Update" mode, then sends quantity messages and posts the
        /// callback. Unlike ProcessResponse, the procedure's table is passed as returned, so
        /// updatePledgeQuantity's own ISINStatus "A" check picks the rows. Any failure, including a
        /// reply with no tables, is only logged.
        /// </summary>
        public static void ProcessPledgeInquiryResponse(string strDepository, CDSLPledgeInquiryDtls objInquiry)
        {
            try
            {

                string PledgedDetails = "";

                // A null list is swapped for an empty one, so the XML builder emits a records
                // element with no details rather than failing and returning an empty string.
                if(objInquiry.isinresdtls == null)
                    {
                    objInquiry.isinresdtls = new List<CDSLPledgeInquiryISIN>();
                }
                PledgedDetails =  PledgeInquiryDtlsXML(strDepository,objInquiry);

                Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                //To know how request was made, whether it was normal pledge or margin/passive; It will accordingly difference and fetch quantity from request
                DataSet dsPledgeResponseDetails = db.ExecuteDataSet("stp_WAInsertAndUpdatePledgeResp", "Update", 0, objInquiry.reqid, "", "", objInquiry.reqstatus, objInquiry.reserror, objInquiry.reserrmsg, PledgedDetails, strDepository);

                if (dsPledgeResponseDetails.Tables[0].Rows.Count > 0)
                {
                    // The transaction type is read from the first row only and applied to the
                    // whole batch.
                    if(dsPledgeResponseDetails.Tables[0].Rows[0]["TransactionType"].ToString() != "MTFPLEDGE")
                    {
                        updatePledgeQuantity(dsPledgeResponseDetails.Tables[0]);
                    }
                    // Posted after the quantity update; since both methods catch their own errors,
                    // a failure in the first does not stop the second.
                    PledgeUnpledgeResponseSendToAPI(dsPledgeResponseDetails.Tables[0]);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("ProcessPledgeResponse.cs", "ProcessPledgeInquiryResponse", ex.ToString());
            }
        }

        /// <summary>
        /// Sends one OMS quantity message per row that has a non-empty ISINPSN and an ISINStatus of
        /// "A" in any case. An empty table throws on Rows[0], and that is logged. An exception on
        /// one row stops the remaining rows, and send results are not checked.
        /// </summary>
        public static void updatePledgeQuantity(DataTable dtDetails)
        {
            try
            {
                DataTable dtClientDetails = dtDetails;
                // The user is built once from the first row; its queue path and manager version
                // are used for every row's send.
                User objUser = new User(dtClientDetails.Rows[0]["UserId"].ToString(), dtClientDetails.Rows[0]["GroupId"].ToString(), false, true, "", "");

                for (int i = 0; i < dtClientDetails.Rows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dtClientDetails.Rows[i]["ISINPSN"].ToString()) && dtClientDetails.Rows[i]["ISINStatus"].ToString().ToUpper() == "A")
                    {
                        PledgeQtyUpdation pledgedObj = new PledgeQtyUpdation();

                        pledgedObj.ManagerId = Convert.ToString(dtClientDetails.Rows[i]["ManagerIP"]);
                        pledgedObj.AlphaChar = "";
                        pledgedObj.MsgCode = 30317;
                        pledgedObj.ErrorCode = 23; //IMP
                        // The dealer id is looked up from the database using the row's ManagerIP
                        // value.
                        pledgedObj.TimeStamp1 = pledgedObj.GetPGDealerID(GenericConfigManager.WEBADMIN_CONN_STRING, pledgedObj.ManagerId);
                        pledgedObj.InitiatorCode = "9";
                        pledgedObj.InitiatorId = Convert.ToString(dtClientDetails.Rows[i]["UserId"]);
                        pledgedObj.DealerCode = Convert.ToString(dtClientDetails.Rows[i]["UserCode"]);
                        pledgedObj.DealerId = Convert.ToString(dtClientDetails.Rows[i]["UserId"]);
                        pledgedObj.GroupId = Convert.ToString(dtClientDetails.Rows[i]["GroupId"]);
                        pledgedObj.ISIN = Convert.ToString(dtClientDetails.Rows[i]["ISIN"]);
                        pledgedObj.BenificiaryId = Convert.ToString(dtClientDetails.Rows[i]["BeneficiaryAccountNumber"]);
                        // The price is scaled by 100 before sending, so 125.50 goes as 12550. The
                        // haircut is scaled first and then made an integer, so 12.5 becomes 1250.
                        pledgedObj.CollateralPrice = Convert.ToDouble(dtClientDetails.Rows[i]["CollateralPrice"]) * 100;
                        // Convert.ToInt32 rounds halves to the even integer, so a haircut of 0.125
                        // becomes 12.5 and then 12.
                        pledgedObj.HairCutPercent = Convert.ToInt32(Convert.ToDouble(dtClientDetails.Rows[i]["HairCutPercentage"]) * 100);
                        pledgedObj.ErrorCode1 = 0;
                        pledgedObj.ErrorString = "";

                        int TempDP = 0, TempPOOL = 0;
                        bool IsAppendDP = false, IsAppendPOOL = false;

                        // A blank quantity leaves 0 with its flag false; a non-numeric value
                        // throws FormatException and ends the loop for all later rows.
                        if (!string.IsNullOrWhiteSpace(dtClientDetails.Rows[i]["DPQtyToPledge"].ToString()))
                        {
                            TempDP = Convert.ToInt32(dtClientDetails.Rows[i]["DPQtyToPledge"].ToString());
                            if (TempDP > 0) { IsAppendDP = true; }
                        }
                        if (!string.IsNullOrWhiteSpace(dtClientDetails.Rows[i]["PoolQtyToPledge"].ToString()))
                        {
                            TempPOOL = Convert.ToInt32(dtClientDetails.Rows[i]["PoolQtyToPledge"].ToString());
                            if (TempPOOL > 0) { IsAppendPOOL = true; }
                        }

                        // Each flag is true only for a positive quantity, so a zero or negative
                        // value is sent with its flag false.
                        pledgedObj.IsDPCollAppend = IsAppendDP;
                        pledgedObj.IsPOOLCollAppend = IsAppendPOOL;

                        pledgedObj.DPNewCollQty = 0;
                        pledgedObj.POOLNewCollQty = 0;

                        pledgedObj.DPNewPledgelQty = TempDP;
                        pledgedObj.POOLNewPledgelQty = TempPOOL;

                        // Only the DP quantity is counted here: with 10 in DP and 5 in pool,
                        // PledgedQty is 10, while the two new-pledge fields carry 10 and 5.
                        pledgedObj.PledgedQty = TempDP;


                        // The send result is discarded; this variant reports nothing back to its
                        // caller.
                        pledgedObj.SendDataToOMS(objUser.UserInfo.PGMsmqpath, objUser.ManagerVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("ProcessPledgeResponse.cs", "Pledge Response Exceeption: ", ex.ToString());
            }
        }

        /// <summary>
        /// Builds and sends the same per-row messages as updatePledgeQuantity, with ErrorCode 1 and
        /// the price taken from nCollateralPrice_New. It returns false when no row qualifies or an
        /// exception occurs. Otherwise it returns the result of the last row sent, so an earlier
        /// row's failure is overwritten.
        /// </summary>
        public static bool updatePledgeQuantityForAPI(DataTable dtDetails)
        {
            bool bQtyUpdStatus = false;

            try
            {
                DataTable dtClientDetails = dtDetails;
                User objUser = new User(dtClientDetails.Rows[0]["UserId"].ToString(), dtClientDetails.Rows[0]["GroupId"].ToString(), false, true, "", "");

                for (int i = 0; i < dtClientDetails.Rows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dtClientDetails.Rows[i]["ISINPSN"].ToString()) && dtClientDetails.Rows[i]["ISINStatus"].ToString().ToUpper() == "A")
                    {
                        PledgeQtyUpdation pledgedObj = new PledgeQtyUpdation();

                        pledgedObj.ManagerId = Convert.ToString(dtClientDetails.Rows[i]["ManagerIP"]);
                        pledgedObj.AlphaChar = "";
                        pledgedObj.MsgCode = 30317;
                        pledgedObj.ErrorCode = 1; //IMP
                        pledgedObj.TimeStamp1 = pledgedObj.GetPGDealerID(GenericConfigManager.WEBADMIN_CONN_STRING, pledgedObj.ManagerId);
                        pledgedObj.InitiatorCode = "9";
                        pledgedObj.InitiatorId = Convert.ToString(dtClientDetails.Rows[i]["UserId"]);
                        pledgedObj.DealerCode = Convert.ToString(dtClientDetails.Rows[i]["UserCode"]);
                        pledgedObj.DealerId = Convert.ToString(dtClientDetails.Rows[i]["UserId"]);
                        pledgedObj.GroupId = Convert.ToString(dtClientDetails.Rows[i]["GroupId"]);
                        pledgedObj.ISIN = Convert.ToString(dtClientDetails.Rows[i]["ISIN"]);
                        pledgedObj.BenificiaryId = Convert.ToString(dtClientDetails.Rows[i]["BeneficiaryAccountNumber"]);
                        // When nCollateralPrice_New is DBNull, CollateralPrice is not assigned;
                        // the row is logged and still sent.
                        if (dtClientDetails.Rows[i]["nCollateralPrice_New"] !=  System.DBNull.Value)
                        {
                            pledgedObj.CollateralPrice = Convert.ToDouble(dtClientDetails.Rows[i]["nCollateralPrice_New"]) * 100;
                        }
                        else
                        {
                            ErrorLog.WriteLog("ProcessPledgeResponse.cs", "updatePledgeQuantityForAPI: ", "dtDetails.Rows[i][nCollateralPrice_New] return dbnull vlue");
                        }
                        
                        pledgedObj.HairCutPercent = Convert.ToInt32(Convert.ToDouble(dtClientDetails.Rows[i]["HairCutPercentage"]) * 100);
                        pledgedObj.ErrorCode1 = 0;
                        pledgedObj.ErrorString = "";

                        int TempDP = 0, TempPOOL = 0;
                        bool IsAppendDP = false, IsAppendPOOL = false;

                        if (!string.IsNullOrWhiteSpace(dtClientDetails.Rows[i]["DPQtyToPledge"].ToString()))
                        {
                            TempDP = Convert.ToInt32(dtClientDetails.Rows[i]["DPQtyToPledge"].ToString());
                            if (TempDP > 0) { IsAppendDP = true; }
                        }
                        if (!string.IsNullOrWhiteSpace(dtClientDetails.Rows[i]["PoolQtyToPledge"].ToString()))
                        {
                            TempPOOL = Convert.ToInt32(dtClientDetails.Rows[i]["PoolQtyToPledge"].ToString());
                            if (TempPOOL > 0) { IsAppendPOOL = true; }
                        }

                        pledgedObj.IsDPCollAppend = IsAppendDP;
                        pledgedObj.IsPOOLCollAppend = IsAppendPOOL;

                        pledgedObj.DPNewCollQty = 0;
                        pledgedObj.POOLNewCollQty = 0;

                        pledgedObj.DPNewPledgelQty = TempDP;
                        pledgedObj.POOLNewPledgelQty = TempPOOL;

                        pledgedObj.PledgedQty = TempDP;

                        // Each send overwrites the status, so only the final row's outcome is
                        // returned.
                        bQtyUpdStatus = pledgedObj.SendDataToOMS(objUser.UserInfo.PGMsmqpath, objUser.ManagerVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("ProcessPledgeResponse.cs", "updatePledgeQuantityForAPI: ", ex.ToString());
            }
            return bQtyUpdStatus;
        }



        /// <summary>
        /// Builds a records element with one detail element per inquiry ISIN, carrying the ISIN,
        /// quantity, PSN, PSN status, request status, error and reference as attributes. If
        /// anything throws, such as a null list or an unparsable restime, it returns an empty
        /// string.
        /// </summary>
        public static string PledgeInquiryDtlsXML(string strDepository, CDSLPledgeInquiryDtls objInqResponse)
        {

            XmlDocument doc = new XmlDocument();

            try
            {

                List<CDSLPledgeInquiryISIN> lstPledgeInqISIN = objInqResponse.isinresdtls;

                // Adds an XML declaration in front of the root, so InnerXml starts with it.
                XmlNode node = doc.CreateNode(XmlNodeType.XmlDeclaration, string.Empty, string.Empty);
                doc.AppendChild(node);

                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "records", string.Empty);

                for (int i = 0; i < lstPledgeInqISIN.Count; i++)
                {

                    XmlNode pledgeInqDetail = doc.CreateNode(XmlNodeType.Element, "detail", string.Empty);

                    XmlAttribute isin = doc.CreateAttribute("ISIN");
                    isin.Value = lstPledgeInqISIN[i].isin;

                    pledgeInqDetail.Attributes.Append(isin);

                    XmlAttribute qty = doc.CreateAttribute("Qty");
                    qty.Value = lstPledgeInqISIN[i].quantity;

                    pledgeInqDetail.Attributes.Append(qty);

                    XmlAttribute psn = doc.CreateAttribute("IsinPSN");
                    psn.Value = lstPledgeInqISIN[i].psn;

                    pledgeInqDetail.Attributes.Append(psn);

                    XmlAttribute psnstatus = doc.CreateAttribute("IsinPSNStatus");
                    psnstatus.Value = lstPledgeInqISIN[i].psnstatus;

                    pledgeInqDetail.Attributes.Append(psnstatus);

                    XmlAttribute reqstatus = doc.CreateAttribute("ReqStatus");
                    // A per-ISIN reqstatus of "0" is written as Success; every other value,
                    // including null, is written as Failure.
                    reqstatus.Value = lstPledgeInqISIN[i].reqstatus == "0" ? "Success" : "Failure";

                    pledgeInqDetail.Attributes.Append(reqstatus);

                    XmlAttribute errorcode = doc.CreateAttribute("ErrorCode");
                    errorcode.Value = lstPledgeInqISIN[i].errorcode;

                    pledgeInqDetail.Attributes.Append(errorcode);

                    XmlAttribute errormsg = doc.CreateAttribute("ErrorMsg");
                    errormsg.Value = lstPledgeInqISIN[i].errormsg;

                    pledgeInqDetail.Attributes.Append(errormsg);

                    XmlAttribute resTime = doc.CreateAttribute("ResTime");
                    // Every detail gets the same reply-level time, parsed from ddMMyyyyHHmmss and
                    // rewritten as yyyyMMdd HH:mm:ss; the null provider means the current culture
                    // is used.
                    resTime.Value = DateTime.ParseExact(objInqResponse.restime, "ddMMyyyyHHmmss", null).ToString("yyyyMMdd HH:mm:ss");

                    pledgeInqDetail.Attributes.Append(resTime);

                    XmlAttribute txnrefNo = doc.CreateAttribute("TxnRefNo");
                    txnrefNo.Value = lstPledgeInqISIN[i].isinresid;

                    pledgeInqDetail.Attributes.Append(txnrefNo);

                    rootNode.AppendChild(pledgeInqDetail);

                }

                // The root is attached only after all details are built, so a failure midway never
                // leaves a partial root in the document.
                doc.AppendChild(rootNode);

            }
            catch (Exception ex)
            {
                // A fresh document makes the method return an empty string on any error, and the
                // caller stores that empty string.
                doc = new XmlDocument();
                ErrorLog.WriteLog("CommonMethods.cs", "PledgeInquiryDtlsXML", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }

            return doc.InnerXml;
        }

        /// <summary>
        /// For each unpledge row whose ISIN appears in dtUnpledgeRefNo.sISIN, sends a negative
        /// quantity with that row's reference number. It returns true only when every send
        /// succeeded. With no matching rows the status list is empty and the method returns true;
        /// any exception returns false.
        /// </summary>
        public static bool ProcessUnpledgeRequest(DataTable dtUnpledge,DataTable dtUnpledgeRefNo)
        {
            bool bStatus = false;

            try
            {

                List<bool> lstSendStatus = new List<bool>();

                // As in the pledge methods, the queue path and version come from the first row's
                // user and serve every row.
                User objUser = new User(dtUnpledge.Rows[0]["UserId"].ToString(), dtUnpledge.Rows[0]["GroupId"].ToString(), false, true, "", "");
                for (int i = 0; i < dtUnpledge.Rows.Count; i++)
                {
                    // Single quotes in the ISIN are doubled to keep the Select filter valid; when
                    // several rows match, only the first one's nRefNum is used.
                    DataRow[] dr = dtUnpledgeRefNo.Select("sISIN = '" + Convert.ToString(dtUnpledge.Rows[i]["ISIN"]).Replace("'", "''") + "'");

                    if (dr.Length > 0)
                    {
                        // The quantity is negated to mark a release, so 25 to unpledge is sent as
                        // -25.
                        int nPledge = Convert.ToInt32(dtUnpledge.Rows[i]["QtyToUnpledge"]) * -1;

                        PledgeQtyUpdation pledgedObj = new PledgeQtyUpdation();

                        pledgedObj.ManagerId = Convert.ToString(dtUnpledge.Rows[i]["ManagerIP"]);
                        pledgedObj.AlphaChar = "";
                        pledgedObj.MsgCode = 30317;
                        pledgedObj.ErrorCode = 1; //IMP
                        pledgedObj.TimeStamp1 = pledgedObj.GetPGDealerID(GenericConfigManager.WEBADMIN_CONN_STRING, pledgedObj.ManagerId);
                        pledgedObj.InitiatorCode = "9";
                        pledgedObj.InitiatorId = Convert.ToString(dtUnpledge.Rows[i]["UserId"]);
                        pledgedObj.DealerCode = Convert.ToString(dtUnpledge.Rows[i]["UserCode"]);
                        pledgedObj.DealerId = Convert.ToString(dtUnpledge.Rows[i]["UserId"]);
                        pledgedObj.GroupId = Convert.ToString(dtUnpledge.Rows[i]["GroupId"]);
                        pledgedObj.ISIN = Convert.ToString(dtUnpledge.Rows[i]["ISIN"]);
                        pledgedObj.BenificiaryId = Convert.ToString(dtUnpledge.Rows[i]["BeneficiaryAccountNumber"]);
                        pledgedObj.ErrorCode1 = 0;
                        pledgedObj.ErrorString = "";

                        pledgedObj.DPNewCollQty = 0;
                        pledgedObj.POOLNewCollQty = 0;

                        // No new pledge quantities are sent; the unpledge amount travels only in
                        // PledgedQty.
                        pledgedObj.DPNewPledgelQty = 0;
                        pledgedObj.POOLNewPledgelQty = 0;

                        pledgedObj.PledgedQty = nPledge;

                        pledgedObj.UnpledgeReqId = Convert.ToInt32(dr[0]["nRefNum"]);
                        lstSendStatus.Add(pledgedObj.SendDataToOMS(objUser.UserInfo.PGMsmqpath, objUser.ManagerVersion));
                    }
                }

                // All over an empty list is true, which is why a run that sent nothing reports
                // success.
                bStatus = lstSendStatus.All(c => c);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("ProcessPledgeResponse.cs", "ProcessUnpledgeRequest", ex.ToString());
            }
            return bStatus;
        }

        /// <summary>
        /// Does nothing unless PLEDGE_POST_RESPONSE_URL is set. The header fields come from the
        /// first row and one ScripDetails is built per row, so rows are assumed to share one
        /// request. Any error, including an empty table, is logged and not rethrown.
        /// </summary>
        public static void PledgeUnpledgeResponseSendToAPI(DataTable dtPledgeUnpledgeResponse)
        {
            try
            {
                if (ConfigManager.PLEDGE_POST_RESPONSE_URL != null && ConfigManager.PLEDGE_POST_RESPONSE_URL != "")
                {
                    PledgeUnpledgeResp objPledgeUnpledgeResponse = new PledgeUnpledgeResp();
                    List<ScripDetails> objScripDetails = new List<ScripDetails>();

                    objPledgeUnpledgeResponse.BORequestorID = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["BORequestorID"]);
                    objPledgeUnpledgeResponse.Channel = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["Channel"]);
                    objPledgeUnpledgeResponse.ClientId = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["ClientID"]);
                    objPledgeUnpledgeResponse.ClientDPID = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["ClientDPID"]);
                    objPledgeUnpledgeResponse.Depository = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["Depository"]);
                    objPledgeUnpledgeResponse.ExecutionTime = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["dtExecutionTime"]);
                    objPledgeUnpledgeResponse.NSDLCDSLReferenceNo = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["NSDLCDSLReferenceNo"]);
                    // The timestamp is the local time of sending, not the execution time taken
                    // from the row.
                    objPledgeUnpledgeResponse.TimeStamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    objPledgeUnpledgeResponse.TransactionType = Convert.ToString(dtPledgeUnpledgeResponse.Rows[0]["TransactionType"]);

                    for (int i = 0; i < dtPledgeUnpledgeResponse.Rows.Count; i++)
                    {
                        objScripDetails.Add(new ScripDetails());
                        objScripDetails[i].ISIN = Convert.ToString(dtPledgeUnpledgeResponse.Rows[i]["ISIN"]);
                        objScripDetails[i].Qty = Convert.ToString(dtPledgeUnpledgeResponse.Rows[i]["nQty"]);
                        objScripDetails[i].ReferenceNo = Convert.ToString(dtPledgeUnpledgeResponse.Rows[i]["ReferenceNo"]);
                        objScripDetails[i].Remark = Convert.ToString(dtPledgeUnpledgeResponse.Rows[i]["sRemarks"]);
                        objScripDetails[i].Status = Convert.ToString(dtPledgeUnpledgeResponse.Rows[i]["sStatus"]);
                        objScripDetails[i].Symbol = Convert.ToString(dtPledgeUnpledgeResponse.Rows[i]["ISINName"]);
                    }

                    objPledgeUnpledgeResponse.ScripDetails = objScripDetails;

                    // The anonymous object fixes which fields are serialized and in what order,
                    // independent of PledgeUnpledgeResp's own members.
                    var payload = new
                    {
                        TransactionType = objPledgeUnpledgeResponse.TransactionType,
                        Depository = objPledgeUnpledgeResponse.Depository,
                        NSDLCDSLReferenceNo = objPledgeUnpledgeResponse.NSDLCDSLReferenceNo,
                        BORequestorID = objPledgeUnpledgeResponse.BORequestorID,
                        ClientId = objPledgeUnpledgeResponse.ClientId,
                        ClientDPID = objPledgeUnpledgeResponse.ClientDPID,
                        TimeStamp = objPledgeUnpledgeResponse.TimeStamp,
                        ExecutionTime = objPledgeUnpledgeResponse.ExecutionTime,
                        Channel = objPledgeUnpledgeResponse.Channel,
                        ScripDetails = objPledgeUnpledgeResponse.ScripDetails
                    };

                    // Create a request for the URL.   
                    string strURL = ConfigManager.PLEDGE_POST_RESPONSE_URL;
                    ErrorLog.WriteLog("ProcessPledgeResponse.cs", "PLEDGE_POST_RESPONSE_URL: ", strURL);

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

                    // The JSON is sent as a single form field named Response, URL-encoded as the
                    // content type requires.
                    var postData = "Response=" + WebUtility.UrlEncode(JsonConvert.SerializeObject(payload));
                    // The full encoded body, including client and account identifiers, is written
                    // to the log.
                    ErrorLog.WriteLog("ProcessPledgeResponse.cs", "RESPONSE TO URL: ", postData);
                    var data = Encoding.UTF8.GetBytes(postData);

                    // After URL-encoding the body is plain ASCII, so the byte count equals the
                    // character count; it must be set before the request stream is opened.
                    request.ContentLength = data.Length;
                    request.AllowAutoRedirect = true;

                    // The request goes out when its response is asked for; the response body is
                    // not read, and a rejection by the callback is only logged.
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    // Closing the response releases its connection. A non-success status makes
                    // GetResponse throw, and the catch below logs it.
                    request.GetResponse().Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("ProcessPledgeResponse.cs", "PledgeUnpledgeResponseSendToAPI", ex.ToString());
            }
        }
    }
}
