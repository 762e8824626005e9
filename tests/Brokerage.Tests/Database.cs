using System;
using Ldcommon;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Brokerage.Tests
{
    /// <summary>
    /// One collection, run serially: the tests share the stand-in database.
    /// </summary>
    [CollectionDefinition("oracle", DisableParallelization = true)]
    public class OracleCollection : ICollectionFixture<Database>
    {
    }

    /// <summary>
    /// The stand-in database of the BROKQRY_DB setting; seeds rows and opens sessions as a caller does.
    /// </summary>
    public class Database
    {
        public readonly string gcConnectionstring = Environment.GetEnvironmentVariable("BROKQRY_DB")
            ?? "Host=localhost;Username=brokqry;Password=brokqry;Database=brokqry";

        /// <summary>
        /// Runs one statement with taValues bound as @p0, @p1, ...
        /// </summary>
        public void Execute(string tcSql, params object[] taValues)
        {
            using NpgsqlConnection loConnection = new NpgsqlConnection(gcConnectionstring);
            loConnection.Open();
            using NpgsqlCommand loCommand = new NpgsqlCommand(tcSql, loConnection);
            for (int lnValue = 0; lnValue < taValues.Length; lnValue++)
            {
                loCommand.Parameters.AddWithValue("p" + lnValue.ToString(), taValues[lnValue] ?? DBNull.Value);
            }
            loCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Empties the given tables.
        /// </summary>
        public void Clear(params string[] taTables)
        {
            foreach (string lcTable in taTables)
            {
                Execute("delete from " + lcTable);
            }
        }

        /// <summary>
        /// Inserts one row: tcColumns is a comma list, taValues its values in order.
        /// </summary>
        public void Insert(string tcTable, string tcColumns, params object[] taValues)
        {
            string[] laNames = new string[taValues.Length];
            for (int lnValue = 0; lnValue < taValues.Length; lnValue++)
            {
                laNames[lnValue] = "@p" + lnValue.ToString();
            }
            Execute("insert into " + tcTable + " (" + tcColumns + ") values (" + string.Join(",", laNames) + ")", taValues);
        }

        /// <summary>
        /// A session of firm tcFirmnumber with a newly opened connection, as a caller fills it.
        /// </summary>
        public ldclasslibrary Session(string tcFirmnumber = "F01", string tcBranchid = "X01")
        {
            ldclasslibrary loLdcommon = new ldclasslibrary { gcFirmnumber = tcFirmnumber, gcBranchid = tcBranchid, gcUserid = "U01" };
            loLdcommon.gcConn = new OracleConnection(gcConnectionstring);
            loLdcommon.gcConn.Open();
            return loLdcommon;
        }
    }
}
