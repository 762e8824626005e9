/*
 * Checks brokqry.getTurnoverbreakup against a fixed set of fills that the constructor writes
 * before each test: two branches, two commodities, and order and closing fills, some dated outside
 * June 2024 or flagged for roundoff. Trade writes one fill per call. Run queries June 1 to 30 for
 * an angle, and Rows flattens the result into sorted strings so the asserts don't depend on row
 * order. Angle 1 reports quantities per branch and instrument, and angle 2 adds transactioncode
 * and ownbrshare. A run leaves the session's gcConn null, so each call to Run gets a fresh
 * session.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using brokerage;
using Ldcommon;
using Xunit;

namespace Brokerage.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the Database fixture and don't run in parallel. Every
    /// test here rewrites the same tables, so this matters.
    /// </summary>
    [Collection("oracle")]
    public class TurnoverbreakupTests
    {
        private readonly Database moDatabase;

        /// <summary>
        /// xUnit creates a new instance for each test, so this constructor resets the tables before
        /// every test.
        /// </summary>
        public TurnoverbreakupTests(Database toDatabase)
        {
            moDatabase = toDatabase;
            moDatabase.Clear("ordertemplate", "closingup", "commodity", "trbranch", "trsubfamily", "familytable", "orderdettable");
            moDatabase.Insert("commodity", "commcode,commtypcode,tradqtymultfact,inscodename,segment", "C1", "FUT", 100m, "FUTIDX", "FO");
            moDatabase.Insert("commodity", "commcode,commtypcode,tradqtymultfact,inscodename,segment", "C2", "OPT", 10m, "OPTSTK", "FO");
            foreach (string lcBranch in new[] { "1", "2" })
            {
                moDatabase.Insert("trbranch", "branchcode,branchname,accslab,accslabname,enableslabwisebrokerage", "B" + lcBranch, "Branch " + lcBranch, "S", "Slab", "N");
                moDatabase.Insert("familytable", "familycode,familyname", "M" + lcBranch, "Family " + lcBranch);
            }
            moDatabase.Insert("trsubfamily", "subfamilycode,subfamilyname,familygroupname", "S1", "Sub 1", "Group 1");
            foreach (int lnIdg in new[] { 1, 2, 3 })
            {
                moDatabase.Insert("orderdettable", "firmnumber,ordergeneralidg,transactioncode", "F01", lnIdg, "BK");
            }
            // Order 4 is listed under code ZZ. Angle 2 therefore drops its fill (share 100), while
            // angle 1 still counts its quantity.
            moDatabase.Insert("orderdettable", "firmnumber,ordergeneralidg,transactioncode", "F01", 4, "ZZ");
            Trade("ordertemplate", 1, "1", new DateTime(2024, 6, 3), 2m, 10m);
            Trade("ordertemplate", 2, "1", new DateTime(2024, 6, 30), 3m, 5m);
            Trade("ordertemplate", 3, "2", new DateTime(2024, 6, 1), 4m, 7m);
            Trade("ordertemplate", 4, "2", new DateTime(2024, 6, 9), 6m, 100m);
            // This fill is dated July 1, one day past the range, so its share of 1000 must not
            // appear in any result.
            Trade("ordertemplate", 1, "1", new DateTime(2024, 7, 1), 7m, 1000m);
            // This fill is inside the range, but the roundoff flag Y keeps it out of both angles.
            Trade("ordertemplate", 3, "2", new DateTime(2024, 6, 9), 9m, 1000m, "Y");
            Trade("closingup", 1, "1", new DateTime(2024, 6, 5), 1m, 3m);
            Trade("closingup", 3, "2", new DateTime(2024, 6, 5), 2m, 4m);
            // This fill is dated May 31, one day before the range.
            Trade("closingup", 3, "2", new DateTime(2024, 5, 31), 8m, 1000m);
            Trade("closingup", 1, "1", new DateTime(2024, 6, 5), 5m, 1000m, "Y");
        }

        /// <summary>
        /// One fill of firm F01 on branch B{tcBranch}, commodity C{tcBranch}, family M{tcBranch};
        /// ordertemplate rows of order 1 carry an order multiplier of 5, the others 1.
        /// </summary>
        private void Trade(string tcTable, int tnIdg, string tcBranch, DateTime tdFildate, decimal tnFillqty, decimal tnOwnshare, string tcRoundoff = "N")
        {
            string lcColumns = "firmnumber,ordergeneralidg,transactioncode,trroundoff,fildate,commcode,branchcode,family,subfamily,fillqty,ownbrshare";
            object[] laValues = { "F01", tnIdg, "BK", tcRoundoff, tdFildate, "C" + tcBranch, "B" + tcBranch, "M" + tcBranch, "S1", tnFillqty, tnOwnshare };
            if (tcTable == "ordertemplate")
            {
                // Worked example: order 1's fill of 2 on C1 counts 2 × 100 × 5 = 1000. Order 2
                // adds 3 × 100 × 1 = 300, giving the 1300 expected for B1.
                laValues = laValues.Append(tnIdg == 1 ? 5m : 1m).ToArray();
                lcColumns += ",orderqtymultfact";
            }
            moDatabase.Insert(tcTable, lcColumns, laValues);
        }

        private static DataTable Run(ldclasslibrary toLdcommon, int tnAngle)
        {
            // Both ends of the range are included, since the fills on June 1 and June 30 are
            // counted.
            return new brokqry().getTurnoverbreakup(new DateTime(2024, 6, 1), new DateTime(2024, 6, 30), toLdcommon, tnAngle);
        }

        /// <summary>
        /// The rows as sorted "col/col/..." strings of the given columns.
        /// </summary>
        private static string[] Rows(DataTable toTable, string tcColumns)
        {
            Assert.NotNull(toTable);
            // The sort is ordinal, so "…/100/1" comes before "…/1300/5" because '0' sorts before
            // '3'.
            return toTable.Rows.Cast<DataRow>()
                .Select(loRow => string.Join("/", tcColumns.Split(',').Select(lcColumn => Convert.ToString(loRow[lcColumn], CultureInfo.InvariantCulture))))
                .OrderBy(lcRow => lcRow, StringComparer.Ordinal).ToArray();
        }

        private ldclasslibrary Branchlogin(params string[] taBranches)
        {
            ldclasslibrary loLdcommon = moDatabase.Session("F01", "1A");
            // This turns on the sub-branch restriction, so only the codes in gaSubbranchho are
            // reported.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = taBranches.Append("").ToArray();
            return loLdcommon;
        }

        [Fact]
        public void TurnoverPerBranchAndInstrumentWithinTheDates()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            string[] laRows = Rows(Run(loLdcommon, 1), "branchcode,branchname,inscodename,contractqty,units");

            // Order fills and closing fills come back as separate rows. For B2, the order rows
            // give units 4 + 6 = 10 and contractqty 10 × 10 = 100, and the closing row gives units
            // 2 and contractqty 20.
            Assert.Equal(new[] { "B1/Branch 1/FUTIDX/100/1", "B1/Branch 1/FUTIDX/1300/5", "B2/Branch 2/OPTSTK/100/10", "B2/Branch 2/OPTSTK/20/2" }, laRows);
            // Run releases the session's connection, which is why other tests take a new session
            // before each call.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void BrokerageShareSumsOnlyTradesOfTheListedTransactionCodes()
        {
            string[] laRows = Rows(Run(moDatabase.Session(), 2), "branchcode,inscodename,transactioncode,ownbrshare,contractqty");

            // B2's order row carries only order 3 (share 7, qty 40), because order 4 falls under
            // code ZZ.
            Assert.Equal(new[] { "B1/FUTIDX/BK/15/1300", "B1/FUTIDX/BK/3/100", "B2/OPTSTK/BK/4/20", "B2/OPTSTK/BK/7/40" }, laRows);
        }

        [Fact]
        public void BranchFormsRestrictTheBranches()
        {
            Assert.Equal(new[] { "B2", "B2" }, Rows(Run(Branchlogin("B2"), 1), "branchcode"));

            ldclasslibrary loLdcommon = moDatabase.Session("F01", "1A");
            loLdcommon.gcBranchcode = "B1";
            // With form 1A and no sub-branch list, gcBranchcode alone limits the result to B1.
            Assert.Equal(new[] { "B1", "B1" }, Rows(Run(loLdcommon, 1), "branchcode"));

            // Form 2A with no branch fields set returns both branches.
            Assert.Equal(new[] { "B1", "B1", "B2", "B2" }, Rows(Run(moDatabase.Session("F01", "2A"), 1), "branchcode"));

            // over 75 sub-branches: the main branches GETUSRBRNCHVIEW maps to the user
            moDatabase.Clear("getusrbrnchview");
            moDatabase.Insert("getusrbrnchview", "firmnumber,userid,branchcode", "F01", "U01", "7");
            foreach (string lcBranch in new[] { "7", "8" })
            {
                moDatabase.Insert("trbranch", "branchcode,branchname,mainbranchnumber", lcBranch, "Branch " + lcBranch, decimal.Parse(lcBranch));
                moDatabase.Insert("ordertemplate", "firmnumber,ordergeneralidg,transactioncode,trroundoff,fildate,commcode,branchcode,family,subfamily,fillqty,orderqtymultfact,branchtodate",
                    "F01", 1, "BK", "N", new DateTime(2024, 6, 3), "C1", lcBranch, "M1", "S1", 1m, 1m, new DateTime(2024, 12, 31));
            }
            // None of the 80 codes exists, yet the rows of branch 7, the one the view maps, are
            // still returned. Branch 8 and B1/B2 are left out.
            Assert.Equal(new[] { "7" }, Rows(Run(Branchlogin(Enumerable.Range(1, 80).Select(lnBranch => "Z" + lnBranch).ToArray()), 1), "branchcode"));
        }

        [Fact]
        public void FamilyFilterLimitsBothHalvesOfBothAngles()
        {
            ldclasslibrary loLdcommon = Branchlogin("B1", "B2");
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "M2", "" };

            // Only the family M2 fills remain, and they all sit on B2, for both the order half and
            // the closing half.
            Assert.Equal(new[] { "B2/4", "B2/7" }, Rows(Run(loLdcommon, 2), "branchcode,ownbrshare"));

            loLdcommon = Branchlogin("B1", "B2");
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "M2", "" };
            Assert.Equal(new[] { "B2", "B2" }, Rows(Run(loLdcommon, 1), "branchcode"));

            loLdcommon = Branchlogin("B1", "B2");
            loLdcommon.gaSubbranchho = new[] { "B1", "B2" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "M2" };
            // gaSubbranchho is replaced directly, without Branchlogin's added entry, and only the
            // M2 rows are still expected.
            Assert.Equal(new[] { "B2/4", "B2/7" }, Rows(Run(loLdcommon, 2), "branchcode,ownbrshare"));
        }

        [Fact]
        public void AccessControlKeepsTheRowsOfCodesLinkedToTheUser()
        {
            moDatabase.Clear("dlmfdealersinfo_vw");
            moDatabase.Insert("dlmfdealersinfo_vw", "dealercode,firmnumber,userid", "B1", "F01", "U01");
            moDatabase.Insert("dlmfdealersinfo_vw", "dealercode,firmnumber,userid", "B2", "F01", "U02");
            ldclasslibrary loLdcommon = moDatabase.Session();
            loLdcommon.gnAccessControl = 1;
            // Only B1 rows come back, the dealer code linked to U01. B2 belongs to U02 and is
            // dropped.
            Assert.Equal(new[] { "B1", "B1" }, Rows(Run(loLdcommon, 1), "branchcode"));
            loLdcommon = moDatabase.Session();
            loLdcommon.gnAccessControl = 1;
            Assert.Equal(new[] { "B1", "B1" }, Rows(Run(loLdcommon, 2), "branchcode"));
        }

        [Fact]
        public void UnknownAngleOrClosedConnectionGivesNullAndTheMessage()
        {
            ldclasslibrary loLdcommon = moDatabase.Session();
            // Angle 3 matches neither angle, so the call returns null and records the message
            // instead of throwing.
            Assert.Null(Run(loLdcommon, 3));
            Assert.StartsWith("Error : ", loLdcommon.gcErrormessage);

            loLdcommon = moDatabase.Session();
            // The connection is closed before the call, so the method must detect the lost
            // connection and report it.
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon, 1));
            Assert.StartsWith("Database Connection is lost", loLdcommon.gcErrormessage);
        }
    }
}
