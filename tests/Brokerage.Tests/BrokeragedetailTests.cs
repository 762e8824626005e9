/*
 * Exercises brokqry.getBrokeragedetail against the database injected for the oracle collection.
 * The constructor clears the tables the query reads and seeds one firm, branch B01, four clients
 * and their brokmove and brokdetail movements around April 2024. Each test calls the query through
 * Run or directly, then checks the logins, row order and amounts of the returned DataTable. Client
 * and Entry write the seed rows, and SecondBranch adds a second branch and the node rows of user
 * U01. BranchLogin shapes a session for the branch login forms. xUnit builds a new instance for
 * each test, so every test starts from the same seed.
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
    /// xUnit runs the tests of one collection one at a time, so this class's Clear and inserts
    /// cannot interleave with another test of the oracle collection.
    /// </summary>
    [Collection("oracle")]
    public class BrokeragedetailTests
    {
        /// <summary>
        /// Each login is 15 characters long, and Client names a client "Client " plus its last
        /// character, so ONE becomes "Client 1". SUSPENDED is the only client with an active
        /// susp_trade row, and NOPROFILE is the only one without a v_smart_profile row.
        /// </summary>
        private const string ONE = "000000000000001", TWO = "000000000000002", SUSPENDED = "000000000000003", NOPROFILE = "000000000000004", FIVE = "000000000000005";
        /// <summary>
        /// Reporting range used by most tests; ONE's movement of 20 May 2024 lies outside it.
        /// </summary>
        private static readonly DateTime mdStart = new DateTime(2024, 4, 1), mdEnd = new DateTime(2024, 4, 30);
        private readonly Database moDatabase;

        public BrokeragedetailTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            // Clearing first drops rows a previous test added, such as SecondBranch's branch or
            // the extra movements 7 and 8.
            moDatabase.Clear("brokmove", "brokdetail", "brokuser", "brok_user_level", "brok_custodian_level", "systemfirmbranch", "exchange", "product", "susp_trade", "v_smart_profile", "admininfo", "brok_node_user");
            moDatabase.Insert("systemfirmbranch", "firmnumber,branchcode,companycode,branchname", "F01", "B01", "C01", "Main");
            moDatabase.Insert("brok_custodian_level", "custodiancode", "CU1");
            moDatabase.Insert("exchange", "exchangecode", "NSE");
            moDatabase.Insert("product", "productcode", "EQ");
            // The date-of-birth angle 4 leaves SUSPENDED out, while angles 5 and 2 list it.
            moDatabase.Insert("susp_trade", "login_id,active", SUSPENDED, 1);
            Client(ONE, new DateTime(1980, 3, 5), new DateTime(2005, 6, 1), new DateTime(1999, 1, 15), true);
            Client(TWO, new DateTime(1975, 7, 20), new DateTime(2008, 2, 1), new DateTime(2002, 8, 9), true);
            Client(SUSPENDED, new DateTime(1970, 1, 1), new DateTime(2001, 1, 1), new DateTime(2000, 1, 1), true);
            Client(NOPROFILE, new DateTime(1990, 11, 30), new DateTime(2012, 9, 9), new DateTime(2011, 2, 3), false);
            // Seeded April amounts: ONE has brokmove BUY 03 100 and SALE 04 10 and brokdetail BUY
            // 03 20, plus a May BUY of 1000. TWO has SALE 03 50 and brokdetail SALE 04 5.
            // SUSPENDED has 70 and NOPROFILE has 30.
            Entry("brokmove", "transactiondate", 1, ONE, new DateTime(2024, 4, 10), "BUY", "03", 100m);
            Entry("brokmove", "transactiondate", 2, ONE, new DateTime(2024, 4, 12), "SALE", "04", 10m);
            Entry("brokmove", "transactiondate", 3, ONE, new DateTime(2024, 5, 20), "BUY", "03", 1000m);
            Entry("brokmove", "transactiondate", 4, TWO, new DateTime(2024, 4, 10), "SALE", "03", 50m);
            Entry("brokmove", "transactiondate", 5, SUSPENDED, new DateTime(2024, 4, 10), "BUY", "03", 70m);
            Entry("brokmove", "transactiondate", 6, NOPROFILE, new DateTime(2024, 4, 15), "BUY", "03", 30m);
            Entry("brokdetail", "brokeragedate", 1, ONE, new DateTime(2024, 4, 10), "BUY", "03", 20m);
            Entry("brokdetail", "brokeragedate", 4, TWO, new DateTime(2024, 4, 11), "SALE", "04", 5m);
        }

        /// <summary>
        /// Writes the brokuser and brok_user_level rows of one client on branch tcBranch (B01 by
        /// default), and its v_smart_profile row only when tlProfile is set. Every client signs up
        /// on 1 Jan 2001, before the reporting range.
        /// </summary>
        private void Client(string tcLogin, DateTime tdBirth, DateTime tdRegistration, DateTime tdIncorporation, bool tlProfile, string tcBranch = "B01")
        {
            moDatabase.Insert("brokuser", "login_id,clientname,firmnumber,branchcode,custodiancode,usertype,status,clienttype,pancard,state,dateofbirth,signupdate,registrationdate,dateofincorporation",
                tcLogin, "Client " + tcLogin.Substring(14), "F01", tcBranch, "CU1", "IND", "A", "CLI", "PAN" + tcLogin, "MH", tdBirth, new DateTime(2001, 1, 1), tdRegistration, tdIncorporation);
            moDatabase.Insert("brok_user_level", "login_id,firmnumber,custodiancode,companycode,usertype,active,start_date", tcLogin, "F01", "CU1", "C01", "IND", 1, new DateTime(2001, 1, 1));
            if (tlProfile)
            {
                moDatabase.Insert("v_smart_profile", "login_id,clientname,org_zone", tcLogin, "Client " + tcLogin.Substring(14), "WEST");
            }
        }

        /// <summary>A movement of branch tcBranch, created by that branch's operator OP&lt;branch&gt;, in product EQ.</summary>
        private void Entry(string tcTable, string tcDatecolumn, int tnBrokid, string tcLogin, DateTime tdDate, string tcType, string tcEntrytype, decimal tnValue,
                           string tcBranch = "B01", string tcExchange = "NSE", string tcBooktype = "RL")
        {
            // tcDatecolumn names the date column: transactiondate for brokmove and brokeragedate
            // for brokdetail. One helper therefore fills both tables, with party, brokerage type
            // and custodian fixed.
            moDatabase.Insert(tcTable, "brokid,login_id,firmnumber,branchcode," + tcDatecolumn + ",transactiontype,entry_type,party_code,party_type,brokmove_party_type,brokeragetype,brokeragevalue,custodiancode,productcode,exchangecode,booktypecode,brokmovecreatedby",
                tnBrokid, tcLogin, "F01", tcBranch, tdDate, tcType, tcEntrytype, "P1", "Client", "Client", "Brokerage", tnValue, "CU1", "EQ", tcExchange, tcBooktype, "OP" + tcBranch);
        }

        /// <summary>
        /// Branch B02 with client FIVE and one movement, a second exchange and product, and the branch nodes of user U01:
        /// B01 its own branch (branchho 0), B02 a head-office branch (branchho 1).
        /// </summary>
        private void SecondBranch()
        {
            // Adds rows only, on top of the constructor's seed, so B01's clients and movements
            // stay in place.
            moDatabase.Insert("systemfirmbranch", "firmnumber,branchcode,companycode,branchname", "F01", "B02", "C01", "Second");
            moDatabase.Insert("exchange", "exchangecode", "BSE");
            moDatabase.Insert("product", "productcode", "FO");
            Client(FIVE, new DateTime(1985, 1, 1), new DateTime(2010, 1, 1), new DateTime(2009, 1, 1), true, "B02");
            Entry("brokmove", "transactiondate", 9, FIVE, new DateTime(2024, 4, 10), "BUY", "03", 80m, "B02");
            // admininfo maps each branch operator written by Entry, OPB01 and OPB02, to branch id
            // I01 or I02. brok_node_user then ties those ids to branch codes for user U01.
            moDatabase.Insert("admininfo", "userid,branchid", "OPB01", "I01");
            moDatabase.Insert("admininfo", "userid,branchid", "OPB02", "I02");
            moDatabase.Insert("brok_node_user", "branchcode,branchid,firmnumber,userid,branchho", "B01", "I01", "F01", "U01", 0);
            moDatabase.Insert("brok_node_user", "branchcode,branchid,firmnumber,userid,branchho", "B02", "I02", "F01", "U01", 1);
        }

        /// <summary>
        /// Builds a firm F01 session with the branch login fields set and a blank entry appended to
        /// the sub-branch list. For example, BranchLogin(1, "", "B02") gives gnSubho 1,
        /// gcBranchcode "" and gaSubbranchho { "B02", "" }.
        /// </summary>
        private ldclasslibrary BranchLogin(int tnSubho, string tcBranchcode, params string[] taSubbranchho)
        {
            ldclasslibrary loLdcommon = moDatabase.Session("F01", "0:002");
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gcBranchcode = tcBranchcode;
            loLdcommon.gaSubbranchho = taSubbranchho.Append("").ToArray();
            return loLdcommon;
        }

        /// <summary>
        /// Every list filter gets flag 1 and an empty list. Only the range, angle, transaction
        /// type, the SQL fragments tcMainstring and tcFinalfilter, the sort field and tnAscdesc
        /// vary. The tests use angle 4 for date of birth, 5 for incorporation and 2 for
        /// registration, and expect tnAscdesc 0 to sort descending and 1 ascending.
        /// </summary>
        private DataTable Run(ldclasslibrary toLdcommon, int tnAngle, string tcTransactiontype, DateTime tdStart, DateTime tdEnd, string tcMainstring = "", string tcFinalfilter = "", string tcSortorder = "Brokerage", int tnAscdesc = 0)
        {
            return new brokqry().getBrokeragedetail(1, "", 1, "", 0, 0, tdStart, tdEnd, 0, tnAngle, 0, "", "", tcMainstring, "", tcTransactiontype, 1, "", 1, "", 1, "", "",
                toLdcommon, new LdAddon.ldclasslibrary(), 1, "", 0, tcFinalfilter, tcSortorder, tnAscdesc);
        }

        /// <summary>
        /// Logins come back in the table's row order, so comparing arrays checks the sort as well
        /// as the set of clients.
        /// </summary>
        private static string[] Logins(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(loRow => loRow["login_id"].ToString()).ToArray();

        /// <summary>
        /// Builds a DataTable.Select filter from the login. Single throws when the login appears
        /// zero times or more than once, so a duplicated client also fails a test.
        /// </summary>
        private static DataRow Row(DataTable toTable, string tcLogin) => toTable.Select("login_id = '" + tcLogin + "'").Single();

        [Fact]
        public void BrokerageAndDateOfBirthPerEligibleClientWithinTheDates()
        {
            // Angle 4 keys each client on its date of birth. SUSPENDED is absent, and ONE's 1000
            // of 20 May is not part of its 140.
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon, 4, "Both", mdStart, mdEnd);

            Assert.NotNull(loTable);
            // Default sort is brokerage descending: 140, 50, 30.
            Assert.Equal(new[] { ONE, TWO, NOPROFILE }, Logins(loTable));
            DataRow loOne = Row(loTable, ONE);
            Assert.Equal(140m, Convert.ToDecimal(loOne["brokerage"]));
            Assert.Equal(10m, Convert.ToDecimal(loOne["brokerage04"]));
            // keydatetext shows the key date as two-digit day, short month name and year.
            Assert.Equal(new DateTime(1980, 3, 5), loOne["keydate"]);
            Assert.Equal("05 Mar 1980", loOne["keydatetext"]);
            DataRow loTwo = Row(loTable, TWO);
            Assert.Equal(50m, Convert.ToDecimal(loTwo["brokerage"]));
            Assert.Equal(10m, Convert.ToDecimal(loTwo["brokerage04"]));
            Assert.Equal(new DateTime(1975, 7, 20), loTwo["keydate"]);
            DataRow loNoprofile = Row(loTable, NOPROFILE);
            Assert.Equal(30m, Convert.ToDecimal(loNoprofile["brokerage"]));
            // NOPROFILE has no profile row yet stays in the result with a null zone, so the
            // profile table does not restrict the clients.
            Assert.Equal(DBNull.Value, loNoprofile["zone"]);
            // The query is expected to leave gcConn null after a successful run too.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void IncorporationAndRegistrationAnglesTakeTheirOwnKeyDate()
        {
            // Angle 5 lists all four clients, including SUSPENDED, and keys them on date of
            // incorporation.
            DataTable loTable = Run(moDatabase.Session(), 5, "Both", mdStart, mdEnd);
            Assert.Equal(4, loTable.Rows.Count);
            Assert.Equal(new DateTime(1999, 1, 15), Row(loTable, ONE)["keydate"]);
            Assert.Equal("15 Jan 1999", Row(loTable, ONE)["dateofincorporation"]);
            Assert.Equal(70m, Convert.ToDecimal(Row(loTable, SUSPENDED)["brokerage"]));

            // With an empty sort order, angle 2 lists the clients by registration date ascending:
            // 2001, 2005, 2008, 2012.
            loTable = Run(moDatabase.Session(), 2, "Both", mdStart, mdEnd, tcSortorder: "");
            Assert.Equal(new[] { SUSPENDED, ONE, TWO, NOPROFILE }, Logins(loTable));
            Assert.Equal("01 Feb 2008", Row(loTable, TWO)["registrationdatetext"]);
            Assert.Equal(50m, Convert.ToDecimal(Row(loTable, TWO)["brokerage"]));
        }

        [Fact]
        public void BuyAndSaleKeepTheirOwnTransactions()
        {
            // Buy keeps ONE's brokmove BUY 100 and brokdetail BUY 20, giving 120. TWO drops out
            // because both its movements are SALE.
            DataTable loTable = Run(moDatabase.Session(), 4, "Buy", mdStart, mdEnd);
            Assert.Equal(new[] { ONE, NOPROFILE }, Logins(loTable));
            Assert.Equal(120m, Convert.ToDecimal(Row(loTable, ONE)["brokerage"]));
            Assert.Equal(0m, Convert.ToDecimal(Row(loTable, ONE)["brokerage04"]));

            // TWO (50) sorts before ONE (0) in brokerage-descending order. ONE's SALE 04 of 10 and
            // TWO's brokdetail SALE 04 of 5 land in brokerage04.
            loTable = Run(moDatabase.Session(), 4, "Sale", mdStart, mdEnd);
            Assert.Equal(new[] { TWO, ONE }, Logins(loTable));
            Assert.Equal(0m, Convert.ToDecimal(Row(loTable, ONE)["brokerage"]));
            Assert.Equal(10m, Convert.ToDecimal(Row(loTable, ONE)["brokerage04"]));
            Assert.Equal(5m, Convert.ToDecimal(Row(loTable, TWO)["brokerage04"]));
        }

        [Fact]
        public void FinalFilterAppliesToTheOuterTables()
        {
            // The final filter is SQL text that may name v_smart_profile. NOPROFILE has no profile
            // row, so it drops out.
            DataTable loTable = Run(moDatabase.Session(), 4, "Both", mdStart, mdEnd, tcFinalfilter: " and v_smart_profile.org_zone = 'WEST'");
            Assert.Equal(new[] { ONE, TWO }, Logins(loTable));
        }

        [Fact]
        public void SortOrderIsDescendingForAscdescZero()
        {
            // Age with tnAscdesc 0 puts the latest birth date first (1990, 1980, 1975); tnAscdesc
            // 1 reverses it.
            Assert.Equal(new[] { NOPROFILE, ONE, TWO }, Logins(Run(moDatabase.Session(), 4, "Both", mdStart, mdEnd, tcSortorder: "Age", tnAscdesc: 0)));
            Assert.Equal(new[] { TWO, ONE, NOPROFILE }, Logins(Run(moDatabase.Session(), 4, "Both", mdStart, mdEnd, tcSortorder: "Age", tnAscdesc: 1)));
        }

        [Fact]
        public void SingleDayRangeTakesThatDayOnly()
        {
            // Start equals end, so only 10 April counts. ONE's 12 April SALE 04 and TWO's 11 April
            // brokdetail are excluded, which leaves both brokerage04 values at 0.
            DataTable loTable = Run(moDatabase.Session(), 4, "Both", new DateTime(2024, 4, 10), new DateTime(2024, 4, 10));
            Assert.Equal(new[] { ONE, TWO }, Logins(loTable));
            Assert.Equal(140m, Convert.ToDecimal(Row(loTable, ONE)["brokerage"]));
            Assert.Equal(0m, Convert.ToDecimal(Row(loTable, ONE)["brokerage04"]));
            Assert.Equal(0m, Convert.ToDecimal(Row(loTable, TWO)["brokerage04"]));
        }

        [Fact]
        public void CallerListsOfExchangesFirmsAndProductsReachEveryPart()
        {
            // Movement 7 is moved to product FO, which the product list 'EQ','CD' leaves out. ONE
            // therefore stays at 140 instead of 640.
            moDatabase.Insert("product", "productcode", "FO");
            Entry("brokmove", "transactiondate", 7, ONE, new DateTime(2024, 4, 11), "BUY", "03", 500m);
            moDatabase.Execute("update brokmove set productcode = 'FO' where brokid = 7");

            // The exchange and product lists are passed with their leading flags at 0. The firm
            // list 'F01','F02' brings back F01's clients although the session is for F09.
            DataTable loTable = new brokqry().getBrokeragedetail(0, "'NSE','BSE'", 1, "", 0, 0, mdStart, mdEnd, 1, 4, 0, "", "", "", "", "Both", 1, "", 1, "", 1, "", "'F01','F02'",
                moDatabase.Session("F09"), new LdAddon.ldclasslibrary(), 0, "'EQ','CD'", 0, "", "Brokerage", 0);

            Assert.Equal(new[] { ONE, TWO, NOPROFILE }, Logins(loTable));
            Assert.Equal(140m, Convert.ToDecimal(Row(loTable, ONE)["brokerage"]));
            Assert.Equal(10m, Convert.ToDecimal(Row(loTable, TWO)["brokerage04"]));
        }

        [Fact]
        public void BranchLoginFormsKeepTheClientsOfTheirBranches()
        {
            SecondBranch();
            // A head-office login (gnSubho 1) with sub-branch list B02 sees only FIVE.
            Assert.Equal(new[] { FIVE }, Logins(Run(BranchLogin(1, "", "B02"), 4, "Both", mdStart, mdEnd)));
            // With 80 entries of B01 the expected result is still FIVE of B02, not the B01 clients
            // ONE, TWO or NOPROFILE.
            Assert.Equal(new[] { FIVE }, Logins(Run(BranchLogin(1, "", Enumerable.Repeat("B01", 80).ToArray()), 4, "Both", mdStart, mdEnd)));
            // gnSubho 0 with branch code B01 keeps B01's clients only.
            Assert.Equal(new[] { ONE, TWO, NOPROFILE }, Logins(Run(BranchLogin(0, "B01"), 4, "Both", mdStart, mdEnd)));
            // a sub-branch list with no trailing blank entry is closed after its last entry
            ldclasslibrary loLdcommon = BranchLogin(1, "");
            // Replaces the list BranchLogin built, so this list has no trailing blank entry.
            loLdcommon.gaSubbranchho = new[] { "B02" };
            Assert.Equal(new[] { FIVE }, Logins(Run(loLdcommon, 4, "Both", mdStart, mdEnd)));
        }

        [Fact]
        public void SecondBranchExchangeProductAndAnEndedLevelRowLeaveTheTotals()
        {
            SecondBranch();
            // Adds an inactive, ended second level row for ONE. The totals 140 and 10 are
            // unchanged, so this row neither doubles ONE nor removes it.
            moDatabase.Insert("brok_user_level", "login_id,firmnumber,custodiancode,companycode,usertype,active,start_date,end_date", ONE, "F01", "CU1", "C01", "IND", 0, new DateTime(2001, 1, 1), new DateTime(2010, 1, 1));
            DataTable loTable = Run(moDatabase.Session(), 4, "Both", mdStart, mdEnd);

            // FIVE's 80 on B02 sorts between ONE's 140 and TWO's 50.
            Assert.Equal(new[] { ONE, FIVE, TWO, NOPROFILE }, Logins(loTable));
            Assert.Equal((140m, 10m), (Convert.ToDecimal(Row(loTable, ONE)["brokerage"]), Convert.ToDecimal(Row(loTable, ONE)["brokerage04"])));
            Assert.Equal((50m, 10m), (Convert.ToDecimal(Row(loTable, TWO)["brokerage"]), Convert.ToDecimal(Row(loTable, TWO)["brokerage04"])));
            Assert.Equal(80m, Convert.ToDecimal(Row(loTable, FIVE)["brokerage"]));
        }

        [Fact]
        public void ExchangeAndBooktypeListsSelectTheirMovements()
        {
            // Movement 7 is on BSE and movement 8 has booktype FT. The list 'BSE' keeps only ONE
            // with just its 300, and the booktype list 'FT','XX' keeps only TWO with 60.
            moDatabase.Insert("exchange", "exchangecode", "BSE");
            Entry("brokmove", "transactiondate", 7, ONE, new DateTime(2024, 4, 11), "BUY", "03", 300m, tcExchange: "BSE");
            Entry("brokmove", "transactiondate", 8, TWO, new DateTime(2024, 4, 11), "BUY", "03", 60m, tcBooktype: "FT");

            DataTable loTable = new brokqry().getBrokeragedetail(0, "'BSE'", 1, "", 0, 0, mdStart, mdEnd, 0, 4, 0, "", "", "", "", "Both", 1, "", 1, "", 1, "", "",
                moDatabase.Session(), new LdAddon.ldclasslibrary(), 1, "", 0, "", "Brokerage", 0);
            Assert.Equal(new[] { ONE }, Logins(loTable));
            Assert.Equal(300m, Convert.ToDecimal(Row(loTable, ONE)["brokerage"]));

            loTable = new brokqry().getBrokeragedetail(0, "", 0, "'FT','XX'", 0, 0, mdStart, mdEnd, 0, 4, 0, "", "", "", "", "Both", 1, "", 1, "", 1, "", "",
                moDatabase.Session(), new LdAddon.ldclasslibrary(), 1, "", 0, "", "Brokerage", 0);
            Assert.Equal(new[] { TWO }, Logins(loTable));
            Assert.Equal(60m, Convert.ToDecimal(Row(loTable, TWO)["brokerage"]));
        }

        [Fact]
        public void SettlementsZeroLeaveEveryPartUnfiltered()
        {
            // client ONE signed up within the dates: part D adds all its movements (100 + 10 + 1000) to the 140 of parts A to C
            moDatabase.Execute("update brokuser set signupdate = @p0 where login_id = @p1", new DateTime(2024, 4, 5), ONE);
            // The exchange and booktype flags are 0 here, with empty lists. Every movement of ONE
            // is still expected to count.
            DataTable loTable = new brokqry().getBrokeragedetail(0, "", 0, "", 0, 0, mdStart, mdEnd, 0, 4, 0, "", "", "", "", "Both", 1, "", 1, "", 1, "", "",
                moDatabase.Session(), new LdAddon.ldclasslibrary(), 1, "", 0, "", "Brokerage", 0);
            Assert.Equal(1250m, Convert.ToDecimal(Row(loTable, ONE)["brokerage"]));
        }

        [Fact]
        public void ClientAndBranchSortsOrderTheRows()
        {
            SecondBranch();
            // Client sorts by name: ascending gives Client 1, 2, 4, 5, and angle 5 adds SUSPENDED
            // (Client 3) in descending order.
            Assert.Equal(new[] { ONE, TWO, NOPROFILE, FIVE }, Logins(Run(moDatabase.Session(), 4, "Both", mdStart, mdEnd, tcSortorder: "Client", tnAscdesc: 1)));
            Assert.Equal(new[] { FIVE, NOPROFILE, SUSPENDED, TWO, ONE }, Logins(Run(moDatabase.Session(), 5, "Both", mdStart, mdEnd, tcSortorder: "Client", tnAscdesc: 0)));
            // For each angle, ascending branch order puts B02's FIVE last and descending order
            // puts it first.
            foreach (int lnAngle in new[] { 4, 5, 2 })
            {
                Assert.Equal(FIVE, Logins(Run(moDatabase.Session(), lnAngle, "Both", mdStart, mdEnd, tcSortorder: "Branch", tnAscdesc: 1)).Last());
                Assert.Equal(FIVE, Logins(Run(moDatabase.Session(), lnAngle, "Both", mdStart, mdEnd, tcSortorder: "Branch", tnAscdesc: 0)).First());
            }
        }

        [Fact]
        public void ClosedConnectionOrFailingQueryGiveNullAndTheMessage()
        {
            // A closed connection gives null and the fixed message, without a query result.
            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon, 4, "Both", mdStart, mdEnd));
            Assert.Equal("Connection not open!", loLdcommon.gcErrormessage);

            loLdcommon = moDatabase.Session();
            // The main string joins the query's conditions, so an unknown column makes the query
            // fail. The message keeps its fixed prefix and carries the database error naming the
            // column.
            Assert.Null(Run(loLdcommon, 4, "Both", mdStart, mdEnd, tcMainstring: " and brokmove.nosuchcolumn = 1"));
            Assert.StartsWith("Error Occurred while fetching details", loLdcommon.gcErrormessage);
            Assert.Contains("nosuchcolumn", loLdcommon.gcErrormessage);
            // gcConn is null after the failure as well.
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
