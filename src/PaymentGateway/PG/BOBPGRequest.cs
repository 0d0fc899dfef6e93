/*
 * Records a bank request in the payment gateway database through stp_PGUpdateBOBRequestResponse,
 * then queues it. The request is packed into a 120-byte fixed-width ASCII message and written to
 * the queue named by PG_BOB_WRITE_QUEUEPATH. Request type picks the message code, and any
 * exception is logged and reported as false.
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
    /// Every field must be non-null, since each is turned into bytes with Encoding.ASCII, and each
    /// must fit its slot in the 120-byte message.
    /// </summary>
    public struct tagBOBPGStruct
    {
        public string MessageCode { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string Amount { get; set; }
        public string TransactionId { get; set; }
        public string AccountNo { get; set; }
        public string HoldReleaseFlag { get; set; }
    }

    public class BOBPGRequest
    {
        private MSMQHandler.OrdrEQueuewriter qwSendData = null;

        public BOBPGRequest()
        { 
            // One writer per instance, opened on the configured queue path in binary format.
            qwSendData = new MSMQHandler.OrdrEQueuewriter(PGConfigManager.PG_BOB_WRITE_QUEUEPATH, MSMQHandler.MessageFormat.Binary, 0);
        }

        /// <summary>
        /// Offsets are 0 for the message code, 10 for the user id, 30 for the group id (the only
        /// trimmed value), 50 for the amount, 70 for the transaction id, 90 for the account number
        /// and 110 for the flag. Unwritten bytes stay zero, and a value running past byte 120 makes
        /// BlockCopy throw.
        /// </summary>
        private Byte[] GenerateBytes(tagBOBPGStruct pBOBPGStruct)
        {
            Byte[] bytMessageCode = null;
            Byte[] bytUserId = null;
            Byte[] bytGroupId = null;
            Byte[] bytAmount = null;
            Byte[] bytTransactionId = null;
            Byte[] bytAccountNo = null;
            Byte[] bytHoldReleaseFlag = null;

            bytMessageCode = Encoding.ASCII.GetBytes(pBOBPGStruct.MessageCode);
            bytUserId = Encoding.ASCII.GetBytes(pBOBPGStruct.UserId);
            bytGroupId = Encoding.ASCII.GetBytes(pBOBPGStruct.GroupId.Trim());
            bytAmount = Encoding.ASCII.GetBytes(pBOBPGStruct.Amount);
            bytTransactionId = Encoding.ASCII.GetBytes(pBOBPGStruct.TransactionId);
            bytAccountNo = Encoding.ASCII.GetBytes(pBOBPGStruct.AccountNo);
            bytHoldReleaseFlag = Encoding.ASCII.GetBytes(pBOBPGStruct.HoldReleaseFlag); 

            Byte[] bytMsg = null;
            bytMsg = new Byte[120];
            Buffer.BlockCopy(bytMessageCode, 0, bytMsg, 0, bytMessageCode.Length);
            Buffer.BlockCopy(bytUserId, 0, bytMsg, 10, bytUserId.Length);
            Buffer.BlockCopy(bytGroupId, 0, bytMsg, 30, bytGroupId.Length);
            Buffer.BlockCopy(bytAmount, 0, bytMsg, 50, bytAmount.Length);
            Buffer.BlockCopy(bytTransactionId, 0, bytMsg, 70, bytTransactionId.Length);
            Buffer.BlockCopy(bytAccountNo, 0, bytMsg, 90, bytAccountNo.Length); // 20 characters
            Buffer.BlockCopy(bytHoldReleaseFlag, 0, bytMsg, 110, bytHoldReleaseFlag.Length);

            return bytMsg;
        }

        /// <summary>
        /// The database row is written before the message is queued. Every exception is logged and
        /// reported as false; true means both the row and the message went through.
        /// </summary>
        public bool SendDataToBOBAndUpdatedinDB(string strBankId, string strTxnRefNo, string strUserId, string strGroupId
                            , int intRequestType, string strAccountNo, double dblBlockedAmt, double dblAvailBalance
                            , bool bRespReceived, string strHoldReleaseFlag, string strEnteredBy)
        {
            try
            {

                Database database = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                // Ten values are passed by position, and the ninth is always null. The account
                // number and the flag travel only in the message.
                object[] objParam = { strBankId, strTxnRefNo, strUserId, strGroupId, intRequestType, dblBlockedAmt, dblAvailBalance, bRespReceived, null, strEnteredBy };
                database.ExecuteNonQuery("stp_PGUpdateBOBRequestResponse", objParam);
                tagBOBPGStruct pPGStruct;

                pPGStruct = new tagBOBPGStruct();
                // Types 1 to 3 choose the inquiry, hold and release codes. Another value leaves
                // the code null, so packing throws and false is returned, although the row was
                // already written.
                if (intRequestType == 1)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_BOB_BALANCE_INQUIRY_REQUEST_ID;
                }
                else if (intRequestType == 2)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_BOB_FUND_HOLD_REQUEST_ID;
                }
                else if (intRequestType == 3)
                {
                    pPGStruct.MessageCode = PGConfigManager.PG_BOB_FUND_RELEASE_REQUEST_ID;
                }

                pPGStruct.UserId = strUserId;
                pPGStruct.GroupId = strGroupId;
                // Padded to 16 characters with leading zeros, so 75 gives "0000000000000075",
                // inside a 20-byte slot.
                pPGStruct.Amount = dblBlockedAmt.ToString().PadLeft(16, '0');
                pPGStruct.TransactionId = strTxnRefNo;
                pPGStruct.AccountNo = strAccountNo;
                pPGStruct.HoldReleaseFlag = strHoldReleaseFlag;
                qwSendData.WriteMessage(GenerateBytes(pPGStruct));
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("BOBPGRequest.cs", "SendDataToBOBAndUpdatedinDB", e.ToString());
                return false;
            }
        }

    }
}
