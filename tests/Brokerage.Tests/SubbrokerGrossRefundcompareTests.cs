/*
 * Seeds sub-brokers, their clients in marginsubbroker and ledger entries in accountcursor, calls
 * getSubbrokerGrossRefundcompare for May 2024, and checks one total row per sub-broker upline. The
 * constructor rebuilds the same data before each test; tests needing other entries clear
 * accountcursor and reseed it with Entry. Run maps a few named options onto the long positional
 * argument list, Sums reads one upline's totals and Uplines lists the uplines returned.
 */
using System;
using System.Data;
using System.Linq;
using brokerage;
using Ldcommon;
using Xunit;

namespace Brokerage.Tests
{
    [Collection("oracle")]
    public class SubbrokerGrossRefundcompareTests
    {
        private readonly Database moDatabase;
        private static readonly DateTime mdDate = new DateTime(2024, 5, 10, 11, 30, 0);

        public SubbrokerGrossRefundcompareTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("accountcursor", "marginsubbroker", "subbroker");
            moDatabase.Insert("subbroker", "subbrokerid,subbrokername,subbrokerlongname,subbrokerfirm,subbrokerupline", "SB1", "sb1", "Sub One", "F01", "D1");
            // SB2's subbrokername equals the session user U01, and its upline D2 is the code the
            // dealer filter test selects it by.
            moDatabase.Insert("subbroker", "subbrokerid,subbrokername,subbrokerlongname,subbrokerfirm,subbrokerupline", "SB2", "U01", "Sub Two", "F01", "D2");
            moDatabase.Insert("subbroker", "subbrokerid,subbrokername,subbrokerlongname", "G1", "g1", "Group One");
            moDatabase.Insert("marginsubbroker", "tradecode,subbrokerupline,subbrokergroupcode,subbrokerlongname", "C1", "SB1", "G1", "Client One");
            moDatabase.Insert("marginsubbroker", "tradecode,subbrokerupline,subbrokergroupcode,subbrokerlongname", "C2", "SB2", "G1", "Client Two");
            string[] laTypes = { "CASH", "FO", "CURR", "DIV" };
            // Per type C1 debits 10, 20, 30 and 40 and C2 debits 1, 2, 4 and 8, while C1's 1000
            // credits never reach the totals, which hold debits only, with a minus sign.
            for (int lnType = 0; lnType < 4; lnType++)
            {
                Entry("C1", "D", 10m * (lnType + 1), laTypes[lnType], lcSubbranch: "S1");
                Entry("C2", "D", 1m * (1 << lnType), laTypes[lnType], lcSubbranch: "S2");
                Entry("C1", "C", 1000m, laTypes[lnType], lcSubbranch: "S1");
            }
            Entry("C1", "D", 500m, "CASH", ldDate: new DateTime(2024, 6, 1), lcSubbranch: "S1");
            // C3 has no marginsubbroker row, so its debits form the row whose upline is null.
            Entry("C3", "D", 100m, "CASH", lcSubbranch: "S3");
            Entry("C3", "D", 200m, "DIV", lcSubbranch: "S3");
        }

        private void Entry(string tcClient, string tcDrcr, decimal tnAmount, string tcTrantype, int lnTranstype = 3,
            string lcExchange = "NSE", string lcFirm = "F01", string lcSubbranch = "S1", DateTime? ldDate = null)
        {
            moDatabase.Insert("accountcursor", "clientid,drcr,amount,trantype,transtype,branchdate,exchange,booktype,settlementperiod,firmnumber,product,subbranchname",
                tcClient, tcDrcr, tnAmount, tcTrantype, lnTranstype, ldDate ?? mdDate, lcExchange, "B", 1, lcFirm, "P", lcSubbranch);
        }

