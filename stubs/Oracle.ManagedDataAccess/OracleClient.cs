// Stand-in for the Oracle client (Oracle.ManagedDataAccess): only the members the reports call,
// handing the SQL to PostgreSQL with orafce through Npgsql. No Oracle server can be had here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Connection to the PostgreSQL database named by the connection string.
    /// </summary>
    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection moConnection;

        public OracleConnection(string tcConnectionstring)
        {
            moConnection = new NpgsqlConnection(tcConnectionstring);
        }

        public ConnectionState State => moConnection.State;

        public void Open() => moConnection.Open();

        public void Close() => moConnection.Close();

        public void Dispose() => moConnection.Dispose();
    }

    /// <summary>
    /// A named bind value.
    /// </summary>
    public class OracleParameter
    {
        public string ParameterName;
        public object Value;

        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }
    }

    /// <summary>
    /// The bind values of a command.
    /// </summary>
    public class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string tcName, object toValue)
        {
            OracleParameter loParameter = new OracleParameter(tcName, toValue);
            Add(loParameter);
            return loParameter;
        }
    }

    /// <summary>
    /// SQL text, its connection and its bind values.
    /// </summary>
    public class OracleCommand : IDisposable
    {
        public string CommandText;
        public OracleConnection Connection;
        public bool BindByName;
        public OracleParameterCollection Parameters = new OracleParameterCollection();

        public OracleCommand(string tcSql, OracleConnection toConnection)
        {
            CommandText = tcSql;
            Connection = toConnection;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs a command's SQL and loads its rows into a DataTable.
    /// </summary>
    public class OracleDataAdapter : IDisposable
    {
        private static readonly Regex moPlaceholder = new Regex(@"'(?:[^']|'')*'|(?<![:\w]):([A-Za-z_]\w*)");

        public OracleCommand SelectCommand;

        public OracleDataAdapter(string tcSql, OracleConnection toConnection) : this(new OracleCommand(tcSql, toConnection))
        {
        }

        public OracleDataAdapter(OracleCommand toCommand)
        {
            SelectCommand = toCommand;
        }

        /// <summary>
        /// Rewrites the Oracle grammar PostgreSQL lacks, binds :name placeholders by name (strings
        /// untyped, so the server reads them as the column's type) and fills the table.
        /// </summary>
        public int Fill(DataTable toTable)
        {
            string lcSql = OracleSqlRewriter.Rewrite(SelectCommand.CommandText);
            lcSql = moPlaceholder.Replace(lcSql, loMatch => loMatch.Groups[1].Success ? "@" + loMatch.Groups[1].Value : loMatch.Value);
            using NpgsqlCommand loCommand = new NpgsqlCommand(lcSql, SelectCommand.Connection.moConnection);
            foreach (OracleParameter loParameter in SelectCommand.Parameters)
            {
                NpgsqlParameter loValue = new NpgsqlParameter(loParameter.ParameterName.TrimStart(':'), loParameter.Value ?? DBNull.Value);
                if (loParameter.Value is string)
                {
                    loValue.NpgsqlDbType = NpgsqlDbType.Unknown;
                }
                loCommand.Parameters.Add(loValue);
            }
            using NpgsqlDataReader loReader = loCommand.ExecuteReader();
            for (int lnField = 0; lnField < loReader.FieldCount; lnField++)
            {
                string lcName = loReader.GetName(lnField);
                for (int lnSuffix = 1; toTable.Columns.Contains(lcName); lnSuffix++)
                {
                    lcName = loReader.GetName(lnField) + lnSuffix.ToString();
                }
                toTable.Columns.Add(lcName, loReader.GetFieldType(lnField));
            }
            object[] laValues = new object[loReader.FieldCount];
            int lnRows = 0;
            while (loReader.Read())
            {
                loReader.GetValues(laValues);
                toTable.Rows.Add(laValues);
                lnRows++;
            }
            return lnRows;
        }

        public void Dispose()
        {
            SelectCommand?.Dispose();
        }
    }
}
