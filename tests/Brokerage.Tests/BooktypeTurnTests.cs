/*
 * Checks getBooktypeTurn on seeded trade, client, voucher, heading and brokerage rows. Cases cover
 * the per-product rows with their headings, a caller's SQL filter, a firm list replacing the
 * session firm, the branch forms of a login and the whole-date switch. They also cover null with a
 * message for a closed connection, a blank firm list or a failing query. Party seeds one party's
 * rows, and Run fixes the dates and other arguments, so each test varies only what it checks.
 */
using System;
using System.Data;
using System.Linq;
using brokerage;
using Ldcommon;
using Xunit;

namespace Brokerage.Tests
{
    /// <summary>
    /// Shares the oracle collection with AutojvEntryTests, so the two classes never run at the same
    /// time; neither constructor clears tables the other is reading.
    /// </summary>
    [Collection("oracle")]
    public class BooktypeTurnTests
    {
        private readonly Database moDatabase;
        /// <summary>
        /// Every seeded row uses this one date, which lies inside Run's range and before the
        /// 2025-04-01 to 2026-03-31 range used in EntireDateIgnoresTheDates.
        /// </summary>
        private readonly DateTime mdDate = new DateTime(2024, 5, 10);

        public BooktypeTurnTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("closeout_uper", "trans_mob", "closeout_clients", "acc_vnumber", "h_citrus_heading1", "sub_user_branch");
        }

        /// <summary>
        /// Seeds party tcParty of firm tcFirm and branch tcBranch: its trade, client and voucher rows, the
        /// branch headings, and one brokerage row per amount (product code, brokerage, tax, book type).
        /// </summary>
        private void Party(string tcFirm, string tcBranch, string tcParty, params (int, decimal, decimal, string)[] taAmounts)
        {
            moDatabase.Insert("trans_mob", "firm_name,ment_date,excange,sett_no,segment,party_code,menttable_type,branch_cd,branch_code,book_type,exchange,firmname,dadd",
                tcFirm, mdDate, "BSE", "S1", "CAPITAL", tcParty, "0", tcBranch, tcBranch, "CI", "BSE", tcFirm, mdDate);
            moDatabase.Insert("closeout_clients", "party_code,firmname,booktype,exchange,segment,branchcode", tcParty, tcFirm, "C", "BSE", "CAPITAL", tcBranch);
            moDatabase.Insert("acc_vnumber", "party_code,firmname,booktype,exchange,segment,aad,branch_cd", tcParty, tcFirm, "CI", "BSE", "CAPITAL", mdDate, tcBranch);
            moDatabase.Insert("h_citrus_heading1", "firm_name,branch_cd,header_1,header_2,header_3", tcFirm, tcBranch, "Head " + tcBranch, "Line 2", "Line 3");
            foreach ((int lnProduct, decimal lnBrokerage, decimal lnTax, string lcBooktype) in taAmounts)
            {
                moDatabase.Insert("closeout_uper", "firm_name,branch_cd,excange,segment,book_type,party_code,sett_no,ment_date,brokerage,service_tax,productcode",
                    tcFirm, tcBranch, "BSE", "CAPITAL", lcBooktype, tcParty, "S1", mdDate, lnBrokerage, lnTax, lnProduct);
            }
        }

        private void TwoBranches()
        {
            Party("F01", "B01", "P1", (1, 100m, 10m, "CI"));
            Party("F01", "B02", "P2", (2, 50m, 5m, "CI"));
        }

        /// <summary>
        /// The defaults give no extra SQL filter, 0 for the whole-date switch so the dates apply,
        /// and 0 for ignoring the firm so the session firm applies.
        /// </summary>
        private DataTable Run(ldclasslibrary toLdcommon, string tcFilter = "", int tnEntiredate = 0, int tnIgnorefirmnumber = 0, string tcFirmfilter = "")
        {
            return new brokqry().getBooktypeTurn(tcFilter, tnEntiredate, new DateTime(2024, 4, 1), new DateTime(2025, 3, 31),
                tnIgnorefirmnumber, tcFirmfilter, 1, 0, 0, "", "", toLdcommon);
        }

        private static string[] Parties(DataTable toTable)
        {
            // Sorting makes assertions independent of row order. Because it reads toTable.Rows, a
            // null result throws here instead of giving an empty array, so each Assert.Empty on it
            // also expects an empty table, not null.
            return toTable.Rows.Cast<DataRow>().Select(loRow => (string)loRow["partycode"]).OrderBy(lcParty => lcParty).ToArray();
        }

        [Fact]
        public void EachAmountOnceUnderItsOwnProductLabelWithHeadings()
        {
            // Four amounts for one party: two CI rows with different product codes, a CA row, and
            // a CI row whose tax equals its brokerage. Only two product rows are expected back.
            Party("F01", "B01", "P1", (1, 100m, 10m, "CI"), (2, 50m, 5m, "CI"), (3, 70m, 0m, "CA"), (4, 10m, 10m, "CI"));
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon);

