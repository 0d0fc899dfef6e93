/*
 * Exercises the AXIS and BOB request senders: a known request type should add a row to
 * tbl_PGBankRequestResponse and put a fixed-width message on the bank's queue, while an unknown
 * type returns false and queues nothing. Queues are cleared first so Assert.Single sees one
 * message, and Db.UniqueRef supplies fresh transaction references. One more test round-trips
 * AESEncryption.
 */
using System.Data;
using LORVETRO.GenericBL;
using LORVETRO.PaymentGateway.PG;
using LORVETRO.PGBL;
using Xunit;

namespace PGBL.Tests
{
    public class BankRequestTests
    {
        [Fact]
        public void AesDecryptGivesBackATextOfSeveralBlocks()
        {
            // Over 100 characters plus a non-ASCII rupee sign, so the cipher spans several AES
            // blocks and decoding must handle more than ASCII.
            string strText = new string('x', 100) + " fund hold 1500.50 ₹";
            string strCipher = AESEncryption.Encrypt(strText, "pass phrase", "salt value", "SHA1", 2, "0123456789abcdef", 256);

            Assert.NotEqual(strText, strCipher);
            Assert.Equal(strText, AESEncryption.Decrypt(strCipher, "pass phrase", "salt value", "SHA1", 2, "0123456789abcdef", 256));
        }

        [Fact]
        public void AxisFundHoldIsRecordedAndQueuedIn130Bytes()
        {
            string strQueue = PGConfigManager.PG_AXIS_WRITE_QUEUEPATH;
            Queues.Clear(strQueue);
            string strTxn = Db.UniqueRef("AX");

            // Request type 2 is the hold, so the message carries PG_AXIS_FUND_HOLD_REQUEST_ID; the
            // 20000 argument is checked in neither the row nor the message.
            bool bSent = new AXISPGRequest().SendDataToAXISAndUpdatedinDBreturn("AXIS", strTxn, "AXUSR1", "HO", 2, "91234567890", 1500.5, 20000, false, "H", "ADMIN", "HB01", "EQ");

            Assert.True(bSent);
            DataRow drRow = Db.Query(Db.PG, "SELECT * FROM tbl_PGBankRequestResponse WHERE sBankId = 'AXIS' AND sTxnRefNo = @0", strTxn).Rows[0];
            Assert.Equal(1500.5m, drRow["nBlockedAmount"]);
            Assert.Equal("HB01", drRow["sHoldBatchId"]);
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            // Layout is id 0-9, user 10-29, group 30-49, amount 50-69, reference 70-89, account
            // 90-109, H 110-119 and EQ 120-129, so 10 + 5×20 + 10 + 10 = 130.
            Assert.Equal(130, arrMsg.Length);
            Assert.Equal(PGConfigManager.PG_AXIS_FUND_HOLD_REQUEST_ID, Queues.Text(arrMsg, 0, 10));
            Assert.Equal("AXUSR1", Queues.Text(arrMsg, 10, 20));
            Assert.Equal("HO", Queues.Text(arrMsg, 30, 20));
            // 1500.5 comes out left-padded with zeros to 16 characters.
            Assert.Equal("00000000001500.5", Queues.Text(arrMsg, 50, 20));
            Assert.Equal(strTxn, Queues.Text(arrMsg, 70, 20));
            Assert.Equal("91234567890", Queues.Text(arrMsg, 90, 20));
            Assert.Equal("H", Queues.Text(arrMsg, 110, 10));
            Assert.Equal("EQ", Queues.Text(arrMsg, 120, 10));
        }

        [Fact]
        public void UnknownRequestTypeReturnsFalseAndQueuesNothing()
        {
            string strQueue = PGConfigManager.PG_AXIS_WRITE_QUEUEPATH;
            Queues.Clear(strQueue);
            Queues.Clear(PGConfigManager.PG_BOB_WRITE_QUEUEPATH);

            // Type 4, with the last argument left out; none of the three senders accepts it.
            bool bSent = new AXISPGRequest().SendDataToAXISAndUpdatedinDBreturn("AXIS", Db.UniqueRef("AX"), "AXUSR1", "HO", 4, "91234567890", 10, 0, false, "H", "ADMIN", "HB01");

            Assert.False(bSent);
            Assert.False(new AXISPGRequest().SendDataToAXISAndUpdatedinDB("AXIS", Db.UniqueRef("AX"), "AXUSR1", "HO", 4, "91234567890", 10, 0, false, "H", "ADMIN"));
            Assert.False(new BOBPGRequest().SendDataToBOBAndUpdatedinDB("BOB", Db.UniqueRef("BB"), "BOBUSR1", "HO", 4, "55501234", 10, 0, false, "H", "ADMIN"));
            Assert.Empty(Queues.Read(strQueue));
            Assert.Empty(Queues.Read(PGConfigManager.PG_BOB_WRITE_QUEUEPATH));
        }

        [Fact]
        public void BobFundReleaseIsRecordedAndQueuedIn120Bytes()
        {
            string strQueue = PGConfigManager.PG_BOB_WRITE_QUEUEPATH;
            Queues.Clear(strQueue);
            string strTxn = Db.UniqueRef("BB");

            Assert.True(new BOBPGRequest().SendDataToBOBAndUpdatedinDB("BOB", strTxn, "BOBUSR1", "HO", 3, "55501234", 250, 1000, true, "R", "ADMIN"));

            DataRow drRow = Db.Query(Db.PG, "SELECT * FROM tbl_PGBankRequestResponse WHERE sBankId = 'BOB' AND sTxnRefNo = @0", strTxn).Rows[0];
            Assert.Equal(3, drRow["nRequestType"]);
            // The true passed before "R" is stored as bResponseReceived, and BOB calls take no
            // hold batch id, so that column is NULL.
            Assert.Equal(true, drRow["bResponseReceived"]);
            Assert.Equal(System.DBNull.Value, drRow["sHoldBatchId"]);
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            // Ten bytes shorter than AXIS, because the field after offset 110 is absent.
            Assert.Equal(120, arrMsg.Length);
            Assert.Equal(PGConfigManager.PG_BOB_FUND_RELEASE_REQUEST_ID, Queues.Text(arrMsg, 0, 10));
            Assert.Equal("0000000000000250", Queues.Text(arrMsg, 50, 20));
            Assert.Equal("R", Queues.Text(arrMsg, 110, 10));
        }
    }
}
