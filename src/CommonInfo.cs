namespace brokerage
{
    /// <summary>
    /// Messages and module names shared by the reports.
    /// </summary>
    public static class CommonInfo
    {
        /// <summary>Message for a connection that is not open.</summary>
        public static string ErrConn = "Database not Opened !";
        /// <summary>Message for a 32-bit process on a 64-bit system.</summary>
        public static string ErrConn64Bit = "Please enable 32 bit application in IIS settings !";
        /// <summary>Procedure name handed to WriteToErrorLog.</summary>
        public static string Module_BrokClosingStock = "brokerage/brokqry";
    }
}
