// Stand-in for Oracle's managed client (Oracle.ManagedDataAccess.Client): only the members that the
// library calls, handed on to MySqlConnector and a MariaDB server in its Oracle mode.
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection
    {
        internal readonly MySqlConnection moConnection = new MySqlConnection();

        public OracleConnection()
        {
        }

        public OracleConnection(string tcConnectionstring)
        {
            moConnection.ConnectionString = tcConnectionstring;
        }

        public string ConnectionString
        {
            get { return moConnection.ConnectionString; }
            set { moConnection.ConnectionString = value; }
        }

        public ConnectionState State
        {
            get { return moConnection.State; }
        }

        public void Open()
        {
            moConnection.Open();
            // Unlike Oracle's OracleConnection, Open here also switches the MariaDB session to
            // Oracle mode.
            using (MySqlCommand loCommand = new MySqlCommand("SET SESSION sql_mode='ORACLE'", moConnection))
            {
                loCommand.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            moConnection.Close();
        }
    }

    public class OracleParameter
    {
        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public class OracleCommand
    {
        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            Connection = toConnection;
        }

        public string CommandText { get; set; }

        public OracleConnection Connection { get; set; }

        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();
    }

    public class OracleDataAdapter
    {
        public OracleDataAdapter(string tcSelectcommand, OracleConnection toConnection)
        {
            SelectCommand = new OracleCommand(tcSelectcommand, toConnection);
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable toTable)
        {
            string lcSql = SelectCommand.CommandText;
            foreach (OracleParameter loParameter in SelectCommand.Parameters)
            {
                // Placeholders are bound by name here, with each :NAME rewritten to @NAME;
                // Oracle's OracleCommand binds by position unless BindByName is set to true.
                lcSql = Regex.Replace(lcSql, ":" + loParameter.ParameterName + "\\b", "@" + loParameter.ParameterName);
            }
            using (MySqlCommand loCommand = new MySqlCommand(lcSql, SelectCommand.Connection.moConnection))
            {
                foreach (OracleParameter loParameter in SelectCommand.Parameters)
                {
                    loCommand.Parameters.AddWithValue("@" + loParameter.ParameterName, loParameter.Value);
                }
                return new MySqlDataAdapter(loCommand).Fill(toTable);
            }
        }
    }
}
