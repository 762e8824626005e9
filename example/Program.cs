/*
 * Seeds two accounts of firm F01 over a plain Npgsql connection. It then opens the session
 * connection on the same connection string and runs getAutojvEntry for 2024-04-01 to 2025-03-31.
 * It prints one line per returned row, and exits with code 1 and the session's error message when
 * the call returns null.
 */
using System;
using System.Data;
using brokerage;
using Ldcommon;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

// Seeds two accounts of firm F01 in the stand-in database (BROKQRY_DB), then runs getAutojvEntry
// as a caller does and prints each account's gross and net brokerage.
string lcConnectionstring = Environment.GetEnvironmentVariable("BROKQRY_DB")
    ?? "Host=localhost;Username=brokqry;Password=brokqry;Database=brokqry";
using (NpgsqlConnection loSeed = new NpgsqlConnection(lcConnectionstring))
{
    loSeed.Open();
    new NpgsqlCommand(@"delete from contractmsequotes; delete from account; delete from customer_view; delete from employees;
        insert into account values ('A1','F01','C1','E1'), ('A2','F01','C2','E2');
        insert into customer_view values ('C1','F01','First client','R1'), ('C2','F01','Second client','R2');
        insert into employees (emplcode, cd_code, empname, cm_yr_cd) values ('E1','C1','Broker one','2024'), ('E2','C2','Broker two','2024');
        insert into contractmsequotes (orgbrcode, accode, sauda_date, to_amount, so_amount)
            values ('F01','A1','2024-05-10',120,30), ('F01','A2','2024-06-01',80,null);", loSeed).ExecuteNonQuery();
}

ldclasslibrary loLdcommon = new ldclasslibrary { gcFirmnumber = "F01", gcFinancialyear = "2024" };
// The OracleConnection used here passes its connection string to an NpgsqlConnection, which is why
// the PostgreSQL-style string from BROKQRY_DB also works for it.
loLdcommon.gcConn = new OracleConnection(lcConnectionstring);
loLdcommon.gcConn.Open();
DataTable loTable = new brokqry().getAutojvEntry(loLdcommon, new DateTime(2024, 4, 1), new DateTime(2025, 3, 31));
if (loTable == null)
{
    Console.WriteLine(loLdcommon.gcErrormessage);
    return 1;
}
foreach (DataRow loRow in loTable.Rows)
{
    // Name is left-aligned in 15 characters and broker in 12, while both amounts are right-aligned
    // in 8.
    Console.WriteLine($"{loRow["customername"],-15} {loRow["sbroker"],-12} gross {loRow["grossamount"],8} net {loRow["netamount"],8}");
}
return 0;
