/*
 * Exports client records from the Oracle database to a comma-delimited text file in one of two
 * layouts, and also returns the fetched rows as a DataTable. The shared loLdcommon object carries
 * the state: the connection, the data adapter, the user and firm ids, and the error or status
 * message. The method checks that the connection is open and that the process bitness matches the
 * OS. It then finds or creates the output folder and builds one SQL statement from the filter
 * flags. It fills the table, writes one line per row and records the file's stats through
 * loLdcommon. Once the main try block is entered, the connection and adapter are always disposed
 * and set to null, so every call needs a freshly opened connection.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Reflection;
using System.Diagnostics;


namespace symphony
{
    public partial class symphony : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled DataTable and sets tcProductfile to the written file's path. On any
        /// failure it returns null, sets tcProductfile to null and leaves the reason in
        /// loLdcommon.gcErrormessage. Integer flags count as on only when equal to 1, except
        /// tnEntireclient, where 0 turns on the name filter.
        /// </summary>
        public DataTable Clientexportenabled(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcProductfile, string tcVersionnumber, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified)
        {
            //Make sure the connecion is open.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                // This return and the bitness return below sit before the try block, so the
                // finally block does not run for them and the connection is left undisposed.
                loLdcommon.gcErrormessage = "No Open Connection";
                tcProductfile = null;
                return null;
            }
            // Check if the OS is 64 bit
            if (Environment.Is64BitOperatingSystem)
            {
                // Check if the application is 64 bit
                if (!Environment.Is64BitProcess)
                {
                    // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS the check
                    // passes through.
                    loLdcommon.gcErrormessage = @"Cannot Connect To DLL. Your .NET Framework may not be 64 bit. Please compile this program with the .NET Framework 64 bit";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcProductfile = null;
                    return null;
                }
            }
            // Declared outside the try so the catch block can close a writer that was opened
            // before a failure.
            StreamWriter product = null;
            string lcCommandtext = string.Empty;
            string lcFilepath, lcClientwhere, lcFilename;
            DataTable loDatatable;

            // Every return inside this try, including the directory-failure return, goes through
            // the finally block that disposes the adapter and connection.
            try
            {
                //Check if the file path passed is empty.
                if (tcFilepath.Trim() == "")
                {
                    // A blank or all-space path sends the export to the user's temp folder. A null
                    // path throws on Trim and ends in the outer catch.
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                //Check to see if the directory exists.
                if (!Directory.Exists(lcFilepath))
                {
                    //Try to create it.
                    try
                    {
                        // CreateDirectory also builds any missing parent folders, so a nested new
                        // path needs no extra steps.
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception tpException)
                    {
                        //Log a message 
                        string lcFileOfError = string.Empty;
                        if (Regex.IsMatch(tpException.StackTrace, @"line [0-9]+"))
                        {
                            if (Regex.Match(tpException.StackTrace, @"line [0-9]+").Index > 0)
                            {
                                string lcLineOfError = Convert.ToString(tpException.StackTrace.Substring(tpException.StackTrace.IndexOf((" line "), 0) + 6));
                            }
                        }

                        // This message names the folder that could not be made. The log call gets
                        // empty firm and user ids, unlike the outer catch.
                        loLdcommon.gcErrormessage = "Could not create directory: " + lcFilepath + ".Operation aborted.";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, tpException.StackTrace, loLdcommon.gcErrormessage, "", "", lcCommandtext);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }

                }

                //Deal with a time selection.
                lcClientwhere = string.Empty;
                // The date range on t.clientqg.updatedd is added only when modified-only mode is
                // off. In modified-only mode, the range is applied to adde.updatedd inside the
                // first union branch instead.
                if (tnTimeselection == 1 && tnOnlymodified == 0)
                {
                    lcClientwhere = lcClientwhere + " and t.clientqg.updatedd >= To_date('" + tdStartdate.ToString("MM/dd/yyy") + "','mm/dd/yyyy')";
                    lcClientwhere = lcClientwhere + " and t.clientqg.updatedd <= To_date('" + tdEnddate.ToString("MM/dd/yyy") + "','mm/dd/yyyy')";
                }
                //Add an extension to the name.
                lcFilename = string.Empty;
                // The name has the form subscriber_<trimmed user id>_<yyyyMMddHHmmss>.txt, so it
                // is unique per user only to the second.
                lcFilename = Path.Combine(lcFilepath, "subscriber" + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");

                loDatatable = new DataTable();
                //--Client entire or with certain name filter--------
                lcCommandtext = lcCommandtext + "/* Export ClientQG */";
                // Modified-only mode puts an extra SELECT in front, joined by UNION. Its columns
                // must match the main SELECT below in number and order, or Oracle rejects the
                // statement. UNION also drops duplicate rows across both branches.
                if (tnOnlymodified == 1)
                {
                    lcCommandtext = lcCommandtext + "/* Modified */";
                    lcCommandtext = lcCommandtext + " select qgs.name CODE, make_rule_001 FIELD1, make_rule_002 FIELD2, '01' as type, '003' subtype, ";
                    lcCommandtext = lcCommandtext + " '' name_first, ";
                    lcCommandtext = lcCommandtext + " '' name_mi, ";
                    lcCommandtext = lcCommandtext + " '' name_last, ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        // The firm suffix is gcFirmnumber when no filter is given, otherwise the
                        // filter with each single quote doubled so it stays inside the SQL
                        // literal. For example, a filter of A'1 becomes 'A''1'.
                        lcCommandtext = lcCommandtext + " concat(concat('', qgs.groupx),'" + loLdcommon.gcFirmnumber + "') address_line, ";
                    }
                    else
                    {
                        lcCommandtext = lcCommandtext + " concat(concat('', qgs.groupx),'" + tcFirmfilter.Replace(@"'", "''") + "') address_line, ";
                    }
                    lcCommandtext = lcCommandtext + " '' address_city, ";
                    lcCommandtext = lcCommandtext + " '' address_state, ";
                    lcCommandtext = lcCommandtext + " '' address_postal_code, ";
                    lcCommandtext = lcCommandtext + " retailqg email_account_id, ";
                    lcCommandtext = lcCommandtext + " retailqg work_phone, ";
                    lcCommandtext = lcCommandtext + " retailqg mobile_phone, ";
                    lcCommandtext = lcCommandtext + " 'EQ' party_identifier, ";
                    lcCommandtext = lcCommandtext + " qgs.name client_number, ";
                    lcCommandtext = lcCommandtext + " qgs.weburl website_url, ";
                    lcCommandtext = lcCommandtext + " qgs.personexternal external_id, ";
                    lcCommandtext = lcCommandtext + " case when qgs.personexternal = '005' then adde.usernumber else '' end person_contact_association, ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcCommandtext = lcCommandtext + " upper(qgs.name) || '" + loLdcommon.gcFirmnumber + "' org_name ";
                    }
                    else
                    {
                        lcCommandtext = lcCommandtext + " upper(qgs.name) || '" + tcFirmfilter.Replace(@"'", "''") + "' org_name ";
                    }
                    // Keeps only clients whose spechead row has childgift = 0 and subslookup = 1,
                    // and that head is matched through c.cspechead.
                    lcCommandtext = lcCommandtext + " from(select cast(c.name as varchar(130)) groupx, c.name, c.weburl, c.personexternal from spechead b cross join client c where b.uniquehead = c.cspechead and b.childgift = 0 and b.subslookup = 1) qgs ";
                    lcCommandtext = lcCommandtext + " join client adde on(qgs.groupx = adde.name) ";
                    lcCommandtext = lcCommandtext + " left join retailqg on(qgs.name = retailqg.code) ";
                    lcCommandtext = lcCommandtext + " where qgs.groupx is not null ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcCommandtext = lcCommandtext + " and adde.updatedd >= To_date('" + tdStartdate.ToString("MM/dd/yyy") + "','mm/dd/yyyy')";
                        lcCommandtext = lcCommandtext + " and adde.updatedd <= To_date('" + tdEnddate.ToString("MM/dd/yyy") + "','mm/dd/yyyy')";
                    }
                    lcCommandtext = lcCommandtext + " union ";
                }
                // The main branch. Each id column has the firm suffix appended, so with firm A1
                // and field1 X the CODE value is XA1.
                lcCommandtext = lcCommandtext + " select distinct ";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.field1,'" + loLdcommon.gcFirmnumber + "') CODE, ";
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.field2,'" + loLdcommon.gcFirmnumber + "') FIELD1, ";
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.field3,'" + loLdcommon.gcFirmnumber + "') FIELD2, ";
                }
                else
                {
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.field1, '" + tcFirmfilter.Replace(@"'", "''") + "') CODE, ";
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.field2,'" + tcFirmfilter.Replace(@"'", "''") + "') FIELD1, ";
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.field3,'" + tcFirmfilter.Replace(@"'", "''") + "') FIELD2, ";
                }
                lcCommandtext = lcCommandtext + " '01' as type, ";
                lcCommandtext = lcCommandtext + " t.clientqg.moretext1 subtype, ";
                lcCommandtext = lcCommandtext + " t.clientqg.moretext2 name_first, ";
                lcCommandtext = lcCommandtext + " t.clientqg.moretext3 name_mi, ";
                lcCommandtext = lcCommandtext + " t.clientqg.moretext4 name_last, ";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.attention,'" + loLdcommon.gcFirmnumber + "') address_line, ";
                }
                else
                {
                    lcCommandtext = lcCommandtext + " concat(t.clientqg.attention,'" + tcFirmfilter.Replace(@"'", "''") + "') address_line, ";
                }
                lcCommandtext = lcCommandtext + " t.clientqg.note address_city, ";
                lcCommandtext = lcCommandtext + " t.clientqg.mFdate address_state, ";
                lcCommandtext = lcCommandtext + " t.clientqg.instruct address_postal_code, ";
                lcCommandtext = lcCommandtext + " t.clientqg.code email_account_id, ";
                lcCommandtext = lcCommandtext + " t.clientqg.waddress work_phone, ";
                lcCommandtext = lcCommandtext + " t.clientqg.ipaddress mobile_phone, ";
                lcCommandtext = lcCommandtext + " t.clientqg.uniqnumb party_identifier, ";
                lcCommandtext = lcCommandtext + " t.clientqg.name client_number, ";
                lcCommandtext = lcCommandtext + " t.clientqg.fax website_url, ";
                lcCommandtext = lcCommandtext + " t.clientqg.boardno external_id, ";
                // person_contact_association carries adde.usernumber only when boardno is 005.
                // Because the join below is a left join, rows without a matching client get an
                // empty value.
                lcCommandtext = lcCommandtext + " case when t.clientqg.boardno = '005' then adde.usernumber else '' end person_contact_association, ";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcCommandtext = lcCommandtext + " concat(clientqg.moretext5,'" + loLdcommon.gcFirmnumber + "') org_name ";
                }
                else
                {
                    lcCommandtext = lcCommandtext + " concat(clientqg.moretext5,'" + tcFirmfilter.Replace(@"'", "''") + "') org_name ";
                }
                lcCommandtext = lcCommandtext + " from clientqg t ";
                // Clients are matched by the MD5 of moretext5 against the MD5 of the client name.
                lcCommandtext = lcCommandtext + " left join client adde on(md5(t.clientqg.moretext5) = md5(adde.name)) ";
                lcCommandtext = lcCommandtext + " left join ( ";
                lcCommandtext = lcCommandtext + " select qgs.name qgName, ";
                lcCommandtext = lcCommandtext + " adde.name addeName ";
                lcCommandtext = lcCommandtext + " from ";
                lcCommandtext = lcCommandtext + " (select cast(c.name as varchar(130)) groupx, c.name from spechead b cross join client c where b.uniquehead = c.cspechead ";
                lcCommandtext = lcCommandtext + " and b.childgift = 0 and b.subslookup = 1) qgs ";
                lcCommandtext = lcCommandtext + " join client adde on(qgs.groupx = adde.name) ";
                lcCommandtext = lcCommandtext + " where qgs.groupx is not null";
                if (tnOnlymodified == 1)
                {
                    // In modified-only mode, the subquery keeps only clients that have both a name
                    // and a user number.
                    lcCommandtext = lcCommandtext + " and adde.name is not null ";
                    lcCommandtext = lcCommandtext + " and adde.usernumber is not null ";
                }
                lcCommandtext = lcCommandtext + " ) backupp on (md5(t.clientqg.moretext5) = md5(adde.name)) where 1 = 1 ";

                lcCommandtext = lcCommandtext + lcClientwhere;
                // tnEntireclient 0 limits the result to names matching the bound :clientlike
                // pattern. The caller supplies any wildcards, for example AB% for names starting
                // with AB.
                if (tnEntireclient == 0)
                {
                    lcCommandtext = lcCommandtext + " and t.clientqg.name like :clientlike ";
                }
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    // The firm filter always applies. Rows for other firms are never exported.
                    lcCommandtext = lcCommandtext + " and t.clientqg.firmnumber = '" + loLdcommon.gcFirmnumber + "' ";
                }
                else
                {
                    lcCommandtext = lcCommandtext + " and t.clientqg.firmnumber = '" + tcFirmfilter.Replace(@"'", "''") + "' ";
                }
                if (tnOnlyactiveclient == 1)
                {
                    lcCommandtext = lcCommandtext + " and t.clientqg.active = 1 ";
                }
                lcCommandtext = lcCommandtext + " group by code, t.clientqg.field1, t.clientqg.field2, t.clientqg.field3, t.clientqg.moretext1 ";
                lcCommandtext = lcCommandtext + " ,t.clientqg.moretext2,t.clientqg.moretext3,t.clientqg.moretext4, t.clientqg.moretext5, t.clientqg.attention,t.clientqg.note ";
                lcCommandtext = lcCommandtext + " ,t.clientqg.mFdate, t.clientqg.instruct, t.clientqg.code, t.clientqg.waddress, t.clientqg.ipaddress, t.clientqg.uniqnumb, t.clientqg.name ";
                lcCommandtext = lcCommandtext + " ,t.clientqg.fax, t.clientqg.boardno, t.clientqg.phoneadd, adde.usernumber ";

                // Only the client pattern is bound as a parameter. The dates and firm values are
                // already written into the SQL text.
                OracleCommand loCommand = new OracleCommand(lcCommandtext, loLdcommon.gcConn);
                if (tnEntireclient == 0)
                {
                    // A null pattern is sent as DBNull, and LIKE against NULL matches no rows.
                    loCommand.Parameters.Add(new OracleParameter("clientlike", (object)tcClientlike ?? DBNull.Value));
                }
                // The adapter is stored on loLdcommon, and the finally block disposes it and sets
                // it to null.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable);

                product = new StreamWriter(lcFilename);

                long lnRowCount = loDatatable.Rows.Count;
                long lnRowsSoFar = 0;

                // lnRowsSoFar is incremented for every row whatever the version. With a version
                // other than 27.1 or 27.2, no line is written, but the stats still report every
                // row as processed.
                for (int i = 0; i <= (loDatatable.Rows.Count - 1); i++)
                {
                    // Convert.ToString turns DBNull into an empty string. PadRight followed by
                    // Substring cuts a field to a fixed width, for example subtype to at most 50
                    // characters. work_phone is padded to 16 characters and split 8 and 8 around a
                    // dash, so 123456789012 becomes 12345678-9012 followed by four spaces, and
                    // characters past the sixteenth are dropped. Commas inside org_name and the
                    // association field become spaces. 27.2 drops the type, name separator and
                    // client and external id fields, and pads org_name and the association field
                    // to exactly 30 characters.
                    if (tcVersionnumber.Trim() == "27.1")
                        product.WriteLine(Convert.ToString(loDatatable.Rows[i]["CODE"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["FIELD1"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["CODE"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["type"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["subtype"]).PadRight(50, ' ').Substring(0, 50).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["org_name"]).Replace(",", " ").Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["person_contact_association"]).Replace(",", " ").Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["name_first"]).Trim() + "|" +
                            Convert.ToString(loDatatable.Rows[i]["CODE"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["work_phone"]).Trim().PadRight(16, ' ').Substring(0, 8) + "-" + Convert.ToString(loDatatable.Rows[i]["work_phone"]).Trim().PadRight(16, ' ').Substring(8, 8) + "," +
                            Convert.ToString(loDatatable.Rows[i]["mobile_phone"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["party_identifier"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["client_number"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["external_id"]).PadRight(50, ' ').Substring(0, 50).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["website_url"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["email_account_id"]) + "," +
                            Convert.ToString(loDatatable.Rows[i]["address_line"]).Trim() + ".000"
                        );
                    else if (tcVersionnumber.Trim() == "27.2")
                        product.WriteLine(Convert.ToString(loDatatable.Rows[i]["CODE"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["FIELD1"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["CODE"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["subtype"]).PadRight(50, ' ').Substring(0, 50).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["org_name"]).Replace(",", " ").Trim().PadRight(30, ' ').Substring(0, 30) + "," +
                            Convert.ToString(loDatatable.Rows[i]["person_contact_association"]).Replace(",", " ").Trim().PadRight(30, ' ').Substring(0, 30) + "," +
                            Convert.ToString(loDatatable.Rows[i]["name_first"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["work_phone"]).Trim().PadRight(16, ' ').Substring(0, 8) + "-" + Convert.ToString(loDatatable.Rows[i]["work_phone"]).Trim().PadRight(16, ' ').Substring(8, 8) + "," +
                            Convert.ToString(loDatatable.Rows[i]["mobile_phone"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["party_identifier"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["website_url"]).Trim() + "," +
                            Convert.ToString(loDatatable.Rows[i]["email_account_id"]) + "," +
                            Convert.ToString(loDatatable.Rows[i]["address_line"]).Trim() + ".000"
                        );

                    lnRowsSoFar = lnRowsSoFar + 1;
                }
                if (product != null)
                {
                    // The writer must be closed before the FileInfo and GetLastWriteTime reads
                    // below, so that buffered lines are flushed and the reported size is correct.
                    product.Close();
                }
                if (product != null) { product.Dispose(); }
                product = null;
                tcProductfile = lcFilename;
                // The stats record gets the file path and version joined by a comma, the total row
                // count, the processed count, the file's byte size and its last write time.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "client", lcFilename.Trim() + "," + tcVersionnumber.Trim(), "", "", 0, lnRowCount,
                lnRowsSoFar, new FileInfo(lcFilename).Length,
                File.GetLastWriteTime(lcFilename), 0, 0.00);
                // On success gcErrormessage holds a status text with the row count, not an error.
                loLdcommon.gcErrormessage = "Extract of  " + loDatatable.Rows.Count;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcCommandtext = null;
                return loDatatable;
            }
            catch (Exception tpException)
            {
                // The line number stays 0 when the stack trace has no "line N" text, for example
                // when there is no debug info.
                int lnLineOfError = 0;
                if (Regex.IsMatch(tpException.StackTrace, @"line [0-9]+"))
                {
                    if (Regex.Match(tpException.StackTrace, @"line [0-9]+").Index > 0)
                    {
                        int.TryParse(Regex.Match(tpException.StackTrace, @"line [0-9]+").Value.Substring(5), out lnLineOfError);
                    }
                }
                loLdcommon.gcErrormessage = "Program error:" + tpException.Message + System.Environment.NewLine
                            + "Sub Routine:" + System.Reflection.MethodBase.GetCurrentMethod().Name
                            + "Line of Code:" + lnLineOfError.ToString();
                // Unlike the directory-failure log, this call passes the firm and user ids. It
                // also passes the SQL text built so far, which is empty if the failure came before
                // the query was built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, tpException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcCommandtext);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Closes a writer left open by a failure during the write loop. The partly written
                // file stays on disk.
                if (product != null)
                {
                    product.Close();
                }
                if (product != null) { product.Dispose(); }
                tcProductfile = null;
                loDatatable = null;
                return null;
            }
            finally
            {
                // Runs after both the success and failure paths of the try. The connection is
                // disposed and set to null here, so the caller must assign and open a new one
                // before calling this again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
