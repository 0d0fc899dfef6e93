/*
 * Records a bank request in the payment gateway database and then queues it as a fixed-width ASCII
 * message. Each public method writes the row through stp_PGUpdateBOBRequestResponse and fills a
 * tagAXISPGStruct with a message code chosen by request type. It then packs the struct with
 * GenerateBytes and hands the bytes to the queue writer made in the constructor. The two public
 * methods differ only in the extra batch id they pass to the stored procedure and in how they
 * report the result.
 */
using System;
using System.Text;
using LORVETRO.GenericBL;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;



namespace LORVETRO.PaymentGateway.PG
{
    /// <summary>
    /// Each field becomes one slot of the 130-byte message built by GenerateBytes. Every field must
    /// be non-null, since each is turned into bytes with Encoding.ASCII, and each must fit its
    /// slot.
    /// </summary>
    public struct tagAXISPGStruct
    {
        public string MessageCode { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string Amount { get; set; }
        public string TransactionId { get; set; }
        public string AccountNo { get; set; }
        public string HoldReleaseFlag { get; set; }
        public string ProductCode { get; set; }
    }

    public class AXISPGRequest
    {
        /// <summary>
        /// Created once per instance and reused by every send from that instance.
        /// </summary>
        private MSMQHandler.OrdrEQueuewriter qwSendData = null;

        public AXISPGRequest()
        { 
            qwSendData = new MSMQHandler.OrdrEQueuewriter(PGConfigManager.PG_AXIS_WRITE_QUEUEPATH, MSMQHandler.MessageFormat.Binary, 0);
        }

        /// <summary>
        /// Lays the fields at fixed offsets in a zero-filled 130-byte buffer: message code at 0,
        /// user id at 10, group id at 30, amount at 50, transaction id at 70, account number at 90,
        /// flag at 110 and product code at 120. Slots are therefore 20 bytes, except the 10-byte
        /// ones at 0, 110 and 120. A shorter value leaves zero bytes after it. A value that runs
        /// past its slot spills into the next one, and one that runs past byte 130 makes BlockCopy
        /// throw.
        /// </summary>
        private Byte[] GenerateBytes(tagAXISPGStruct pAXISPGStruct)
        {
            Byte[] bytMessageCode = null;
            Byte[] bytUserId = null;
            Byte[] bytGroupId = null;
            Byte[] bytAmount = null;
            Byte[] bytTransactionId = null;
            Byte[] bytAccountNo = null;
            Byte[] bytHoldReleaseFlag = null;
            Byte[] bytProductCode = null;

            bytMessageCode = Encoding.ASCII.GetBytes(pAXISPGStruct.MessageCode);
            bytUserId = Encoding.ASCII.GetBytes(pAXISPGStruct.UserId);
            // Only the group id is trimmed, so spaces in the other values are sent as they are.
            bytGroupId = Encoding.ASCII.GetBytes(pAXISPGStruct.GroupId.Trim());
            bytAmount = Encoding.ASCII.GetBytes(pAXISPGStruct.Amount);
            bytTransactionId = Encoding.ASCII.GetBytes(pAXISPGStruct.TransactionId);
            bytAccountNo = Encoding.ASCII.GetBytes(pAXISPGStruct.AccountNo);
            bytHoldReleaseFlag = Encoding.ASCII.GetBytes(pAXISPGStruct.HoldReleaseFlag); 
            bytProductCode = Encoding.ASCII.GetBytes(pAXISPGStruct.ProductCode);

            Byte[] bytMsg = null;
            bytMsg = new Byte[130];
            Buffer.BlockCopy(bytMessageCode, 0, bytMsg, 0, bytMessageCode.Length);
            Buffer.BlockCopy(bytUserId, 0, bytMsg, 10, bytUserId.Length);
            Buffer.BlockCopy(bytGroupId, 0, bytMsg, 30, bytGroupId.Length);
            Buffer.BlockCopy(bytAmount, 0, bytMsg, 50, bytAmount.Length);
            Buffer.BlockCopy(bytTransactionId, 0, bytMsg, 70, bytTransactionId.Length);
            Buffer.BlockCopy(bytAccountNo, 0, bytMsg, 90, bytAccountNo.Length); // 20 characters
            Buffer.BlockCopy(bytHoldReleaseFlag, 0, bytMsg, 110, bytHoldReleaseFlag.Length);
            Buffer.BlockCopy(bytProductCode, 0, bytMsg, 120, bytProductCode.Length);

            return bytMsg;
        }

