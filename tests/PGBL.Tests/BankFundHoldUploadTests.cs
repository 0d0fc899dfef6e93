/*
 * Drives BankFundHoldUpload.HoldRequest with comma-separated upload files, then checks the queued
 * batch message and the WebAdmin tables it fills. Each test clears the upload queue first, so
 * Assert.Single and Assert.Empty see only that test's own message. The AXISHOLD row in
 * tbl_PGBankConnectionStatus decides whether the upload runs at all.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using LORVETRO.GenericBL;
using LORVETRO.PGBL;
using Xunit;

namespace PGBL.Tests
{
    public class BankFundHoldUploadTests
    {
        /// <summary>
        /// One line per record: client code, then amount.
        /// </summary>
        private static string WriteUpload(params string[] arrLines)
        {
            string strFile = Path.GetTempFileName();
            File.WriteAllLines(strFile, arrLines);
            return strFile;
        }

        [Fact]
        public void UploadStoresValidAndErrorRowsAndQueuesTheBatch()
        {
            string strQueue = PGConfigManager.FUND_UPLOAD_HOLD_QUEUEPATH;
            Queues.Clear(strQueue);
            // REPLACE INTO, MariaDB syntax, marks the AXIS hold service up whatever row was there
            // before.
            Db.Exec(Db.PG, "REPLACE INTO tbl_PGBankConnectionStatus (sBankId, bStatus, sErrorDesc, nMessageMode) VALUES ('AXISHOLD', 1, '', 1)");
            // Eleven records: 1, 9, 10 and 11 are valid (9999999999 is ten whole digits, still
            // within 10,2); record 8 is blank; each of the rest breaks one rule.
            string strFile = WriteUpload("U001,12.25", "ABCDEFGHIJKLMNOPQRSTU,100", "U003,abc", "U004,123456789012",
                "U005,12.255", "U006,0", "U007,1,2", "", "U009,12.5", "U010,0.4", "U011,9999999999");

            GenericResponse oResponse = BankFundHoldUpload.HoldRequest(strFile, "U", "EQ", "AXIS");

            Assert.True(oResponse.ResponseStatus);
            Assert.StartsWith("File uploaded successfully", oResponse.ResponseString);
            string[] arrMsg = Encoding.ASCII.GetString(Assert.Single(Queues.Read(strQueue))).Split('|');
            // Field 2 is not checked, and field 6 is expected to be empty.
            Assert.Equal(new[] { "WebAdmin", "U", "AXIS", "EQ", "" }, new[] { arrMsg[1], arrMsg[3], arrMsg[4], arrMsg[5], arrMsg[6] });
            string strBatchId = arrMsg[0];
            Assert.StartsWith("PGADMIN_", strBatchId);

            DataTable dtValid = Db.Query(Db.WebAdmin, "SELECT nRecordNo, sUserId, nAmount FROM tbl_AxisHoldUploadBulk WHERE sBatchId = @0 ORDER BY nRecordNo", strBatchId);
            Assert.Equal(new[] { "1 U001 12.25", "9 U009 12.5", "10 U010 0.4", "11 U011 9999999999" }, dtValid.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));

            DataTable dtErrors = Db.Query(Db.WebAdmin, "SELECT nRecordNo, nAmount, sErrorMsg FROM tbl_AxisHoldUploadError WHERE sBatchId = @0 ORDER BY nRecordNo", strBatchId);
            // The non-numeric abc fails as not greater than zero. Record 4 is stored with 11 of
            // its 12 digits. Record 7 has three fields and keeps its second.
            Assert.Equal(new[]
            {
                "2 100 Record No 2 : Client Code should have max 20 characters",
                "3 abc Record No 3 : Amount should be greater than zero",
                "4 12345678901 Record No 4 : Amount should be in 10,2 decimal format",
                "5 12.255 Record No 5 : Amount should have max 2 decimals",
                "6 0 Record No 6 : Amount should be greater than zero",
                "7 1 Record No 7 : Invalid format",
            }, dtErrors.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));

            DataRow drSummary = Db.Query(Db.WebAdmin, "SELECT * FROM tbl_WAAxisHoldUpload WHERE sBatchId = @0", strBatchId).Rows[0];
            // The total of 11 counts the blank line, which is neither valid nor failed, so 4 valid
            // plus 6 failed leave 1 over.
            Assert.Equal(11, drSummary["nTotalCount"]);
            Assert.Equal(6, drSummary["nFailedCount"]);
            Assert.Equal("PENDING", drSummary["sStatus"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UploadIsRefusedWhileTheBankServiceIsDown(bool bStatusRowKept)
        {
            string strQueue = PGConfigManager.FUND_UPLOAD_HOLD_QUEUEPATH;
            Queues.Clear(strQueue);
            // The theory covers a status row saying down and no row at all; both must refuse the
            // upload.
            Db.Exec(Db.PG, "DELETE FROM tbl_PGBankConnectionStatus WHERE sBankId = 'AXISHOLD'");
            if (bStatusRowKept)
            {
                Db.Exec(Db.PG, "INSERT INTO tbl_PGBankConnectionStatus (sBankId, bStatus, sErrorDesc, nMessageMode) VALUES ('AXISHOLD', 0, 'down', 1)");
            }
            // DOWN01 has an amount of abc, so an error row would appear if validation ran;
            // clearing it first lets the final assertion prove the refusal comes before any rows
            // are written.
            Db.Exec(Db.WebAdmin, "DELETE FROM tbl_AxisHoldUploadError WHERE sUserId = 'DOWN01'");

            GenericResponse oResponse = BankFundHoldUpload.HoldRequest(WriteUpload("DOWN01,abc"), "U", "EQ", "AXIS");

            Assert.False(oResponse.ResponseStatus);
            // The bank id runs straight into "Service" with no space.
            Assert.Equal("AXISService is not running, Please contact administrator.", oResponse.ResponseString);
            Assert.Empty(Queues.Read(strQueue));
            Assert.Empty(Db.Query(Db.WebAdmin, "SELECT * FROM tbl_AxisHoldUploadError WHERE sUserId = 'DOWN01'").Rows);
        }
    }
}
