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
        private static readonly DateTime mdFrom = new DateTime(2024, 1, 1), mdTo = new DateTime(2024, 12, 31);
        private const string mcKey = "firmnumber,regcode,dbacode";

        public ClientBrokslabdtlTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("scrips.clgdetls", "launch.opentrades", "launch.opentradebrokdet", "launch.clientbrokdetail", "launch.clientbrokmaster",
                "launch.slabrangedetail", "launch.nonlistedcalltype", "launch.nonlistedinstparms", "launch.clientslabdet", "launch.optexercise",
                "scrips.clientsparameter1", "scrips.intdef", "scrips.intmargin", "scrips.product", "scrips.iqsource", "scrips.trdmydmcx", "brkbillinit",
                "crm.cust", "crm.custbranch", "crm.custmargin", "crm.calltype", "crm.branch", "crm.region", "crm.zone", "crm.subzone", "crm.reg2bas",
                "crm.zon2basrg", "crm.activity", "crm.statemaster", "crm.exchange", "contract.parameter1");
            // hierarchy: branch B1 in region RG1 of zone Z1, one state, the activities branch 2 reads
            moDatabase.Insert("crm.branch", mcKey + ",firmyear,branchcode,branchlongname,cbranchcode,stategst,fromdate,todate", "F01", "R1", "D1", "2024", "B1", "Branch One", "BRS1", "ST1", mdFrom, mdTo);
            moDatabase.Insert("crm.region", "firmnumber,dbacode,firmyear,regioncode,regionlongname,zonecode,zonelongname,fromdate,todate", "F01", "D1", "2024", "RG1", "Region One", "Z1", "Zone One", mdFrom, mdTo);
            moDatabase.Insert("crm.zone", "firmnumber,dbacode,firmyear,zonecode,zonelongname,regioncode,subzonecode,fromdate,todate", "F01", "D1", "2024", "Z1", "Zone One", "RG1", "SZ1", mdFrom, mdTo);
            moDatabase.Insert("crm.subzone", "firmnumber,dbacode,zonecode,subzonecode", "F01", "D1", "Z1", "SZ1");
            moDatabase.Insert("crm.reg2bas", "firmnumber,dbacode,firmyear,regbasecode,regioncode,retactcode,fromdate,todate", "F01", "D1", "2024", "RB1", "RG1", "RET1", mdFrom, mdTo);
            moDatabase.Insert("crm.zon2basrg", "firmnumber,dbacode,firmyear,regbasecode,zonecode", "F01", "D1", "2024", "RB1", "Z1");
            moDatabase.Insert("scrips.iqsource", "firmnumber,firmyear,iqbasecode,regbasecode,branchcode,branchlongname,fromdate,todate,turnoverpremies", "F01", "2024", "IQ1", "RB1", "B1", "Branch One", mdFrom, mdTo, 250m);
            moDatabase.Insert("crm.statemaster", "firmnumber,dbacode,statecode,statename,actcode", "F01", "D1", "ST1", "State One", "RBS1");
            foreach (string[] laActivity in new[] { new[] { "RET1", "RETACT" }, new[] { "BRS1", "BRSTAX" }, new[] { "X", "RBSACT" } })
            {
                moDatabase.Insert("crm.activity", "firmnumber,dbacode,firmyear,actcode,actity,rbsactcode,fromdate,todate", "F01", "D1", "2024", laActivity[0], laActivity[1], "RBS1", mdFrom, mdTo);
            }
            moDatabase.Insert("crm.cust", mcKey + ",custcode,instcode,custlongname,status", "F01", "R1", "D1", "C1", "I1", "Client One", "ACTIVE");
            moDatabase.Insert("crm.custmargin", "marginrefno", "M1");
            moDatabase.Insert("scrips.intmargin", "product,productgrp,exchangecode", "P1", "PG1", "NSE");
            moDatabase.Insert("scrips.product", "productgrp,booktypecode", "PG1", "BK1");
            // the client's brokerage master (sub-broker type PERCENT) and slab
            moDatabase.Insert("launch.clientbrokmaster", "firmnumber,financialyear,clntbrokcode,billingperiodstart,subbroktype,brkcollfor", "F01", "2024", "CB1", new DateTime(2024, 5, 1), "PERCENT", "BOTH");
            moDatabase.Insert("launch.slabrangedetail", "firmnumber,financialyear,clntbkrhead,effectdate,effectdateold,billname,billcategory", "F01", "2024", "CB1", mdFrom, mdTo, "MEMBER BILL", "CAT1");
            moDatabase.Insert("scrips.clientsparameter1", "firmnumber,firmyear,excode,voucher,clgstatecode,brkcalloption", "F01", "2024", "X1", "V1", "ST1", "B");
            moDatabase.Insert("scrips.clientsparameter1", "firmnumber,firmyear,excode,clgstatecode,brkcalloption,expirydate", "F01", "2024", "X2", "ST1", "B", new DateTime(2024, 6, 30));
            // open trades: one-time non-listed call type 7 with its five brackets and the branch's client slab
            moDatabase.Insert("launch.nonlistedcalltype", "entryno,financialyear,brokerageperiod,brokeragetype,calltype1", 7m, "2024", "ONE TIME", 1m, "NL");
            for (int lnBracket = 1; lnBracket <= 5; lnBracket++)
            {
                moDatabase.Insert("launch.nonlistedinstparms", mcKey + ",entryno,sno,cmbracket" + lnBracket.ToString(), "F01", "R1", "D1", 7m, (decimal)lnBracket, 10m * lnBracket);
            }
            moDatabase.Insert("launch.clientslabdet", mcKey + ",firmyear,branchcode,callgrp,frmcrores,tocrores,fromdate,todate", "F01", "R1", "D1", "2024", "B1", "A-C", 0m, 1000m, mdFrom, mdTo);
            Billed(101, "BUY", 500m);
            Open(201, "BUY", 300m);
        }

        // a billed trade of client C1 in branch B1: brokerage 100 with 9 + 9 GST
        private void Billed(int tnIntrefno, string tcTransacttype, decimal tnAmt, string tcFirm = "F01", string tcBranch = "B1")
        {
            moDatabase.Insert("scrips.clgdetls", mcKey + ",firmyear,userid,dba,branchcode,attbranchcode,custcode,instcode,intrefno,clgbasecode,excode,voucher,marginrefno,exchangecode,details,marktype,transacttype,tradedate,expirydate,amt,actamt,cgstamt,sgstamt,subbrokslabrate,subbrokslabamt",
                tcFirm, "R1", "D1", "2024", "U01", "DB", tcBranch, tcBranch, "C1", "I1", (decimal)tnIntrefno, "IQ1", "X1", "V1", "M1", "NSE", "Cash HeadWise", "P", tcTransacttype,
                new DateTime(2024, 5, 10), new DateTime(2024, 6, 27), tnAmt, 100m, 9m, 9m, 0.25m, 40m);
            moDatabase.Insert("launch.clientbrokdetail", "firmnumber,intrefno,clientbkmascode,clintbkmascode,actamt", tcFirm, (decimal)tnIntrefno, "CB1", "CB1", 100m);
            moDatabase.Insert("brkbillinit", "firmnumber,financialyear,instcode,intrefno,productgrp", tcFirm, "2024", "I1", (decimal)tnIntrefno, "PG1");
            moDatabase.Insert("crm.custbranch", "intrefno,branchfrmdt,branchtodt,calltype1", (decimal)tnIntrefno, mdFrom, mdTo, "CE");
            moDatabase.Insert("scrips.intdef", "intrefno,tradedate,qty,amt", (decimal)tnIntrefno, new DateTime(2024, 5, 10), 5m, 500m);
        }

        // an open trade of client C1 in branch B1, expiring 20 days after the trade
        private void Open(int tnIntrefno, string tcTransacttype, decimal tnAmt, string tcFirm = "F01", string tcBranch = "B1")
        {
            moDatabase.Insert("launch.opentrades", mcKey + ",firmyear,userid,dba,branchcode,curbranchcode,attbranchcode,familycode,conversion,intrefno,entryno,clgbasecode,excode,product,transacttype,tradedate,expirydate,expirydateorginal,amt,premium",
                tcFirm, "R1", "D1", "2024", "U01", "DB", tcBranch, tcBranch, tcBranch, "FAM1", "C1", (decimal)tnIntrefno, 7m, "IQ1", "X2", "P1", tcTransacttype,
                new DateTime(2024, 6, 10), new DateTime(2024, 6, 30), new DateTime(2024, 6, 30), tnAmt, 50m);
            moDatabase.Insert("launch.opentradebrokdet", "firmnumber,financialyear,intrefno,clientbkmascode", tcFirm, "2024", (decimal)tnIntrefno, "CB1");
        }

        private DataTable Run(ldclasslibrary toLdcommon, string tcTransactiontype = "Gross", string tcExchangecode = "", string tcFirmFilter = "")
        {
            toLdcommon.gcFinancialyear = "2024";
            toLdcommon.gcLangdt = new DataTable();
            toLdcommon.gcLangdt.Columns.Add("Langcode", typeof(int));
            toLdcommon.gcLangdt.Columns.Add("Captionname", typeof(string));
            toLdcommon.gcLangdt.Rows.Add(164601, "Database not Opened !");
            return new brokqry().getClientBrokslabdtl(tcExchangecode == "" ? 1 : 0, tcExchangecode, 1, "", mdFrom, mdTo, tcTransactiontype, 1, "", "", "",
                toLdcommon, 1, "", 1, "", 1, "", tcFirmFilter);
        }

        [Fact]
        public void BilledAndOpenTradesOfTheClientWithinTheDates()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon);

            Assert.True(loTable != null, loLdcommon.gcErrormessage);
            System.IO.File.WriteAllText("/tmp/out.txt", string.Join("\n", loTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName + " = " + string.Join(" | ", loTable.Rows.Cast<DataRow>().Select(r => r[c].ToString())))));
            Assert.Equal(2, loTable.Rows.Count);
        }
    }
}
