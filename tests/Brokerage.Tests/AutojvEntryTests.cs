/*
 * Checks getAutojvEntry against two F01 accounts, each with a customer and an employee, and five
 * quote rows. The test expects per-account gross and net amounts and a cleared connection on
 * success. It expects null with a message in gcErrormessage when the connection is closed or
 * nothing matches.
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
    /// Tests in one xUnit collection never run in parallel. This matters because each constructor
    /// clears and reseeds the same shared tables.
    /// </summary>
    [Collection("oracle")]
    public class AutojvEntryTests
    {
        private readonly Database moDatabase;

        public AutojvEntryTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("contractmsequotes", "account", "customer_view", "employees");
            foreach (string lcAccount in new[] { "A1", "A2" })
            {
                moDatabase.Insert("account", "accode,orgbrcode,cd_code,scode", lcAccount, "F01", "C" + lcAccount, "E" + lcAccount);
                moDatabase.Insert("customer_view", "customercode,orgbrcode,customername,registrationno", "C" + lcAccount, "F01", "Name " + lcAccount, "R" + lcAccount);
                moDatabase.Insert("employees", "emplcode,cd_code,empname,cm_yr_cd", "E" + lcAccount, "C" + lcAccount, "Broker " + lcAccount, "2024");
            }
            Quote("F01", "A1", new DateTime(2024, 5, 10), 100m, 30m);
            Quote("F01", "A1", new DateTime(2024, 6, 1), 20m, null);
            // Of A2's three quotes only this one should count: the 2023 row lies before the
            // 2024-04-01 start of Run's range, and the F02 row belongs to another firm.
            Quote("F01", "A2", new DateTime(2024, 5, 10), 50m, 5m);
            Quote("F01", "A2", new DateTime(2023, 5, 10), 999m, 999m);
            Quote("F02", "A2", new DateTime(2024, 5, 10), 777m, 777m);
        }

        private void Quote(string tcFirm, string tcAccount, DateTime tdDate, decimal tnTo, decimal? tnSo)
        {
            moDatabase.Insert("contractmsequotes", "orgbrcode,accode,sauda_date,to_amount,so_amount", tcFirm, tcAccount, tdDate, tnTo, tnSo);
        }

        private DataTable Run(ldclasslibrary toLdcommon)
        {
            return new brokqry().getAutojvEntry(toLdcommon, new DateTime(2024, 4, 1), new DateTime(2025, 3, 31));
        }

        [Fact]
        public void GrossAndNetPerAccountOfTheFirmWithinTheDates()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gcFinancialyear = "2024";
            DataTable loTable = Run(loLdcommon);

            Assert.NotNull(loTable);
            Assert.Equal(2, loTable.Rows.Count);
            DataRow loFirst = loTable.Select("customername = 'Name A1'").Single();
            // A1's gross is 100 + 30 + 20 = 150, so the June quote's null so_amount adds nothing;
            // net is expected as the negated gross, -150.
            Assert.Equal(150m, Convert.ToDecimal(loFirst["grossamount"]));
            Assert.Equal(-150m, Convert.ToDecimal(loFirst["netamount"]));
            Assert.Equal("Broker A1", loFirst["sbroker"]);
            DataRow loSecond = loTable.Select("customername = 'Name A2'").Single();
            Assert.Equal(55m, Convert.ToDecimal(loSecond["grossamount"]));
            Assert.Equal(-55m, Convert.ToDecimal(loSecond["netamount"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void ClosedConnectionGivesNullAndTheMessage()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Database not Opened !", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void NoMatchingRowsGiveNullAndNoDataFound()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            // No seeded row carries this financial year (employees have cm_yr_cd 2024). The method
            // must return null with the No Data Found text rather than an empty table.
            loLdcommon.gcFinancialyear = "2030";
            Assert.Null(Run(loLdcommon));
            Assert.Equal(" No Data Found ! ", loLdcommon.gcErrormessage);
        }
    }
}