        private DataTable Run(ldclasslibrary toLdcommon, string tcTransactiontype = "", string tcExchangecode = "", string tcFirmFilter = "",
            string tcMainstring = "", bool tlOneday = false)
        {
            // The one-day run passes midnight of 10 May as both bounds yet counts the 11:30
            // entries, so the date bound takes whole days.
            DateTime ldStart = tlOneday ? mdDate.Date : new DateTime(2024, 5, 1);
            DateTime ldEnd = tlOneday ? mdDate.Date : new DateTime(2024, 5, 31);
            // The exchange flag is on only when no exchange list is given and the firm flag only
            // when a firm list is; the other arguments are the same for every test.
            return new brokqry().getSubbrokerGrossRefundcompare(tcExchangecode == "" ? 1 : 0, tcExchangecode, 1, "", 0, 0, ldStart, ldEnd,
                tcFirmFilter == "" ? 0 : 1, 0, 0, "", "", tcMainstring, "", tcTransactiontype, 1, "", 1, "", 1, "", tcFirmFilter,
                toLdcommon, null, 1, "", "", "");
        }

        // cash, fno, curr, divident, all of the row of upline tcUpline (null: clients with no sub-broker)
        private static decimal[] Sums(DataTable toTable, string tcUpline)
        {
            // Single throws unless exactly one row matches, so each call also checks that the
            // upline appears once.
            DataRow loRow = toTable.Select(tcUpline == null ? "subbrokerupline is null" : "subbrokerupline = '" + tcUpline + "'").Single();
            return new[] { "cash", "fno", "curr", "divident", "alltransactiontypes" }.Select(lcColumn => Convert.ToDecimal(loRow[lcColumn])).ToArray();
        }

        private static string[] Uplines(DataTable toTable)
        {
            return toTable.Rows.Cast<DataRow>().Select(loRow => loRow["subbrokerupline"] as string ?? "-").OrderBy(lcUpline => lcUpline).ToArray();
        }

        private ldclasslibrary HSession(int tnSubho, params string[] taSubbranchho)
        {
            ldclasslibrary loLdcommon = moDatabase.Session("F01", "H01");
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho;
            return loLdcommon;
        }

