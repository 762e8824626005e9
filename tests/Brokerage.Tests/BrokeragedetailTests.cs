using System;
using System.Data;
using System.Linq;
using brokerage;
using Ldcommon;
using Xunit;

namespace Brokerage.Tests
{
    [Collection("oracle")]
    public class BrokeragedetailTests
    {
        private const string ONE = "000000000000001", TWO = "000000000000002", SUSPENDED = "000000000000003", NOPROFILE = "000000000000004";
        private readonly Database moDatabase;

        public BrokeragedetailTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("brokmove", "brokdetail", "brokuser", "brok_user_level", "brok_custodian_level", "systemfirmbranch", "exchange", "product", "susp_trade", "v_smart_profile");
            moDatabase.Insert("systemfirmbranch", "firmnumber,branchcode,companycode,branchname", "F01", "B01", "C01", "Main");
            moDatabase.Insert("brok_custodian_level", "custodiancode", "CU1");
            moDatabase.Insert("exchange", "exchangecode", "NSE");
            moDatabase.Insert("product", "productcode", "EQ");
            moDatabase.Insert("susp_trade", "login_id,active", SUSPENDED, 1);
            Client(ONE, "Client One", new DateTime(1980, 3, 5), new DateTime(2005, 6, 1), 500m);
            Client(TWO, "Client Two", new DateTime(1975, 7, 20), new DateTime(2008, 2, 1), 900m);
            Client(SUSPENDED, "Client Three", new DateTime(1970, 1, 1), new DateTime(2001, 1, 1), 100m);
            Client(NOPROFILE, "Client Four", new DateTime(1990, 11, 30), new DateTime(2012, 9, 9), 300m);
            moDatabase.Execute("delete from v_smart_profile where login_id = @p0", NOPROFILE);
            Move(1, ONE, new DateTime(2024, 4, 10), "BUY", "03", 100m);
            Move(2, ONE, new DateTime(2024, 4, 12), "SALE", "04", 10m);
            Move(3, ONE, new DateTime(2024, 5, 20), "BUY", "03", 1000m);
            Move(4, TWO, new DateTime(2024, 4, 10), "SALE", "03", 50m);
            Move(5, SUSPENDED, new DateTime(2024, 4, 10), "BUY", "03", 70m);
            Move(6, NOPROFILE, new DateTime(2024, 4, 15), "BUY", "03", 30m);
            Detail(1, ONE, new DateTime(2024, 4, 10), "BUY", "03", 20m);
            Detail(4, TWO, new DateTime(2024, 4, 11), "SALE", "04", 5m);
        }

        private void Client(string tcLogin, string tcName, DateTime tdBirth, DateTime tdRegistration, decimal tnCapital)
        {
            moDatabase.Insert("brokuser", "login_id,clientname,firmnumber,branchcode,custodiancode,usertype,status,clienttype,pancard,state,dateofbirth,birthdate,signupdate,registrationdate,dateofincorporation,capital",
                tcLogin, tcName, "F01", "B01", "CU1", "IND", "A", "CLI", "PAN" + tcLogin, "MH", tdBirth, tdBirth, new DateTime(2001, 1, 1), tdRegistration, tdRegistration, tnCapital);
            moDatabase.Insert("brok_user_level", "login_id,firmnumber,custodiancode,companycode,usertype,active,start_date", tcLogin, "F01", "CU1", "C01", "IND", 1, new DateTime(2001, 1, 1));
            moDatabase.Insert("v_smart_profile", "login_id,clientname,org_zone", tcLogin, tcName, "WEST");
        }

        private void Move(int tnBrokid, string tcLogin, DateTime tdDate, string tcType, string tcEntry, decimal tnValue)
        {
            moDatabase.Insert("brokmove", "brokid,login_id,firmnumber,branchcode,transactiondate,transactiontype,entry_type,party_code,party_type,brokmove_party_type,brokeragetype,brokeragevalue,custodiancode",
                tnBrokid, tcLogin, "F01", "B01", tdDate, tcType, tcEntry, "P1", "Client", "Client", "Brokerage", tnValue, "CU1");
        }

        private void Detail(int tnBrokid, string tcLogin, DateTime tdDate, string tcType, string tcEntry, decimal tnValue)
        {
            moDatabase.Insert("brokdetail", "brokid,login_id,firmnumber,branchcode,brokeragedate,transactiontype,entry_type,party_code,party_type,brokmove_party_type,brokeragetype,brokeragevalue,custodiancode",
                tnBrokid, tcLogin, "F01", "B01", tdDate, tcType, tcEntry, "P1", "Client", "Client", "Brokerage", tnValue, "CU1");
        }

        private DataTable Run(ldclasslibrary toLdcommon, int tnAngle, string tcTransactiontype, DateTime tdStart, DateTime tdEnd, string tcFinalfilter = "", string tcSortorder = "Brokerage", int tnAscdesc = 0)
        {
            return new brokqry().getBrokeragedetail(1, "", 1, "", 0, 0, tdStart, tdEnd, 0, tnAngle, 0, "", "", "", "", tcTransactiontype, 1, "", 1, "", 1, "", "", toLdcommon, new LdAddon.ldclasslibrary(), 1, "", 0, tcFinalfilter, tcSortorder, tnAscdesc);
        }

        [Fact]
        public void Scratch()
        {
            foreach (int lnAngle in new[] { 44, 5, 3, 2, 1, 1004, 1044, 1005, 1003, 1002 })
            {
                ldclasslibrary loLdcommon = moDatabase.Session();
                DataTable loTable = Run(loLdcommon, lnAngle, "Both", new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "", 0);
                Console.WriteLine("ANGLE " + lnAngle + ": " + (loTable == null ? loLdcommon.gcErrormessage : loTable.Rows.Count.ToString()));
                if (loTable != null) foreach (DataRow loRow in loTable.Rows)
                    Console.WriteLine(string.Join(" | ", loTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + loRow[c])));
                System.IO.File.Copy("/tmp/brokdetail_out.sql", "/tmp/bd_" + lnAngle + ".sql", true);
            }
        }

        [Fact]
        public void BrokeragePerClientWithTheDateOfBirth()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Run(loLdcommon, 4, "Both", new DateTime(2024, 4, 1), new DateTime(2024, 4, 30));
            Assert.True(loTable != null, loLdcommon.gcErrormessage);
            foreach (DataRow loRow in loTable.Rows)
            {
                Console.WriteLine(string.Join(" | ", loTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + loRow[c])));
            }
        }
    }
}
