/*
 * Drives the pledge response handlers with depository replies, inquiry results, unpledge tables
 * and quantity-update objects, then checks the WebAdmin request rows, the manager queue bytes and
 * what the callback received. CDSL replies arrive as form fields carrying an AES-encrypted JSON
 * body, while NSDL replies are plain JSON strings. Pledge outcomes that qualify become a
 * fixed-layout quantity-update message on the user's manager queue. The ISIN, collateral quantity,
 * price, haircut, unpledge reference and pledge quantity are read at the offsets declared as
 * constants. A disposable Callback captures the JSON posted to the API, which tests read with
 * Posted() inside its using block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using LORVETRO.GenericBL;
using LORVETRO.PGBL.PledgeProcess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PGBL.Tests
{
    public class PledgeTests
    {
        // The test settings hold this key encrypted, as PLEDGE_CDSL_ENCDECR_KEY.
        private const string CDSL_KEY = "CDSLTestKey2026";
        // Offsets in a quantity-update message of a manager version outside the integrated list.
        private const int ISIN_AT = 138, COLL_QTY_AT = 176, COLL_PRICE_AT = 180, HAIRCUT_AT = 188, UNPLEDGE_REF_AT = 1214, PLEDGE_QTY_AT = 1236;

        private static string NewUser(string strUserId)
        {
            string strQueue = @".\private$\om" + strUserId.ToLower();
            Queues.Clear(strQueue);
            Db.AddUser(strUserId, "HO", "OM" + strUserId, "10.0.0.2", strQueue, false);
            return strQueue;
        }

        /// <summary>
        /// Writes one request row per ISIN under a single new ReqId, each with collateral price
        /// 125.5, haircut 20 and DP quantity 5. Both UserId and ClientID take the user id.
        /// </summary>
        private static string AddRequest(string strDepository, string strType, string strUserId, params string[] arrIsins)
        {
            string strReqId = Db.UniqueRef("RQ");
            foreach (string strIsin in arrIsins)
            {
                Db.Exec(Db.WebAdmin, "INSERT INTO tbl_WAPledgeRequest (ReqId, UserId, GroupId, UserCode, ManagerIP, ISIN, ISINName, BeneficiaryAccountNumber, CollateralPrice, HairCutPercentage, DPQtyToPledge, PoolQtyToPledge, TransactionType, BORequestorID, Channel, ClientID, ClientDPID, Depository) "
                    + "VALUES (@0, @1, 'HO', 'UC1', @2, @3, 'SCRIP', '1201', 125.5, 20, 5, 0, @4, 'BOREQ1', 'API', @1, '12081600', @5)",
                    strReqId, strUserId, "OM" + strUserId, strIsin, strType, strDepository);
            }
            return strReqId;
        }

        /// <summary>
        /// Rows are ordered by nId, so values come back in ISIN insertion order. Convert.ToString
        /// turns a DBNull column into "", which is what an unprocessed status reads as.
        /// </summary>
        private static List<string> Column(string strReqId, string strColumn)
        {
            return Db.Query(Db.WebAdmin, "SELECT * FROM tbl_WAPledgeRequest WHERE ReqId = @0 ORDER BY nId", strReqId)
                .Rows.Cast<DataRow>().Select(r => Convert.ToString(r[strColumn])).ToList();
        }

        /// <summary>
        /// Builds an untyped table from comma-separated column names, with each object array
        /// becoming one row in the given order.
        /// </summary>
        private static DataTable Table(string strColumns, params object[][] arrRows)
        {
            DataTable dtTable = new DataTable();
            foreach (string strColumn in strColumns.Split(','))
            {
                dtTable.Columns.Add(strColumn, typeof(object));
            }
            foreach (object[] arrRow in arrRows)
            {
                dtTable.Rows.Add(arrRow);
            }
            return dtTable;
        }

        /// <summary>
        /// Serializes a CDSL-style reply with two ISIN results (quantities 5 and 7) and encrypts it
        /// with AESEncodeDecode in mode 'E' under the given key. The plain reqid travels alongside
        /// it in the form collection.
        /// </summary>
        private static NameValueCollection CdslReply(string strReqId, string strStatus, string strKey)
        {
            var objReply = new
            {
                pledgeresdtls = new
                {
                    reqid = strReqId, resid = "CRES1", resstatus = strStatus, reserror = "", reserrmsg = "",
                    isinresdtls = new[]
                    {
                        new { isinresid = "IR1", isin = "INE001A01011", quantity = "5", status = "0" },
                        new { isinresid = "IR2", isin = "INE002A01012", quantity = "7", status = "0" }
                    }
                }
            };
            return new NameValueCollection
            {
                { "reqid", strReqId },
                { "pledgeresdtls", ConfigManager.AESEncodeDecode(JsonConvert.SerializeObject(objReply), 'E', strKey) }
            };
        }

        /// <summary>
        /// The same status string goes into both the top-level and the per-security status. The
        /// error text "insufficient balance" is present even when the status signals success.
        /// </summary>
        private static string NsdlReply(string strStatus, string strIsin)
        {
            return "{\"transactionRefNo\":\"NTR1\",\"status\":\"" + strStatus + "\",\"description\":\"done\",\"error\":\"insufficient balance\","
                + "\"orderDtls\":{\"brokerOrderNo\":\"BO1\",\"secDtls\":[{\"isin\":\"" + strIsin + "\",\"quantity\":\"5\",\"psn\":\"PSN1\",\"status\":\"" + strStatus + "\"}]}}";
        }

        [Fact]
        public void CdslReplyIsStoredAndPostedToTheCallback()
        {
            string strQueue = NewUser("CDUSR1");
            string strReqId = AddRequest("CDSL", "PLEDGE", "CDUSR1", "INE001A01011", "INE002A01012");

            using (Callback objCallback = new Callback())
            {
                // The NSDL reference argument is left empty here, since the CDSL reply carries its
                // own reqid.
                DataSet dsResult = ProcessPledgeResponse.ProcessResponse("CDSL", "", CdslReply(strReqId, "0", CDSL_KEY));

                string strMessage = Convert.ToString(dsResult.Tables[0].Rows[0]["Message"]);
                Assert.Contains("Successful", strMessage);
                Assert.Contains(strReqId, strMessage);
                Assert.Contains("CRES1", strMessage);
                JObject objPosted = objCallback.Posted();
                Assert.Equal("CRES1", (string)objPosted["NSDLCDSLReferenceNo"]);
                Assert.Equal(new[] { "INE001A01011", "INE002A01012" }, objPosted["ScripDetails"].Select(d => (string)d["ISIN"]));
            }
            // Each row's confirmation becomes "Success". ReferenceNo takes the per-ISIN isinresid
            // and nQty the reply's quantity. A CDSL pledge reply puts nothing on the manager
            // queue.
            Assert.Equal(new[] { "Success", "Success" }, Column(strReqId, "ConfirmationStatus"));
            Assert.Equal(new[] { "IR1", "IR2" }, Column(strReqId, "ReferenceNo"));
            Assert.Equal(new[] { "5", "7" }, Column(strReqId, "nQty"));
            Assert.Empty(Queues.Read(strQueue));
        }

        [Fact]
        public void CdslReplyWithAWrongKeyOrAFailedStatusIsReported()
        {
            NewUser("CDUSR2");
            string strReqId = AddRequest("CDSL", "PLEDGE", "CDUSR2", "INE001A01011");

            // Decrypting with the wrong key produces the fixed message below and leaves the stored
            // status untouched as "".
            DataSet dsWrongKey = ProcessPledgeResponse.ProcessResponse("CDSL", "", CdslReply(strReqId, "0", "WrongKey"));
            Assert.Equal("Response Structure is not proper or invalid decryption Key for CDSL depository.", dsWrongKey.Tables[0].Rows[0]["Message"]);
            Assert.Equal(new[] { "" }, Column(strReqId, "ConfirmationStatus"));

            // Status "1" with the right key is stored as "Failure", and the result message
            // contains "Failed".
            DataSet dsFailed = ProcessPledgeResponse.ProcessResponse("CDSL", "", CdslReply(strReqId, "1", CDSL_KEY));
            Assert.Contains("Failed", Convert.ToString(dsFailed.Tables[0].Rows[0]["Message"]));
            Assert.Equal(new[] { "Failure" }, Column(strReqId, "ConfirmationStatus"));
        }

        [Fact]
        public void NsdlReplyIsStoredAndQueuesTheQuantityUpdate()
        {
            string strQueue = NewUser("NSUSR1");
            string strReqId = AddRequest("NSDL", "PLEDGE", "NSUSR1", "INE003A01013");
            // A haircut of 12.5 is sent scaled by 100 as 1250, and the collateral price 125.5 as
            // 12550.0.
            Db.Exec(Db.WebAdmin, "UPDATE tbl_WAPledgeRequest SET HairCutPercentage = 12.5 WHERE ReqId = @0", strReqId);

            ProcessPledgeResponse.ProcessResponse("NSDL", strReqId, null, NsdlReply("00", "INE003A01013"));

            Assert.Equal(new[] { "Success" }, Column(strReqId, "ConfirmationStatus"));
            Assert.Equal(new[] { "BO1" }, Column(strReqId, "BrokerOrderNo"));
            Assert.Equal(new[] { "PSN1" }, Column(strReqId, "ISINPSN"));
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            Assert.Equal(1283, arrMsg.Length);
            Assert.Equal("INE003A01013", Queues.Text(arrMsg, ISIN_AT, 14));
            Assert.Equal(0, BitConverter.ToInt32(arrMsg, COLL_QTY_AT));
            Assert.Equal(12550.0, BitConverter.ToDouble(arrMsg, COLL_PRICE_AT));
            Assert.Equal(1250, BitConverter.ToInt32(arrMsg, HAIRCUT_AT));
            // The pledge quantity comes from the reply's quantity of 5, while the collateral
            // quantity field stays 0.
            Assert.Equal(5, BitConverter.ToInt32(arrMsg, PLEDGE_QTY_AT));
        }

        [Fact]
        public void NsdlReplyQueuesNothingForAMarginPledgeOrAFailedStatus()
        {
            string strQueue = NewUser("NSUSR2");
            string strMtfReqId = AddRequest("NSDL", "MTFPLEDGE", "NSUSR2", "INE003A01013");
            string strFailedReqId = AddRequest("NSDL", "PLEDGE", "NSUSR2", "INE003A01013");

            // A successful MTFPLEDGE reply is recorded as Success but sends no quantity update.
            ProcessPledgeResponse.ProcessResponse("NSDL", strMtfReqId, null, NsdlReply("00", "INE003A01013"));
            // Status "01" records Failure and copies the reply's error text into ResErrMsg, again
            // with nothing queued.
            ProcessPledgeResponse.ProcessResponse("NSDL", strFailedReqId, null, NsdlReply("01", "INE003A01013"));

            Assert.Equal(new[] { "Success" }, Column(strMtfReqId, "ConfirmationStatus"));
            Assert.Equal(new[] { "Failure" }, Column(strFailedReqId, "ConfirmationStatus"));
            Assert.Equal(new[] { "insufficient balance" }, Column(strFailedReqId, "ResErrMsg"));
            Assert.Empty(Queues.Read(strQueue));
        }

        [Fact]
        public void InquiryReplyIsStoredQueuesAcceptedIsinsAndIsPosted()
        {
            string strQueue = NewUser("IQUSR1");
            string strReqId = AddRequest("CDSL", "PLEDGE", "IQUSR1", "INE004A01014", "INE005A01015");
            CDSLPledgeInquiryDtls objInquiry = new CDSLPledgeInquiryDtls { reqid = strReqId, reqstatus = "0" };
            // The first ISIN is accepted (psnstatus "A", reqstatus "0"). The second is rejected
            // with an error message.
            objInquiry.isinresdtls.Add(new CDSLPledgeInquiryISIN { isin = "INE004A01014", quantity = "5", psn = "PSN4", psnstatus = "A", reqstatus = "0", isinresid = "IR4" });
            objInquiry.isinresdtls.Add(new CDSLPledgeInquiryISIN { isin = "INE005A01015", quantity = "5", psn = "PSN5", psnstatus = "R", reqstatus = "1", errormsg = "rejected" });

            using (Callback objCallback = new Callback())
            {
                ProcessPledgeResponse.ProcessPledgeInquiryResponse("CDSL", objInquiry);

                Assert.Equal(new[] { "Success", "Failure" }, objCallback.Posted()["ScripDetails"].Select(d => (string)d["Status"]));
            }
            // ISINStatus stores the PSN status letter and sRemarks the error message, which is
            // empty for the accepted ISIN. Only the accepted ISIN produces a queue message.
            Assert.Equal(new[] { "A", "R" }, Column(strReqId, "ISINStatus"));
            Assert.Equal(new[] { "", "rejected" }, Column(strReqId, "sRemarks"));
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            Assert.Equal("INE004A01014", Queues.Text(arrMsg, ISIN_AT, 14));
        }

        [Fact]
        public void InquiryXmlIsEmptyWhenTheResponseTimeIsMalformed()
        {
            // A response time lacking the expected format makes the XML builder return an empty
            // string instead of throwing.
            CDSLPledgeInquiryDtls objInquiry = new CDSLPledgeInquiryDtls { reqid = "IQ1", restime = "2024-03-05 14:30" };
            objInquiry.isinresdtls.Add(new CDSLPledgeInquiryISIN { isin = "INE004A01014", psnstatus = "A" });

            Assert.Equal("", ProcessPledgeResponse.PledgeInquiryDtlsXML("CDSL", objInquiry));
        }

        [Fact]
        public void UnpledgeSendsNegativeQuantitiesWithTheUnpledgeReference()
        {
            string strQueue = NewUser("UPUSR1");
            DataTable dtUnpledge = Table("UserId,GroupId,ISIN,QtyToUnpledge,ManagerIP,UserCode,BeneficiaryAccountNumber",
                new object[] { "UPUSR1", "HO", "INE006A01016", 40, "OMUPUSR1", "UC1", "1201" },
                new object[] { "UPUSR1", "HO", "INE007A01017", 3, "OMUPUSR1", "UC1", "1201" });
            // Only INE006A01016 has an unpledge reference (77), so it alone is queued.
            // INE007A01017, which has no reference, sends nothing.
            DataTable dtRefNo = Table("sISIN,nRefNum", new object[] { "INE006A01016", 77 });

            Assert.True(ProcessPledgeResponse.ProcessUnpledgeRequest(dtUnpledge, dtRefNo));
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            Assert.Equal("INE006A01016", Queues.Text(arrMsg, ISIN_AT, 14));
            // The unpledge quantity is sent negated, 40 becoming -40, and the reference goes into
            // its own field.
            Assert.Equal(-40, BitConverter.ToInt32(arrMsg, PLEDGE_QTY_AT));
            Assert.Equal(77, BitConverter.ToInt32(arrMsg, UNPLEDGE_REF_AT));
        }

        [Theory]
        [InlineData("10.0.0.2", 1283, 138)]
        [InlineData("10.0.0.6", 1287, 142)]
        public void QuantityUpdateSendsTheMessagesTheFlagsSelect(string strVersion, int iLength, int iIsin)
        {
            string strQueue = @".\private$\omqtyupdate";
            Queues.Clear(strQueue);
            PledgeQtyUpdation objUpdate = new PledgeQtyUpdation
            {
                ManagerId = "OMQ", AlphaChar = "", MsgCode = 30317, ErrorCode = 23, TimeStamp1 = "PGNK", InitiatorCode = "9",
                InitiatorId = "Q1", DealerCode = "UC1", DealerId = "Q1", GroupId = "HO", ISIN = "INE008A01018", BenificiaryId = "1201",
                ErrorString = "", IsDPCollAppend = true, IsPOOLCollAppend = true, IsDPCollReplace = true, IsPOOLCollReplace = true,
                DPNewPledgelQty = 1, POOLNewPledgelQty = 2, DPNewCollQty = 3, POOLNewCollQty = 4, PledgedQty = 9
            };

            // With all four append/replace flags set, four messages are sent.
            Assert.True(objUpdate.SendDataToOMS(strQueue, strVersion));
            List<byte[]> lstMsgs = Queues.Read(strQueue);
            Assert.All(lstMsgs, m => Assert.Equal(iLength, m.Length));
            Assert.All(lstMsgs, m => Assert.Equal("INE008A01018", Queues.Text(m, iIsin, 14)));
            // The int at 50 is expected to read 0, 3, 1, 4 across the four messages.
            Assert.Equal(new[] { 0, 3, 1, 4 }, lstMsgs.Select(m => BitConverter.ToInt32(m, 50)));
            Assert.Equal(new[] { 0, 0, 3, 4 }, lstMsgs.Select(m => BitConverter.ToInt32(m, iIsin + 38)));
            // The first two messages carry the DP and pool new pledge quantities (1, 2) with
            // collateral 0. The last two carry the DP and pool new collateral quantities (3, 4)
            // with PledgedQty 9.
            Assert.Equal(new[] { 1, 2, 9, 9 }, lstMsgs.Select(m => BitConverter.ToInt32(m, iIsin + 1098)));
        }

        [Fact]
        public void QuantityUpdateWithAFieldLeftUnsetSendsNothing()
        {
            string strQueue = @".\private$\omqtyunset";
            Queues.Clear(strQueue);
            // Unlike the previous object, AlphaChar is never assigned, and SendDataToOMS must then
            // return false and queue nothing.
            PledgeQtyUpdation objUpdate = new PledgeQtyUpdation
            {
                ManagerId = "OMQ", MsgCode = 30317, ErrorCode = 23, TimeStamp1 = "PGNK", InitiatorCode = "9", InitiatorId = "Q1",
                DealerCode = "UC1", DealerId = "Q1", GroupId = "HO", ISIN = "INE008A01018", BenificiaryId = "1201", ErrorString = "",
                IsDPCollAppend = true, DPNewPledgelQty = 1, PledgedQty = 1
            };

            Assert.False(objUpdate.SendDataToOMS(strQueue, "10.0.0.2"));
            Assert.Empty(Queues.Read(strQueue));
        }

        [Fact]
        public void SampleMessageGoesToTheTestUsersQueueAndDealerIdComesFromTheManager()
        {
            string strQueue = NewUser("TSTUSR1");

            // The dealer id looked up for manager OMTSTUSR1 is "PGNK".
            Assert.Equal("PGNK", new PledgeQtyUpdation().GetPGDealerID(Db.WebAdmin, "OMTSTUSR1"));
            // Generating the sample both returns the bytes and places an identical copy on the
            // TSTUSR1 user's queue, with ISIN INE163A01018 at the standard offset.
            byte[] arrSample = PledgeQtyUpdation.GenerateDPBytesOld();
            Assert.Equal(arrSample, Assert.Single(Queues.Read(strQueue)));
            Assert.Equal("INE163A01018", Queues.Text(arrSample, ISIN_AT, 14));
        }

        [Fact]
        public void ApiQuantityUpdateReportsWhetherARowQualified()
        {
            string strQueue = NewUser("APUSR1");
            DataTable dtDetails = Table("UserId,GroupId,ISINPSN,ISINStatus,ManagerIP,UserCode,ISIN,BeneficiaryAccountNumber,nCollateralPrice_New,HairCutPercentage,DPQtyToPledge,PoolQtyToPledge",
                new object[] { "APUSR1", "HO", "PSN1", "A", "OMAPUSR1", "UC1", "INE009A01019", "1201", 99.5, 12.5, "6", "0" });

            // A row with ISINStatus "A" is queued. Price 99.5 becomes 9950.0, haircut 12.5 becomes
            // 1250, and the string quantity "6" is sent as 6.
            Assert.True(ProcessPledgeResponse.updatePledgeQuantityForAPI(dtDetails));
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            Assert.Equal(9950.0, BitConverter.ToDouble(arrMsg, COLL_PRICE_AT));
            Assert.Equal(1250, BitConverter.ToInt32(arrMsg, HAIRCUT_AT));
            Assert.Equal(6, BitConverter.ToInt32(arrMsg, PLEDGE_QTY_AT));

            // The queue is cleared so that the rejected-row check below sees only what the second
            // call sends.
            Queues.Clear(strQueue);
            dtDetails.Rows[0]["ISINStatus"] = "R";
            // The same row with status "R" no longer qualifies, so the call returns false and
            // sends nothing.
            Assert.False(ProcessPledgeResponse.updatePledgeQuantityForAPI(dtDetails));
            Assert.Empty(Queues.Read(strQueue));
        }

        [Fact]
        public void ResultIsPostedWithTheFirstRowsHeaderAndAScripEntryPerRow()
        {
            DataTable dtResult = Table("BORequestorID,Channel,ClientID,ClientDPID,Depository,dtExecutionTime,NSDLCDSLReferenceNo,TransactionType,ISIN,nQty,ReferenceNo,sRemarks,sStatus,ISINName",
                new object[] { "BOREQ1", "API", "CL1", "12081600", "NSDL", "2026-12-01 10:00:00", "NTR9", "UNPLEDGE", "INE010A01010", 4, "R1", "", "Success", "SCRIPA" },
                new object[] { "BOREQ2", "WEB", "CL2", "0", "CDSL", "", "", "", "INE011A01011", 2, "R2", "rejected & 100% + 1", "Failure", "SCRIPB" });

            using (Callback objCallback = new Callback())
            {
                ProcessPledgeResponse.PledgeUnpledgeResponseSendToAPI(dtResult);

                JObject objPosted = objCallback.Posted();
                // Header fields come only from the first row, so the second row's requestor,
                // channel and client never reach the posted header.
                Assert.Equal(new[] { "UNPLEDGE", "NSDL", "NTR9", "BOREQ1", "CL1", "12081600", "API" },
                    new[] { "TransactionType", "Depository", "NSDLCDSLReferenceNo", "BORequestorID", "ClientId", "ClientDPID", "Channel" }.Select(k => (string)objPosted[k]));
                // Each row becomes one ScripDetails entry, whose values in order are reference,
                // ISIN name, ISIN, quantity, status and remarks. Remarks with &, % and + must
                // arrive unchanged.
                Assert.Equal(new[] { "R1|SCRIPA|INE010A01010|4|Success|", "R2|SCRIPB|INE011A01011|2|Failure|rejected & 100% + 1" },
                    objPosted["ScripDetails"].Select(d => string.Join("|", ((JObject)d).Properties().Select(p => (string)p.Value))));
            }
        }
    }
}
