using MySqlConnector;
using Oracle.ManagedDataAccess.Client;
using Velmera;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // THE TESTS' OWN DATABASE, ldtest, MADE BY stubs/setup.sh ldtest
    static class Database
    {
        const string gcConnectionstring = "Data Source=localhost;Database=ldtest;User Id=ld;Password=ld";

        // EMPTIES EVERY TABLE, THEN RUNS THE TEST'S INSERTS; U1 MAY USE FIRMS 101 AND 102 IN 2026
        public static void Seed(string tcSql)
        {
            using (MySqlConnection loConn = new MySqlConnection(gcConnectionstring))
            {
                loConn.Open();
                string lcSql = "SET sql_mode='ORACLE';";
                foreach (string lcTable in new[] { "r_user_firm", "client", "EXCH_CTRL_TABLE", "EXCHANGE_MARKETRATE", "PROCESS_LOG", "DATA_SESSION", "HR_INITIAL_MASTER", "EXCH_SCRIPTRATE", "EXCH_USTKXCHGTRATE", "EXCH_UFCSTMST", "ledger", "settlement_master", "trade", "scrip_master" })
                {
                    lcSql += "DELETE FROM " + lcTable + ";";
                }
                lcSql += "INSERT INTO r_user_firm VALUES ('U1', '2026', '101'); INSERT INTO r_user_firm VALUES ('U1', '2026', '102');";
                new MySqlCommand(lcSql + tcSql, loConn).ExecuteNonQuery();
            }
        }

        // A SESSION AS THE CALLER FILLS IT IN, WITH THE CONNECTION OPEN
        public static ldclasslibrary Session()
        {
            ldclasslibrary loVelmera = new ldclasslibrary();
            loVelmera.gcConn = new OracleConnection(gcConnectionstring);
            loVelmera.gcConn.Open();
            loVelmera.gcUserid = "U1";
            loVelmera.gcFinancialyear = "2026";
            loVelmera.gcFirmnumber = "101";
            loVelmera.gcLoginipaddress = "127.0.0.1";
            return loVelmera;
        }
    }
}