        /// <summary>
        /// The database row is written before the message is queued, so a queue failure still
        /// leaves the request recorded; every exception is logged and reported as false.
        /// </summary>
        public bool SendDataToAXISAndUpdatedinDB(string strBankId, string strTxnRefNo, string strUserId, string strGroupId
                            , int intRequestType, string strAccountNo, double dblBlockedAmt, double dblAvailBalance
                            , bool bRespReceived, string strHoldReleaseFlag, string strEnteredBy, string strProductCode = "")
        {
            try
            {

                // The product code is logged on each call, before any database work.
                ErrorLog.WriteLog("AXISPGRequest.cs", "SendDataToAXISAndUpdatedinDB: ", " ProductCode: " + strProductCode);
                Database database = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                // The account number and the hold/release flag are not part of this row; they
                // travel only in the queued message.
                object[] objParam = { strBankId, strTxnRefNo, strUserId, strGroupId, intRequestType, dblBlockedAmt, dblAvailBalance, bRespReceived, null, strEnteredBy };
                database.ExecuteNonQuery("stp_PGUpdateBOBRequestResponse", objParam);
                tagAXISPGStruct pPGStruct;

                pPGStruct = new tagAXISPGStruct();
                // Request types 1, 2 and 3 pick the inquiry, hold and release codes. Any other
                // value leaves MessageCode null, so GenerateBytes throws, and the method returns
                // false after the row was already written.
                if (intRequestType == 1)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_AXIS_BALANCE_INQUIRY_REQUEST_ID;
                }
                else if (intRequestType == 2)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_AXIS_FUND_HOLD_REQUEST_ID;
                }
                else if (intRequestType == 3)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_AXIS_FUND_RELEASE_REQUEST_ID;
                }

                pPGStruct.UserId = strUserId;
                pPGStruct.GroupId = strGroupId;
                // The amount is the default ToString text padded to 16 characters. With a point as
                // decimal separator, 1500 gives "0000000000001500" and 250.5 gives
                // "00000000000250.5", leaving the last 4 bytes of its 20-byte slot zero.
                pPGStruct.Amount = dblBlockedAmt.ToString().PadLeft(16, '0');
                pPGStruct.TransactionId = strTxnRefNo;
                pPGStruct.AccountNo = strAccountNo;
                pPGStruct.HoldReleaseFlag = strHoldReleaseFlag;
                pPGStruct.ProductCode = strProductCode;
                qwSendData.WriteMessage(GenerateBytes(pPGStruct));
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("AXISPGRequest.cs", "SendDataToAXISAndUpdatedinDB", e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Same steps as SendDataToAXISAndUpdatedinDB, plus a hold batch id passed to the stored
        /// procedure; it logs any exception and returns false.
        /// </summary>
        public bool SendDataToAXISAndUpdatedinDBreturn(string strBankId, string strTxnRefNo, string strUserId, string strGroupId
                           , int intRequestType, string strAccountNo, double dblBlockedAmt, double dblAvailBalance
                           , bool bRespReceived, string strHoldReleaseFlag, string strEnteredBy, string HoldBatchId,string strProductCode = "")
        {
            // Stays true unless an exception is caught. Unlike SendDataToAXISAndUpdatedinDB, this
            // method does not log the product code.
            bool bstatus = true;
            try
            {

                Database database = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                object[] objParam = { strBankId, strTxnRefNo, strUserId, strGroupId, intRequestType, dblBlockedAmt, dblAvailBalance, bRespReceived, null, strEnteredBy,HoldBatchId };
                database.ExecuteNonQuery("stp_PGUpdateBOBRequestResponse", objParam);
                tagAXISPGStruct pPGStruct;

                pPGStruct = new tagAXISPGStruct();
                if (intRequestType == 1)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_AXIS_BALANCE_INQUIRY_REQUEST_ID;
                }
                else if (intRequestType == 2)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_AXIS_FUND_HOLD_REQUEST_ID;
                }
                else if (intRequestType == 3)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_AXIS_FUND_RELEASE_REQUEST_ID;
                }

                pPGStruct.UserId = strUserId;
                pPGStruct.GroupId = strGroupId;
                pPGStruct.Amount = dblBlockedAmt.ToString().PadLeft(16, '0');
                pPGStruct.TransactionId = strTxnRefNo;
                pPGStruct.AccountNo = strAccountNo;
                pPGStruct.HoldReleaseFlag = strHoldReleaseFlag;
                pPGStruct.ProductCode = strProductCode;
                qwSendData.WriteMessage(GenerateBytes(pPGStruct));
            }
            catch (Exception e)
            {
                bstatus = false;
                ErrorLog.WriteLog("AXISPGRequest.cs", "SendDataToAXISAndUpdatedinDBreturn", e.ToString());
            }
            return bstatus;
        }

    }
}
