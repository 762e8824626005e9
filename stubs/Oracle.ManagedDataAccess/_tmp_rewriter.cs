namespace Oracle.ManagedDataAccess.Client { internal static class OracleSqlRewriter { internal static string Rewrite(string s) => s; } }
