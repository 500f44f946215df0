using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace symphony.Tests
{
    public class ClientexportenabledTests : IDisposable
    {
        private readonly string mcFolder = Directory.CreateTempSubdirectory("symphony").FullName;

        public void Dispose()
        {
            Directory.Delete(mcFolder, true);
        }

        //A new DuckDB file in the temp folder, made from the given scripts.
        private string NewDatabase(params string[] taScripts)
        {
            string lcConnectionstring = "Data Source=" + Path.Combine(mcFolder, "clients.db");
            using (OracleConnection loConn = new OracleConnection(lcConnectionstring))
            {
                loConn.Open();
                foreach (string lcScript in taScripts)
                {
                    new OracleCommand(lcScript, loConn).ExecuteNonQuery();
                }
            }
            return lcConnectionstring;
        }

        private static Ldcommon.ldclasslibrary NewLdcommon(string tcConnectionstring, bool tlOpen = true)
        {
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            loLdcommon.gcConn = new OracleConnection(tcConnectionstring);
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
                return loSymphony.Clientexportenabled(tcFilepath, loLdcommon, tcClientlike == null ? 1 : 0, tcClientlike, tnOnlyactiveclient, tcFirmfilter,
                    out tcProductfile, tcVersionnumber, tnTimeselection, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), tnOnlymodified);
            }
        }

        private static string ErrorLog()
        {
            string lcErrorlog = Path.Combine(AppContext.BaseDirectory, "errorlog.txt");
            return File.Exists(lcErrorlog) ? File.ReadAllText(lcErrorlog) : "";
        }

        [Fact]
        public void ErrorPathsReturnNullWithTheirMessage()
        {
            //A connection that is not open.
            Ldcommon.ldclasslibrary loLdcommon = NewLdcommon(NewDatabase(), false);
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
            Assert.Equal("Could not create directory: " + lcFilepath + ".Operation aborted.", loLdcommon.gcErrormessage);
            Assert.Contains(loLdcommon.gcErrormessage, ErrorLog());
            Assert.Null(loLdcommon.gcConn);

            //A database without the tables.
            loLdcommon = NewLdcommon(NewDatabase());
            Assert.Null(Export(loLdcommon, mcFolder, out lcProductfile));
            Assert.Null(lcProductfile);
            Assert.StartsWith("Program error:", loLdcommon.gcErrormessage);
            Assert.Contains(loLdcommon.gcErrormessage, ErrorLog());
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
