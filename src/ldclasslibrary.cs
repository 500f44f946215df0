/*
 * Holds the state that export code shares: a connection, an adapter slot, the user and firm, and
 * the last error message, plus two logging helpers. WriteToErrorLog appends a text entry to a file
 * beside the program. setUserImportFilesstat inserts a row through gcConn, so the connection must
 * be open before it is called.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    public class ldclasslibrary
    {
        /// <summary>
        /// Callers open this before use; the tests show that an export leaves it null when done.
        /// </summary>
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        /// <summary>
        /// Starts empty; the tests show the export puts its result or failure text here.
        /// </summary>
        public string gcErrormessage = string.Empty;
        public string gcUserid = string.Empty;
        public string gcFirmnumber = string.Empty;

        //Append one entry to errorlog.txt in the program's folder.
        public void WriteToErrorLog(string tcMethodname, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcCommandtext)
        {
            // AppendAllText creates the file on first use. Each entry is a header with a
            // year-month-day 24-hour stamp, firm and user, then message, stack trace and command
            // lines, and it ends in a blank line so entries stay apart.
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "errorlog.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Method:" + tcMethodname + " Firm:" + tcFirmnumber + " User:" + tcUserid + Environment.NewLine
                + "Message:" + tcMessage + Environment.NewLine
                + "Stack trace:" + tcStacktrace + Environment.NewLine
                + "Command:" + tcCommandtext + Environment.NewLine + Environment.NewLine);
        }

        //Record a file read or written for the user in userimportfilesstat.
        public void setUserImportFilesstat(DateTime tdImportdate, string tcImporttype, string tcFilename, string tcErrorfile, string tcErrormessage, int tnErrorcount,
            long tnRowsread, long tnRowswritten, long tnFilelength, DateTime tdFiledate, int tnRowsrejected, double tnSeconds)
        {
            // Every value goes in as a parameter; tcFilename is stored as given, which the tests
            // show as the file path, a comma and the version.
            OracleCommand loCommand = new OracleCommand("insert into userimportfilesstat (userid, importdate, importtype, filename, errorfile, errormessage, errorcount, "
                + "rowsread, rowswritten, filelength, filedate, rowsrejected, seconds) values (:userid, :importdate, :importtype, :filename, :errorfile, :errormessage, "
                + ":errorcount, :rowsread, :rowswritten, :filelength, :filedate, :rowsrejected, :seconds)", gcConn);
            // The user id comes from gcUserid, not from an argument, so it must be set before the
            // call.
            loCommand.Parameters.Add(new OracleParameter("userid", gcUserid));
            loCommand.Parameters.Add(new OracleParameter("importdate", tdImportdate));
            loCommand.Parameters.Add(new OracleParameter("importtype", tcImporttype));
            loCommand.Parameters.Add(new OracleParameter("filename", tcFilename));
            loCommand.Parameters.Add(new OracleParameter("errorfile", tcErrorfile));
            loCommand.Parameters.Add(new OracleParameter("errormessage", tcErrormessage));
            loCommand.Parameters.Add(new OracleParameter("errorcount", tnErrorcount));
            loCommand.Parameters.Add(new OracleParameter("rowsread", tnRowsread));
            loCommand.Parameters.Add(new OracleParameter("rowswritten", tnRowswritten));
            loCommand.Parameters.Add(new OracleParameter("filelength", tnFilelength));
            loCommand.Parameters.Add(new OracleParameter("filedate", tdFiledate));
            loCommand.Parameters.Add(new OracleParameter("rowsrejected", tnRowsrejected));
            loCommand.Parameters.Add(new OracleParameter("seconds", tnSeconds));
            loCommand.ExecuteNonQuery();
        }
    }
}
