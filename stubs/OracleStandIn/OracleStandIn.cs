// Stand-in for the Oracle Database server and its client, Oracle.ManagedDataAccess.Client.
// No Oracle server runs on these machines: these classes keep only the names and members that
// the project calls, and hand the SQL to an embedded DuckDB database (DuckDB.NET).
// The connection string is DuckDB's: "Data Source=clients.db" or "Data Source=:memory:".
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using DuckDB.NET.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal readonly DuckDBConnection moConnection;

        public OracleConnection(string tcConnectionstring)
        {
            moConnection = new DuckDBConnection(tcConnectionstring);
        }

        public ConnectionState State
        {
            get { return moConnection.State; }
        }

        public void Open()
        {
            moConnection.Open();
            //Oracle's To_date(text, format), which DuckDB lacks; mm is the month in Oracle's format.
            moConnection.RegisterScalarFunction<string, string, DateTime>("to_date", (loReaders, loWriter, lnRows) =>
            {
                for (ulong i = 0; i < lnRows; i++)
                {
                    loWriter.WriteValue(DateTime.ParseExact(loReaders[0].GetValue<string>(i), loReaders[1].GetValue<string>(i).Replace("mm", "MM"), CultureInfo.InvariantCulture), i);
                }
            });
        }

        public void Close()
        {
            moConnection.Close();
        }

        public void Dispose()
        {
            moConnection.Dispose();
        }
    }

    public class OracleParameter
    {
        public string ParameterName;
        public object Value;

        public OracleParameter(string tcParameterName, object toValue)
        {
            ParameterName = tcParameterName;
            Value = toValue;
        }
    }

    public class OracleCommand
    {
        private readonly string mcCommandtext;
        private readonly OracleConnection moConnection;
        public List<OracleParameter> Parameters = new List<OracleParameter>();

        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            mcCommandtext = tcCommandtext;
            moConnection = toConnection;
        }

        public int ExecuteNonQuery()
        {
            using (DuckDBCommand loCommand = CreateDuckDBCommand())
            {
                return loCommand.ExecuteNonQuery();
            }
        }

        //Parameters bind by name: :name in the text is DuckDB's $name.
        internal DuckDBCommand CreateDuckDBCommand()
        {
            DuckDBCommand loCommand = moConnection.moConnection.CreateCommand();
            string lcCommandtext = mcCommandtext;
            foreach (OracleParameter loParameter in Parameters)
            {
                lcCommandtext = Regex.Replace(lcCommandtext, @"(?<![:\w]):" + loParameter.ParameterName + @"\b", "$$" + loParameter.ParameterName);
                loCommand.Parameters.Add(new DuckDBParameter(loParameter.ParameterName, loParameter.Value));
            }
            loCommand.CommandText = lcCommandtext;
            return loCommand;
        }
    }

    public class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand moCommand;

        public OracleDataAdapter(OracleCommand toCommand)
        {
            moCommand = toCommand;
        }

        public int Fill(DataTable toDatatable)
        {
            int lnRowsbefore = toDatatable.Rows.Count;
            using (DuckDBCommand loCommand = moCommand.CreateDuckDBCommand())
            using (DuckDBDataReader loReader = loCommand.ExecuteReader())
            {
                toDatatable.Load(loReader);
            }
            return toDatatable.Rows.Count - lnRowsbefore;
        }

        public void Dispose()
        {
        }
    }
}
