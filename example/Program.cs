/*
 * Runs each reporting call of the library once against one shared Oracle connection and prints
 * what it returns. Main fills the session object's connection, user, year, firm and address
 * fields, then calls the library and API methods in turn on that one session. Reopen runs before
 * each later call because the shown library methods close the shared connection when they fail.
 * Print then shows a title, the message the previous call left, and the returned table.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using SyreNix;
using Velmera;

namespace example
{
    // THE CALLER'S PART: FILLS IN THE SESSION AND CALLS EACH METHOD ONCE
    // ARGUMENTS: CONNECTION STRING, CLIENT CODE, START DATE, END DATE
    class Program
    {
        static void Main(string[] args)
        {
            // Each missing argument falls back to a built-in value; the two dates go through
            // DateTime.Parse, so they must follow the current culture's date format.
            string lcConnection = args.Length > 0 ? args[0] : "Data Source=localhost;Database=ld;User Id=ld;Password=ld";
            string lcClientcode = args.Length > 1 ? args[1] : "C001";
            DateTime ldStartdate = args.Length > 2 ? DateTime.Parse(args[2]) : new DateTime(2026, 4, 1);
            DateTime ldEnddate = args.Length > 3 ? DateTime.Parse(args[3]) : new DateTime(2026, 11, 30);
            // The firm list keeps its single quotes; globaldetails.Tradefilter trims such quotes
            // before binding, so there this gives the one firm 101.
            string lcFirmfilter = "'101'";
            ldclasslibrary loVelmera = new ldclasslibrary();
            LdAddon.ldclasslibrary loLdAddon = new LdAddon.ldclasslibrary();
            pelteviaapi loApi = new pelteviaapi();
            loVelmera.gcConn = new OracleConnection(lcConnection);
            loVelmera.gcUserid = "U1";
            loVelmera.gcFinancialyear = "2026";
            loVelmera.gcFirmnumber = "101";
            loVelmera.gcLoginipaddress = "127.0.0.1";

            Console.WriteLine("1 EXCHANGE CODE OF DERIVATIVESFINQ: " + loVelmera.getStockexchangecode("DERIVATIVESFINQ"));
            loVelmera.WriteToErrorLog("EXAMPLE ENTRY", "", "EXAMPLE", loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, "");
            Console.WriteLine("2 ERROR LOG WRITTEN: " + AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\ErrLog.txt");
            Reopen(loVelmera);
            Print("3 CLOSING MARKET RATE", loVelmera.Closingmarketrate(1, false, 1), loVelmera);
            Reopen(loVelmera);
            Console.WriteLine("4 FIRM LIST " + lcFirmfilter + ": " + loApi.Getfirmlist(lcFirmfilter, loVelmera));
            Reopen(loVelmera);
            DataSet loStatement = loApi.getFinancialstmt(ldStartdate, ldEnddate, 0, lcClientcode, 0, 0, "", loVelmera, loLdAddon, 0, 1, lcFirmfilter);
            // A null DataSet, which the shown report methods return on failure, or one without
            // tables is passed as null, so only the title and message print.
            Print("5 LEDGER STATEMENT", loStatement == null || loStatement.Tables.Count == 0 ? null : loStatement.Tables[0], loVelmera);
            Reopen(loVelmera);
            Print("6 PROFIT AND LOSS", loApi.getshorttermlongterm(ldStartdate, ldEnddate, lcClientcode, 1, ldEnddate, 0, lcFirmfilter, loVelmera, loLdAddon, 1, "", 1, "", 0, 999999), loVelmera);
            Reopen(loVelmera);
            DataSet loMargin = loApi.Initialmargin(0, lcClientcode, true, loVelmera, 1, ldEnddate, "", loLdAddon, ldEnddate, 0, 0, ldEnddate, ldEnddate, lcFirmfilter);
            Console.WriteLine("7 INITIAL MARGIN: " + loVelmera.gcErrormessage);
            // A null result is swapped for an empty DataSet, so the loop runs zero times instead
            // of throwing; otherwise each table prints under its own name.
            foreach (DataTable loTable in (loMargin ?? new DataSet()).Tables)
            {
                Print("  " + loTable.TableName, loTable, loVelmera);
            }
            Reopen(loVelmera);
            Print("8 NET OUTSTANDING POSITION", loApi.getCashplusfoNetospos(0, loVelmera, loLdAddon, lcClientcode, ldStartdate, ldEnddate, 0, 999999, 1, ldEnddate, lcFirmfilter), loVelmera);
        }

        static void Reopen(ldclasslibrary loVelmera)
        {
            // Opens only when not already open: it does nothing after a call that succeeded, and
            // reopens after one whose catch block closed the connection.
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcConn.Open();
            }
        }

        static void Print(string tcTitle, DataTable toTable, ldclasslibrary loVelmera)
        {
            // gcErrormessage holds whatever the last call set, "OK" or a PROCESS ERROR text for
            // the shown methods, so Print has to run right after the call it reports on.
            Console.WriteLine(tcTitle + ": " + loVelmera.gcErrormessage);
            if (toTable == null)
            {
                return;
            }
            foreach (DataColumn loColumn in toTable.Columns)
            {
                Console.Write("  " + loColumn.ColumnName);
            }
            Console.WriteLine();
            foreach (DataRow loRow in toTable.Rows)
            {
                // DBNull values print as empty text between the separators.
                Console.WriteLine("  " + string.Join(" | ", loRow.ItemArray));
            }
        }
    }
}
