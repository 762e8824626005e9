/*
 * Seeds both halves of the getSubbrokerage report, trades in tro_genrep with clients in
 * vw_crgenrep_uqry and deals in opl_genrep with parties in vw_crgenreprate_uqry, and checks which
 * order numbers come back for 1 April to 30 June 2024. The constructor clears all six tables
 * before each test and seeds, per half, one row inside the window and one outside. Helper methods
 * add rows, Run and Login set what each test varies, and Orders reduces the result to sorted order
 * numbers.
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
    public class SubbrokerageTests
    {
        private readonly Database moDatabase;

        public SubbrokerageTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("tro_genrep", "vw_crgenrep_uqry", "opl_genrep", "vw_crgenreprate_uqry", "blmrep_isinbase", "vw_compure_master");
            // FB is the family every Deal gets by default; FC is the other family tests seed.
            moDatabase.Insert("blmrep_isinbase", "name,igproduct,igcode,status", "FB", "OPT", "IG1", "A");
            moDatabase.Insert("blmrep_isinbase", "name,igproduct,igcode,status", "FC", "OPT", "IG2", "A");
            Client("C1", "B1");
            Trade("C1", "A1", new DateTime(2024, 5, 10), 10m);
            // A0 on 1 July and, below, B0 on 31 March fall just outside the window, leaving A1 and
            // B1 as the baseline result.
            Trade("C1", "A0", new DateTime(2024, 7, 1), 10m);
            Party("K1", "B1");
            Deal("K1", "B1", new DateTime(2024, 5, 20));
            Deal("K1", "B0", new DateTime(2024, 3, 31));
        }

        /// <summary>A client of the first half (vw_crgenrep_uqry) in branch tcBranch, its own sub-branch.</summary>
        private void Client(string tcCode, string tcBranch)
        {
            moDatabase.Insert("vw_crgenrep_uqry", "firmnumber,cur_code,cur_name,oroname,orcode,orosubbranch,orobranch", "F01", tcCode, "Client " + tcCode, "Sub One", "SB1", tcBranch, tcBranch);
        }

        /// <summary>A future of the first half (tro_genrep): no strike, no option type.</summary>
        private void Trade(string tcClient, string tcOrder, DateTime tdDate, decimal tnQuantity, string tcQwbid = null, decimal? tnActual = null)
        {
            // Trades carry order numbers starting with A and deals ones starting with B, which is
            // how the asserts tell the two halves apart.
            moDatabase.Insert("tro_genrep", "firmnumber,users,instrumnt,mass,seriesno,ctrctcode,tdate,quantity,troorderno,trotranno,trosplitno,qwbid,actual",
                "F01", tcClient, "FUTSTK", "M1", "S1", "NIFTY", tdDate, tnQuantity, tcOrder, 1m, 0m, tcQwbid, tnActual);
        }

        /// <summary>A party of the second half (vw_crgenreprate_uqry).</summary>
        private void Party(string tcName, string tcBranch)
        {
            moDatabase.Insert("vw_crgenreprate_uqry", "name,cliretype,pnam,orosubbranch,orobranch", tcName, "1", "Party " + tcName, tcBranch, tcBranch);
        }

        /// <summary>An option of the second half (opl_genrep) of user C1.</summary>
        private void Deal(string tcParty, string tcOrder, DateTime tdDate, string tcBranch = "B1", string tcFamily = "FB", string tcItem = "TRO1", string tcFirm = "F01", decimal tnQty = 4m, string tcUser = "C1")
        {
            // The fixed strike 250 and option type PE end the deal's syscode; tests vary the
            // branch, family, item code, firm, quantity and user.
            moDatabase.Insert("opl_genrep", "firmnumber,users,orobranch,ccode,clireftyp,family,product,mass,seriesno,ctrctcode,strikprice,optiontyp,trandate,qty,troorderno,swapscheme,buyer_code,itemcode",
                tcFirm, tcUser, tcBranch, tcParty, "1", tcFamily, "OPT", "M2", "S2", "BANK", 250m, "PE", tdDate, tnQty, tcOrder, "O", "X", tcItem);
        }

        /// <summary>Client C2 in branch B2 with a trade A2, party K2 in branch B2 with a deal B2.</summary>
        private void SecondBranch()
        {
            Client("C2", "B2");
            Trade("C2", "A2", new DateTime(2024, 5, 11), 1m);
            Party("K2", "B2");
            Deal("K2", "B2", new DateTime(2024, 5, 21), "B2");
        }

        private static DataTable Run(ldclasslibrary toLdcommon, int tnAngle = 1, string tcType = "A", string tcMainstring = "",
                                     int tnIgnorefirmnumber = 0, string tcFirmFilter = "", int tnEntirebranch = 1, string tcBranchfilter = "")
        {
            // Leaves the exchange and booktype lists empty; only the angle, type, main string,
            // firm and branch options vary.
            return new brokqry().getSubbrokerage(1, "", 1, "", 0, 0, new DateTime(2024, 4, 1), new DateTime(2024, 6, 30), tnIgnorefirmnumber, tnAngle, 0, "",
                tcMainstring, "", tcType, 1, "", 1, "", tnEntirebranch, tcBranchfilter, tcFirmFilter, toLdcommon);
        }

        private static string Orders(DataTable toTable)
        {
            // A result of "A1 B1" thus means exactly trade A1 and deal B1 came back, in any order.
            return string.Join(" ", toTable.Rows.Cast<DataRow>().Select(loRow => loRow["troorderno"].ToString()).OrderBy(lcOrder => lcOrder));
        }

        private ldclasslibrary Login(string tcBranchid, int tnSubho = 0, string tcBranchcode = "", params string[] taSubbranchho)
        {
            ldclasslibrary loLdcommon = moDatabase.Session("F01", tcBranchid);
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gcBranchcode = tcBranchcode;
            // The empty entry is appended to the caller's sub-branches; tests that want the list
            // without it overwrite gaSubbranchho.
            loLdcommon.gaSubbranchho = taSubbranchho.Append("").ToArray();
            return loLdcommon;
        }

        [Fact]
        public void TradesOfBothHalvesWithinTheDatesWithTheirSyscode()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon);

            Assert.Equal("A1 B1", Orders(loTable));
            DataRow loTrade = loTable.Select("troorderno = 'A1'").Single();
            // The trade's syscode joins instrumnt, mass, seriesno and ctrctcode with spaces; a
            // deal's joins product, mass, seriesno and ctrctcode and then adds strike and option
            // type.
            Assert.Equal("FUTSTK M1 S1 NIFTY", loTrade["syscode"]);
            Assert.Equal("SB1", loTrade["orscode"]);
            Assert.Equal("Client C1", loTrade["name"]);
            Assert.Equal(10m, Convert.ToDecimal(loTrade["quantity"]));
            DataRow loDeal = loTable.Select("troorderno = 'B1'").Single();
            Assert.Equal("OPT M2 S2 BANK 250 PE", loDeal["syscode"]);
            // In the second half orscode and orsoname come from the party, not from the client's
            // code SB1.
            Assert.Equal("K1", loDeal["orscode"]);
            Assert.Equal("Party K1", loDeal["orsoname"]);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Angle1001DropsNegativeQuantitiesUnlessTheActualCounts()
        {
            Trade("C1", "A2", new DateTime(2024, 5, 12), -5m);
            Trade("C1", "A3", new DateTime(2024, 5, 12), -5m, "HN", 3m);
            Deal("K1", "B2", new DateTime(2024, 5, 22), tnQty: -1m);

            Assert.Equal("A1 A2 A3 B1 B2", Orders(Run(moDatabase.Session())));
            // Angle 1001 drops A2 and B2 but keeps A3, the negative trade seeded with qwbid HN and
            // an actual of 3.
            Assert.Equal("A1 A3 B1", Orders(Run(moDatabase.Session(), 1001)));
        }

        [Fact]
        public void MainstringFiltersTheSecondHalfRawForAngle1AndWrappedForAngle2()
        {
            Deal("K1", "B2", new DateTime(2024, 5, 22), tcFamily: "FC");

            // With angle 1 the text is appended to the second half's SQL only: A1 still comes back
            // and the deals narrow to B2 of family FC.
            Assert.Equal("A1 B2", Orders(Run(moDatabase.Session(), 1, "A", " and tro_genrep.family = 'FC'")));
            // With angle 2 the caret-separated list FB^FX in the parentheses keeps B1 of FB and
            // drops B2.
            Assert.Equal("A1 B1", Orders(Run(moDatabase.Session(), 2, "A", "tro_genrep.family in ('FB^FX')")));
        }

        [Fact]
        public void TransactionTypesSelectTheSecondHalfByItemcode()
        {
            Deal("K1", "B4", new DateTime(2024, 5, 22), tcItem: "TRO4X");
            Deal("K1", "B5", new DateTime(2024, 5, 22), tcItem: "TRO5X");

            // Types B, C and D each pick the deal whose item code is TRO1, TRO4X or TRO5X in turn,
            // and A1 is returned every time.
            Assert.Equal("A1 B1", Orders(Run(moDatabase.Session(), 1, "B")));
            Assert.Equal("A1 B4", Orders(Run(moDatabase.Session(), 1, "C")));
            Assert.Equal("A1 B5", Orders(Run(moDatabase.Session(), 1, "D")));
        }

        [Fact]
        public void FirmListReplacesTheSessionFirmInTheSecondHalf()
        {
            Deal("K1", "B2", new DateTime(2024, 5, 22), tcFirm: "F02");
            Deal("K1", "B3", new DateTime(2024, 5, 22), tcFirm: "F03");

            Assert.Equal("A1 B1", Orders(Run(moDatabase.Session())));
            // The firm list applies when tnIgnorefirmnumber is 1 and then replaces F01 in the
            // second half: B2 of F02 joins, B3 of F03 stays out and A1 is unaffected.
            Assert.Equal("A1 B1 B2", Orders(Run(moDatabase.Session(), tnIgnorefirmnumber: 1, tcFirmFilter: "'F01^F02'")));
            // each listed firm is a value: a quote in one is no SQL
            Deal("K1", "B4", new DateTime(2024, 5, 22), tcFirm: "F'04");
            // With F01 no longer listed, B1 and B2 drop out and the deal of F'04 comes back.
            Assert.Equal("A1 B4", Orders(Run(moDatabase.Session(), tnIgnorefirmnumber: 1, tcFirmFilter: "'F'04^F09'")));
        }

        [Fact]
        public void ExchangeAndBooktypeListsSelectTheirDeals()
        {
            Deal("K1", "B2", new DateTime(2024, 5, 22));
            // Gives B1 exchange NSE with booktype N1 and B2 exchange BSE with booktype C1, so each
            // list below selects one deal.
            moDatabase.Execute("update opl_genrep set settlmnt = '0', exchangecode = case troorderno when 'B1' then 'NSE' else 'BSE' end, booktypecode = case troorderno when 'B1' then 'N1' else 'C1' end");

            // The exchange list NSE^MCX keeps B1; the next call passes no exchange list and the
            // booktype list C1, which keeps B2, while A1 comes back from both.
            Assert.Equal("A1 B1", Orders(new brokqry().getSubbrokerage(1, "'NSE^MCX'", 1, "", 0, 0, new DateTime(2024, 4, 1), new DateTime(2024, 6, 30), 0, 1, 0, "",
                "", "", "A", 1, "", 1, "", 1, "", "", moDatabase.Session())));
            Assert.Equal("A1 B2", Orders(new brokqry().getSubbrokerage(0, "", 0, "'C1'", 0, 0, new DateTime(2024, 4, 1), new DateTime(2024, 6, 30), 0, 1, 0, "",
                "", "", "A", 1, "", 1, "", 1, "", "", moDatabase.Session())));
        }

        [Fact]
        public void BranchListKeepsTheListedBranches()
        {
            SecondBranch();

            // With tnEntirebranch 0 the listed branches limit both halves: only client C2's trade
            // A2 and the deal B2 of branch B2 remain.
            Assert.Equal("A2 B2", Orders(Run(moDatabase.Session(), tnEntirebranch: 0, tcBranchfilter: "'B2^B9'")));
            // The login's own branch code B2 still applies, so also listing B1 adds nothing.
            Assert.Equal("A2 B2", Orders(Run(Login("U02", 0, "B2"), tnEntirebranch: 0, tcBranchfilter: "'B1^B2'")));
            Deal("K1", "B3", new DateTime(2024, 5, 22), "O'B");
            // The deal's own orobranch O'B selects it although its party K1 is in B1; no trade is
            // in O'B.
            Assert.Equal("B3", Orders(Run(moDatabase.Session(), tnEntirebranch: 0, tcBranchfilter: "'O'B^B9'")));
        }

        [Fact]
        public void BranchLoginSeesItsBranchAndUL01SeesAll()
        {
            SecondBranch();

            Assert.Equal("A2 B2", Orders(Run(Login("U02", 0, "B2"))));
            // Branch id UL01 sees every branch despite the branch code B2.
            Assert.Equal("A1 A2 B1 B2", Orders(Run(Login("UL01", 0, "B2"))));
        }

        [Fact]
        public void SubHoLoginSeesItsSubbranchesAndTheFamiliesOfItsCodes()
        {
            SecondBranch();
            Deal("K2", "B3", new DateTime(2024, 5, 22), "B2", "FC");
            ldclasslibrary loLdcommon = Login("U02", 1, "", "B2");
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "FB", "" };

            // The sub-head-office login sees trade A2 of sub-branch B2 and, of that sub-branch's
            // deals, only deal B2 of family FB, not deal B3 of FC.
            Assert.Equal("A2 B2", Orders(Run(loLdcommon)));

            loLdcommon = Login("U02", 1, "", "B2");
            // Same check without the trailing empty entries.
            loLdcommon.gaSubbranchho = new[] { "B2" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "FB" };
            Assert.Equal("A2 B2", Orders(Run(loLdcommon)));
        }

        [Fact]
        public void SubHoLoginOfOver75SubbranchesSeesItsOwnHeadBranchTrades()
        {
            // Client U01, the session user's code, sits in branch F01; trade A9 is its own and
            // deal B9 carries user U01 and branch F01.
            Client("U01", "F01");
            Trade("U01", "A9", new DateTime(2024, 5, 12), 1m);
            Deal("K1", "B9", new DateTime(2024, 5, 22), "F01", tcUser: "U01");

            // 76 copies of B2 and the appended empty entry make 77; at that size the list is set
            // aside and only A9 and B9 come back, not C1's A1 and B1.
            Assert.Equal("A9 B9", Orders(Run(Login("U02", 1, "", Enumerable.Repeat("B2", 76).ToArray()))));
        }

        [Fact]
        public void UnknownAngleGivesNullAndTheError()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            // Angle 3 gives null and an error starting "Error : ", and the connection is still set
            // to null.
            Assert.Null(Run(loLdcommon, 3));
            Assert.StartsWith("Error : ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void ClosedConnectionGivesNullAndTheMessage()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Database connection not avialble.", loLdcommon.gcErrormessage);
        }
    }
}