            Assert.NotNull(loTable);
            // Futures is expected first, so the order in which the query returns rows is part of
            // this check.
            Assert.Equal(new[] { "STOCK FUTURES", "STOCK OPTIONS" }, loTable.Rows.Cast<DataRow>().Select(loRow => (string)loRow["product"]).ToArray());
            DataRow loOptions = loTable.Rows[1];
            // The figures 90 and 45 equal brokerage less tax for the first two amounts, 100 - 10
            // and 50 - 5.
            Assert.Equal(90m, Convert.ToDecimal(loOptions["brokerage"]));
            Assert.Equal(45m, Convert.ToDecimal(loTable.Rows[0]["brokerage"]));
            Assert.Equal(("P1", "BSE", "CAPITAL", "CI", "F01", "B01"), ((string)loOptions["partycode"], (string)loOptions["exchange"],
                (string)loOptions["segment"], (string)loOptions["booktype"], (string)loOptions["firmname"], (string)loOptions["branchcode"]));
            Assert.Equal(mdDate, Convert.ToDateTime(loOptions["trdate"]));
            Assert.Equal(("Head B01", "Line 2", "Line 3"), ((string)loOptions["header_1"], (string)loOptions["header_2"], (string)loOptions["header_3"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void CallerExchangeFilterReachesEveryTable()
        {
            TwoBranches();
            // The filter is raw SQL that begins with its own "and". BSE matches both parties and
            // NSE neither, and the second call must return an empty table, not null.
            Assert.Equal(new[] { "P1", "P2" }, Parties(Run(moDatabase.Session(), " and closeout_clients.exchange in ('BSE')")));
            Assert.Empty(Parties(Run(moDatabase.Session(), " and closeout_clients.exchange in ('NSE')")));
        }

        [Fact]
        public void FirmListReplacesTheSessionFirmAndKeepsEachPartyRowOnce()
        {
            Party("F01", "B01", "P1", (1, 100m, 10m, "CI"));
            Party("F02", "B01", "P1", (2, 50m, 5m, "CI"));
            Party("F03", "B01", "P3", (2, 30m, 5m, "CI"));
            // The quoted list overrides session firm F03, so P3 drops out and P1 appears once for
            // each listed firm.
            DataTable loTable = Run(moDatabase.Session("F03"), tnIgnorefirmnumber: 1, tcFirmfilter: "'F01','F02'");
            Assert.Equal(new[] { "P1", "P1" }, Parties(loTable));
            Assert.Equal(new[] { "F01", "F02" }, loTable.Rows.Cast<DataRow>().Select(loRow => (string)loRow["firmname"]).OrderBy(lcFirm => lcFirm).ToArray());
        }

        [Fact]
        public void BlankFirmListGivesNullAndTheMessage()
        {
            TwoBranches();
            ldclasslibrary loLdcommon = moDatabase.Session();
            // With firm numbers ignored, a firm list holding only a space fails with this message
            // instead of running.
            Assert.Null(Run(loLdcommon, tnIgnorefirmnumber: 1, tcFirmfilter: " "));
            Assert.Equal("Defferent Firms are attached! Please Check respective configuration", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void BranchLoginFormsKeepTheirBranches()
        {
            TwoBranches();
            moDatabase.Insert("sub_user_branch", "firm_name,subuser,branch_cd", "F01", "U01", "B02");
            // With this branch id and gnSubho set, only B02's party is expected, whether or not
            // the list ends in a blank entry. B02 is also the branch tied to firm F01 in
            // sub_user_branch above.
            ldclasslibrary loList = moDatabase.Session(tcBranchid: "0:002:00");
            loList.gnSubho = 1;
            loList.gaSubbranchho = new[] { "B02", "" };
            Assert.Equal(new[] { "P2" }, Parties(Run(loList)));

            ldclasslibrary loNoblank = moDatabase.Session(tcBranchid: "0:002:00");
            loNoblank.gnSubho = 1;
            loNoblank.gaSubbranchho = new[] { "B02" };
            Assert.Equal(new[] { "P2" }, Parties(Run(loNoblank)));

            ldclasslibrary loMany = moDatabase.Session(tcBranchid: "0:002:00");
            loMany.gnSubho = 1;
            // This list of 80 codes does not name B02, yet P2 is still expected, so the result
            // cannot rest on the list's contents alone, and a long list must not fail.
            loMany.gaSubbranchho = Enumerable.Range(1, 80).Select(lnBranch => "Z" + lnBranch).Append("").ToArray();
            Assert.Equal(new[] { "P2" }, Parties(Run(loMany)));

            ldclasslibrary loBranch = moDatabase.Session(tcBranchid: "0:003:00");
            loBranch.gcBranchcode = "B01";
            // Another branch id form narrows to the session's gcBranchcode, B01, and a third form
            // returns both parties.
            Assert.Equal(new[] { "P1" }, Parties(Run(loBranch)));

            Assert.Equal(new[] { "P1", "P2" }, Parties(Run(moDatabase.Session(tcBranchid: "0:001:00"))));
        }

        [Fact]
        public void EntireDateIgnoresTheDates()
        {
            TwoBranches();
            // The 2025-26 dates exclude the 2024-05-10 rows, so both parties come back only
            // because 1 makes the dates ignored; the second call, with 0, expects an empty table.
            DataTable loTable = new brokqry().getBooktypeTurn("", 1, new DateTime(2025, 4, 1), new DateTime(2026, 3, 31), 0, "", 1, 0, 0, "", "", moDatabase.Session());
            Assert.Equal(new[] { "P1", "P2" }, Parties(loTable));
            Assert.Empty(Parties(new brokqry().getBooktypeTurn("", 0, new DateTime(2025, 4, 1), new DateTime(2026, 3, 31), 0, "", 1, 0, 0, "", "", moDatabase.Session())));
        }

        [Fact]
        public void ClosedConnectionOrFailingQueryGivesNullAndTheMessage()
        {
            ldclasslibrary loClosed = moDatabase.Session();
            loClosed.gcConn.Close();
            Assert.Null(Run(loClosed));
            Assert.Equal("Database not Opened !", loClosed.gcErrormessage);

            ldclasslibrary loFailing = moDatabase.Session();
            // A filter naming a missing column makes the query fail. The method must return null,
            // put an "Error : " message in the session, and still leave gcConn null.
            Assert.Null(Run(loFailing, " and closeout_clients.nosuchcolumn = 1"));
            Assert.StartsWith("Error : ", loFailing.gcErrormessage);
            Assert.Null(loFailing.gcConn);
        }
    }
}
