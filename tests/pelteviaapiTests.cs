/*
 * TESTS THE pelteviaapi REPORTS AGAINST ldtest: THE FIRM LIST CHECK, THE FINANCIAL STATEMENT,
 * SHORT AND LONG TERM LOTS, NET OPEN POSITIONS AND INITIAL MARGIN. EACH TEST FIRST CALLS
 * Database.Seed WITH ONE OF THE SHARED INSERT STRINGS BELOW. THAT CALL EMPTIES THE TABLES AND
 * GIVES U1 FIRMS 101 AND 102 FOR 2026. EVERY API CALL GETS A NEW Database.Session(), SINCE A CALL
 * CAN LEAVE ITS CONNECTION CLOSED.
 */
using System;
using System.Data;
using System.Linq;
using SyreNix;
using Velmera;
using Xunit;

namespace tests
{
    public class pelteviaapiTests
    {
        /// <summary>
        /// XUNIT BUILDS A NEW INSTANCE OF THE CLASS FOR EACH TEST, SO THESE OBJECTS ARE NOT SHARED
        /// BETWEEN TESTS; THE ADDON LIBRARY IS NAMED IN FULL TO TELL IT FROM THE Velmera
        /// ldclasslibrary.
        /// </summary>
        readonly pelteviaapi moApi = new pelteviaapi();
        readonly LdAddon.ldclasslibrary moLdAddon = new LdAddon.ldclasslibrary();

        [Fact]
        public void Getfirmlist_allows_only_the_users_firms()
        {
            Database.Seed("");
            // THE LIST MAY CARRY SPACES AND QUOTES. 101 AND 102 PASS, BUT 303 IS NOT GRANTED AND
            // THE YEAR 2025 HAS NO GRANTS, SO BOTH ARE REFUSED.
            Assert.Equal("OK", moApi.Getfirmlist("101, '102'", Database.Session()));
            Assert.Equal("Invalid Request", moApi.Getfirmlist("101,303", Database.Session()));
            ldclasslibrary loVelmera = Database.Session();
            loVelmera.gcFinancialyear = "2025";
            Assert.StartsWith("Invalid Request", moApi.Getfirmlist("101", loVelmera));
            Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
        }

        /// <summary>
        /// C001 HAS A 1000 BILL BEFORE THE PERIOD, A 250 BILL AND A 400 RECEIPT ON EXCHANGE S
        /// INSIDE IT, AND A 99 BILL AFTER IT. C002 HAS ONLY A 500 BILL BEFORE THE PERIOD.
        /// </summary>
        const string gcLedger =
            "INSERT INTO client VALUES ('101', 'C001', 'ASHA', 'INR'); INSERT INTO client VALUES ('101', 'C002', 'BINA', 'INR');" +
            "INSERT INTO ledger VALUES ('101', 'C001', 'B', DATE '2026-03-15', 'BILL', 1000, 0);" +
            "INSERT INTO ledger VALUES ('101', 'C001', 'S', DATE '2026-05-10', 'RECEIPT', 0, 400);" +
            "INSERT INTO ledger VALUES ('101', 'C001', 'B', DATE '2026-04-20', 'BILL', 250, 0);" +
            "INSERT INTO ledger VALUES ('101', 'C001', 'B', DATE '2026-12-20', 'BILL', 99, 0);" +
            "INSERT INTO ledger VALUES ('101', 'C002', 'B', DATE '2026-03-01', 'BILL', 500, 0);";

        /// <summary>
        /// RUNS THE STATEMENT FOR FIRM 101 FROM 2026-04-01 TO 2026-11-30, VARYING ONLY THE CLIENT,
        /// THE ONE-EXCHANGE FLAG, ITS CODE AND THE FLAG FOR ACCOUNTS WITHOUT TRANSACTIONS; THE ROWS
        /// ARE IN THE FIRST TABLE.
        /// </summary>
        static DataTable Statement(string tcClientcode, int tnParticularexchange, string tcExchangecode, int tnPrintacctwithouttran)
        {
            DataSet loStatement = new pelteviaapi().getFinancialstmt(new DateTime(2026, 4, 1), new DateTime(2026, 11, 30), 0, tcClientcode, 0, tnParticularexchange, tcExchangecode, Database.Session(), new LdAddon.ldclasslibrary(), 0, tnPrintacctwithouttran, "'101'");
            return loStatement.Tables[0];
        }

