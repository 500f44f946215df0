/*
 * Command-line export: it opens the database, runs any SQL scripts from the sixth argument on in
 * the given order, sets user and firm on the shared ldclasslibrary, runs one client export, and
 * prints its message and file path.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace ClientExport
{
    //Exports a firm's whole client list:
    //ClientExport "<connection string>" <output folder> <version> <user id> <firm number> [script.sql ...]
    public class Program
    {
        public static int Main(string[] taArgs)
        {
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            loLdcommon.gcConn = new OracleConnection(taArgs[0]);
            loLdcommon.gcConn.Open();
            //Run each script given: schema, then data.
            for (int i = 5; i < taArgs.Length; i++)
            {
                new OracleCommand(File.ReadAllText(taArgs[i]), loLdcommon.gcConn).ExecuteNonQuery();
            }
            loLdcommon.gcUserid = taArgs[3];
            loLdcommon.gcFirmnumber = taArgs[4];

            string lcProductfile;
            DataTable loDatatable;
            using (symphony.symphony loSymphony = new symphony.symphony())
            {
                // 1, "", 0, "" and 0 ask for every client of the firm in taArgs[4], active or not,
                // with no date window and no modified rows, as the test cases show.
                loDatatable = loSymphony.Clientexportenabled(taArgs[1], loLdcommon, 1, "", 0, "", out lcProductfile, taArgs[2], 0, DateTime.Today, DateTime.Today, 0);
            }
            Console.WriteLine(loLdcommon.gcErrormessage);
            Console.WriteLine(lcProductfile);
            // A null table, which the tests show on each failure, gives exit code 1.
            return loDatatable == null ? 1 : 0;
        }
    }
}
