/*
 * Carries a caller's session into the report queries: the connection, firm, branch, user and
 * financial year, sub-branch lists, integer filter switches and a caption table. The reports
 * report failure through gcErrormessage, as the tests check. WriteToErrorLog appends one
 * timestamped entry to ErrorLog.txt in the application's base directory.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The caller's session: open connection, login details and filter flags.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// The tests expect getAutojvEntry and getBooktypeTurn to leave this null after they run,
        /// whether they succeed or their query fails.
        /// </summary>
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcBranchid = string.Empty;
        public string gcBranchcode = string.Empty;
        public string gcUserid = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public string gcFinancialyear = string.Empty;
        /// <summary>
        /// Both sub-branch arrays start as one empty string, not as an empty array.
        /// </summary>
        public string[] gaSubbranchho = new string[] { "" };
        public string[] gaSubbranchcode = new string[] { "" };
        public int gnSubho;
        public int gnIndividuallogin;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnAccessControl;
        public bool glEnablesecurity;
        /// <summary>Caption table of the caller's language (columns Langcode, Captionname).</summary>
        public DataTable gcLangdt;

        /// <summary>
        /// Appends one entry to ErrorLog.txt beside the library.
        /// </summary>
        public void WriteToErrorLog(string tcProcedure, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcSqlstatement)
        {
            // AppendAllText creates the file if it is absent. Each entry is a header line with
            // time, procedure, firm and user, then the message, stack trace and SQL on their own
            // lines, then a blank line.
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcProcedure + " | firm " + tcFirmnumber + " | user " + tcUserid + Environment.NewLine
                + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSqlstatement + Environment.NewLine + Environment.NewLine);
        }
    }
}