        /// <summary>
        /// VALUES OF ONE COLUMN IN ROW ORDER, SO A WHOLE COLUMN CAN BE COMPARED WITH ONE ARRAY.
        /// </summary>
        static object[] Column(DataTable toTable, string tcColumn)
        {
            return toTable.Rows.Cast<DataRow>().Select(loRow => loRow[tcColumn]).ToArray();
        }

        [Fact]
        public void getFinancialstmt_gives_opening_period_and_closing_rows_with_a_running_balance()
        {
            Database.Seed(gcLedger);
            DataTable loStatement = Statement("C001", 0, "", 0);
            Assert.Equal(new object[] { "OPENING BALANCE", "BILL", "RECEIPT", "CLOSING BALANCE" }, Column(loStatement, "NARRATION"));
            // THE OPENING IS 1000. ADDING THE 250 BILL GIVES 1250, AND TAKING OFF THE 400 RECEIPT
            // GIVES 850, WHICH IS ALSO THE CLOSING. THE DECEMBER BILL OF 99 IS OUTSIDE THE PERIOD.
            Assert.Equal(new object[] { 1000m, 1250m, 850m, 850m }, Column(loStatement, "BALANCE"));
        }

        [Fact]
        public void getFinancialstmt_without_rows_in_the_period_prints_balances_only_when_asked()
        {
            Database.Seed(gcLedger);
            Assert.Equal(0, Statement("C002", 0, "", 0).Rows.Count);
            // WITH NO ROWS IN THE PERIOD THE LAST FLAG DECIDES: 0 GIVES NO ROWS, AND 1 GIVES AN
            // OPENING AND A CLOSING ROW, BOTH 500 CARRIED FROM MARCH.
            DataTable loStatement = Statement("C002", 0, "", 1);
            Assert.Equal(new object[] { "OPENING BALANCE", "CLOSING BALANCE" }, Column(loStatement, "NARRATION"));
            Assert.Equal(new object[] { 500m, 500m }, Column(loStatement, "BALANCE"));
        }

        [Fact]
        public void getFinancialstmt_keeps_one_exchange_when_asked()
        {
            Database.Seed(gcLedger);
            DataTable loStatement = Statement("C001", 1, "S", 0);
            // ON EXCHANGE S ALONE BOTH B BILLS DROP OUT. THE OPENING IS 0, THE RECEIPT TAKES IT TO
            // -400, AND THE CLOSING STAYS AT -400.
            Assert.Equal(new object[] { 0m, -400m, -400m }, Column(loStatement, "BALANCE"));
        }

        /// <summary>
        /// SETTLEMENTS P1 AND P9 HAVE NUMBERS 5 AND 50; INFY IS RATED 18 AT THE END OF MAY 2026 AND
        /// 20 AT THE END OF JUNE.
        /// </summary>
        const string gcTrades =
            "INSERT INTO client VALUES ('101', 'C001', 'ASHA', 'INR'); INSERT INTO client VALUES ('101', 'C002', 'BINA', 'INR');" +
            "INSERT INTO settlement_master VALUES ('P1', 'N', 5, DATE '2025-01-01', DATE '2026-12-31');" +
            "INSERT INTO settlement_master VALUES ('P9', 'N', 50, DATE '2025-01-01', DATE '2026-12-31');" +
            "INSERT INTO EXCH_USTKXCHGTRATE VALUES ('101', 'B', 'INFY', 'EQ', DATE '2026-05-31', 18, 1, 0, 'Y', 'Y');" +
            "INSERT INTO EXCH_USTKXCHGTRATE VALUES ('101', 'B', 'INFY', 'EQ', DATE '2026-06-30', 20, 1, 0, 'Y', 'Y');";

        [Fact]
        public void getshorttermlongterm_matches_sells_first_in_first_out()
        {
            Database.Seed(gcTrades +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2025-01-01', 'INFY', 'B', 100, 10);" +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-02-05', 'INFY', 'B', 50, 12);" +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-05-16', 'INFY', 'S', 120, 15);");
            ldclasslibrary loVelmera = Database.Session();
            DataTable loLots = moApi.getshorttermlongterm(new DateTime(2025, 1, 1), new DateTime(2026, 12, 31), "C001", 1, new DateTime(2026, 6, 1), 0, "'101'", loVelmera, moLdAddon, 1, "", 1, "", 1, 10);
            Assert.Equal("OK3", loVelmera.gcErrormessage);
            // THE 120 SOLD FIRST TAKE THE 100 BOUGHT IN JANUARY 2025, HELD OVER A YEAR:
            // (15-10)*100=500. NEXT THEY TAKE 20 OF THE 50 BOUGHT IN FEBRUARY 2026: (15-12)*20=60.
            // THE 30 LEFT ARE UNREALISED AT THE MAY RATE OF 18, NOT THE JUNE 20: (18-12)*30=180.
            Assert.Equal(new object[] { "LONG TERM", "SHORT TERM", "SHORT TERM" }, Column(loLots, "TERM"));
            Assert.Equal(new object[] { 100m, 20m, 30m }, Column(loLots, "QUANTITY"));
            Assert.Equal(new object[] { 500m, 60m, 180m }, Column(loLots, "PROFITLOSS"));
            Assert.Equal(new object[] { "REALISED", "REALISED", "UNREALISED" }, Column(loLots, "STATUS"));
            Assert.Equal(18m, loLots.Rows[2]["SELLRATE"]);
        }

