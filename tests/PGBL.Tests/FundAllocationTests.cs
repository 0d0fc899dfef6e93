/*
 * Exercises the fund allocation and withdrawal class against live PG, ODIN and WebAdmin
 * connections and private message queues, then inspects the rows and raw queue bytes it leaves
 * behind. Helpers seed a user with its manager queue, periodicity mappings and per-product
 * balances in both databases, and read back balances and withdrawal requests. Each test clears its
 * own queue through NewUser or Queues.Clear before acting, so Queues.Read sees only the messages
 * that call produced. Byte offsets asserted here follow the per-version layout pinned down by the
 * template theory near the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LORVETRO.PGBL.PGRMS;
using LORVETRO.TradingBL;
using Xunit;

namespace PGBL.Tests
{
    public class FundAllocationTests
    {
        /// <summary>
        /// Clears the queue first so messages left by an earlier run don't show up in later
        /// Queues.Read calls, then registers the user with manager id "OM" plus the user id.
        /// strManagerStatus defaults to "0"; the stopped-manager test passes "1".
        /// </summary>
        private static User NewUser(string strUserId, string strQueue, string strVersion, bool bOdinUser, string strManagerStatus = "0")
        {
            Queues.Clear(strQueue);
            Db.AddUser(strUserId, "HO", "OM" + strUserId, strVersion, strQueue, bOdinUser, strManagerStatus);
            return new User(strUserId, "HO", false, true, "", "");
        }

        /// <summary>
        /// INSERT IGNORE lets reruns add the same product, version and periodicity rows without
        /// failing on duplicates.
        /// </summary>
        private static void MapPeriodicity(int iProduct, string strVersion, params long[] arrPeriodicity)
        {
            foreach (long lPeriodicity in arrPeriodicity)
            {
                Db.Exec(Db.PG, "INSERT IGNORE INTO tbl_PGProductPeriodicity VALUES (@0, @1, @2)", iProduct, strVersion, lPeriodicity);
            }
        }

        /// <summary>
        /// REPLACE INTO overwrites any earlier balance, and the write goes to both PG and ODIN so
        /// the two databases start a test in step.
        /// </summary>
        private static void SetBalance(string strUserId, int iProduct, decimal decAmount)
        {
            foreach (string strConnection in new[] { Db.PG, Db.ODIN })
            {
                Db.Exec(strConnection, "REPLACE INTO tbl_PGProductBalance VALUES (@0, @1, 'HO', @2)", strUserId, iProduct, decAmount);
            }
        }

        /// <summary>
        /// Rows come back ordered by product code, so the result reads as lower product first, e.g.
        /// { 4000m, 1000m } for products 7 and 8.
        /// </summary>
        private static object[] Balances(string strConnection, string strUserId)
        {
            return Db.Query(strConnection, "SELECT nAmount FROM tbl_PGProductBalance WHERE sUserId = @0 ORDER BY nProductCode", strUserId)
                .Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
        }

        /// <summary>
        /// Returns every withdrawal request row with the given reference; tests use it on PG and
        /// ODIN to check that the request was stored, or rolled back, on both sides.
        /// </summary>
        private static DataTable Requests(string strConnection, string strTxnRefNo)
        {
            return Db.Query(strConnection, "SELECT * FROM tbl_PGFundWithdrawalRequest WHERE sTxnRefNo = @0", strTxnRefNo);
        }

        [Fact]
        public void AllocationSendsADebitPerSourceAndACreditPerTargetPeriodicity()
        {
            string strQueue = @".\private$\omfausr1";
            User objUser = NewUser("FAUSR1", strQueue, "10.0.0.2", true);
            // Source product 1 maps to periodicities 1 and 4 and target product 2 to 8 and 16, so
            // one debit message per source periodicity and one credit per target gives four
            // messages in all.
            MapPeriodicity(1, "10.0.0.2", 1, 4);
            MapPeriodicity(2, "10.0.0.2", 8, 16);
            string strTxn = Db.UniqueRef("FA");

            // The amount 12.34 is stored scaled by 100, so the request row holds 1234.
            string strResult = new clsPGFundAllocation().FundAllocation(objUser, strTxn, Db.ODIN, Db.PG, Db.WebAdmin, "OMFAUSR1", "1", "2", 12.34);

            Assert.Equal("Y", strResult);
            Assert.Equal(1234m, Requests(Db.PG, strTxn).Rows[0]["nAmount"]);
            Assert.Single(Requests(Db.ODIN, strTxn).Rows);
            List<byte[]> lstMsgs = Queues.Read(strQueue);
            Assert.All(lstMsgs, m => Assert.Equal(443, m.Length));
            Assert.Equal(new[] { 1, 4, 8, 16 }, lstMsgs.Select(m => BitConverter.ToInt32(m, 114)));
            // Debits carry the negated scaled amount and credits the positive one, in the same
            // order as the periodicities: two at -1234.0, then two at 1234.0.
            Assert.Equal(new[] { -1234.0, -1234.0, 1234.0, 1234.0 }, lstMsgs.Select(m => BitConverter.ToDouble(m, 170)));
            Assert.All(lstMsgs, m => Assert.Equal(strTxn, Queues.Text(m, 118, 26)));
            // Only the first debit's gateway reference is checked to be exactly "PGNK_" plus the
            // transaction reference. Each credit instead gets "PGNK_" followed by digits, and the
            // two credits must differ.
            Assert.Equal("PGNK_" + strTxn, Queues.Text(lstMsgs[0], 144, 26));
            string[] arrCreditRefs = lstMsgs.Skip(2).Select(m => Queues.Text(m, 144, 26)).ToArray();
            Assert.All(arrCreditRefs, r => Assert.Matches("^PGNK_[0-9]+$", r));
            Assert.NotEqual(arrCreditRefs[0], arrCreditRefs[1]);
        }

        [Fact]
        public void AllocationStopsWhenTheManagerIsNotRunning()
        {
            string strQueue = @".\private$\omfausr2";
            // Manager status "1" makes FundAllocation return "N" before anything is queued or any
            // request row is written in either database.
            User objUser = NewUser("FAUSR2", strQueue, "10.0.0.2", true, "1");
            MapPeriodicity(1, "10.0.0.2", 1);
            string strTxn = Db.UniqueRef("FA");

            Assert.Equal("N", new clsPGFundAllocation().FundAllocation(objUser, strTxn, Db.ODIN, Db.PG, Db.WebAdmin, "OMFAUSR2", "1", "2", 5));
            Assert.Empty(Queues.Read(strQueue));
            Assert.Empty(Requests(Db.PG, strTxn).Rows);
            Assert.Empty(Requests(Db.ODIN, strTxn).Rows);
        }

        [Fact]
        public void AllocationBetweenProducts7And8MovesTheBalancesWithoutAMessage()
        {
            string strQueue = @".\private$\omfausr3";
            User objUser = NewUser("FAUSR3", strQueue, "10.0.0.2", true);
            // Products 7 and 8 are settled by moving balances directly. Allocating 10 scales to
            // 1000, so 5000/0 becomes 4000/1000 in both databases and no queue message is sent.
            SetBalance("FAUSR3", 7, 5000);
            SetBalance("FAUSR3", 8, 0);

            Assert.Equal("Y", new clsPGFundAllocation().FundAllocation(objUser, Db.UniqueRef("FA"), Db.ODIN, Db.PG, Db.WebAdmin, "OMFAUSR3", "7", "8", 10));
            Assert.Equal(new object[] { 4000m, 1000m }, Balances(Db.PG, "FAUSR3"));
            Assert.Equal(new object[] { 4000m, 1000m }, Balances(Db.ODIN, "FAUSR3"));
            Assert.Empty(Queues.Read(strQueue));
        }

        [Fact]
        public void WithdrawalFromEquityNotifiesTheManagerWithTheCombinedPeriodicity()
        {
            string strQueue = @".\private$\omfwusr1";
            User objUser = NewUser("FWUSR1", strQueue, "10.0.0.5", false);
            // MCX maps to 32 but the user is linked only to NSE and BSE, so the combined
            // periodicity expected in the message is 3, from 1 and 2.
            Db.Exec(Db.PG, "REPLACE INTO tbl_PGExchangePeriodicity VALUES ('NSE', '10.0.0.5', 1), ('BSE', '10.0.0.5', 2), ('MCX', '10.0.0.5', 32)");
            Db.Exec(Db.PG, "REPLACE INTO tbl_PGUserExchange VALUES ('FWUSR1', 'NSE'), ('FWUSR1', 'BSE')");
            string strTxn = Db.UniqueRef("FW");

            Assert.Equal("Y", new clsPGFundAllocation().FundWithdrawal(objUser, strTxn, Db.ODIN, Db.PG, Db.WebAdmin, "1", "2", 7.5));
            Assert.Equal(750m, Requests(Db.PG, strTxn).Rows[0]["nAmount"]);
            Assert.Single(Requests(Db.ODIN, strTxn).Rows);
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            Assert.Equal(447, arrMsg.Length);
            Assert.Equal(3, BitConverter.ToInt64(arrMsg, 114));
            Assert.Equal(750.0, BitConverter.ToDouble(arrMsg, 174));
            Assert.Equal("PGNK_" + strTxn, Queues.Text(arrMsg, 148, 26));
        }

        [Fact]
        public void WithdrawalFromAnotherProductMovesTheFunds()
        {
            string strQueue = @".\private$\omfwusr2";
            User objUser = NewUser("FWUSR2", strQueue, "10.0.0.2", true);
            SetBalance("FWUSR2", 1, 0);
            SetBalance("FWUSR2", 2, 1000);
            string strTxn = Db.UniqueRef("FW");

            // Withdrawing 3 from product 2 into product 1 moves 300 (3 scaled by 100): 1000
            // becomes 700 and 0 becomes 300, listed by product code as { 300m, 700m }. A request
            // row is kept in ODIN, but nothing is queued.
            Assert.Equal("Y", new clsPGFundAllocation().FundWithdrawal(objUser, strTxn, Db.ODIN, Db.PG, Db.WebAdmin, "2", "1", 3));
            Assert.Equal(new object[] { 300m, 700m }, Balances(Db.PG, "FWUSR2"));
            Assert.Equal(new object[] { 300m, 700m }, Balances(Db.ODIN, "FWUSR2"));
            Assert.Single(Requests(Db.ODIN, strTxn).Rows);
            Assert.Empty(Queues.Read(strQueue));
        }

        [Fact]
        public void WithdrawalThatFailsIsReportedAndLeavesNoRequest()
        {
            string strQueue = @".\private$\omfwusr3";
            User objUser = NewUser("FWUSR3", strQueue, "10.0.0.5", true);
            SetBalance("FWUSR3", 2, 1000);
            string strFailedMove = Db.UniqueRef("FW");
            string strUnsent = Db.UniqueRef("FW");
            clsPGFundAllocation objAllocation = new clsPGFundAllocation();

            // An empty target product makes the move fail with "N", and the product 2 balance
            // stays at 1000.
            Assert.Equal("N", objAllocation.FundWithdrawal(objUser, strFailedMove, Db.ODIN, Db.PG, Db.WebAdmin, "2", "", 3));
            Assert.Equal(new object[] { 1000m }, Balances(Db.PG, "FWUSR3"));

            // The manager's queue can't be written: a file stands where its folder would be.
            System.IO.File.WriteAllText(Queues.Folder(strQueue), "");
            try
            {
                // The send failure must surface as "N" rather than an exception escaping the call.
                Assert.Equal("N", objAllocation.FundWithdrawal(objUser, strUnsent, Db.ODIN, Db.PG, Db.WebAdmin, "1", "2", 7.5));
            }
            finally
            {
                // The file is removed even when the assertion throws, so later runs can create the
                // queue folder again.
                System.IO.File.Delete(Queues.Folder(strQueue));
            }
            // Neither failed withdrawal may leave a request row in PG or ODIN.
            foreach (string strTxn in new[] { strFailedMove, strUnsent })
            {
                Assert.Empty(Requests(Db.PG, strTxn).Rows);
                Assert.Empty(Requests(Db.ODIN, strTxn).Rows);
            }
        }

        [Fact]
        public void CheckResponseWaitsForTheManagersConfirmationAndRecordsATimeout()
        {
            string strConfirmed = Db.UniqueRef("CR");
            string strTimedOut = Db.UniqueRef("CR");
            // Only the confirmed reference gets an ODIN request row with bOMConfirmed set to 1.
            // The other reference has no row at all, so CheckResponse finds no confirmation for
            // it.
            Db.Exec(Db.ODIN, "INSERT INTO tbl_PGFundWithdrawalRequest (nFromProduct, nToProduct, sUserId, nAmount, sTxnRefNo, sEnteredBy, sGroupId, bOMConfirmed) VALUES (1, 2, 'CRUSR1', 100, @0, 'CRUSR1', 'HO', 1)", strConfirmed);
            clsPGFundAllocation objAllocation = new clsPGFundAllocation();

            Assert.Equal("Y", objAllocation.CheckResponse(strConfirmed, Db.ODIN, Db.PG));
            // The unconfirmed reference returns "N" and must log exactly one tbl_PGOMSError row in
            // PG, while the confirmed one logs none.
            Assert.Equal("N", objAllocation.CheckResponse(strTimedOut, Db.ODIN, Db.PG));
            Assert.Empty(Db.Query(Db.PG, "SELECT * FROM tbl_PGOMSError WHERE sTxnRefNo = @0", strConfirmed).Rows);
            Assert.Single(Db.Query(Db.PG, "SELECT * FROM tbl_PGOMSError WHERE sTxnRefNo = @0", strTimedOut).Rows);
        }

        [Theory]
        [InlineData("9.1.0.5", 439, 74, 112, 2, 114, 140, 166)]
        [InlineData("10.0.0.2", 443, 76, 114, 4, 118, 144, 170)]
        [InlineData("10.0.0.5", 447, 76, 114, 8, 122, 148, 174)]
        [InlineData("8.2.0.1", 441, 74, 112, 4, 116, 142, 168)]
        public void TemplateMessageIsLaidOutForTheManagerVersion(string strVersion, int iLength, int iDealer, int iPeriodicity, int iPeriodicitySize, int iClient, int iGateway, int iCash)
        {
            string strQueue = @".\private$\omsitemplate";
            Queues.Clear(strQueue);
            clsPGFundAllocation objAllocation = new clsPGFundAllocation
            {
                ManagerId = "OMSI", DealerId = "SIUSR1", GroupId = "HO", DealerCode = "DC1", ClientRmsNo = "CR1",
                GWRmsNo = "GW1", Amount = -250, UtilizedAmount = 5, Periodicity = 6, ErrMessage = "ER"
            };

            Assert.True(objAllocation.SendRequestToOMS(new SITemplate { ManagerVersion = strVersion, PGMsmqpath = strQueue }));
            byte[] arrMsg = Assert.Single(Queues.Read(strQueue));
            Assert.Equal(iLength, arrMsg.Length);
            // The manager id fills a 50-byte text field at the start, and the int at 57 must be
            // 13000 for every version.
            Assert.Equal("OMSI", Queues.Text(arrMsg, 0, 50));
            Assert.Equal(13000, BitConverter.ToInt32(arrMsg, 57));
            // Dealer id, group id and dealer code sit back to back at widths 16, 16 and 6 from the
            // version's dealer offset.
            Assert.Equal(new[] { "SIUSR1", "HO", "DC1" }, new[] { Queues.Text(arrMsg, iDealer, 16), Queues.Text(arrMsg, iDealer + 16, 16), Queues.Text(arrMsg, iDealer + 32, 6) });
            // The periodicity is read at the width the row names, so a 2-, 4- or 8-byte encoding
            // of 6 all give the same value.
            long lPeriodicity = iPeriodicitySize == 2 ? BitConverter.ToInt16(arrMsg, iPeriodicity)
                : iPeriodicitySize == 4 ? BitConverter.ToInt32(arrMsg, iPeriodicity) : BitConverter.ToInt64(arrMsg, iPeriodicity);
            Assert.Equal(6, lPeriodicity);
            Assert.Equal(new[] { "CR1", "GW1" }, new[] { Queues.Text(arrMsg, iClient, 26), Queues.Text(arrMsg, iGateway, 26) });
            // Amount and utilized amount are consecutive doubles from the cash offset, and the
            // error message fills everything after them to the end of the message.
            Assert.Equal(new[] { -250.0, 5.0 }, new[] { BitConverter.ToDouble(arrMsg, iCash), BitConverter.ToDouble(arrMsg, iCash + 8) });
            Assert.Equal("ER", Queues.Text(arrMsg, iCash + 16, iLength - iCash - 16));
        }

        [Fact]
        public void ProductBalanceGivesOneProductOrAll()
        {
            SetBalance("PBUSR1", 1, 100);
            SetBalance("PBUSR1", 2, 50);
            clsPGFundAllocation objAllocation = new clsPGFundAllocation();

            // Product 0 sums every product for the user (100 + 50 = 150). A group that holds no
            // balance row, "BR" here, yields 0 rather than failing.
            Assert.Equal(100, objAllocation.ProductBalance(Db.ODIN, "PBUSR1", 1));
            Assert.Equal(150, objAllocation.ProductBalance(Db.ODIN, "PBUSR1", 0));
            Assert.Equal(50, objAllocation.ProductBalance(Db.ODIN, "PBUSR1", 2, "HO"));
            Assert.Equal(0, objAllocation.ProductBalance(Db.ODIN, "PBUSR1", 2, "BR"));
        }

        [Fact]
        public void PrioritySettingsFollowTheFlagAndGroup()
        {
            // The rows carry a user, group, product, a numeric column and a Y/N flag, and the user
            // has rows in two groups.
            Db.Exec(Db.PG, "REPLACE INTO tbl_PGPrioritySettings VALUES ('PSUSR1', 'HO', 1, 1, 'Y'), ('PSUSR1', 'HO', 2, 2, 'N'), ('PSUSR1', 'BR', 3, 1, 'Y')");
            clsPGFundAllocation objAllocation = new clsPGFundAllocation();
            Func<DataTable, int[]> products = dt => dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["nProductCode"])).ToArray();

            // Flag "Y" returns products from both groups, expected as 3 then 1. Flag "N" returns
            // only product 2, and adding group "HO" narrows "Y" to product 1.
            Assert.Equal(new[] { 3, 1 }, products(objAllocation.PGPrioritySettings(Db.PG, "PSUSR1", "Y")));
            Assert.Equal(new[] { 2 }, products(objAllocation.PGPrioritySettings(Db.PG, "PSUSR1", "N")));
            Assert.Equal(new[] { 1 }, products(objAllocation.PGPrioritySettings(Db.PG, "PSUSR1", "Y", "HO")));
        }

        [Fact]
        public void WithdrawalRequestsAreListedUpdatedAndDeleted()
        {
            User objUser = NewUser("RQUSR1", @".\private$\omrqusr1", "10.0.0.2", true);
            string strTxn = Db.UniqueRef("RQ");
            clsPGFundAllocation objAllocation = new clsPGFundAllocation();
            // An allocation between products 7 and 8 is used only to create a request row that the
            // later calls can list, update and delete.
            Assert.Equal("Y", objAllocation.FundAllocation(objUser, strTxn, Db.ODIN, Db.PG, Db.WebAdmin, "OMRQUSR1", "8", "7", 2));
            // Today's date as a yyyyMMdd number serves as both ends of the listing's date range.
            long lToday = long.Parse(DateTime.Now.ToString("yyyyMMdd"));

            Assert.Equal(strTxn, objAllocation.GetFundWithdrawalRequests(Db.PG, "RQUSR1", "HO", lToday, lToday, "PENDING", 0, 1).Rows[0]["sTxnRefNo"]);
            // The status is set separately in PG and in the manager's ODIN copy, and each call
            // must report success.
            Assert.True(objAllocation.UpdateFundWithdrawalStatus(Db.PG, "RQUSR1", strTxn, "APPROVED", 1));
            Assert.True(objAllocation.UpdateFundWithdrawalStatusInManager(Db.ODIN, "RQUSR1", strTxn, "APPROVED", 1));
            Assert.Equal("APPROVED", Requests(Db.PG, strTxn).Rows[0]["sStatus"]);
            Assert.Equal("APPROVED", Requests(Db.ODIN, strTxn).Rows[0]["sStatus"]);
            // Once approved, the request no longer appears among PENDING ones. The Select filter
            // looks for it by reference anywhere in the returned table.
            Assert.Empty(objAllocation.GetFundWithdrawalRequests(Db.PG, "RQUSR1", "HO", lToday, lToday, "PENDING", 0, 10).Select("sTxnRefNo = '" + strTxn + "'"));
            Assert.True(objAllocation.DeleteFundAllocationRequest(Db.PG, strTxn));
            Assert.Empty(Requests(Db.PG, strTxn).Rows);
        }

        [Fact]
        public void UniqueReferenceNumbersIncrease()
        {
            clsPGFundAllocation objAllocation = new clsPGFundAllocation();
            // References must parse as longs, and a second one must be strictly larger than the
            // first.
            long lFirst = long.Parse(objAllocation.UniqueRefrenceNo(Db.PG));

            Assert.True(long.Parse(objAllocation.UniqueRefrenceNo(Db.PG)) > lFirst);
        }
    }
}
