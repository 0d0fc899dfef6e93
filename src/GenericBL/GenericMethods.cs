using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using LORVETRO.Constant;

namespace LORVETRO.GenericBL
{
    public class GenericMethods
    {
        /// <summary>
        /// True when the value has at most iDigits decimals, for example 12.25 for 2 but not 12.255.
        /// </summary>
        public static bool IsDecimalDigits(double dblValue, int iDigits)
        {
            decimal decValue = Convert.ToDecimal(dblValue);
            return decimal.Round(decValue, iDigits) == decValue;
        }

        /// <summary>
        /// Decrypts a depository's reply with its key; "" when the text can't be decrypted.
        /// </summary>
        public static string AESDecryptData(string strData, string strKey)
        {
            try
            {
                return ConfigManager.AESEncodeDecode(strData, 'D', strKey);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("GenericMethods.cs", "AESDecryptData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                return "";
            }
        }

        /// <summary>
        /// The records/detail XML of a pledge reply, one detail per ISIN, with the attributes that
        /// ProcessPledgeResponse.PledgeInquiryDtlsXML writes for an inquiry. CDSL items are the
        /// reply's isinresdtls (status "0" is success); NSDL items are its secDtls (isin, quantity,
        /// psn, status "00" for success, errorCode, errorMsg), whose PSN status is Success or Failure.
        /// </summary>
        public static string CreatePledgeRespDetailsXML(string strDepository, JArray arrDetails)
        {
            try
            {
                bool bNSDL = strDepository == Constants.C_S_NSDL;
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, string.Empty, string.Empty));
                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "records", string.Empty);
                foreach (JToken item in arrDetails)
                {
                    string strReqStatus = (string)item["status"] == (bNSDL ? "00" : "0") ? "Success" : "Failure";
                    XmlElement detail = doc.CreateElement("detail");
                    detail.SetAttribute("ISIN", (string)item["isin"]);
                    detail.SetAttribute("Qty", (string)item["quantity"]);
                    detail.SetAttribute("IsinPSN", (string)item["psn"]);
                    detail.SetAttribute("IsinPSNStatus", bNSDL ? strReqStatus : (string)item["status"]);
                    detail.SetAttribute("ReqStatus", strReqStatus);
                    detail.SetAttribute("ErrorCode", (string)item[bNSDL ? "errorCode" : "errorcode"]);
                    detail.SetAttribute("ErrorMsg", (string)item[bNSDL ? "errorMsg" : "errormsg"]);
                    detail.SetAttribute("TxnRefNo", (string)item[bNSDL ? "psn" : "isinresid"]);
                    rootNode.AppendChild(detail);
                }
                doc.AppendChild(rootNode);
                return doc.InnerXml;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("GenericMethods.cs", "CreatePledgeRespDetailsXML", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                return "";
            }
        }
    }
}
