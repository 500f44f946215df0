/*
 * xUnit tests that run symphony.Clientexportenabled against a fresh database file built from
 * schema.sql and a few clients. Helpers insert rows, open an ldclasslibrary for user u7 of firm F1
 * and call the export with a fixed date window. The tests check the returned CODE values, written
 * lines and file statistics, and on failure the null result, the message and the error log.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace symphony.Tests
{
    public class ClientexportenabledTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test case, so each case gets its own folder and
        /// database file.
        /// </summary>
        private readonly string mcFolder = Directory.CreateTempSubdirectory("symphony").FullName;

        public void Dispose()
        {
            Directory.Delete(mcFolder, true);
        }

        //A new DuckDB file in the temp folder, made from the given scripts.
        private string NewDatabase(params string[] taScripts)
        {
            // Every call within one test points at the same clients.db, so later calls reuse that
            // file and its tables.
            string lcConnectionstring = "Data Source=" + Path.Combine(mcFolder, "clients.db");
            using (OracleConnection loConn = new OracleConnection(lcConnectionstring))
            {
                loConn.Open();
                foreach (string lcScript in taScripts)
                {
                    // Scripts run in order, and the connection is disposed before returning so the
                    // export opens its own.
                    new OracleCommand(lcScript, loConn).ExecuteNonQuery();
                }
            }
            return lcConnectionstring;
        }

        //One row of clientqg; the fields that the export reads follow from its code.
        private static string Client(string tcCode, string tcOrg, string tcFirm, int tnActive, string tcUpdated, string tcBoardno)
        {
            // Arguments are spliced into the SQL as they are, so they must hold no single quote.
            // tnActive goes in unquoted, and tcUpdated must be a yyyy-mm-dd date literal.
            return "insert into clientqg values ({'field1': '" + tcCode + "', 'field2': '" + tcCode + "-1', 'field3': '" + tcCode + "-2', 'moretext1': 'RETAIL', "
                + "'moretext2': 'Ann', 'moretext3': 'M', 'moretext4': 'Lee', 'moretext5': '" + tcOrg + "', 'attention': '1 Main St', 'note': 'City', 'mFdate': 'ST', "
                + "'instruct': '12345', 'code': '" + tcCode + "@mail.test', 'waddress': '1234567890', 'ipaddress': '555', 'uniqnumb': 'EQ', 'name': 'N" + tcCode + "', "
                + "'fax': 'web.test', 'boardno': '" + tcBoardno + "', 'phoneadd': '', 'firmnumber': '" + tcFirm + "', 'active': " + tnActive + ", "
                + "'updatedd': date '" + tcUpdated + "'});";
        }

        //Two clients of firm F1, one inactive, one of firm F2, and Acme, reached through spechead and client for the modified select.
        private string NewClients()
        {
            // C1's update date falls inside the window that Export passes and C2's falls after it,
            // which the time-selection case relies on.
            return NewDatabase(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")),
                Client("C1", "Acme", "F1", 1, "2026-03-10", "005"),
                Client("C2", "Bolt", "F1", 0, "2026-05-02", "002"),
                Client("C3", "Crane", "F2", 1, "2026-03-20", "005"),
                "insert into spechead values (1, 0, 1); insert into client values ('Acme', 1, 'U100', date '2026-03-15', 'acme.test', '005');"
                + "insert into retailqg values ('Acme', '5550000000', 'R1', 'R2');");
        }

        private static string Codes(DataTable toDatatable)
        {
            // Ordinal sorting makes the check independent of row order; uppercase A sorts before
            // C, giving Acme C1F1 C2F1.
            return string.Join(" ", toDatatable.Rows.Cast<DataRow>().Select(loRow => Convert.ToString(loRow["CODE"])).OrderBy(lcCode => lcCode, StringComparer.Ordinal));
        }

        private static Ldcommon.ldclasslibrary NewLdcommon(string tcConnectionstring, bool tlOpen = true)
        {
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            loLdcommon.gcConn = new OracleConnection(tcConnectionstring);
            // False leaves the connection closed for the No Open Connection case; F1 is the firm
            // that an empty firm filter selects.
            if (tlOpen)
            {
                loLdcommon.gcConn.Open();
            }
            loLdcommon.gcUserid = "u7";
            loLdcommon.gcFirmnumber = "F1";
            return loLdcommon;
        }

        private static DataTable Export(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, out string tcProductfile, string tcVersionnumber = "27.1",
            string tcClientlike = null, int tnOnlyactiveclient = 0, string tcFirmfilter = "", int tnTimeselection = 0, int tnOnlymodified = 0)
        {
            using (symphony loSymphony = new symphony())
            {
                // A null tcClientlike sends 1 with no pattern, which selects every client; the
                // date window is fixed, so only tnTimeselection decides whether it applies.
                return loSymphony.Clientexportenabled(tcFilepath, loLdcommon, tcClientlike == null ? 1 : 0, tcClientlike, tnOnlyactiveclient, tcFirmfilter,
                    out tcProductfile, tcVersionnumber, tnTimeselection, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), tnOnlymodified);
            }
        }

        private static string ErrorLog()
        {
            string lcErrorlog = Path.Combine(AppContext.BaseDirectory, "errorlog.txt");
            // The log keeps entries from earlier tests and runs, so callers check it with
            // Contains.
            return File.Exists(lcErrorlog) ? File.ReadAllText(lcErrorlog) : "";
        }

        [Theory]
        [InlineData("27.1", "C1F1,C1-1F1,C1F1,01,RETAIL,AcmeF1,U100,Ann|C1F1,12345678-90      ,555,EQ,NC1,005,web.test,C1@mail.test,1 Main StF1.000",
            "C2F1,C2-1F1,C2F1,01,RETAIL,BoltF1,,Ann|C2F1,12345678-90      ,555,EQ,NC2,002,web.test,C2@mail.test,1 Main StF1.000")]
        [InlineData("27.2", "C1F1,C1-1F1,C1F1,RETAIL,AcmeF1                        ,U100                          ,Ann,12345678-90      ,555,EQ,web.test,C1@mail.test,1 Main StF1.000",
            "C2F1,C2-1F1,C2F1,RETAIL,BoltF1                        ,                              ,Ann,12345678-90      ,555,EQ,web.test,C2@mail.test,1 Main StF1.000")]
        public void ExportWritesTheFirmsClientsAndRecordsTheFile(string tcVersionnumber, string tcLine1, string tcLine2)
        {
            string lcConnectionstring = NewClients();
            Ldcommon.ldclasslibrary loLdcommon = NewLdcommon(lcConnectionstring);
            string lcFilepath = Path.Combine(mcFolder, "out");
            string lcProductfile;
            DataTable loDatatable = Export(loLdcommon, lcFilepath, out lcProductfile, tcVersionnumber);

            // Both F1 clients come back, the inactive C2 included, and C3 of F2 does not; each
            // code is the client code followed by the firm.
            Assert.Equal("C1F1 C2F1", Codes(loDatatable));
            // Two spaces come before the 2, the number of clients exported.
            Assert.Equal("Extract of  2", loLdcommon.gcErrormessage);
            // The export nulls gcConn, so the statistics below are read over a new connection.
            Assert.Null(loLdcommon.gcConn);
            Assert.Equal(lcFilepath, Path.GetDirectoryName(lcProductfile));
            // Lines are sorted before comparing because file order is not checked; version 27.2
            // pads some fields with spaces to a fixed width.
            Assert.Equal(new[] { tcLine1, tcLine2 }, File.ReadAllLines(lcProductfile).OrderBy(lcLine => lcLine, StringComparer.Ordinal));

            DataTable loStat = new DataTable();
            using (OracleConnection loConn = new OracleConnection(lcConnectionstring))
            {
                loConn.Open();
                new OracleDataAdapter(new OracleCommand("select userid, importtype, filename, rowsread, rowswritten, filelength from userimportfilesstat", loConn)).Fill(loStat);
            }
            Assert.Single(loStat.Rows);
            // There is exactly one statistics row: the filename holds the path, a comma and the
            // version, the row counts come back as long, and filelength equals the file's byte
            // size.
            Assert.Equal(new object[] { "u7", "client", lcProductfile + "," + tcVersionnumber, 2L, 2L, new FileInfo(lcProductfile).Length }, loStat.Rows[0].ItemArray);
        }

        /// <summary>
        /// Each case sets one filter: NC1 matches C1's name, 1 drops the inactive C2, F2 replaces
        /// the user's firm, and time selection 1 keeps only C1.
        /// </summary>
        [Theory]
        [InlineData("NC1", 0, "", 0, "C1F1")]
        [InlineData(null, 1, "", 0, "C1F1")]
        [InlineData(null, 0, "F2", 0, "C3F2")]
        [InlineData(null, 0, "", 1, "C1F1")]
        public void OptionsLeaveOutTheRightClients(string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, int tnTimeselection, string tcCodes)
        {
            Ldcommon.ldclasslibrary loLdcommon = NewLdcommon(NewClients());
            string lcProductfile;
            Assert.Equal(tcCodes, Codes(Export(loLdcommon, mcFolder, out lcProductfile, "27.1", tcClientlike, tnOnlyactiveclient, tcFirmfilter, tnTimeselection)));
        }

        [Fact]
        public void OnlyModifiedAddsTheRowsOfTheModifiedSelect()
        {
            Ldcommon.ldclasslibrary loLdcommon = NewLdcommon(NewClients());
            string lcProductfile;
            DataTable loDatatable = Export(loLdcommon, mcFolder, out lcProductfile, "27.1", tnOnlymodified: 1);

            // Only tnOnlymodified changes here, so Acme is the row that the modified select adds
            // to the two F1 clients.
            Assert.Equal("Acme C1F1 C2F1", Codes(loDatatable));
            DataRow loRow = loDatatable.Select("CODE = 'Acme'")[0];
            // The expected values come from the retailqg and client rows inserted by NewClients,
            // with org_name upper-cased.
            Assert.Equal(new object[] { "R1", "003", "AcmeF1", "5550000000", "acme.test", "U100", "ACMEF1" },
                new[] { "FIELD1", "subtype", "address_line", "email_account_id", "website_url", "person_contact_association", "org_name" }.Select(lcColumn => loRow[lcColumn]));
        }

        [Fact]
        public void ErrorPathsReturnNullWithTheirMessage()
        {
            //A connection that is not open.
            Ldcommon.ldclasslibrary loLdcommon = NewLdcommon(NewDatabase(), false);
            // Starting from "unset" shows that the export overwrites the out value with null on
            // failure.
            string lcProductfile = "unset";
            Assert.Null(Export(loLdcommon, mcFolder, out lcProductfile));
            Assert.Null(lcProductfile);
            Assert.Equal("No Open Connection", loLdcommon.gcErrormessage);

            //An output folder that can't be created: a path below an existing file.
            string lcFile = Path.Combine(mcFolder, "afile");
            File.WriteAllText(lcFile, "");
            string lcFilepath = Path.Combine(lcFile, "out");
            loLdcommon = NewLdcommon(NewDatabase());
            Assert.Null(Export(loLdcommon, lcFilepath, out lcProductfile));
            Assert.Null(lcProductfile);
            // The message is the path followed directly by ".Operation aborted.", and the same
            // text is appended to the error log.
            Assert.Equal("Could not create directory: " + lcFilepath + ".Operation aborted.", loLdcommon.gcErrormessage);
            Assert.Contains(loLdcommon.gcErrormessage, ErrorLog());
            // The connection is nulled on this failure as well.
            Assert.Null(loLdcommon.gcConn);

            //A database without the tables.
            loLdcommon = NewLdcommon(NewDatabase());
            // NewDatabase ran no scripts on this file, so the export's queries fail and the
            // message starts with "Program error:".
            Assert.Null(Export(loLdcommon, mcFolder, out lcProductfile));
            Assert.Null(lcProductfile);
            Assert.StartsWith("Program error:", loLdcommon.gcErrormessage);
            Assert.Contains(loLdcommon.gcErrormessage, ErrorLog());
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
