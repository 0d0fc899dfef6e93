/*
 * Encodes pledge and unpledge quantity updates as fixed-layout binary messages, writes them to a
 * message queue, and declares plain request and response shapes for depository pledge calls. A
 * caller fills the properties of PledgeQtyUpdation and then calls SendDataToOMS. That method uses
 * PledgedQty and the four append/replace flags to decide which messages to send. GenerateDPBytes
 * encodes each one from the same shared property values, plus a position code, a collateral
 * quantity and a pledge quantity passed per message. GetPGDealerID is a separate database lookup,
 * and the static GenerateDPBytesOld encodes and sends one message from local values without
 * touching instance state. The remaining classes only carry properties, apart from one constructor
 * that sets defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LORVETRO.TradingBL;

using LORVETRO.GenericBL;
using System.Data.SqlClient;

namespace LORVETRO.PGBL.PledgeProcess
{
    /// <summary>
    /// Holds every value that goes into an outgoing message. SendDataToOMS builds all its messages
    /// from these same values; the messages differ only in the code and quantities it passes to
    /// GenerateDPBytes.
    /// </summary>
    public class PledgeQtyUpdation
    {
        /// <summary>
        /// strIndicator starts as an empty string, so ASCII encoding yields no bytes and its
        /// two-byte slot stays zero unless Indicator is set.
        /// </summary>
        private string strDealerCode, strDealerId, strGroupId, strISIN, strBenificiaryId, strInitiatorId, strInitiatorCode, strAlphaChar, strTimeStamp1, strErrorString, strManagerId,strIndicator="";
        /// <summary>
        /// iErrorCode is written twice per message: as a 4-byte value into a 2-byte header slot,
        /// and through ErrorCode as an Int16 in the inner block. iMsgLength is never read by
        /// GenerateDPBytes, which uses its own constant.
        /// </summary>
        private Int32 iMsgCode, iErrorCode,iErrorCode1, iMsgLength, iDPNewCollQty, iPOOLNewCollQty, iDPNewPledgelQty, iPOOLNewPledgelQty;
        /// <summary>
        /// When PledgedQty is zero or more, each flag adds one message. The flags are independent,
        /// so any combination from none to all four is accepted.
        /// </summary>
        private bool bDPCollAppend, bPOOLCollAppend, bDPCollReplace, bPOOLCollReplace;
        private Int32 iCVFValue;
        /// <summary>
        /// Copied as raw 8-byte doubles: CollateralPrice into the inner block at offset 104 and
        /// BuyPrice at 1150, both shifted by two when iDAIncVer is 2.
        /// </summary>
        double dblBuyPrice, dblCollateralPrice;
        /// <summary>
        /// The sign of iPledgedQty selects the unpledge path in SendDataToOMS, and its value is the
        /// pledge quantity in every replace message.
        /// </summary>
        int iHairCutPercent, iPledgedQty;
        /// <summary>
        /// Written only in the unpledge layout, into the four bytes left after the shortened
        /// error-text slot.
        /// </summary>
        private int _unpledgeReqId;
        /// <summary>
        /// Each property wraps the field above with no checks. String values are later
        /// ASCII-encoded into fixed-width slots, so length is limited only by the slot widths in
        /// GenerateDPBytes.
        /// </summary>
        public string DealerCode { get { return strDealerCode; } set { strDealerCode = value; } }
        public string DealerId { get { return strDealerId; } set { strDealerId = value; } }

        public string GroupId { get { return strGroupId; } set { strGroupId = value; } }
        public string ISIN { get { return strISIN; } set { strISIN = value; } }
        public string BenificiaryId { get { return strBenificiaryId; } set { strBenificiaryId = value; } }
        public string InitiatorId { get { return strInitiatorId; } set { strInitiatorId = value; } }
        public string InitiatorCode { get { return strInitiatorCode; } set { strInitiatorCode = value; } }
        public string AlphaChar { get { return strAlphaChar; } set { strAlphaChar = value; } }
        public string TimeStamp1 { get { return strTimeStamp1; } set { strTimeStamp1 = value; } }
        public string ErrorString { get { return strErrorString; } set { strErrorString = value; } }
        public string ManagerId { get { return strManagerId; } set { strManagerId = value; } }
        /// <summary>
        /// MsgCode, ErrorCode and ErrorCode1 are narrowed with Convert.ToInt16 during encoding, so
        /// values outside -32768..32767 make the build throw OverflowException, and SendDataToOMS
        /// then returns false.
        /// </summary>
        public Int32 MsgCode { get { return iMsgCode; } set { iMsgCode = value; } }
        public Int32 ErrorCode { get { return iErrorCode; } set { iErrorCode = value; } }
        public Int32 ErrorCode1 { get { return iErrorCode1; } set { iErrorCode1 = value; } }
        public Int32 MsgLength { get { return iMsgLength; } set { iMsgLength = value; } }

        /// <summary>
        /// The DP/POOL pairs feed different messages. The ...PledgelQty values go into append
        /// messages with collateral 0, while the ...CollQty values go into replace messages
        /// alongside PledgedQty.
        /// </summary>
        public Int32 DPNewCollQty { get { return iDPNewCollQty; } set { iDPNewCollQty = value; } }
        public Int32 DPNewPledgelQty { get { return iDPNewPledgelQty; } set { iDPNewPledgelQty = value; } }
        public Int32 POOLNewCollQty { get { return iPOOLNewCollQty; } set { iPOOLNewCollQty = value; } }
        public Int32 POOLNewPledgelQty { get { return iPOOLNewPledgelQty; } set { iPOOLNewPledgelQty = value; } }
        public bool IsDPCollAppend { get { return bDPCollAppend; } set { bDPCollAppend = value; } }
        public bool IsPOOLCollAppend { get { return bPOOLCollAppend; } set { bPOOLCollAppend = value; } }
        public bool IsDPCollReplace { get { return bDPCollReplace; } set { bDPCollReplace = value; } }
        public bool IsPOOLCollReplace { get { return bPOOLCollReplace; } set { bPOOLCollReplace = value; } }

        public Int32 CVFValue { get { return iCVFValue; } set { iCVFValue = value; } }
        public double BuyPrice { get { return dblBuyPrice; } set { dblBuyPrice = value; } }
        public string Indicator { get { return strIndicator; } set { strIndicator = value; } }
        public double CollateralPrice { get { return dblCollateralPrice; } set { dblCollateralPrice = value; } }
        public int HairCutPercent { get { return iHairCutPercent; } set { iHairCutPercent = value; } }
        public int PledgedQty { get { return iPledgedQty; } set { iPledgedQty = value; } }

        public int UnpledgeReqId { get => _unpledgeReqId; set => _unpledgeReqId = value; }

        /// <summary>
        /// Writes between one and four messages to the queue at strQueuePath, depending on the
        /// flags. A negative PledgedQty takes precedence: it sends one unpledge message and ignores
        /// all four flags. Returns false if creating the writer, building a message or writing to
        /// the queue throws; a message that fails to build is not sent.
        /// </summary>
        public bool SendDataToOMS(string strQueuePath, string strManagerVersion)
        {
            // One try covers writer creation and every write. A failure on the third message
            // leaves the first two on the queue, because nothing already written is withdrawn.
            try
            {
                MSMQHandler.OrdrEQueuewriter writer = new MSMQHandler.OrdrEQueuewriter(strQueuePath);
                // Example: PledgedQty -25 sends one message with code 0, collateral 0 and pledge
                // -25. The negative pledge value also makes GenerateDPBytes switch to the
                // UnpledgeReqId layout.
                if(PledgedQty < 0)
                {
                    byte[] DPData = GenerateDPBytes("0", 0, PledgedQty, strManagerVersion);
                    writer.WriteMessage(DPData);
                }
                else { 
                    // Example: with IsDPCollAppend and IsDPCollReplace set, DPNewPledgelQty 20,
                    // DPNewCollQty 30 and PledgedQty 50, two messages go out in this order. The
                    // first has code 0, collateral 0 and pledge 20; the second has code 1,
                    // collateral 30 and pledge 50.
                    if (IsDPCollAppend)
                    {
                        //First DP reply with 0
                        byte[] DPData = GenerateDPBytes("0", 0, DPNewPledgelQty, strManagerVersion);
                        writer.WriteMessage(DPData);
                    }

                    // POOL messages use codes 3 and 4 where DP messages use 0 and 1. The code
                    // becomes the first four bytes of the inner block and also the first field
                    // after ManagerId in the header.
                    if (IsPOOLCollAppend)
                    {
                        //First DP reply with 0
                        byte[] DPData = GenerateDPBytes("3", 0, POOLNewPledgelQty, strManagerVersion);
                        writer.WriteMessage(DPData);
                    }

                    // Replace messages carry PledgedQty as the pledge quantity, never
                    // DPNewPledgelQty or POOLNewPledgelQty.
                    if (IsDPCollReplace)
                    {
                        //Second DP reply with Collateral block Qty
                        byte[] DPData = GenerateDPBytes("1", DPNewCollQty, PledgedQty, strManagerVersion);
                        writer.WriteMessage(DPData);
                    }

                    if (IsPOOLCollReplace)
                    {
                        //Second DP reply with Collateral block Qty
                        byte[] DPData = GenerateDPBytes("4", POOLNewCollQty, PledgedQty, strManagerVersion);
                        writer.WriteMessage(DPData);
                    }
                }
                // If PledgedQty is zero or more and no flag is set, nothing is written and true is
                // still returned.
                return true;
            }
            catch(Exception ex)
            {
                // The exception is logged and not rethrown, so callers see only the false return.
                ErrorLog.WriteLog("PledgeQtyUpdation.cs", "SendDataToOMS", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                return false;
            }
        }

        /// <summary>
        /// Builds one quantity-update message as a fixed layout: an outer header, then the
        /// 1198-byte inner block bOldData. Integers and doubles are written with BitConverter, so
        /// byte order is the machine's, little-endian on .NET Framework on x86/x64. Strings are
        /// ASCII, so any non-ASCII character becomes '?'. If any step throws, the error is logged
        /// and rethrown, so no partly filled buffer is sent.
        /// </summary>
        private byte[] GenerateDPBytes(string strReplace, int iCollateralQty, int iPledgeQty, string strManagerVersion)
        {
            byte[] bData = null;
            byte[] bOldData = null;
            try
            {
                // This local hides the field of the same name, so every header carries 30007
                // whatever MsgLength holds. It is 4 bytes wide but gets a 2-byte slot; the next
                // copy overwrites its upper half.
                Int32 iMsgLength = 30007;
                // Written into a 2-byte header slot; the following InitiatorCode copy overwrites
                // the upper two of its four bytes.
                Int32 iListCollType = 1173;
                // The scrip quantity field is always zero in these messages.
                Int32 iScripQty = 0;
                string strNonStd = "Y";
                // Always 0, so the four ProgType bytes in the inner block are zero.
                int isScripIBLEligible = 0;
                int iDAIncVer = 0;
                // A listed manager version sets iDAIncVer to 2, which widens one header slot and
                // one inner slot by two bytes each and shifts every later offset by two. Example:
                // a listed version gives a detail length of 1198 and a 1287-byte buffer; otherwise
                // they are 1196 and 1283.
                if (GenericConfigManager.MANAGER_VERSION_INTEGRATED_10X_LIST.ContainsKey(strManagerVersion)) //9.1+ (Qty Update)
                {
                    iDAIncVer = 2;
                }
                // 1146 + 14 + 4 + 32 = 1196, plus iDAIncVer. It goes into the inner block as an
                // Int16 and into the header as an Int32 squeezed into a 2-byte slot.
                int eachScripDetailLength = 1146 + iDAIncVer + 14 + 4 + 32;
                // The header (76 + iDAIncVer bytes) plus the 1198-byte inner block fills 1274 +
                // iDAIncVer bytes. The last 9 bytes of bData, or 11 with iDAIncVer 2, therefore
                // stay zero.
                bData = new byte[1233 + iDAIncVer + iDAIncVer + 14 + 4 + 32];
                // The inner fields end at offset 1164, or 1166 with iDAIncVer 2, and the remaining
                // bytes stay zero. New arrays start zeroed, which is what pads short strings.
                bOldData = new byte[1198];

                byte[] bDAMsgL = System.BitConverter.GetBytes(iMsgLength);
                byte[] bDAListType = System.BitConverter.GetBytes(iListCollType);
                byte[] bDAErrCode = System.BitConverter.GetBytes(iErrorCode);

                // Encoding.ASCII.GetBytes throws on a null string. Only Indicator starts as "", so
                // ManagerId, AlphaChar, TimeStamp1, DealerCode, DealerId, GroupId, ISIN,
                // BenificiaryId, InitiatorId and ErrorString must all be set first. Otherwise the
                // message is not built and SendDataToOMS returns false.
                byte[] bDAManagerId = System.Text.Encoding.ASCII.GetBytes(ManagerId);//15                
                // strReplace must parse as an Int32; SendDataToOMS passes "0", "1", "3" or "4".
                byte[] bEXErrorPosition = System.BitConverter.GetBytes(System.Convert.ToInt32(strReplace));
                byte[] bDAAlphaChar = System.Text.Encoding.ASCII.GetBytes(AlphaChar);//3  
                byte[] bDAMsgCode = System.BitConverter.GetBytes(System.Convert.ToInt16(MsgCode));
                byte[] bDAMsgLen = System.BitConverter.GetBytes(System.Convert.ToInt16(ErrorCode));
                byte[] bDATimeStamp1 = System.Text.Encoding.ASCII.GetBytes(TimeStamp1);//9
                byte[] bUSERLT = System.BitConverter.GetBytes(System.Convert.ToInt16(eachScripDetailLength));
                // InitiatorCode must be numeric text. Its 4 bytes go into a slot 2 + iDAIncVer
                // wide: with iDAIncVer 0 the UserID copy then overwrites the upper two bytes, and
                // with 2 all four survive.
                byte[] bDALogTime = System.BitConverter.GetBytes(System.Convert.ToInt32(InitiatorCode));
                byte[] bUserID = System.Text.Encoding.ASCII.GetBytes(DealerCode);//6
                byte[] bDealerPAN = System.Text.Encoding.ASCII.GetBytes(DealerId); //16   
                byte[] bBranchID = System.Text.Encoding.ASCII.GetBytes(GroupId); //16              
                byte[] bISIN = System.Text.Encoding.ASCII.GetBytes(ISIN); //12     
                byte[] bBenfId = System.Text.Encoding.ASCII.GetBytes(BenificiaryId); //9
                byte[] bEntryId = System.Text.Encoding.ASCII.GetBytes(InitiatorId);//11                
                byte[] bScripQty = System.BitConverter.GetBytes(iScripQty);
                byte[] bCollQty = System.BitConverter.GetBytes(iCollateralQty);//currently collateral qty is pledged qty
                byte[] bCollPrice = System.BitConverter.GetBytes(CollateralPrice);

                byte[] bHairCutPercent = System.BitConverter.GetBytes(HairCutPercent);
                byte[] bNSEErrCode = System.BitConverter.GetBytes(System.Convert.ToInt16(ErrorCode1));
                byte[] bEXErrMsg = System.Text.Encoding.ASCII.GetBytes(ErrorString);
                byte[] bProgType = System.BitConverter.GetBytes(isScripIBLEligible);
                byte[] bEXEachScripDetail = System.BitConverter.GetBytes(eachScripDetailLength);
                byte[] bEXCVFValue = System.BitConverter.GetBytes(CVFValue);
                byte[] bEXBuyPrice = System.BitConverter.GetBytes(BuyPrice);
                byte[] bEXIndicator = System.Text.Encoding.ASCII.GetBytes(Indicator); // 2
                byte[] bEXNonStd = System.Text.Encoding.ASCII.GetBytes(strNonStd);//1
                
                // The sign of this argument, not the PledgedQty property, selects the inner layout
                // below. In SendDataToOMS the two are equal only on the unpledge path and in
                // replace messages.
                byte[] bPledgeQty = System.BitConverter.GetBytes(iPledgeQty);
                byte[] bUnpledgeReqId = BitConverter.GetBytes(UnpledgeReqId);
                //******************************************
                int iPtrC = 0;
                // Each BlockCopy writes its whole source array while iPtrC advances by the slot
                // width. A shorter value leaves zero padding, and a longer one spills into the
                // next slot, where the next copy overwrites it. A value running past the array end
                // makes BlockCopy throw ArgumentException.
                System.Buffer.BlockCopy(bEXErrorPosition, 0, bOldData, iPtrC, bEXErrorPosition.Length); iPtrC += 4;//00-3//00-3
                System.Buffer.BlockCopy(bDAAlphaChar, 0, bOldData, iPtrC, bDAAlphaChar.Length); iPtrC += 3;//02
                System.Buffer.BlockCopy(bDAMsgCode, 0, bOldData, iPtrC, bDAMsgCode.Length); iPtrC += 2;//04-05   
                System.Buffer.BlockCopy(bDAMsgLen, 0, bOldData, iPtrC, bDAMsgLen.Length); iPtrC += 2;//06-07
                System.Buffer.BlockCopy(bDATimeStamp1, 0, bOldData, iPtrC, bDATimeStamp1.Length); iPtrC += 9;//08-09-10-11-12-13-14-15-16
                System.Buffer.BlockCopy(bUSERLT, 0, bOldData, iPtrC, bUSERLT.Length); iPtrC += 2;//17-18                                                 
                System.Buffer.BlockCopy(bDALogTime, 0, bOldData, iPtrC, bDALogTime.Length); iPtrC += 2 + iDAIncVer;
                System.Buffer.BlockCopy(bUserID, 0, bOldData, iPtrC, bUserID.Length); iPtrC += 6;//18,19,20,21,22,23
                System.Buffer.BlockCopy(bDealerPAN, 0, bOldData, iPtrC, bDealerPAN.Length); iPtrC += 16;//23..39
                System.Buffer.BlockCopy(bBranchID, 0, bOldData, iPtrC, bBranchID.Length); iPtrC += 16;//40..55
                // ISIN gets a 14-byte slot, so a 12-character code leaves two zero bytes before
                // BenificiaryId.
                System.Buffer.BlockCopy(bISIN, 0, bOldData, iPtrC, bISIN.Length); iPtrC += 14;//56..71
                System.Buffer.BlockCopy(bBenfId, 0, bOldData, iPtrC, bBenfId.Length); iPtrC += 9;//72..80
                System.Buffer.BlockCopy(bEntryId, 0, bOldData, iPtrC, bEntryId.Length); iPtrC += 11;//80..91
                System.Buffer.BlockCopy(bScripQty, 0, bOldData, iPtrC, bScripQty.Length); iPtrC += 4;//96..99
                System.Buffer.BlockCopy(bCollQty, 0, bOldData, iPtrC, bCollQty.Length); iPtrC += 4; //100-103
                System.Buffer.BlockCopy(bCollPrice, 0, bOldData, iPtrC, bCollPrice.Length); iPtrC += 8; //104-111
                System.Buffer.BlockCopy(bHairCutPercent, 0, bOldData, iPtrC, bHairCutPercent.Length); iPtrC += 4; //112-115
                System.Buffer.BlockCopy(bNSEErrCode, 0, bOldData, iPtrC, bNSEErrCode.Length); iPtrC += 2;//116...117


                // In the unpledge layout the error-text slot shrinks from 1024 to 1020 bytes and
                // UnpledgeReqId takes the last four. ProgType therefore starts at offset 1142 in
                // both layouts, or 1144 with iDAIncVer 2. Error text longer than 1020 bytes has
                // its overflow overwritten by the id.
                if (iPledgeQty < 0)
                {
                    System.Buffer.BlockCopy(bEXErrMsg, 0, bOldData, iPtrC, bEXErrMsg.Length); iPtrC += 1020;//118..1137
                    System.Buffer.BlockCopy(bUnpledgeReqId, 0, bOldData, iPtrC, bUnpledgeReqId.Length); iPtrC += 4;//138...1141
                }
                else {

                    System.Buffer.BlockCopy(bEXErrMsg, 0, bOldData, iPtrC, bEXErrMsg.Length); iPtrC += 1024;//118..1141
                }
                // The trailing offset notes assume iDAIncVer 0; with 2, every field from UserID
                // onward sits two bytes later.
                System.Buffer.BlockCopy(bProgType, 0, bOldData, iPtrC, bProgType.Length); iPtrC += 4;//1142-1145
                System.Buffer.BlockCopy(bEXCVFValue, 0, bOldData, iPtrC, bEXCVFValue.Length); iPtrC += 4; //1146-1149
                System.Buffer.BlockCopy(bEXBuyPrice, 0, bOldData, iPtrC, bEXBuyPrice.Length); iPtrC += 8; //1150-1157
                System.Buffer.BlockCopy(bEXIndicator, 0, bOldData, iPtrC, bEXIndicator.Length); iPtrC += 2; //1158-1159
                System.Buffer.BlockCopy(bPledgeQty, 0, bOldData, iPtrC, bPledgeQty.Length); iPtrC += 4; //1160-1163

                // The header repeats the position code, AlphaChar and TimeStamp1 from the inner
                // block. It adds ManagerId in a 50-byte slot, the 30007 constant, iErrorCode, the
                // list type, InitiatorCode and the detail length, for 76 + iDAIncVer bytes in
                // total.
                int iPtr = 0;
                //Create Backward Compatiblity Bytes
                System.Buffer.BlockCopy(bDAManagerId, 0, bData, iPtr, bDAManagerId.Length); iPtr += 50;//000-049
                System.Buffer.BlockCopy(bEXErrorPosition, 0, bData, iPtr, bEXErrorPosition.Length); iPtr += 4;//050-053
                System.Buffer.BlockCopy(bDAAlphaChar, 0, bData, iPtr, bDAAlphaChar.Length); iPtr += 3;//054-056 DA
                System.Buffer.BlockCopy(bDAMsgL, 0, bData, iPtr, bDAMsgL.Length); iPtr += 2;//057-058
                System.Buffer.BlockCopy(bDAErrCode, 0, bData, iPtr, bDAErrCode.Length); iPtr += 2;//059-060
                System.Buffer.BlockCopy(bDATimeStamp1, 0, bData, iPtr, bDATimeStamp1.Length); iPtr += 9;//061-069
                System.Buffer.BlockCopy(bDAListType, 0, bData, iPtr, bDAListType.Length); iPtr += 2;//070-071
                System.Buffer.BlockCopy(bDALogTime, 0, bData, iPtr, bDALogTime.Length); iPtr += 2 + iDAIncVer;
                // This Int32 gets a 2-byte slot; the inner-block copy that follows overwrites its
                // upper two bytes.
                System.Buffer.BlockCopy(bEXEachScripDetail, 0, bData, iPtr, bEXEachScripDetail.Length); iPtr += 2;
                // The full inner block lands at offset 76, or 78 with iDAIncVer 2.
                System.Buffer.BlockCopy(bOldData, 0, bData, iPtr, bOldData.Length);

            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("PledgeQtyUpdation.cs", "GenerateDPBytes", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                // Rethrowing keeps SendDataToOMS from writing a partly built message. Its own
                // catch logs the same exception again, so each build failure appears twice in the
                // log.
                throw;
            }

            return bData;
        }

        /// <summary>
        /// Runs stored procedure stp_GetManagerDealerID with the manager IP as its only positional
        /// parameter and converts the scalar result to text. A null or DBNull result and any
        /// exception all yield an empty string, so callers cannot tell a failure from a missing
        /// row.
        /// </summary>
        public string GetPGDealerID(string strWebAdminConnection, string strpManagerIp)
        {
            string strManagerdealerid = "";
            try
            {
                Database database = DatabaseFactory.CreateDatabase(strWebAdminConnection, true);
                object[] parameterValues = { strpManagerIp };
                object objResult = database.ExecuteScalar("stp_GetManagerDealerID", parameterValues);
                strManagerdealerid = Convert.ToString(objResult);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("PledgeQtyUpdation.cs", "GetCollateralBlockLogic", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }

            return strManagerdealerid;

        }
        /// <summary>
        /// Builds one message in the same layout as GenerateDPBytes, using only strReplace,
        /// iCollateralQty and strManagerVersion from the caller and local values for every other
        /// field. It differs in three ways: MsgCode and ErrorCode1 are already Int16, the error
        /// slot is always the full 1024 bytes with no unpledge id, and the pledge quantity is 10.
        /// </summary>
        public static byte[] GenerateDPBytesOld(string strReplace = "0", int iCollateralQty = 10, string strManagerVersion = "10.0.0.5")
        {
            byte[] bData = null;
            byte[] bOldData = null;
            try
            {
                Int32 iErrorCode = 0; //v_cmd_err_code
                Int32 iMsgLength = 30007;
                Int32 iListCollType = 1173;
                string strManagerIp = "172.25.104.113";
                string strAlphaChar = "";
                Int16 iMsgCode = 30317;
                Int16 iErrorCode1 = 1; //v_cmd_err_code_1
                string strTimeStamp1 = "PGNK";
                Int32 iAppVersion = 9;
                string strDealerCode = "NXVZP";
                string strDealerId = "TSTUSR1";
                string strGroupId = "HO";
                string strISIN = "INE163A01018";
                string strBenificiaryId = "1172";
                string strEntryId = "TSTUSR1";
                Int32 iScripQty = 0;
                double dblScripPrice = 100000;//Rate 
                Int32 iHairCutPercent = 90;
                string strErrorString = "ebt nse test..2 errorcode=  routing fail \n order failed";
                Int32 iPledgeQty = 10;
                
                string strCorrectErrorCode = "0";
                double dblBuyPrice = 0;
                string strIndicator = "0";
                string strNonStd = "Y";
                Int32 iCVFValue = 0;
                int isScripIBLEligible = 0;
                int iDAIncVer = 0;
                if (GenericConfigManager.MANAGER_VERSION_INTEGRATED_10X_LIST.ContainsKey(strManagerVersion)) //9.1+ (Qty Update)
                {
                    iDAIncVer = 2;
                }
                int eachScripDetailLength = 1146 + iDAIncVer + 14 + 4 + 32;
                bData = new byte[1233 + iDAIncVer + iDAIncVer + 14 + 4 + 32];
                bOldData = new byte[1198];

                byte[] bDAMsgL = System.BitConverter.GetBytes(iMsgLength);
                byte[] bDAListType = System.BitConverter.GetBytes(iListCollType);
                byte[] bDAErrCode = System.BitConverter.GetBytes(iErrorCode);

                // The 50-byte ManagerId slot here holds a fixed local string instead of the
                // ManagerId property.
                byte[] bDAManagerId = System.Text.Encoding.ASCII.GetBytes(strManagerIp);//15                
                byte[] bEXErrorPosition = System.BitConverter.GetBytes(System.Convert.ToInt32(strReplace));
                byte[] bDAAlphaChar = System.Text.Encoding.ASCII.GetBytes(strAlphaChar);//3  
                byte[] bDAMsgCode = System.BitConverter.GetBytes(iMsgCode);
                byte[] bDAMsgLen = System.BitConverter.GetBytes(iErrorCode1);
                byte[] bDATimeStamp1 = System.Text.Encoding.ASCII.GetBytes(strTimeStamp1);//9
                byte[] bUSERLT = System.BitConverter.GetBytes(System.Convert.ToInt16(eachScripDetailLength));
                byte[] bDALogTime = System.BitConverter.GetBytes(iAppVersion);
                byte[] bUserID = System.Text.Encoding.ASCII.GetBytes(strDealerCode);//6
                byte[] bDealerPAN = System.Text.Encoding.ASCII.GetBytes(strDealerId); //16   
                byte[] bBranchID = System.Text.Encoding.ASCII.GetBytes(strGroupId); //16              
                byte[] bISIN = System.Text.Encoding.ASCII.GetBytes(strISIN); //12     
                byte[] bBenfId = System.Text.Encoding.ASCII.GetBytes(strBenificiaryId); //9
                byte[] bEntryId = System.Text.Encoding.ASCII.GetBytes(strEntryId);//11                
                byte[] bScripQty = System.BitConverter.GetBytes(iScripQty);
                byte[] bCollQty = System.BitConverter.GetBytes(iCollateralQty);//currently collateral qty is pledged qty
                byte[] bCollPrice = System.BitConverter.GetBytes(dblScripPrice);

                byte[] bHairCutPercent = System.BitConverter.GetBytes(iHairCutPercent);
                // Parsed from "0", so the two-byte NSE error-code slot is zero.
                byte[] bNSEErrCode = System.BitConverter.GetBytes(System.Convert.ToInt16(strCorrectErrorCode));
                byte[] bEXErrMsg = System.Text.Encoding.ASCII.GetBytes(strErrorString);
                byte[] bProgType = System.BitConverter.GetBytes(isScripIBLEligible);
                byte[] bEXEachScripDetail = System.BitConverter.GetBytes(eachScripDetailLength);
                byte[] bEXCVFValue = System.BitConverter.GetBytes(iCVFValue);
                byte[] bEXBuyPrice = System.BitConverter.GetBytes(dblBuyPrice);
                byte[] bEXIndicator = System.Text.Encoding.ASCII.GetBytes(strIndicator); // 2
                System.Text.Encoding.ASCII.GetBytes(strNonStd);//non std

                //******************************************
                int iPtrC = 0;
                System.Buffer.BlockCopy(bEXErrorPosition, 0, bOldData, iPtrC, bEXErrorPosition.Length); iPtrC += 4;//00-3//00-3
                System.Buffer.BlockCopy(bDAAlphaChar, 0, bOldData, iPtrC, bDAAlphaChar.Length); iPtrC += 3;//02
                System.Buffer.BlockCopy(bDAMsgCode, 0, bOldData, iPtrC, bDAMsgCode.Length); iPtrC += 2;//04-05   
                System.Buffer.BlockCopy(bDAMsgLen, 0, bOldData, iPtrC, bDAMsgLen.Length); iPtrC += 2;//06-07
                System.Buffer.BlockCopy(bDATimeStamp1, 0, bOldData, iPtrC, bDATimeStamp1.Length); iPtrC += 9;//08-09-10-11-12-13-14-15-16
                System.Buffer.BlockCopy(bUSERLT, 0, bOldData, iPtrC, bUSERLT.Length); iPtrC += 2;//17-18                                                 
                System.Buffer.BlockCopy(bDALogTime, 0, bOldData, iPtrC, bDALogTime.Length); iPtrC += 2 + iDAIncVer;
                System.Buffer.BlockCopy(bUserID, 0, bOldData, iPtrC, bUserID.Length); iPtrC += 6;//18,19,20,21,22,23
                System.Buffer.BlockCopy(bDealerPAN, 0, bOldData, iPtrC, bDealerPAN.Length); iPtrC += 16;//23..39
                System.Buffer.BlockCopy(bBranchID, 0, bOldData, iPtrC, bBranchID.Length); iPtrC += 16;//40..55
                System.Buffer.BlockCopy(bISIN, 0, bOldData, iPtrC, bISIN.Length); iPtrC += 14;//56..71
                System.Buffer.BlockCopy(bBenfId, 0, bOldData, iPtrC, bBenfId.Length); iPtrC += 9;//72..80
                System.Buffer.BlockCopy(bEntryId, 0, bOldData, iPtrC, bEntryId.Length); iPtrC += 11;//80..91
                System.Buffer.BlockCopy(bScripQty, 0, bOldData, iPtrC, bScripQty.Length); iPtrC += 4;//96..99
                System.Buffer.BlockCopy(bCollQty, 0, bOldData, iPtrC, bCollQty.Length); iPtrC += 4; //100-103
                System.Buffer.BlockCopy(bCollPrice, 0, bOldData, iPtrC, bCollPrice.Length); iPtrC += 8; //104-111
                System.Buffer.BlockCopy(bHairCutPercent, 0, bOldData, iPtrC, bHairCutPercent.Length); iPtrC += 4; //112-115
                System.Buffer.BlockCopy(bNSEErrCode, 0, bOldData, iPtrC, bNSEErrCode.Length); iPtrC += 2;//116...117
                // The error text includes a newline, which ASCII keeps as a single byte inside the
                // 1024-byte slot.
                System.Buffer.BlockCopy(bEXErrMsg, 0, bOldData, iPtrC, bEXErrMsg.Length); iPtrC += 1024;//118..1141
                System.Buffer.BlockCopy(bProgType, 0, bOldData, iPtrC, bProgType.Length); iPtrC += 4;//1142-1145
                System.Buffer.BlockCopy(bEXCVFValue, 0, bOldData, iPtrC, bEXCVFValue.Length); iPtrC += 4; //1146-1149
                System.Buffer.BlockCopy(bEXBuyPrice, 0, bOldData, iPtrC, bEXBuyPrice.Length); iPtrC += 8; //1150-1157
                System.Buffer.BlockCopy(bEXIndicator, 0, bOldData, iPtrC, bEXIndicator.Length); iPtrC += 2; //1158-1159
                byte[] bPledgeQty = System.BitConverter.GetBytes(iPledgeQty);
                System.Buffer.BlockCopy(bPledgeQty, 0, bOldData, iPtrC, bPledgeQty.Length); iPtrC += 4; //1160-1163

                int iPtr = 0;
                //Create Backward Compatiblity Bytes
                System.Buffer.BlockCopy(bDAManagerId, 0, bData, iPtr, bDAManagerId.Length); iPtr += 50;//000-049
                System.Buffer.BlockCopy(bEXErrorPosition, 0, bData, iPtr, bEXErrorPosition.Length); iPtr += 4;//050-053
                System.Buffer.BlockCopy(bDAAlphaChar, 0, bData, iPtr, bDAAlphaChar.Length); iPtr += 3;//054-056 DA
                System.Buffer.BlockCopy(bDAMsgL, 0, bData, iPtr, bDAMsgL.Length); iPtr += 2;//057-058
                System.Buffer.BlockCopy(bDAErrCode, 0, bData, iPtr, bDAErrCode.Length); iPtr += 2;//059-060
                System.Buffer.BlockCopy(bDATimeStamp1, 0, bData, iPtr, bDATimeStamp1.Length); iPtr += 9;//061-069
                System.Buffer.BlockCopy(bDAListType, 0, bData, iPtr, bDAListType.Length); iPtr += 2;//070-071
                System.Buffer.BlockCopy(bDALogTime, 0, bData, iPtr, bDALogTime.Length); iPtr += 2 + iDAIncVer;
                System.Buffer.BlockCopy(bEXEachScripDetail, 0, bData, iPtr, bEXEachScripDetail.Length); iPtr += 2;
                System.Buffer.BlockCopy(bOldData, 0, bData, iPtr, bOldData.Length);

            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so the queue write after the try still
                // runs.
                ErrorLog.WriteLog("PledgeQtyUpdation.cs", "GenerateDPBytes", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            // The queue path comes from the PGMsmqpath of this User object's UserInfo, not from a
            // parameter as in SendDataToOMS.
            User objUser = new User("TSTUSR1", "HO", false, true, "", "");
            MSMQHandler.OrdrEQueuewriter writer = new MSMQHandler.OrdrEQueuewriter(objUser.UserInfo.PGMsmqpath);
            writer.WriteMessage(bData);
            return bData;
        }
    }

    /// <summary>
    /// Holds string-only fields matching CDSLPledgerResDtls minus its ISIN list, plus Depository
    /// and BrokerOrderNo.
    /// </summary>
    public class PledgeReqResp
    {
        public string Reqid { get; set; }
        public string Pledgeidentifier { get; set; }
        public string Resid { get; set; }
        public string Resstatus { get; set; }
        public string Restime { get; set; }
        public string Reserror { get; set; }
        public string Reserrmsg { get; set; }
        public string Remarks { get; set; }
        public string Depository { get; set; }
        public string BrokerOrderNo { get; set; }
    }

    /// <summary>
    /// Dates and times are plain strings with no format enforced here. isindtls is a JArray, so the
    /// per-ISIN entries are supplied as raw JSON with no typed shape.
    /// </summary>
    public class PledgeCDSLRequest
    {
        public string pledgeidentifier { get; set; }
        public string reqtime { get; set; }
        public string pledgorboid { get; set; }
        public string pledgeeboid { get; set; }
        public string executiondate { get; set; }
        public string expirydate { get; set; }
        public string uccid { get; set; }
        public string exid { get; set; }
        public string entityidentifier { get; set; }
        public string tmid { get; set; }
        public string remarks { get; set; }
        public string returnurl { get; set; }
        public Newtonsoft.Json.Linq.JArray isindtls { get; set; }
    }

    /// <summary>
    /// Wraps the per-request details in pledgeresdtls. Each ISIN outcome sits in its list with
    /// quantity and status kept as text.
    /// </summary>
    public class CDSLPledgeResponse
    {
        public string depository { get; set; }
        public string reqId { get; set; }
        public string pledgeidentifier { get; set; }
        public string status { get; set; }
        public CDSLPledgerResDtls pledgeresdtls { get; set; }
    }
    public class CDSLPledgerResDtls
    {
        public string reqid { get; set; }
        public string pledgeidentifier { get; set; }
        public string resid { get; set; }
        public string resstatus { get; set; }
        public string restime { get; set; }
        public string reserror { get; set; }
        public string reserrmsg { get; set; }
        public string remarks { get; set; }
        public List<CDSLIsinDtls> isinresdtls { get; set; }
    }
    public class CDSLIsinDtls
    {
        public string isinreqid { get; set; }
        public string isinresid { get; set; }
        public string isin { get; set; }
        public string quantity { get; set; }
        public string status { get; set; }
        public string errorcode { get; set; }
        public string errormsg { get; set; }
    }
    /// <summary>
    /// Holds a single details object and nothing else.
    /// </summary>
    public class CDSLPledgeInquiryResponse
    {
        public CDSLPledgeInquiryDtls pledgeresdtls { get; set; }
    }
    public class CDSLPledgeInquiryDtls
    {
        public string reqid { get; set; }
        public string restime { get; set; }
        public string pledgeidentifier { get; set; }
        public string pledgorbo { get; set; }
        public string pledgeebo { get; set; }
        public string executiondate { get; set; }
        public string expirydate { get; set; }
        public string uccid { get; set; }
        public string exid { get; set; }
        public string entityidentifier { get; set; }
        public string tmid { get; set; }
        public string reqstatus { get; set; }
        public string reserror { get; set; }
        public string reserrmsg { get; set; }
        public List<CDSLPledgeInquiryISIN> isinresdtls { get; set; }
        
        /// <summary>
        /// restime defaults to the local clock in ddMMyyyyHHmmss form: 14 digits with day and month
        /// first, then the four-digit year and 24-hour time. isinresdtls starts empty so entries
        /// can be added without a null check.
        /// </summary>
        public CDSLPledgeInquiryDtls () {
            restime = DateTime.Now.ToString("ddMMyyyyHHmmss");
            isinresdtls = new List<CDSLPledgeInquiryISIN>();
        }
    }
    /// <summary>
    /// Every field, quantities included, is a string, so numeric checks fall to whoever reads them.
    /// </summary>
    public class CDSLPledgeInquiryISIN
    {
        public string prfnumber { get; set; }
        public string pledgorintref { get; set; }
        public string isinreqid { get; set; }
        public string isinresid { get; set; }
        public string segmentid { get; set; }
        public string cmid { get; set; }       
        public string isin { get; set; }
        public string isinshortname { get; set; }
        public string quantity { get; set; }
        public string psn { get; set; }
        public string psnstatus { get; set; }
        public string parentpsn { get; set; }
        public string repledgeqty { get; set; }
        public string repledgesetupqty { get; set; }
        public string reqstatus { get; set; }
        public string errorcode { get; set; }
        public string errormsg { get; set; }
        
    }
    
    
    /// <summary>
    /// Pairs the order details with the pledge details in one request object.
    /// </summary>
    public class PledgeNSDLRequest
    {
        public NSDLOrderRequest orderDtls { get; set; }
        public NSDLPledgeRequest pledgeDtls { get; set; }
    }
    /// <summary>
    /// numOfSecurities is set separately from secDtls; nothing here keeps it equal to the number of
    /// entries in secDtls.
    /// </summary>
    public class NSDLOrderRequest
    {
        public string brokerOrderNo { get; set; }
        public string exchangeCd { get; set; }
        public string segment { get; set; }
        public int numOfSecurities { get; set; }
        public Newtonsoft.Json.Linq.JArray secDtls { get; set; }
    }
    
    /// <summary>
    /// pledgorClientId is an int while pledgeeClientId is a string, so any leading zeros in a
    /// pledgor client id are lost.
    /// </summary>
    public class NSDLPledgeRequest
    {
        public string pledgorDpId { get; set; }
        public int pledgorClientId { get; set; }
        public string pledgorUCC { get; set; }
        public string pledgeeDpId { get; set; }
        public string pledgeeClientId { get; set; }
        public string tmId { get; set; }
        public string cmId { get; set; }
        public string execDt { get; set; }        
    }
    /// <summary>
    /// Carries one depository result with a list of per-scrip outcomes; every value, including
    /// times and quantities, is a string.
    /// </summary>
    public class PledgeUnpledgeResp
    {
        public string TransactionType { get; set; }
        public string Depository { get; set; }
        public string NSDLCDSLReferenceNo { get; set; }
        public string BORequestorID { get; set; }
        public string ClientId { get; set; }
        public string ClientDPID { get; set; }
        public List<ScripDetails> ScripDetails { get; set; }
        public string TimeStamp { get; set; }
        public string ExecutionTime { get; set; }
        public string Channel { get; set; }
    }
    /// <summary>
    /// Describes one scrip outcome; Qty and Status are text, so their format is defined only by
    /// whatever fills them.
    /// </summary>
    public class ScripDetails
    {
        public string ReferenceNo { get; set; }
        public string Symbol { get; set; }
        public string ISIN { get; set; }
        public string Qty { get; set; }
        public string Status { get; set; }
        public string Remark { get; set; }
    }

}