        [Fact]
        public void getCashplusfoNetospos_keeps_open_positions_of_the_client_in_the_settlements()
        {
            Database.Seed(gcTrades +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-05-01', 'INFY', 'B', 100, 10);" +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-05-02', 'INFY', 'S', 30, 12);" +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-05-01', 'TCS', 'B', 10, 300);" +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-05-02', 'TCS', 'S', 10, 310);" +
                "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P9', 'CNC', DATE '2026-05-01', 'WIPRO', 'B', 5, 400);" +
                "INSERT INTO trade VALUES ('101', 'C002', 'B', 'N', 'P1', 'CNC', DATE '2026-05-01', 'INFY', 'B', 7, 10);");
            DataTable loPositions = moApi.getCashplusfoNetospos(0, Database.Session(), moLdAddon, "C001", new DateTime(2026, 4, 1), new DateTime(2026, 11, 30), 1, 10, 1, new DateTime(2026, 6, 1), "'101'");
            // INFY NETS 100-30=70, VALUED AT 18 FOR 1260, AND TCS NETS TO ZERO AND DROPS OUT.
            // WIPRO IS ONLY IN P9, WHOSE NUMBER 50 LIES OUTSIDE THE 1 TO 10 PASSED. THE 7 INFY
            // BELONG TO C002.
            Assert.Equal(new object[] { "INFY" }, Column(loPositions, "SCRIPCODE"));
            Assert.Equal(70m, loPositions.Rows[0]["NETQTY"]);
            Assert.Equal(70m * 18m, loPositions.Rows[0]["MARKETVALUE"]);
        }

        [Fact]
        public void A_client_without_bill_currency_is_refused()
        {
            Database.Seed(gcTrades);
            ldclasslibrary loVelmera = Database.Session();
            // C003 HAS NO client ROW AND SO NO BILL CURRENCY; THE CALL RETURNS NULL AND THE
            // MESSAGE NAMES THE CLIENT.
            Assert.Null(moApi.getshorttermlongterm(new DateTime(2026, 4, 1), new DateTime(2026, 11, 30), "C003", 1, new DateTime(2026, 6, 1), 0, "'101'", loVelmera, moLdAddon, 1, "", 1, "", 1, 10));
            Assert.Equal("bill_currency which is mapped to  client:C003 is not available", loVelmera.gcErrormessage);
        }

        /// <summary>
        /// P1 AND THE ROI SETTLEMENT R1 ARE OPEN FROM 2026-06-01 TO 06-10, AND X9 ONLY IN JANUARY.
        /// INFY IS CNC IN P1 AND X9, WHILE TCS IS MIS IN R1. scrip_master GIVES 20 FOR INFY AND 25
        /// FOR TCS, AND ONLY TCS HAS A DATE IN ITS LAST COLUMN.
        /// </summary>
        const string gcMargins =
            "INSERT INTO client VALUES ('101', 'C001', 'ASHA', 'INR');" +
            "INSERT INTO settlement_master VALUES ('P1', 'N', 1, DATE '2026-06-01', DATE '2026-06-10');" +
            "INSERT INTO settlement_master VALUES ('R1', 'ROI', 2, DATE '2026-06-01', DATE '2026-06-10');" +
            "INSERT INTO settlement_master VALUES ('X9', 'N', 3, DATE '2026-01-01', DATE '2026-01-10');" +
            "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-06-02', 'INFY', 'B', 100, 10);" +
            "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'P1', 'CNC', DATE '2026-06-03', 'INFY', 'S', 40, 11);" +
            "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'R1', 'MIS', DATE '2026-06-03', 'TCS', 'B', 10, 290);" +
            "INSERT INTO trade VALUES ('101', 'C001', 'B', 'N', 'X9', 'CNC', DATE '2026-01-03', 'INFY', 'B', 1000, 9);" +
            "INSERT INTO EXCH_USTKXCHGTRATE VALUES ('101', 'B', 'INFY', 'EQ', DATE '2026-06-04', 18, 1, 0, 'Y', 'Y');" +
            "INSERT INTO EXCH_USTKXCHGTRATE VALUES ('101', 'B', 'TCS', 'EQ', DATE '2026-06-04', 300, 1, 0, 'Y', 'Y');" +
            "INSERT INTO scrip_master VALUES ('INFY', 20, 1, NULL);" +
            "INSERT INTO scrip_master VALUES ('TCS', 25, 1, DATE '2026-05-01');";

        DataSet Margin(ldclasslibrary loVelmera, DateTime tdTransactiondate, bool tlGlobalos, int tnOnlyliquid, string tcProductfilter)
        {
            // THE ONE DATE IS PASSED FOR EVERY DATE ARGUMENT.
            return moApi.Initialmargin(0, "C001", tlGlobalos, loVelmera, 1, tdTransactiondate, tcProductfilter, moLdAddon, tdTransactiondate, tnOnlyliquid, 0, tdTransactiondate, tdTransactiondate, "'101'");
        }

        [Fact]
        public void Initialmargin_gives_the_margin_of_each_settlement_list()
        {
            Database.Seed(gcMargins);
            DataSet loMargin = Margin(Database.Session(), new DateTime(2026, 6, 5), true, 0, "");
            Assert.Equal(new[] { "SQN", "SQB", "SQP", "SQBOA", "SQROA" }, loMargin.Tables.Cast<DataTable>().Select(loTable => loTable.TableName));
            Assert.Equal(new object[] { "INFY" }, Column(loMargin.Tables["SQN"], "SCRIPCODE"));
            Assert.Equal(60m, loMargin.Tables["SQN"].Rows[0]["NETQTY"]);
            // 60 NET INFY AT 18 AND 20 PERCENT GIVES 216; X9'S 1000 JANUARY SHARES ARE NOT IN THE
            // NET.
            Assert.Equal(60m * 18m * 20m / 100m, Convert.ToDecimal(loMargin.Tables["SQN"].Rows[0]["MARGIN"]));
            Assert.Equal(new object[] { "INFY", "TCS" }, Column(loMargin.Tables["SQP"], "SCRIPCODE"));
            // TCS FROM R1 LANDS IN SQB: 10 AT 300 AND 25 PERCENT GIVES 750.
            Assert.Equal(10m * 300m * 25m / 100m, Convert.ToDecimal(loMargin.Tables["SQB"].Rows[0]["MARGIN"]));
        }

        [Fact]
        public void Initialmargin_filters_illiquid_scrips_the_pending_settlement_and_products()
        {
            Database.Seed(gcMargins);
            // WITH THE LIQUID FLAG SET, TCS IS DROPPED; IT IS THE SCRIP WITH A DATE IN
            // scrip_master.
            Assert.Equal(new object[] { "INFY" }, Column(Margin(Database.Session(), new DateTime(2026, 6, 5), true, 1, "").Tables["SQP"], "SCRIPCODE"));
            // WITH tlGlobalos FALSE, P1 IS LEFT OUT: SQN IS EMPTY AND SQP KEEPS ONLY TCS FROM R1.
            DataSet loPending = Margin(Database.Session(), new DateTime(2026, 6, 5), false, 0, "");
            Assert.Equal(0, loPending.Tables["SQN"].Rows.Count);
            Assert.Equal(new object[] { "TCS" }, Column(loPending.Tables["SQP"], "SCRIPCODE"));
            // THE PRODUCT FILTER MAY CARRY SPACES; TCS, TRADED MIS, STAYS, AND INFY, TRADED CNC,
            // GOES.
            Assert.Equal(new object[] { "TCS" }, Column(Margin(Database.Session(), new DateTime(2026, 6, 5), true, 0, "MIS, NRML").Tables["SQP"], "SCRIPCODE"));
        }

        [Fact]
        public void Initialmargin_without_an_open_settlement_is_refused()
        {
            Database.Seed(gcMargins);
            ldclasslibrary loVelmera = Database.Session();
            // 2026-07-01 FALLS INSIDE NO SETTLEMENT'S DATES, SO THE CALL RETURNS NULL WITH THIS
            // MESSAGE.
            Assert.Null(Margin(loVelmera, new DateTime(2026, 7, 1), true, 0, ""));
            Assert.Equal("There is no settlement master is there for this date", loVelmera.gcErrormessage);
        }
    }
}
