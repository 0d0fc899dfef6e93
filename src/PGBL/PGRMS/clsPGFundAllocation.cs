/*
 * Moves client funds between products. Each request is recorded in the PG database and in an ODIN
 * database: always on the product 1 withdrawal path, and otherwise only when the user's OdinUser
 * flag is set. The request is then either sent to an order manager as a fixed-size binary queue
 * message or moved directly with stored procedures. GenerateBytes builds that message from the
 * instance's properties, so they must be filled before SendDataToOMS or SendRequestToOMS runs, and
 * one instance should serve one request at a time. Request writes run inside explicit transactions
 * that are rolled back when a step throws, and CheckResponse then polls for the manager's answer.
 */
using System;
using System.Text;
using System.Data;
using MSMQHandler;
using LORVETRO.TradingBL;
using LORVETRO.GenericBL;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LORVETRO.PGBL.PGRMS
{
    /// <summary>
    /// An instance holds the values of one outgoing queue message in its fields, alongside
    /// stateless wrappers around individual stored procedures.
    /// </summary>
    public class clsPGFundAllocation
    {
        private string sDealerId;
        private string sGroupId;     
        private double dblCash;
        private double dblUtilizedAmount;
        private Int64 iPeriodicity;
        private string strManagerId;
        private string strClientRmsNo;
        private string strGWRmsNo;
        private string strDealercode;
        private string strErrMessage;
        /// <summary>
        /// Read from configuration when the instance is created. GenerateBytes parses it with
        /// Convert.ToInt32, so a non-numeric setting makes every message build throw
        /// FormatException.
        /// </summary>
        private string strAllocationMssgCode = PGConfigManager.PG_FUNDALLOC_MSGCODE;
        /// <summary>
        /// Scratch text for a query or procedure name, overwritten by several methods, so the value
        /// left here belongs to whichever method ran last.
        /// </summary>
        private string strQuery = "";

        /// <summary>
        /// Nothing is initialised here. GenerateBytes cannot encode a null string, so every string
        /// property must be set before a message is built.
        /// </summary>
        public clsPGFundAllocation()
        {
            
        }
        /// <summary>
        /// Written as ASCII from offset 0 of the message, ahead of the timestamp at offset 50.
        /// FundWithdrawal sets it to the trimmed OMIP, and FundAllocation sets it to the manager IP
        /// passed in.
        /// </summary>
        public string ManagerId
        {
            get { return strManagerId; }
            set { strManagerId = value; }
        }

        public string DealerId
        {
            get { return sDealerId; }
            set { sDealerId = value; }
        }

        public string GroupId
        {
            get { return sGroupId; }
            set { sGroupId = value; }
        }

        public string DealerCode
        {
            get { return strDealercode; }
            set { strDealercode = value; }
        }

        /// <summary>
        /// Written as the last, variable-length field of the message. Both fund methods set it to
        /// an empty string, which leaves the tail of the record as zero bytes.
        /// </summary>
        public string ErrMessage
        {
            get { return strErrMessage; }
            set { strErrMessage = value; }
        }


        public Int64 Periodicity
        {
            get { return iPeriodicity; }
            set { iPeriodicity = value; }
        }

        /// <summary>
        /// Written as an 8-byte double. The fund methods store the request amount times 100 here
        /// and negate it for the FundAllocation debit leg, so 250.75 becomes 25075 or -25075.
        /// </summary>
        public double Amount
        {
            get { return dblCash; }
            set { dblCash = value; }
        }

        public double UtilizedAmount
        {
            get { return dblUtilizedAmount; }
            set { dblUtilizedAmount = value; }
        }

        public string ClientRmsNo
        {           
            get { return strClientRmsNo; }
            set { strClientRmsNo = value; }
        }

        /// <summary>
        /// In the fund methods this is the manager's dealer id and a reference joined by an
        /// underscore, so "AB" and "42" give "AB_42".
        /// </summary>
        public string GWRmsNo
        {
            get { return strGWRmsNo; }
            set { strGWRmsNo = value; }
        }
      

        /// <summary>
        /// Builds the queue message from the current property values, choosing the layout by
        /// manager version string. The fields sit at fixed offsets in a new, zero-filled array, so
        /// a string shorter than its slot is followed by zero bytes. ASCII encoding turns any
        /// non-ASCII character into '?'. A string longer than its slot runs into the next field,
        /// and a copy past the end of the array throws ArgumentException.
        /// </summary>
        private byte[] GenerateBytes(string strManagerVersion)
        {
            byte[] arrManagerId, arrCurTime, arrAllocationMssgCode;
            byte[] arrGroupId;
            byte[] arrDealerId, arrDealerCode;
            byte[] arrUtilizedCash, arrCash, arrClientRmsNo, arrGWRmsNo;
            byte[] arrPeriodicityVal;
            byte[] arrErrorCode;
            // Whole seconds elapsed since 1 January 1980, measured from the local clock; the cast
            // drops the fraction. The result is written as an 8-byte Int64.
            TimeSpan span = System.DateTime.Now.Subtract(new DateTime(1980, 1, 1));
            Int64 iSecs = (Int64)(span.TotalSeconds);
            byte[] arrRetBytes = null;

            // In this layout the periodicity is an Int16, so it takes 2 bytes at 112 and the
            // client reference starts at 114. Every later field sits 2 bytes earlier than in the
            // default layout, and the record is 439 bytes instead of 441.
            if (strManagerVersion == "9.1.0.5")
            {
                arrManagerId = ASCIIEncoding.ASCII.GetBytes(ManagerId);
                arrCurTime = BitConverter.GetBytes(iSecs);
                arrAllocationMssgCode = BitConverter.GetBytes(Convert.ToInt32(strAllocationMssgCode));           
                arrDealerId = ASCIIEncoding.ASCII.GetBytes(DealerId);
                arrGroupId = ASCIIEncoding.ASCII.GetBytes(GroupId);               
                arrDealerCode = ASCIIEncoding.ASCII.GetBytes(DealerCode);
                arrPeriodicityVal = BitConverter.GetBytes(Convert.ToInt16(this.Periodicity));
                arrClientRmsNo = ASCIIEncoding.ASCII.GetBytes(ClientRmsNo);
                arrGWRmsNo = ASCIIEncoding.ASCII.GetBytes(GWRmsNo);
                arrCash = BitConverter.GetBytes(Amount);
                arrUtilizedCash = BitConverter.GetBytes(UtilizedAmount);
                arrErrorCode = ASCIIEncoding.ASCII.GetBytes(strErrMessage);
                
                // Offsets for this version: manager id 0, time 50, message code 57, dealer id 74,
                // group 90, dealer code 106, periodicity 112, ClientRmsNo 114, GWRmsNo 140,
                // amounts at 166 and 174, error text from 182.
                arrRetBytes = new byte[439];
                Buffer.BlockCopy(arrManagerId, 0, arrRetBytes, 0, arrManagerId.Length);
                Buffer.BlockCopy(arrCurTime, 0, arrRetBytes, 50, arrCurTime.Length);
                Buffer.BlockCopy(arrAllocationMssgCode, 0, arrRetBytes, 57, arrAllocationMssgCode.Length);
                Buffer.BlockCopy(arrDealerId, 0, arrRetBytes, 74, arrDealerId.Length);
                Buffer.BlockCopy(arrGroupId, 0, arrRetBytes, 90, arrGroupId.Length);
                Buffer.BlockCopy(arrDealerCode, 0, arrRetBytes, 106, arrDealerCode.Length);
                Buffer.BlockCopy(arrPeriodicityVal, 0, arrRetBytes, 112, arrPeriodicityVal.Length);
                Buffer.BlockCopy(arrClientRmsNo, 0, arrRetBytes, 114, arrClientRmsNo.Length);
                Buffer.BlockCopy(arrGWRmsNo, 0, arrRetBytes, 140, arrGWRmsNo.Length);               
                Buffer.BlockCopy(arrCash, 0, arrRetBytes, 166, arrCash.Length);                                
                Buffer.BlockCopy(arrUtilizedCash, 0, arrRetBytes, 174, arrUtilizedCash.Length);
                Buffer.BlockCopy(arrErrorCode, 0, arrRetBytes, 182, arrErrorCode.Length);               
            }
            else if (strManagerVersion == "9.1.0.5++" || strManagerVersion == "10.0.0.2")
            {
                arrManagerId = ASCIIEncoding.ASCII.GetBytes(ManagerId);
                arrCurTime = BitConverter.GetBytes(iSecs);
                arrAllocationMssgCode = BitConverter.GetBytes(Convert.ToInt32(strAllocationMssgCode));               
                arrDealerId = ASCIIEncoding.ASCII.GetBytes(DealerId);
                arrGroupId = ASCIIEncoding.ASCII.GetBytes(GroupId);
                arrDealerCode = ASCIIEncoding.ASCII.GetBytes(DealerCode);
                arrPeriodicityVal = BitConverter.GetBytes(Convert.ToInt32(this.Periodicity));
                arrClientRmsNo = ASCIIEncoding.ASCII.GetBytes(ClientRmsNo);
                arrGWRmsNo = ASCIIEncoding.ASCII.GetBytes(GWRmsNo);               
                arrCash = BitConverter.GetBytes(Amount);
                arrUtilizedCash = BitConverter.GetBytes(UtilizedAmount);
                arrErrorCode = ASCIIEncoding.ASCII.GetBytes(strErrMessage);
               
                arrRetBytes = new byte[443];
                Buffer.BlockCopy(arrManagerId, 0, arrRetBytes, 0, arrManagerId.Length);
                Buffer.BlockCopy(arrCurTime, 0, arrRetBytes, 50, arrCurTime.Length);
                Buffer.BlockCopy(arrAllocationMssgCode, 0, arrRetBytes, 57, arrAllocationMssgCode.Length);               
                Buffer.BlockCopy(arrDealerId, 0, arrRetBytes, 76, arrDealerId.Length);
                Buffer.BlockCopy(arrGroupId, 0, arrRetBytes, 92, arrGroupId.Length);
                Buffer.BlockCopy(arrDealerCode, 0, arrRetBytes, 108, arrDealerCode.Length);
                Buffer.BlockCopy(arrPeriodicityVal, 0, arrRetBytes, 114, arrPeriodicityVal.Length);
                Buffer.BlockCopy(arrClientRmsNo, 0, arrRetBytes, 118, arrClientRmsNo.Length);
                Buffer.BlockCopy(arrGWRmsNo, 0, arrRetBytes, 144, arrGWRmsNo.Length);               
                Buffer.BlockCopy(arrCash, 0, arrRetBytes, 170, arrCash.Length);               
                Buffer.BlockCopy(arrUtilizedCash, 0, arrRetBytes, 178, arrUtilizedCash.Length);
                Buffer.BlockCopy(arrErrorCode, 0, arrRetBytes, 186, arrErrorCode.Length);               
            }
            else if (GenericConfigManager.MANAGER_VERSION_10XPLUS_LIST.ContainsKey(strManagerVersion))
            {
                arrManagerId = ASCIIEncoding.ASCII.GetBytes(ManagerId);
                arrCurTime = BitConverter.GetBytes(iSecs);
                arrAllocationMssgCode = BitConverter.GetBytes(Convert.ToInt32(strAllocationMssgCode));                
                arrDealerId = ASCIIEncoding.ASCII.GetBytes(DealerId);
                arrGroupId = ASCIIEncoding.ASCII.GetBytes(GroupId);
                arrDealerCode = ASCIIEncoding.ASCII.GetBytes(DealerCode);
                // The Int64 periodicity is written unchanged as 8 bytes at 114. ClientRmsNo
                // therefore moves to 122, the amounts to 174 and 182, the error text to 190, and
                // the record grows to 447 bytes.
                arrPeriodicityVal = BitConverter.GetBytes(this.Periodicity);
                arrClientRmsNo = ASCIIEncoding.ASCII.GetBytes(ClientRmsNo);
                arrGWRmsNo = ASCIIEncoding.ASCII.GetBytes(GWRmsNo);               
                arrCash = BitConverter.GetBytes(Amount);
                arrUtilizedCash = BitConverter.GetBytes(UtilizedAmount);
                arrErrorCode = ASCIIEncoding.ASCII.GetBytes(strErrMessage);
               
                arrRetBytes = new byte[447];
                Buffer.BlockCopy(arrManagerId, 0, arrRetBytes, 0, arrManagerId.Length);
                Buffer.BlockCopy(arrCurTime, 0, arrRetBytes, 50, arrCurTime.Length);
                Buffer.BlockCopy(arrAllocationMssgCode, 0, arrRetBytes, 57, arrAllocationMssgCode.Length);                
                Buffer.BlockCopy(arrDealerId, 0, arrRetBytes, 76, arrDealerId.Length);
                Buffer.BlockCopy(arrGroupId, 0, arrRetBytes, 92, arrGroupId.Length);
                Buffer.BlockCopy(arrDealerCode, 0, arrRetBytes, 108, arrDealerCode.Length);
                Buffer.BlockCopy(arrPeriodicityVal, 0, arrRetBytes, 114, arrPeriodicityVal.Length);
                Buffer.BlockCopy(arrClientRmsNo, 0, arrRetBytes, 122, arrClientRmsNo.Length);
                Buffer.BlockCopy(arrGWRmsNo, 0, arrRetBytes, 148, arrGWRmsNo.Length);               
                Buffer.BlockCopy(arrCash, 0, arrRetBytes, 174, arrCash.Length);               
                Buffer.BlockCopy(arrUtilizedCash, 0, arrRetBytes, 182, arrUtilizedCash.Length);
                Buffer.BlockCopy(arrErrorCode, 0, arrRetBytes, 190, arrErrorCode.Length);              
            }
            else
            {
                arrManagerId = ASCIIEncoding.ASCII.GetBytes(ManagerId);
                arrCurTime = BitConverter.GetBytes(iSecs);
                arrAllocationMssgCode = BitConverter.GetBytes(Convert.ToInt32(strAllocationMssgCode));                
                arrDealerId = ASCIIEncoding.ASCII.GetBytes(DealerId);
                arrGroupId = ASCIIEncoding.ASCII.GetBytes(GroupId);
                arrDealerCode = ASCIIEncoding.ASCII.GetBytes(DealerCode);
                arrPeriodicityVal = BitConverter.GetBytes(Convert.ToInt32(this.Periodicity));
                arrClientRmsNo = ASCIIEncoding.ASCII.GetBytes(ClientRmsNo);
                arrGWRmsNo = ASCIIEncoding.ASCII.GetBytes(GWRmsNo);               
                arrCash = BitConverter.GetBytes(Amount);
                arrUtilizedCash = BitConverter.GetBytes(UtilizedAmount);
                arrErrorCode = ASCIIEncoding.ASCII.GetBytes(strErrMessage);
               
                arrRetBytes = new byte[441];
                Buffer.BlockCopy(arrManagerId, 0, arrRetBytes, 0, arrManagerId.Length);
                Buffer.BlockCopy(arrCurTime, 0, arrRetBytes, 50, arrCurTime.Length);
                Buffer.BlockCopy(arrAllocationMssgCode, 0, arrRetBytes, 57, arrAllocationMssgCode.Length);               
                Buffer.BlockCopy(arrDealerId, 0, arrRetBytes, 74, arrDealerId.Length);
                Buffer.BlockCopy(arrGroupId, 0, arrRetBytes, 90, arrGroupId.Length);
                Buffer.BlockCopy(arrDealerCode, 0, arrRetBytes, 106, arrDealerCode.Length);
                Buffer.BlockCopy(arrPeriodicityVal, 0, arrRetBytes, 112, arrPeriodicityVal.Length);
                Buffer.BlockCopy(arrClientRmsNo, 0, arrRetBytes, 116, arrClientRmsNo.Length);
                Buffer.BlockCopy(arrGWRmsNo, 0, arrRetBytes, 142, arrGWRmsNo.Length);               
                Buffer.BlockCopy(arrCash, 0, arrRetBytes, 168, arrCash.Length);                                
                Buffer.BlockCopy(arrUtilizedCash, 0, arrRetBytes, 176, arrUtilizedCash.Length);
                Buffer.BlockCopy(arrErrorCode, 0, arrRetBytes, 184, arrErrorCode.Length);             
            }
            return arrRetBytes;
        }

        private void PrepareCommand(SqlCommand objCmd, string strCommandText, params object[] arrValues)
        {
            objCmd.CommandText = strCommandText;
            objCmd.Parameters.Clear();
            for (int i = 0; i < arrValues.Length; i++)
            {
                objCmd.Parameters.AddWithValue("@p" + i, arrValues[i] ?? DBNull.Value);
            }
        }

        /// <summary>
        /// Serialises the current properties using the user's manager version and writes the bytes
        /// to the user's PG queue path. Any exception, whether from building the message or from
        /// writing it, is logged and turned into false, so callers must check the result.
        /// </summary>
        public bool SendDataToOMS(User objUser)
        {
            try
            {
                byte[] arrBytes = GenerateBytes(objUser.ManagerVersion);

                // A new writer is created for every message, using the queue path taken from the
                // user's info.
                OrdrEQueuewriter fdWriter = new OrdrEQueuewriter(objUser.UserInfo.PGMsmqpath, MessageFormat.Binary, 0);
                fdWriter.WriteMessage(arrBytes);
               
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "SendDataToOMS", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Product code 0 asks the procedure for flag A, and any other code for flag S. The result
        /// is the first row's nAmount converted to double.
        /// </summary>
        public double ProductBalance(string strOdinConnection, string strUserId, int iProductCode)
        {
            try
            {
                Database odinDB = DatabaseFactory.CreateDatabase(strOdinConnection, true);
                string strFlag = "S";
                if (iProductCode == 0)
                    strFlag = "A";
                else
                    strFlag = "S";


                strQuery = "stp_PGGetProductBalance";
                return Convert.ToDouble(odinDB.ExecuteDataSet(strQuery, iProductCode, strUserId, strFlag).Tables[0].Rows[0]["nAmount"].ToString());
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "ProductBalance", e.ToString());
                return -1.00;
            }
        }

        /// <summary>
        /// Works like the three-argument overload, but passes the group id to the procedure as a
        /// fifth argument after the flag.
        /// </summary>
        public double ProductBalance(string strOdinConnection, string strUserId, int iProductCode, string strGroupId)
        {
            try
            {
                Database odinDB = DatabaseFactory.CreateDatabase(strOdinConnection, true);
                string strFlag = "S";
                if (iProductCode == 0)
                    strFlag = "A";
                else
                    strFlag = "S";


                strQuery = "stp_PGGetProductBalance";
                return Convert.ToDouble(odinDB.ExecuteDataSet(strQuery, iProductCode, strUserId, strFlag, strGroupId).Tables[0].Rows[0]["nAmount"].ToString());
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "ProductBalance", e.ToString());
                return -1.00;
            }
        }

        /// <summary>
        /// Records a withdrawal request in both the PG and ODIN databases, then either notifies the
        /// order manager (equity, product "1") or moves the funds directly (any other product). It
        /// returns "Y" when every step went through. Errors caught by the inner catch are logged,
        /// rolled back and rethrown, so they end in "N", as does a message that can't be queued.
        /// </summary>
        public string FundWithdrawal(User objUser, string strTxnRefNo, string strOdinConnection, string strPGConnection, string strWAConnection, string strFromProductCode, string strToProductCode, double dblAmount)
        {
            string strReturn = "";
            try
            {
                string strOMQuery = "";
                // Each database gets a connection and a transaction opened before the inner try.
                // The finally block below closes both connections whether the inner steps succeed
                // or fail.
                SqlConnection objODINSqlConn = new SqlConnection();
                SqlCommand objODINCommand = new SqlCommand();
                objODINSqlConn.ConnectionString = strOdinConnection;
                objODINSqlConn.Open();
                SqlTransaction objODINTrans = objODINSqlConn.BeginTransaction();
                objODINCommand.Connection = objODINSqlConn;
                // A timeout of 0 lets a command wait without limit, so a blocked procedure keeps
                // the request and its connections open.
                objODINCommand.CommandTimeout = 0;
                objODINCommand.Transaction = objODINTrans;

                SqlConnection objSqlConn = new SqlConnection();
                SqlCommand objCommand = new SqlCommand();
                objSqlConn.ConnectionString = strPGConnection;
                objSqlConn.Open();
                SqlTransaction objTran = objSqlConn.BeginTransaction();
                objCommand.Connection = objSqlConn;
                objCommand.CommandTimeout = 0;
                objCommand.Transaction = objTran;
               

                // Amounts are stored and sent multiplied by 100, so 1234.56 becomes 123456. The
                // result stays a double and is not rounded.
                dblAmount = dblAmount * 100;
                try
                {
                    if (strFromProductCode == "1")
                    {
                        ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 9: " + objUser.UserInfo.OMIP);
                        Database db = DatabaseFactory.CreateDatabase(strWAConnection, true);
                        // When the procedure returns no row, the null result makes ToString throw.
                        // Both transactions are then rolled back and the method returns N.
                        string strManagerDealerId = db.ExecuteScalar("stp_GetManagerDealerID", objUser.UserInfo.OMIP).ToString();

                        // A non-numeric product code throws FormatException here, before anything
                        // is written.
                        int iFromProd = Convert.ToInt32(strFromProductCode);
                        int iToProd = Convert.ToInt32(strToProductCode);

                        // SendDataToOMS reads these properties through GenerateBytes, so they must
                        // all be set before the send below.
                        DealerId = objUser.UserId;
                        GroupId = objUser.GroupId;
                        ClientRmsNo = strTxnRefNo.Trim();
                        GWRmsNo = strManagerDealerId + "_" + strTxnRefNo;
                        Amount = dblAmount;
                        UtilizedAmount = 0;
                        // The periodicity is looked up for this user and manager version.
                        // GenerateBytes later narrows it to the width that version uses.
                        Periodicity = CommonMethods.GetAllExchangeCombinedPeriodicity(strPGConnection, objUser.UserId, objUser.ManagerVersion);                       

                        ManagerId = objUser.UserInfo.OMIP.Trim();
                        // Set to empty strings rather than left null, because GenerateBytes cannot
                        // encode null.
                        DealerCode = "";
                        ErrMessage = "";

                        // The same insert with the same values runs on the PG and ODIN
                        // transactions. On this path the ODIN write happens regardless of the
                        // OdinUser flag.
                        strOMQuery = "Exec stp_PGInsertFundWithdrawalRequest @p0, @p1, @p2, @p3, @p4, @p5, @p6";
                        object[] arrInsertParams = new object[] { iFromProd, iToProd, objUser.UserId, dblAmount, strTxnRefNo, objUser.UserId, objUser.GroupId };

                        ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 11: Amount - " + dblAmount.ToString());
                        PrepareCommand(objCommand, strOMQuery, arrInsertParams);
                        objCommand.ExecuteNonQuery();
                        PrepareCommand(objODINCommand, strOMQuery, arrInsertParams);
                        objODINCommand.ExecuteNonQuery();
                        // Both transactions are committed only after the queue message is sent. A
                        // queue failure throws, so the catch below rolls the request rows back.
                        ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 12: Before sending data to OMS");
                        if (!SendDataToOMS(objUser))
                        {
                            throw new Exception("The withdrawal request could not be sent to the order manager.");
                        }
                        ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 13: After sending data to OMS");
                        objODINTrans.Commit();
                        objTran.Commit();

                    }

                    else
                    {
                        string strManagerType = "";
                        // The manager type only labels the log entry: code 2 is MF, and every
                        // other code except 1 is IPO.
                        if (strFromProductCode == "2")
                        {
                            strManagerType = "MF";
                        }
                        else
                        {
                            strManagerType = "IPO";
                        }
                        ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 12: Other Product - " + strManagerType);
                        strOMQuery = "Exec stp_PGInsertFundWithdrawalRequest @p0, @p1, @p2, @p3, @p4, @p5, @p6";
                        // Here the product codes are passed as strings, and each ODIN write
                        // depends on the user's OdinUser flag.
                        object[] arrInsertParams = new object[] { strFromProductCode, strToProductCode, objUser.UserId.Trim(), dblAmount, strTxnRefNo, objUser.UserId, objUser.GroupId };
                        objCommand.CommandType = CommandType.Text;
                        PrepareCommand(objCommand, strOMQuery, arrInsertParams);
                        objCommand.ExecuteNonQuery();

                        if (objUser.OdinUser)
                        {
                            PrepareCommand(objODINCommand, strOMQuery, arrInsertParams);
                            objODINCommand.ExecuteNonQuery();
                        }
                        // After the request row is recorded, stp_PGMoveFunds moves the funds, with
                        // the literal FA as its sixth argument.
                        strOMQuery = "Exec stp_PGMoveFunds @p0, @p1, @p2, @p3, @p4, 'FA', @p5, @p6";
                        object[] arrMoveParams = new object[] { strFromProductCode, strToProductCode, objUser.UserId.Trim(), dblAmount, strTxnRefNo, objUser.UserId.Trim(), objUser.GroupId };
                        PrepareCommand(objCommand, strOMQuery, arrMoveParams);
                        objCommand.ExecuteNonQuery();

                        // The ODIN transaction is committed only for ODIN users. For other users
                        // nothing was written to it, and closing its connection in the finally
                        // block discards it.
                        if (objUser.OdinUser)
                        {
                            PrepareCommand(objODINCommand, strOMQuery, arrMoveParams);
                            objODINCommand.ExecuteNonQuery();
                            objODINTrans.Commit();
                        }
                        objTran.Commit();
                    }
                }
                catch (Exception E)
                {
                    ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 13: Error - " + E.ToString());
                    ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundWithdrawal", E.ToString());
                    // Both transactions are rolled back, and the exception is rethrown so the
                    // outer catch records N.
                    objODINTrans.Rollback();
                    objTran.Rollback();
                    throw;
                }
                finally
                {
                    // Commands and connections are released here on both success and failure,
                    // before the outer catch runs.
                    objODINCommand.Dispose();
                    if (objODINSqlConn.State != ConnectionState.Closed)
                    {
                        objODINSqlConn.Close();
                    }
                    objODINSqlConn.Dispose();

                    objCommand.Dispose();
                    if (objSqlConn.State != ConnectionState.Closed)
                    {
                        objSqlConn.Close();
                    }
                    objSqlConn.Dispose();
                    ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 14: Finally");
                    ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 15: Finally - " + strReturn);
                }

                // This line is reached only when the inner block completed without an error.
                strReturn = "Y";
            }
            catch (Exception e)
            {
                // Any failure lands here and returns N, whether it came from opening a connection
                // or is the rethrown inner error.
                ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 16: " + e.ToString());
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundWithdrawal", e.ToString());
                strReturn = "N";
            }
            return strReturn;
        }

        /// <summary>
        /// Allocates funds from one product to another. Unless both codes are 7 or 8, it checks
        /// that the manager is up and records the request. It then queues a debit message for each
        /// periodicity mapped to the source product and a credit message for each periodicity
        /// mapped to the target, sending nothing for code 7 or 8. When both codes are 7 or 8, it
        /// records the request and moves the funds directly. Errors inside its try become N, but a
        /// failure opening either connection reaches the caller.
        /// </summary>
        public string FundAllocation(User objUser, string strTxnRefNo, string strOdinConnection, string strPGConnection, string strWAConnection, string strManagerIp, string strFromProductCode, string strToProductCode, double dblAmount)
        {
            SqlConnection objODINSqlConn = new SqlConnection();
            SqlCommand objODINCommand = new SqlCommand();
            SqlTransaction objODINTrans = null;
            string strReturn = string.Empty;

            // The ODIN connection is opened only for ODIN users; otherwise it stays closed and
            // objODINTrans stays null. That is why every later ODIN step checks OdinUser again.
            if (objUser.OdinUser)
            {
                objODINSqlConn.ConnectionString = objUser.UserInfo.OMConString;

                objODINSqlConn.Open();
                objODINTrans = objODINSqlConn.BeginTransaction();
                objODINCommand.Connection = objODINSqlConn;
                objODINCommand.CommandTimeout = 0;
                objODINCommand.Transaction = objODINTrans;
            }


            SqlConnection objSqlConn = new SqlConnection();
            SqlCommand objCommand = new SqlCommand();
            objSqlConn.ConnectionString = objUser.UserInfo.PGWDBConString;
            objSqlConn.Open();
            SqlTransaction objTran = objSqlConn.BeginTransaction();
            objCommand.Connection = objSqlConn;
            objCommand.CommandTimeout = 0;
            objCommand.Transaction = objTran;



            // Passed to stp_GetUniqueID to draw a fresh id for each credit message;
            // UniqueRefrenceNo passes the same value.
            int iUnqRefNo = 12;

            try
            {
                string strClientRefNo = strTxnRefNo;

                strQuery = " Exec stp_GetManagerDealerID '" + strManagerIp + "' ";
                Database db = DatabaseFactory.CreateDatabase(strWAConnection, true);
                // The manager's dealer id becomes the prefix of every GWRmsNo. A null result
                // leaves the prefix empty, so the reference starts with the underscore.
                object result = db.ExecuteScalar("stp_GetManagerDealerID", objUser.UserInfo.OMIP);                

                string strGWRefNo = string.Empty;
                if (result != null)
                {
                    strGWRefNo = result.ToString();
                }


                // A non-numeric product code throws here, before anything is written, and ends in
                // rollback and N.
                int iFromProd = Convert.ToInt32(strFromProductCode);
                int iToProd = Convert.ToInt32(strToProductCode);                
                // Scaled by 100 as in FundWithdrawal, so 250.75 becomes 25075.
                dblAmount = dblAmount * 100;
                bool blRetVal = false;

                // The queued path runs unless both codes are 7 or 8. A move from 7 to 8 goes to
                // the direct move below. A move from 1 to 7 is queued, but only the source side
                // sends a message, because the target is 7.
                if ((strFromProductCode != "7" && strFromProductCode != "8") || (strToProductCode != "7" && strToProductCode != "8"))
                {
                    // Any status other than 0 stops here with N, including the -1 that
                    // GetManagerStatus returns on error. Returning from inside the try still runs
                    // the finally block, which closes both connections before anything has been
                    // written.
                    if (GetManagerStatus(objUser.UserInfo.WEBADMINConString, strManagerIp) != "0")
                    {
                        ErrorLog.WriteLog("clsPGFundAllocation", "FundAllocation", "NetNet service is not running");
                        strReturn = "N";
                        return strReturn;
                    }

                    // The source leg is sent as a negative amount and the target leg as a positive
                    // one, for example -25075 and 25075.
                    double dblDebitAmount = -1 * dblAmount;
                    string strLogMessage = string.Empty;

                    // Returns one row for each periodicity mapped to the source product for this
                    // manager version, and each row produces one debit message. The mapping is
                    // read through the configured PG connection string, outside both transactions.
                    DataSet dsPeriodicity = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteDataSet("stp_GetMappedPeriodicity", strFromProductCode, objUser.ManagerVersion);
                    if (dsPeriodicity != null)
                    {
                        // The properties are set on every pass because GenerateBytes reads them
                        // when SendDataToOMS runs. Only Periodicity changes from row to row.
                        for (int iPeriodicity = 0; iPeriodicity < dsPeriodicity.Tables[0].Rows.Count; iPeriodicity++)
                        {
                            DealerId = objUser.UserId;
                            GroupId = objUser.GroupId;
                            ClientRmsNo = strClientRefNo.Trim();
                            GWRmsNo = strGWRefNo.Trim() + "_" + strClientRefNo.Trim();
                            Amount = dblDebitAmount;
                            UtilizedAmount = 0;
                            Periodicity = Convert.ToInt64(dsPeriodicity.Tables[0].Rows[iPeriodicity]["nPGPeriodicityId"].ToString());
                            ManagerId = strManagerIp;
                            DealerCode = "";
                            ErrMessage = "";

                            strLogMessage = "DealerId-" + objUser.UserId + " :: GroupId-" + objUser.GroupId + " :: ClientRmsNo-" + strClientRefNo.Trim() + " :: GWRmsNo-" + strGWRefNo.Trim() + "_" + strClientRefNo.Trim() + " :: Amount-" + dblDebitAmount.ToString() + " :: UtilizedAmount-0 :: Periodicity-" + dsPeriodicity.Tables[0].Rows[iPeriodicity]["nPGPeriodicityId"].ToString() + " :: ManagerId-" + strManagerIp + " :: DealerCode- :: ErrMessage- ";
                            ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", strLogMessage);


                            // The request row is written once, on the first periodicity, inside
                            // both transactions. With no mapped rows nothing is written or sent,
                            // and blRetVal stays false.
                            if (iPeriodicity == 0)
                            {
                                strQuery = "Exec stp_PGInsertFundWithdrawalRequest @p0, @p1, @p2, @p3, @p4, @p5, @p6";
                                object[] arrInsertParams = new object[] { iFromProd, iToProd, objUser.UserId, dblAmount, strTxnRefNo, objUser.UserId, objUser.GroupId };
                                PrepareCommand(objCommand, strQuery, arrInsertParams);
                                objCommand.ExecuteNonQuery();

                                if (objUser.OdinUser)
                                {
                                    PrepareCommand(objODINCommand, strQuery, arrInsertParams);
                                    objODINCommand.ExecuteNonQuery();
                                }

                            }

                            // blRetVal holds the result of the latest row's send, and a source
                            // code of 7 or 8 counts as success without any message.
                            if (strFromProductCode != "7" && strFromProductCode != "8")
                            {
                                blRetVal = SendDataToOMS(objUser);
                            }
                            else
                            {
                                blRetVal = true;
                            }
                        }
                    }

                    // The credit leg runs only when the debit leg ended in success. It keeps
                    // DealerId, GroupId, ClientRmsNo and the other properties from the debit loop,
                    // and changes only GWRmsNo, Amount and Periodicity.
                    if (blRetVal)
                    {
                        dsPeriodicity = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteDataSet("stp_GetMappedPeriodicity", strToProductCode, objUser.ManagerVersion);
                        if (dsPeriodicity != null)
                        {
                            for (int iPeriodicity = 0; iPeriodicity < dsPeriodicity.Tables[0].Rows.Count; iPeriodicity++)
                            {
                                // Each credit message gets a fresh id drawn inside the PG
                                // transaction, so its GWRmsNo is the dealer id and that id joined
                                // by an underscore. PrepareCommand with no values only clears the
                                // previous insert parameters.
                                strQuery = "Exec stp_GetUniqueID " + iUnqRefNo + " ";
                                PrepareCommand(objCommand, strQuery);
                                string strReqInd = objCommand.ExecuteScalar().ToString();

                                GWRmsNo = strGWRefNo.Trim() + "_" + strReqInd.Trim();
                                Amount = dblAmount;
                                Periodicity = Convert.ToInt64(dsPeriodicity.Tables[0].Rows[iPeriodicity]["nPGPeriodicityId"].ToString());

                                strLogMessage = "DealerId-" + objUser.UserId + " :: GroupId-" + objUser.GroupId + " :: ClientRmsNo-" + strClientRefNo.Trim() + " :: GWRmsNo-" + strGWRefNo + "_" + strClientRefNo.Trim() + " :: Amount-" + dblAmount.ToString() + " :: UtilizedAmount-0 :: Periodicity-" + dsPeriodicity.Tables[0].Rows[iPeriodicity]["nPGPeriodicityId"].ToString() + " :: ManagerId-" + strManagerIp + " :: DealerCode- :: ErrMessage- ";

                                ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", strLogMessage);

                                // As in the debit loop, a target code of 7 or 8 counts as success
                                // without any message, and the latest row's send decides blRetVal.
                                if (strToProductCode != "7" && strToProductCode != "8")
                                {
                                    blRetVal = SendDataToOMS(objUser);
                                }
                                else
                                {
                                    blRetVal = true;
                                }
                                Int32 iFVLoopsCounter = Convert.ToInt32(PGConfigManager.PG_FVLOOPS_COUNTER.Trim());
                            }

                        }

                    }

                    if (blRetVal)
                    {
                        strLogMessage = "Request for Allocating Funds has been successfully sent.";
                        ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", strLogMessage);
                        strReturn = "Y";
                    }
                    else
                    {
                        strLogMessage = "Error occurred, while Allocating Funds";
                        ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", strLogMessage);
                        strReturn = "N";
                    }
                }

                else
                {
                    // Both codes are 7 or 8, so the request is recorded and the funds moved
                    // directly, with no manager check and no message.
                    strQuery = "Exec stp_PGInsertFundWithdrawalRequest @p0, @p1, @p2, @p3, @p4, @p5, @p6";
                    object[] arrInsertParams = new object[] { iFromProd, iToProd, objUser.UserId, dblAmount, strClientRefNo, objUser.UserId, objUser.GroupId };

                    PrepareCommand(objCommand, strQuery, arrInsertParams);
                    objCommand.ExecuteNonQuery();

                    if (objUser.OdinUser)
                    {
                        PrepareCommand(objODINCommand, strQuery, arrInsertParams);
                        objODINCommand.ExecuteNonQuery();
                    }

                    strQuery = "Exec stp_PGMoveFunds @p0, @p1, @p2, @p3, @p4, 'FA', @p5, @p6";
                    object[] arrMoveParams = new object[] { iFromProd, iToProd, objUser.UserId, dblAmount, strClientRefNo, objUser.UserId, objUser.GroupId };

                    PrepareCommand(objCommand, strQuery, arrMoveParams);
                    objCommand.ExecuteNonQuery();

                    if (objUser.OdinUser)
                    {
                        PrepareCommand(objODINCommand, strQuery, arrMoveParams);
                        objODINCommand.ExecuteNonQuery();
                    }

                    blRetVal = true;

                }

                // Both transactions are committed whenever no exception was thrown, even when a
                // send returned false. In that case the rows stay written and the method returns
                // N.
                if (objUser.OdinUser)
                {
                    objODINTrans.Commit();

                }
                objTran.Commit();
                if (blRetVal)
                {
                    ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", "Request for Allocating Funds has been successfully sent");
                    strReturn = "Y";
                }
                else
                {
                    ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", "Error occurred, while Allocating Funds");
                    strReturn = "N";
                }
            }

            catch (Exception e)
            {
                // Any exception after the connections opened rolls back the ODIN transaction for
                // ODIN users, and always the PG one. The method then returns N without rethrowing.
                if (objUser.OdinUser)
                {
                    objODINTrans.Rollback();

                }
                objTran.Rollback();
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "FundAllocation", "Error occured, while Allocating Funds: " + e.ToString());
                strReturn = "N";
            }
            finally
            {
                // Cleanup runs on every exit, including the early return. The ODIN connection is
                // closed only if it was opened.
                objODINCommand.Dispose();
                if (objODINSqlConn.State != ConnectionState.Closed)
                {
                    objODINSqlConn.Close();
                }
                objODINSqlConn.Dispose();

                objCommand.Dispose();
                if (objSqlConn.State != ConnectionState.Closed)
                {
                    objSqlConn.Close();
                }
                objSqlConn.Dispose();
            }

            return strReturn;
        }

        /// <summary>
        /// Polls the ODIN database for the answer to the given transaction. It returns Y as soon as
        /// stp_GetPGTransactionId returns 1, or N after the configured number of tries. On N it
        /// also records an error row in the PG database.
        /// </summary>
        public string CheckResponse(string sTranReqID, string strOdinConnection, string strPGConnection)
        {
            try
            {
                // The loop waits 500 ms before each check, so a counter of 10 allows about 5
                // seconds. A counter of 0 or less skips the loop and returns an empty string
                // without recording an error row.
                Int32 counter = Convert.ToInt32(PGConfigManager.PG_FALOOPS_COUNTER);
                String strCheckFundAllocationMsg = "";
                int i;
                Int32 iCheckIntervalInms = 500;

                Database db = DatabaseFactory.CreateDatabase(strOdinConnection, true);
                ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 18 - Transaction ID - " + sTranReqID);


                for (i = 0; i < counter; i++)
                {
                    int iSPError = 0;
                    string strError = "";

                    System.Threading.Thread.Sleep(iCheckIntervalInms);
                    // A null result makes ToString below throw. The outer catch then returns N
                    // without recording the error row.
                    object objResult = db.ExecuteScalar("stp_GetPGTransactionId", sTranReqID.Trim());
                    ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 19 - Check Transaction Error - " + strError);
                    if (iSPError == 0)
                    {
                        if (objResult.ToString().Trim() == "1")
                        {
                            strCheckFundAllocationMsg = "Y";
                            break;
                        }
                        else
                        {
                            strCheckFundAllocationMsg = "N";
                        }
                    }
                    else
                    {
                        strCheckFundAllocationMsg = "E";
                        break;
                    }
                }

                try
                {
                    // The error row is written only when every check returned something other than
                    // 1. A failure while writing it is logged and does not change the N returned.
                    if (strCheckFundAllocationMsg.Trim() == "N")
                    {


                        Database pgDB = DatabaseFactory.CreateDatabase(strPGConnection, true);
                        pgDB.ExecuteNonQuery("stp_InsertPGOMSError", sTranReqID.Trim());

                    }
                }
                catch (Exception e)
                {
                    ErrorLog.WriteLog("RMSComp", "CheckResponse", e.ToString());
                }

                return strCheckFundAllocationMsg;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("ProcessSendData.aspx", "Page_Load", "Step 20 - Check Transaction Error - " + e.ToString());
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "CheckResponse", e.ToString().Trim());
                return "N";
            }
        }

        /// <summary>
        /// Flag Y calls the procedure with the user id alone; any other flag, including null, is
        /// passed as a second argument. On failure the error is logged and an empty table with no
        /// columns is returned.
        /// </summary>
        public DataTable PGPrioritySettings(string strPGConnection, string strUserId, string strFlag)
        {
            DataTable dtbl = new DataTable();
            try
            {
                Database db = DatabaseFactory.CreateDatabase(strPGConnection, true);
                if (strFlag == "Y")
                {
                    dtbl = db.ExecuteDataSet("stp_GetPGPrioritySettings", strUserId).Tables[0];
                }
                else
                {
                    dtbl = db.ExecuteDataSet("stp_GetPGPrioritySettings", strUserId, strFlag).Tables[0];
                }


                return dtbl;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "PGPrioritySettings", ex.ToString());
                return dtbl;
            }
        }

        /// <summary>
        /// Passes the user id, flag and group id in that order, whatever the flag is. Errors return
        /// an empty table.
        /// </summary>
        public DataTable PGPrioritySettings(string strPGConnection, string strUserId, string strFlag, string strGroupId)
        {
            DataTable dtbl = new DataTable();
            try
            {
                Database db = DatabaseFactory.CreateDatabase(strPGConnection, true);
                dtbl = db.ExecuteDataSet("stp_GetPGPrioritySettings", strUserId, strFlag, strGroupId).Tables[0];
                return dtbl;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "PGPrioritySettings", e.ToString());
                return dtbl;
            }
        }


        /// <summary>
        /// Returns the sStatus of the first row for the manager, or -1 when anything fails or no
        /// row exists. FundAllocation treats only 0 as running and passes its web admin connection
        /// string here.
        /// </summary>
        public string GetManagerStatus(string strPGConnection, string strManagerIp)
        {
            try
            {
                Database pgDB = DatabaseFactory.CreateDatabase(strPGConnection, true);
                strQuery = "stp_GetManagerStatus";

                return pgDB.ExecuteDataSet(strQuery, strManagerIp).Tables[0].Rows[0]["sStatus"].ToString();
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "GetManagerStatus", e.ToString());
                return "-1";
            }
        }

        /// <summary>
        /// Draws the next id from stp_GetUniqueID with the argument 12. It returns an empty string
        /// on failure, including when the result is null.
        /// </summary>
        public string UniqueRefrenceNo(string strPGConnection)
        {
            try
            {
                Database pgDB = DatabaseFactory.CreateDatabase(strPGConnection, true);
                object objRefNo = pgDB.ExecuteScalar("stp_GetUniqueID", "12");
                return objRefNo.ToString();
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "UniqueRefrenceNo", e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Passes every filter straight to the procedure in the declared order, with the date
        /// values forwarded as Int64 unchanged. Errors return an empty table.
        /// </summary>
        public DataTable GetFundWithdrawalRequests(string strPGConnection, string strClientId, string strGroupId, 
            Int64 nFromDate, Int64 nToDate, string strStatus, int bAdminUser, int iRecordCount)
        {
            DataTable dtbl = new DataTable();
            try
            {
                Database db = DatabaseFactory.CreateDatabase(strPGConnection, true);
                dtbl = db.ExecuteDataSet("stp_PGGetFundsWithdrawalRequests", strClientId, strGroupId, nFromDate, nToDate, 
                    strStatus, bAdminUser, iRecordCount).Tables[0];
                return dtbl;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "GetFundWithdrawalRequests", ex.ToString());
                return dtbl;
            }
        }

        /// <summary>
        /// The Database object is created outside the try, so an exception there reaches the caller
        /// instead of returning false. Only the procedure call is guarded.
        /// </summary>
        public bool UpdateFundWithdrawalStatus(string strPGConnection, string strClientId, string strTxnRefNo, string strStatus, int nAdminUser)
        {
            Database db = DatabaseFactory.CreateDatabase(strPGConnection, true);
            bool blResult = false;
            try
            {
                strQuery = "Exec stp_PGUpdateFundWithdrawalStatus '" + strClientId + "','" + strTxnRefNo + "','" + strStatus + "'," + nAdminUser;
                db.ExecuteNonQuery("stp_PGUpdateFundWithdrawalStatus", strClientId, strTxnRefNo, strStatus, nAdminUser);
                blResult = true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "UpdateFundWithdrawalStatus", e.ToString());
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// The result shows only whether the call threw, not how many rows were deleted. A
        /// reference that matches nothing still gives true.
        /// </summary>
        public bool DeleteFundAllocationRequest(string strPGConnection, string strTxnRefNo)
        {
            Database db = DatabaseFactory.CreateDatabase(strPGConnection, true);
            bool blResult = false;
            try
            {
                db.ExecuteNonQuery("stp_PGDeleteFundAllocation", strTxnRefNo);
                blResult = true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "DeleteFundAllocationRequest", e.ToString());
                blResult = false;
            }

            return blResult;
        }
            

        /// <summary>
        /// Runs the same status-update procedure as UpdateFundWithdrawalStatus, but against the
        /// given manager connection. As there, only the procedure call is inside the try.
        /// </summary>
        public bool UpdateFundWithdrawalStatusInManager(string strOMConnstring, string strClientId, string strTxnRefNo, 
            string strStatus, int nAdminUser)
        {
            Database db = DatabaseFactory.CreateDatabase(strOMConnstring, true);
            bool blResult = false;
            try
            {
                db.ExecuteNonQuery("stp_PGUpdateFundWithdrawalStatus", strClientId, strTxnRefNo, strStatus, nAdminUser);
                blResult = true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "UpdateFundWithdrawalStatusInManager", e.ToString());
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// Works like SendDataToOMS, but the manager version and queue path come from the template.
        /// This method sets no properties, so they must already hold the message's values.
        /// </summary>
        public bool SendRequestToOMS(SITemplate objTemplate)
        {
            try
            {
                byte[] arrBytes = GenerateBytes(objTemplate.ManagerVersion);

                OrdrEQueuewriter fdWriter = new OrdrEQueuewriter(objTemplate.PGMsmqpath, MessageFormat.Binary, 0);
                fdWriter.WriteMessage(arrBytes);



                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("clsPGFundAllocation.cs", "SendRequestToOMS", e.ToString());
                return false;
            }
        }          
    }
}
