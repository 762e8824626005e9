/*
 * Exercises brokqry.getClientBrokslabdtl. The constructor clears the crm, scrips, launch and
 * contract tables involved, then seeds firm F01 with branch B1 and its region, zone, state and
 * activity rows. It also adds client C1's brokerage master and slab, one billed trade (intrefno
 * 101, amount 500) and one open trade (intrefno 201, amount 300). Billed and Open each write a
 * trade plus companion rows keyed by its intrefno, Hierarchy writes one year's region-to-source
 * links, and BranchB2 adds a second branch. Run always queries 2024 through a session prepared by
 * Prepare, and Trades turns the result into sorted labels for comparison.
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
    public class ClientBrokslabdtlTests
    {
        private readonly Database moDatabase;
        /// <summary>
        /// Every seeded validity range covers this year, and Run always queries it.
        /// </summary>
        private static readonly DateTime mdFrom = new DateTime(2024, 1, 1), mdTo = new DateTime(2024, 12, 31);
        /// <summary>
        /// Key columns repeated by many inserts, always given F01, R1 and D1.
        /// </summary>
        private const string mcKey = "firmnumber,regcode,dbacode";

        public ClientBrokslabdtlTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            // xUnit makes a new instance for each test, so this clearing and the seed below run
            // before every test.
            moDatabase.Clear("scrips.clgdetls", "launch.opentrades", "launch.opentradebrokdet", "launch.clientbrokdetail", "launch.clientbrokmaster",
                "launch.slabrangedetail", "launch.nonlistedcalltype", "launch.nonlistedinstparms", "launch.clientslabdet", "launch.optexercise",
                "scrips.clientsparameter1", "scrips.intdef", "scrips.intmargin", "scrips.product", "scrips.iqsource", "scrips.trdmydmcx", "brkbillinit",
                "crm.cust", "crm.custbranch", "crm.custmargin", "crm.calltype", "crm.branch", "crm.region", "crm.zone", "crm.subzone", "crm.reg2bas",
                "crm.zon2basrg", "crm.activity", "crm.statemaster", "crm.exchange", "contract.parameter1");
            // hierarchy: branch B1 in region RG1 of zone Z1, one state, the activities branch 2 reads
            moDatabase.Insert("crm.branch", mcKey + ",firmyear,branchcode,branchlongname,cbranchcode,fromdate,todate", "F01", "R1", "D1", "2024", "B1", "Branch One", "BRS1", mdFrom, mdTo);
            Hierarchy("2024", mdFrom, mdTo);
            moDatabase.Insert("crm.subzone", "firmnumber,dbacode,zonecode,subzonecode", "F01", "D1", "Z1", "SZ1");
            moDatabase.Insert("crm.statemaster", "firmnumber,dbacode,statecode,statename,actcode", "F01", "D1", "ST1", "State One", "RBS1");
            // The codes link up: RET1 matches reg2bas.retactcode, BRS1 matches the branch's
            // cbranchcode, and rbsactcode RBS1 matches the state's actcode.
            foreach (string[] laActivity in new[] { new[] { "RET1", "RETACT" }, new[] { "BRS1", "BRSTAX" }, new[] { "X", "RBSACT" } })
            {
                moDatabase.Insert("crm.activity", "firmnumber,dbacode,firmyear,actcode,actity,rbsactcode,fromdate,todate", "F01", "D1", "2024", laActivity[0], laActivity[1], "RBS1", mdFrom, mdTo);
            }
            moDatabase.Insert("crm.cust", mcKey + ",custcode,instcode,status", "F01", "R1", "D1", "C1", "I1", "ACTIVE");
            moDatabase.Insert("crm.custmargin", "marginrefno", "M1");
            moDatabase.Insert("scrips.intmargin", "product,productgrp,exchangecode", "P1", "PG1", "NSE");
            moDatabase.Insert("scrips.product", "productgrp,booktypecode", "PG1", "BK1");
            // the client's brokerage master (sub-broker type PERCENT) and slab
            moDatabase.Insert("launch.clientbrokmaster", "firmnumber,financialyear,clntbrokcode,billingperiodstart,subbroktype", "F01", "2024", "CB1", new DateTime(2024, 5, 1), "PERCENT");
            moDatabase.Insert("launch.slabrangedetail", "firmnumber,financialyear,clntbkrhead,effectdate,effectdateold", "F01", "2024", "CB1", mdFrom, mdTo);
            // X1 with voucher V1 matches the billed trade's excode and voucher. X2, with its 30
            // June expiry, matches the open trade's excode.
            moDatabase.Insert("scrips.clientsparameter1", "firmnumber,firmyear,excode,voucher,clgstatecode,brkcalloption", "F01", "2024", "X1", "V1", "ST1", "B");
            moDatabase.Insert("scrips.clientsparameter1", "firmnumber,firmyear,excode,clgstatecode,brkcalloption,expirydate", "F01", "2024", "X2", "ST1", "B", new DateTime(2024, 6, 30));
            // open trades: one-time non-listed call type 7 with its five brackets and the branch's client slab
            moDatabase.Insert("launch.nonlistedcalltype", "entryno,financialyear,brokerageperiod,brokeragetype", 7m, "2024", "ONE TIME", 1m);
            // Row n sets sno n and only cmbracket<n>, holding 10 × n, so the open row's expected
            // cmbracket3 is 30.
            for (int lnBracket = 1; lnBracket <= 5; lnBracket++)
            {
                moDatabase.Insert("launch.nonlistedinstparms", mcKey + ",entryno,sno,cmbracket" + lnBracket.ToString(), "F01", "R1", "D1", 7m, (decimal)lnBracket, 10m * lnBracket);
            }
            // Slab for branch B1 only; BranchB2 adds B2's.
            moDatabase.Insert("launch.clientslabdet", mcKey + ",firmyear,branchcode,callgrp,frmcrores,tocrores,fromdate,todate", "F01", "R1", "D1", "2024", "B1", "A-C", 0m, 1000m, mdFrom, mdTo);
            Billed(101, "BUY", 500m);
            Open(201, "BUY", 300m);
        }

        // the year's rows of the tables that link a trade to its region and zone, valid from tdFrom to tdTo
        private void Hierarchy(string tcFirmyear, DateTime tdFrom, DateTime tdTo)
        {
            // Region RG1 gives zone Z1 the name "Zone One", which the billed row is expected to
            // show. iqsource ties base IQ1, the trades' clgbasecode, to RB1 and through reg2bas to
            // RG1.
            moDatabase.Insert("crm.region", "firmnumber,dbacode,firmyear,regioncode,regionlongname,zonecode,zonelongname,fromdate,todate", "F01", "D1", tcFirmyear, "RG1", "Region One", "Z1", "Zone One", tdFrom, tdTo);
            moDatabase.Insert("crm.zone", "firmnumber,dbacode,firmyear,zonecode,zonelongname,subzonecode,fromdate,todate", "F01", "D1", tcFirmyear, "Z1", "Zone One", "SZ1", tdFrom, tdTo);
            moDatabase.Insert("crm.reg2bas", "firmnumber,dbacode,firmyear,regbasecode,regioncode,retactcode,fromdate,todate", "F01", "D1", tcFirmyear, "RB1", "RG1", "RET1", tdFrom, tdTo);
            moDatabase.Insert("crm.zon2basrg", "firmnumber,dbacode,firmyear,regbasecode,zonecode", "F01", "D1", tcFirmyear, "RB1", "Z1");
            moDatabase.Insert("scrips.iqsource", "firmnumber,firmyear,iqbasecode,regbasecode,fromdate,todate,turnoverpremies", "F01", tcFirmyear, "IQ1", "RB1", tdFrom, tdTo, 250m);
        }

        // a billed trade of client C1: brokerage 100 with 9 + 9 GST, its interest row carries tnAmt
        private void Billed(int tnIntrefno, string tcTransacttype, decimal tnAmt, string tcBranch = "B1")
        {
            // The billed row has actamt 100 with CGST and SGST of 9 each, so subBrokamt is
            // expected as 100 and subBrokamtaftertax as 118. tnAmt goes to both clgdetls.amt and
            // intdef.amt, and the result's tamt is expected to equal it.
            moDatabase.Insert("scrips.clgdetls", mcKey + ",firmyear,userid,dba,branchcode,attbranchcode,custcode,instcode,intrefno,clgbasecode,excode,voucher,marginrefno,exchangecode,details,marktype,transacttype,tradedate,expirydate,amt,actamt,cgstamt,sgstamt,subbrokslabrate,subbrokslabamt",
                "F01", "R1", "D1", "2024", "U01", "DB", tcBranch, tcBranch, "C1", "I1", (decimal)tnIntrefno, "IQ1", "X1", "V1", "M1", "NSE", "Cash HeadWise", "P", tcTransacttype,
                new DateTime(2024, 5, 10), new DateTime(2024, 6, 27), tnAmt, 100m, 9m, 9m, 0.25m, 40m);
            // The companion rows below share tnIntrefno with the clgdetls row.
            moDatabase.Insert("launch.clientbrokdetail", "firmnumber,intrefno,clientbkmascode,clintbkmascode,actamt", "F01", (decimal)tnIntrefno, "CB1", "CB1", 100m);
            moDatabase.Insert("brkbillinit", "firmnumber,financialyear,instcode,intrefno,productgrp", "F01", "2024", "I1", (decimal)tnIntrefno, "PG1");
            moDatabase.Insert("crm.custbranch", "intrefno,branchfrmdt,branchtodt", (decimal)tnIntrefno, mdFrom, mdTo);
            moDatabase.Insert("scrips.intdef", "intrefno,tradedate,qty,amt", (decimal)tnIntrefno, new DateTime(2024, 5, 10), 5m, tnAmt);
        }

        // an open trade expiring 20 days after it was made; custcode reads O<intrefno>
        private void Open(int tnIntrefno, string tcTransacttype, decimal tnAmt, string tcBranch = "B1", string tcFamily = "FAM1", string tcProduct = "P1")
        {
            // No custcode column is written. The conversion column holds O<intrefno>, and the
            // result reports that value as custcode. Trade date 10 June to expiry 30 June is 20
            // days, the expected elapsdays.
            moDatabase.Insert("launch.opentrades", mcKey + ",firmyear,userid,dba,branchcode,curbranchcode,attbranchcode,familycode,conversion,intrefno,entryno,clgbasecode,excode,product,transacttype,tradedate,expirydate,expirydateorginal,amt,premium",
                "F01", "R1", "D1", "2024", "U01", "DB", tcBranch, tcBranch, tcBranch, tcFamily, "O" + tnIntrefno.ToString(), (decimal)tnIntrefno, 7m, "IQ1", "X2", tcProduct, tcTransacttype,
                new DateTime(2024, 6, 10), new DateTime(2024, 6, 30), new DateTime(2024, 6, 30), tnAmt, 50m);
            // Links the open trade to brokerage master CB1 for 2024.
            moDatabase.Insert("launch.opentradebrokdet", "firmnumber,financialyear,intrefno,clientbkmascode", "F01", "2024", (decimal)tnIntrefno, "CB1");
        }

        // branch B2 for open trades: the branch row and its client slab
        private void BranchB2()
        {
            // B2 reuses activity code BRS1 and B1's slab group and bounds.
            moDatabase.Insert("crm.branch", mcKey + ",firmyear,branchcode,branchlongname,cbranchcode,fromdate,todate", "F01", "R1", "D1", "2024", "B2", "Branch Two", "BRS1", mdFrom, mdTo);
            moDatabase.Insert("launch.clientslabdet", mcKey + ",firmyear,branchcode,callgrp,frmcrores,tocrores,fromdate,todate", "F01", "R1", "D1", "2024", "B2", "A-C", 0m, 1000m, mdFrom, mdTo);
        }

        /// <summary>
        /// Sets the financial year and a language table holding caption 164601. The
        /// closed-connection test expects that caption's text as its error message, so the row is
        /// needed there.
        /// </summary>
        private static ldclasslibrary Prepare(ldclasslibrary toLdcommon)
        {
            toLdcommon.gcFinancialyear = "2024";
            toLdcommon.gcLangdt = new DataTable();
            toLdcommon.gcLangdt.Columns.Add("Langcode", typeof(int));
            toLdcommon.gcLangdt.Columns.Add("Captionname", typeof(string));
            toLdcommon.gcLangdt.Rows.Add(164601, "Database not Opened !");
            return toLdcommon;
        }

        private DataTable Run(ldclasslibrary toLdcommon, string tcTransactiontype = "Gross", string tcExchangecode = "", string tcFirmFilter = "")
        {
            // The exchange flag is 1 with an empty list when no code is given, otherwise 0 with
            // tcExchangecode as the list. tcFirmFilter is the last argument.
            return new brokqry().getClientBrokslabdtl(tcExchangecode == "" ? 1 : 0, tcExchangecode, 1, "", mdFrom, mdTo, tcTransactiontype, 1, "", "", "",
                Prepare(toLdcommon), 1, "", 1, "", 1, "", tcFirmFilter);
        }

        // billed rows as B<tamt>, open rows as their custcode, sorted
        private static string[] Trades(DataTable toTable)
        {
            // A billed row is recognised by a nonzero tamt; open rows are expected with tamt 0 and
            // are named by custcode. Sorting removes any dependence on row order.
            Assert.NotNull(toTable);
            return toTable.Rows.Cast<DataRow>().Select(loRow => Convert.ToDecimal(loRow["tamt"]) != 0m ? "B" + Convert.ToDecimal(loRow["tamt"]).ToString("0") : (string)loRow["custcode"])
                .OrderBy(lcTrade => lcTrade).ToArray();
        }

        private ldclasslibrary LSession(int tnSubho, string[] taSubbranchho = null, int tnFamilyfilter = 0, params string[] taSubbranchcode)
        {
            // Session of firm F01 for login L01 at branch B2. The sub-branch list defaults to one
            // blank entry, and the sub-branch code list is passed as given alongside the family
            // flag.
            ldclasslibrary loLdcommon = moDatabase.Session("F01", "L01");
            loLdcommon.gcBranchcode = "B2";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho ?? new[] { "" };
            loLdcommon.gnFamilyfilter = tnFamilyfilter;
            loLdcommon.gaSubbranchcode = taSubbranchcode;
            return loLdcommon;
        }

        [Fact]
        public void BilledAndOpenTradesOfTheClientWithTheirAmountsAndSlabRate()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon);

            Assert.True(loTable != null, loLdcommon.gcErrormessage);
            // One billed and one open row, numbered 1 and 2 in rnum.
            Assert.Equal(new[] { "B500", "O201" }, Trades(loTable));
            Assert.Equal(new[] { 1m, 2m }, loTable.Rows.Cast<DataRow>().Select(loRow => Convert.ToDecimal(loRow["rnum"])).OrderBy(lnRnum => lnRnum));
            DataRow loBilled = loTable.Select("tamt = 500").Single();
            Assert.Equal(100m, Convert.ToDecimal(loBilled["subBrokamt"]));
            // 118 = 100 + 9 CGST + 9 SGST.
            Assert.Equal(118m, Convert.ToDecimal(loBilled["subBrokamtaftertax"]));
            Assert.Equal(180m, Convert.ToDecimal(loBilled["confreq"]));
            Assert.Equal("Zone One", loBilled["zonelongname"]);
            Assert.Equal("ACTIVE", loBilled["customerstatus"]);
            Assert.Equal(0.25m, Convert.ToDecimal(loBilled["SUBBROKSLABRATE1"]));
            DataRow loOpen = loTable.Select("custcode = 'O201'").Single();
            // The open trade has amt 300 and premium 50, and its expected actamt is 250.
            Assert.Equal(250m, Convert.ToDecimal(loOpen["actamt"]));
            Assert.Equal(20m, Convert.ToDecimal(loOpen["elapsdays"]));
            Assert.Equal(30m, Convert.ToDecimal(loOpen["cmbracket3"]));
            Assert.Equal("Branch One", loOpen["branchlongname"]);
            // The slab rate seeded on the billed trade does not appear on the open row.
            Assert.Equal(0m, Convert.ToDecimal(loOpen["SUBBROKSLABRATE1"]));
            // gcConn is expected null after a successful run.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SecondYearOfTheHierarchyRepeatsNoTrade()
        {
            // Adds a full 2023 set with 2023 validity dates; the 2024 trades must still appear
            // exactly once each.
            Hierarchy("2023", new DateTime(2023, 1, 1), new DateTime(2023, 12, 31));
            Assert.Equal(new[] { "B500", "O201" }, Trades(Run(moDatabase.Session())));
        }

        [Fact]
        public void NetKeepsBuysAboveZeroAndSellsBelowIt()
        {
            // Gross keeps all four trades; Net drops the SELL billed 700 and the SELL open 202.
            Billed(102, "SELL", 700m);
            Open(202, "SELL", 300m);

            Assert.Equal(new[] { "B500", "B700", "O201", "O202" }, Trades(Run(moDatabase.Session(), "Gross")));
            Assert.Equal(new[] { "B500", "O201" }, Trades(Run(moDatabase.Session(), "Net")));
        }

        [Fact]
        public void ExchangeFilterAndFirmList()
        {
            // Product P2 belongs to group PG2 on BSE, so open trade 202 counts as BSE while the P1
            // trades count as NSE.
            moDatabase.Insert("scrips.intmargin", "product,productgrp,exchangecode", "P2", "PG2", "BSE");
            moDatabase.Insert("scrips.product", "productgrp,booktypecode", "PG2", "BK2");
            Open(202, "BUY", 300m, tcProduct: "P2");

            Assert.Equal(new[] { "B500", "O201", "O202" }, Trades(Run(moDatabase.Session())));
            Assert.Equal(new[] { "B500", "O201" }, Trades(Run(moDatabase.Session(), tcExchangecode: "NSE")));
            Assert.Equal(new[] { "O202" }, Trades(Run(moDatabase.Session(), tcExchangecode: "BSE")));
            // A firm F02 session sees nothing, and the quoted list 'F01','F02' brings F01's trades
            // back.
            Assert.Empty(Trades(Run(moDatabase.Session("F02"))));
            Assert.Equal(new[] { "B500", "O201", "O202" }, Trades(Run(moDatabase.Session("F02"), tcFirmFilter: "'F01','F02'")));
        }

        [Fact]
        public void LoginFormsRestrictTheBranchesAndFilterFlags()
        {
            BranchB2();
            Billed(102, "BUY", 700m, "B2");
            Open(202, "BUY", 300m, "B2", "FAM2");

            // The L_B_HO login sees both branches.
            Assert.Equal(new[] { "B500", "B700", "O201", "O202" }, Trades(Run(moDatabase.Session("F01", "L_B_HO"))));
            // gnSubho 0 keeps the trades of the session's own branch, B2.
            Assert.Equal(new[] { "B700", "O202" }, Trades(Run(LSession(0))));
            // gnSubho 1 with sub-branch list B1 keeps B1's trades only.
            Assert.Equal(new[] { "B500", "O201" }, Trades(Run(LSession(1, new[] { "B1", "" }))));
            // the family flag narrows the open trades only
            Assert.Equal(new[] { "B500", "B700", "O202" }, Trades(Run(LSession(1, new[] { "B1", "B2", "" }, 1, "FAM2", ""))));
            // lists with no trailing blank entry are closed after their last entry
            Assert.Equal(new[] { "B500", "B700", "O202" }, Trades(Run(LSession(1, new[] { "B1", "B2" }, 1, "FAM2"))));
            // over 75 sub-branches: the user's own trades (dba$userid)
            ldclasslibrary loLdcommon = LSession(1, Enumerable.Repeat("B1", 80).ToArray());
            // Without a matching user id the 80-entry list yields no rows. With gcUserid DB$U01,
            // matching the trades' dba DB and userid U01, all four trades return.
            Assert.Empty(Trades(Run(loLdcommon)));
            loLdcommon = LSession(1, Enumerable.Repeat("B1", 80).ToArray());
            loLdcommon.gcUserid = "DB$U01";
            Assert.Equal(new[] { "B500", "B700", "O201", "O202" }, Trades(Run(loLdcommon)));
        }

        [Fact]
        public void FailuresGiveNullAndTheMessage()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            // The unquoted firm text makes the call fail. The message carries the support prefix
            // and the firm text in lower case.
            Assert.Null(Run(loLdcommon, tcFirmFilter: "F01"));
            Assert.StartsWith("ldclasslibrary-Software Support.", loLdcommon.gcErrormessage);
            Assert.Contains("f01", loLdcommon.gcErrormessage);

            loLdcommon = moDatabase.Session();
            // With the connection closed, the message is the caption of code 164601 that Prepare
            // placed in gcLangdt.
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Database not Opened !", loLdcommon.gcErrormessage);
        }
    }
}
