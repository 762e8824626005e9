/*
 * Seeds delivery, receipt and transfer rows with dealer and employee rows, runs getCommdelturnover
 * over 1 April to 30 June 2024 under varied session settings, and checks which customers come
 * back. The constructor clears all five tables, and xUnit builds a new instance per test, so each
 * test starts empty and seeds only what it needs. Login sets the sub-head-office fields on a
 * session from the shared Database, Run calls the report, and Custnos turns the result into sorted
 * customer numbers so most asserts ignore row order.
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
    public class CommdelturnoverTests
    {
        private readonly Database moDatabase;
        private static readonly DateTime mdInside = new DateTime(2024, 5, 10);

        public CommdelturnoverTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("osecofilesdel", "osecofilesdelrcv", "osecofilestrn", "dlmfdealersinfo_vw", "otemployee");
        }

        /// <summary>
        /// Writes one row into whichever of osecofilesdel, osecofilesdelrcv or osecofilestrn is
        /// named, with matdate and datemove both set to tdMatdate and a fixed stock, quantity and
        /// amounts. The subfam column and its value are added together only when tcSubfam is given,
        /// keeping the column list and the value array the same length.
        /// </summary>
        private void Deal(string tcTable, string tcCustno, string tcBranch, DateTime tdMatdate, string tcEnv = "A|B", string tcFirm = "F01", string tcSubfam = null)
        {
            moDatabase.Insert(tcTable, "firmnumber,custno,branchcode,matdate,datemove,env,stockcode,buysell,qty,commamt,grosscommval,cdpid,trstermcommi"
                + (tcSubfam == null ? "" : ",subfam"),
                new object[] { tcFirm, tcCustno, tcBranch, tdMatdate, tdMatdate, tcEnv, "S1", "B", 10m, 500m, 5m, "CD1", 1m }
                .Concat(tcSubfam == null ? new object[0] : new object[] { tcSubfam }).ToArray());
        }

        private void Dealer(string tcDealer, string tcFirm = "F01", string tcUserid = "U01")
        {
            moDatabase.Insert("dlmfdealersinfo_vw", "dealercode,firmnumber,userid", tcDealer, tcFirm, tcUserid);
        }

        /// <summary>
        /// Returns the same session it changes, so it can wrap a Session call inline.
        /// </summary>
        private static ldclasslibrary Login(ldclasslibrary toLdcommon, string[] taSubbranchho, int tnSubho = 1)
        {
            toLdcommon.gnSubho = tnSubho;
            toLdcommon.gaSubbranchho = taSubbranchho;
            return toLdcommon;
        }

        private static string[] Custnos(DataTable toTable)
        {
            return toTable.Rows.Cast<DataRow>().Select(loRow => (string)loRow["custno"]).OrderBy(lcCustno => lcCustno).ToArray();
        }

        private DataTable Run(ldclasslibrary toLdcommon)
        {
            // Both ends of the window count: the first test's receipt on 1 April and transfer on
            // 30 June both come back.
            return new brokqry().getCommdelturnover(new DateTime(2024, 4, 1), new DateTime(2024, 6, 30), toLdcommon, 1);
        }

        [Fact]
        public void DeliveriesReceiptsAndTransfersOfTheFirmWithinTheDates()
        {
            Deal("osecofilesdel", "C1", "B1", mdInside, "AB|C|D");
            Deal("osecofilesdelrcv", "C2", "B1", new DateTime(2024, 4, 1), "X|Y");
            Deal("osecofilestrn", "C3", "B1", new DateTime(2024, 6, 30), "ABCDEFG|H");
            foreach (string lcTable in new[] { "osecofilesdel", "osecofilesdelrcv", "osecofilestrn" })
            {
                // None of these rows, a year early or of firm F02, appears in the result.
                Deal(lcTable, "C8", "B1", new DateTime(2023, 5, 10));
                Deal(lcTable, "C9", "B1", mdInside, "A|B", "F02");
            }
            Dealer("B1");
            Dealer("B1", "F02");

            ldclasslibrary loLdcommon = Login(moDatabase.Session("F01", "H1"), new[] { "B1", "" });
            DataTable loTable = Run(loLdcommon);

            Assert.NotNull(loTable);
            // Unlike the Custnos asserts this fixes the row order, receipt before delivery before
            // transfer, which is not the order of seeding.
            Assert.Equal(new[] { "Receive", "Delivery", "Transfer" }, loTable.Rows.Cast<DataRow>().Select(loRow => (string)loRow["oddeal"]));
            Assert.Equal(new[] { "C2", "C1", "C3" }, loTable.Rows.Cast<DataRow>().Select(loRow => (string)loRow["custno"]));
            // Each env string comes back as a number: X|Y as 2, AB|C|D as 5 and ABCDEFG|H as 8.
            Assert.Equal(new[] { 2, 5, 8 }, loTable.Rows.Cast<DataRow>().Select(loRow => Convert.ToInt32(loRow["env"])));
            Assert.Equal(500m, Convert.ToDecimal(loTable.Rows[0]["cntvalue"]));
            // A successful run leaves the session's connection null, which is why every Run in
            // these tests gets a new Session.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void H0AndNonHBranchIdsSeeEveryBranch()
        {
            Deal("osecofilesdel", "C1", "B1", mdInside);
            Deal("osecofilesdel", "C2", "B2", mdInside);

            // Both branch ids see B1 and B2 although the sub-branch list names only B1.
            Assert.Equal(new[] { "C1", "C2" }, Custnos(Run(Login(moDatabase.Session("F01", "H0"), new[] { "B1", "" }))));
            Assert.Equal(new[] { "C1", "C2" }, Custnos(Run(Login(moDatabase.Session("F01", "X01"), new[] { "B1", "" }))));
        }

        [Fact]
        public void SubhoZeroSeesOwnBranchOnly()
        {
            Deal("osecofilesdel", "C1", "B1", mdInside);
            Deal("osecofilesdelrcv", "C2", "B2", mdInside);
            Deal("osecofilesdelrcv", "C3", "B1", mdInside);

            ldclasslibrary loLdcommon = Login(moDatabase.Session("F01", "H1"), new[] { "B1", "" }, 0);
            // With gnSubho 0 the branch code decides instead of the sub-branch list, so only C2 of
            // B2 comes back and C1 and C3 of the listed B1 are dropped.
            loLdcommon.gcBranchcode = "B2";
            Assert.Equal(new[] { "C2" }, Custnos(Run(loLdcommon)));
        }

        [Fact]
        public void MoreThan75SubbranchesSeeTheUsersPreferredBranches()
        {
            Deal("osecofilesdel", "C1", "B1", mdInside);
            Deal("osecofilesdel", "C2", "B2", mdInside);
            Deal("osecofilesdel", "C3", "B3", mdInside);
            moDatabase.Insert("otemployee", "firmnumber,userid,userprefbr", "F01", "U01", "B2");
            moDatabase.Insert("otemployee", "firmnumber,userid,userprefbr", "F01", "U02", "B1");
            moDatabase.Insert("otemployee", "firmnumber,userid,userprefbr", "F02", "U01", "B3");

            // B1 to B76 and the empty entry make 77 entries; at that size the list is set aside
            // and the otemployee preferred branch of firm F01 and user U01, B2, applies, so only
            // C2 remains while the U02 and F02 rows are ignored.
            string[] laSubbranchho = Enumerable.Range(1, 76).Select(lnI => "B" + lnI.ToString()).Append("").ToArray();
            Assert.Equal(new[] { "C2" }, Custnos(Run(Login(moDatabase.Session("F01", "H1"), laSubbranchho))));
        }

        [Fact]
        public void FamilyFilterKeepsTransfersOfTheListedFamilies()
        {
            Deal("osecofilestrn", "C1", "B1", mdInside, "A|B", "F01", "FAM1");
            Deal("osecofilestrn", "C2", "B1", mdInside, "A|B", "F01", "FAM2");
            Deal("osecofilestrn", "C3", "B1", mdInside, "A|B", "F01", "FAM3");
            Dealer("B1");

            ldclasslibrary loLdcommon = Login(moDatabase.Session("F01", "H1"), new[] { "B1", "" });
            loLdcommon.gnFamilyfilter = 1;
            // With gnFamilyfilter 1, gaSubbranchcode lists the subfam values to keep, so C2 of
            // FAM2 is dropped.
            loLdcommon.gaSubbranchcode = new[] { "FAM1", "FAM3", "" };
            Assert.Equal(new[] { "C1", "C3" }, Custnos(Run(loLdcommon)));

            // Leaving out the trailing empty entries gives the same result.
            loLdcommon = Login(moDatabase.Session("F01", "H1"), new[] { "B1" });
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "FAM1", "FAM3" };
            Assert.Equal(new[] { "C1", "C3" }, Custnos(Run(loLdcommon)));
        }

        [Fact]
        public void AccessControlKeepsDealersLinkedToTheUser()
        {
            Deal("osecofilesdel", "C1", "B1", mdInside);
            Deal("osecofilesdel", "C2", "B2", mdInside);
            Deal("osecofilesdelrcv", "C3", "B1", mdInside);
            Deal("osecofilesdelrcv", "C4", "B2", mdInside);
            Dealer("B1");
            // B2's dealer row is linked to U02 rather than the session user U01, so access control
            // drops C2 and C4 and keeps C1 and C3 of B1.
            Dealer("B2", "F01", "U02");

            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gnAccessControl = 1;
            Assert.Equal(new[] { "C1", "C3" }, Custnos(Run(loLdcommon)));
        }

        [Fact]
        public void ClosedConnectionOrFailingQueryGivesNullAndTheMessage()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            // A connection closed before the call is reported through gcErrormessage with a null
            // result rather than an exception.
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Connection is closed.", loLdcommon.gcErrormessage);

            // a database without the report's tables rejects the SQL
            loLdcommon = Login(new ldclasslibrary { gcFirmnumber = "F01", gcBranchid = "H1", gcUserid = "U01" }, new[] { "B1", "" });
            loLdcommon.gcConn = new Oracle.ManagedDataAccess.Client.OracleConnection(moDatabase.gcConnectionstring + ";Search Path=pg_catalog");
            loLdcommon.gcConn.Open();
            Assert.Null(Run(loLdcommon));
            // A failing query yields a message that starts with ### Error: and names the method,
            // and the connection is set to null as after success.
            Assert.StartsWith("### Error:", loLdcommon.gcErrormessage);
            Assert.Contains("getCommdelturnover", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