        [Fact]
        public void DebitsPerSubbrokerSplitByTransactionType()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon);

            Assert.NotNull(loTable);
            Assert.Equal(3, loTable.Rows.Count);
            // SB1 totals -(10+20+30+40) = -100; its credits and its 1 June debit of 500 are left
            // out.
            Assert.Equal(new[] { -10m, -20m, -30m, -40m, -100m }, Sums(loTable, "SB1"));
            Assert.Equal(new[] { -1m, -2m, -4m, -8m, -15m }, Sums(loTable, "SB2"));
            // C3's cash 100 and dividend 200 give -300 over all types on the null-upline row.
            Assert.Equal(new[] { -100m, 0m, 0m, -200m, -300m }, Sums(loTable, null));
            DataRow loFirst = loTable.Select("subbrokerupline = 'SB1'").Single();
            Assert.Equal("sb1", loFirst["subbroker"]);
            Assert.Equal("g1", loFirst["hsubbroker"]);
            Assert.Equal("Group One", loFirst["hsubbrokername"]);
            Assert.Equal("Client One", loFirst["subbrokerlongname"]);
            DataRow loNone = loTable.Select("subbrokerupline is null").Single();
            Assert.True(loNone.IsNull("subbroker") && loNone.IsNull("hsubbroker") && loNone.IsNull("subbrokerlongname"));
            // On success gcErrormessage carries the row count.
            Assert.Equal("Rows Count = 3", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void NetAndLpReportsKeepTheirTransTypes()
        {
            moDatabase.Clear("accountcursor");
            Entry("C1", "D", 1m, "CASH", 3);
            Entry("C1", "D", 2m, "CASH", 4);
            Entry("C1", "D", 4m, "CASH", 5);

            // Amounts 1, 2 and 4 are on transtypes 3, 4 and 5: the default sums all three, the Net
            // report keeps 3 and 4, the LP report only 3.
            Assert.Equal(-7m, Sums(Run(moDatabase.Session(), tlOneday: true), "SB1")[0]);
            Assert.Equal(-3m, Sums(Run(moDatabase.Session(), "Net Brokerage Report", tlOneday: true), "SB1")[0]);
            Assert.Equal(-1m, Sums(Run(moDatabase.Session(), "LP Brokerage Report", tlOneday: true), "SB1")[0]);
        }

        [Fact]
        public void ExchangeAndFirmListsKeepTheirRows()
        {
            moDatabase.Clear("accountcursor");
            Entry("C1", "D", 1m, "CASH", lcExchange: "NSE", lcFirm: "F01");
            Entry("C1", "D", 2m, "CASH", lcExchange: "BSE", lcFirm: "F02");
            Entry("C1", "D", 4m, "CASH", lcExchange: "MCX", lcFirm: "F01");
            Entry("C1", "D", 8m, "CASH", lcExchange: "NSE", lcFirm: "F03");

            // Without a firm list the session firm F01 applies, so NSE 1 and MCX 4 give -5 and the
            // F03 entry of 8 is dropped; listing F01 and F02 with NSE and BSE gives -(1 + 2).
            Assert.Equal(-5m, Sums(Run(moDatabase.Session(), tcExchangecode: "'NSE','MCX'"), "SB1")[0]);
            Assert.Equal(-3m, Sums(Run(moDatabase.Session(), tcExchangecode: "'NSE','BSE'", tcFirmFilter: "'F01','F02'"), "SB1")[0]);
        }

        [Fact]
        public void HLoginsSeeTheirSubbranchesBranchOrOwnSubbroker()
        {
            // Sub-branches S1 and S3 give SB1's client C1 and the unmapped C3, but not C2 of S2,
            // with or without the trailing empty entry.
            Assert.Equal(new[] { "-", "SB1" }, Uplines(Run(HSession(1, "S1", "S3", ""))));
            Assert.Equal(new[] { "-", "SB1" }, Uplines(Run(HSession(1, "S1", "S3"))));

            ldclasslibrary loLdcommon = HSession(0);
            loLdcommon.gcBranchcode = "S2";
            Assert.Equal(new[] { "SB2" }, Uplines(Run(loLdcommon)));

            // S0 to S75 and the empty entry make 77; at that size the list is set aside and only
            // SB2, whose subbrokername is the user U01, is returned.
            string[] laMany = Enumerable.Range(0, 76).Select(lnIndex => "S" + lnIndex.ToString()).Append("").ToArray();
            Assert.Equal(new[] { "SB2" }, Uplines(Run(HSession(1, laMany))));

            // Branch id HO, unlike H01, sees all three rows.
            Assert.Equal(3, Run(moDatabase.Session("F01", "HO")).Rows.Count);
        }

        [Fact]
        public void DealerFilterKeepsSubbrokersOfTheDealer()
        {
            ldclasslibrary loLdcommon = HSession(1, "S1", "S2", "S3", "");
            loLdcommon.gnDealerfilter = 1;
            // D2, the upline seeded on SB2, keeps only SB2; the trailing empty entry makes no
            // difference.
            loLdcommon.gaSubbranchcode = new[] { "D2", "" };
            Assert.Equal(new[] { "SB2" }, Uplines(Run(loLdcommon)));

            loLdcommon = HSession(1, "S1", "S2", "S3");
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D2" };
            Assert.Equal(new[] { "SB2" }, Uplines(Run(loLdcommon)));
        }

        [Fact]
        public void ClosedConnectionOrFailingSqlGivesNullAndTheMessage()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Connection not open.", loLdcommon.gcErrormessage);

            loLdcommon = moDatabase.Session();
            // tcMainstring goes into the SQL as written, so an unknown column makes the query
            // fail; the error text, which names the column, lands in gcErrormessage and the
            // connection is set to null.
            Assert.Null(Run(loLdcommon, tcMainstring: " and t.nosuch = 1"));
            Assert.Contains("nosuch", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
