/*
 * TESTS THE Velmera LIBRARY ON ITS OWN: EXCHANGE CODE MAPPING, THE ERROR LOG FILE, AND
 * Closingmarketrate AGAINST THE SEEDED ldtest DATABASE. THE RATE TEST SEEDS ONCE, THEN TAKES A NEW
 * Database.Session() FOR EACH CALL, BECAUSE A CALL LEAVES ITS CONNECTION CLOSED, AS THAT TEST'S
 * LAST ASSERT SHOWS.
 */
using System;
using System.Data;
using System.IO;
using Velmera;
using Xunit;

namespace tests
{
    public class ldclasslibraryTests
    {
        [Fact]
        public void getStockexchangecode_maps_trimmed_types_and_fails_on_null()
        {
            ldclasslibrary loVelmera = new ldclasslibrary();
            // SPACES AROUND THE TYPE ARE TRIMMED BUT CASE IS NOT FOLDED, SO THE LOWER-CASE NAME
            // GIVES AN EMPTY STRING; NULL GIVES NULL AND LEAVES A PROCESS ERROR MESSAGE IN
            // gcErrormessage.
            Assert.Equal("NFO", loVelmera.getStockexchangecode("  DERIVATIVESFINQ "));
            Assert.Equal("", loVelmera.getStockexchangecode("derivativesfinq"));
            Assert.Null(loVelmera.getStockexchangecode(null));
            Assert.StartsWith("PROCESS ERROR..", loVelmera.gcErrormessage);
        }

        [Fact]
        public void WriteToErrorLog_appends_an_entry_to_ErrLog()
        {
            // A NEW GUID MAKES THE TITLE UNIQUE, SO THE ENTRY FOUND BELOW IS THIS RUN'S AND NOT
            // ONE LEFT IN THE FILE BY AN EARLIER RUN.
            string lcTitle = "TITLE " + Guid.NewGuid();
            new ldclasslibrary().WriteToErrorLog("THE MESSAGE", "", lcTitle, "101", "U1", "SELECT 1 FROM DUAL");
            string lcLog = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\ErrLog.txt");
            // ONLY THE TEXT FROM THIS ENTRY'S TITLE ON IS CHECKED, SO OLDER ENTRIES ABOVE IT
            // CANNOT SATISFY THE ASSERTS.
            string lcEntry = lcLog.Substring(lcLog.IndexOf("ERROR TITLE.." + lcTitle));
            Assert.Contains("ERROR MESSAGE..THE MESSAGE", lcEntry);
            Assert.Contains("SQL QUERY..SELECT 1 FROM DUAL", lcEntry);
            Assert.Contains("CURRENT DATE AND TIME..", lcEntry);
        }

        [Fact]
        public void Closingmarketrate_reads_end_and_start_of_day_for_cash_and_derivatives()
        {
            // TWO EXCHANGES, 101 ON B AND 202 ON S, EACH WITH AN EOD RATE, A CLOSED PROCESS LOG BY
            // E1, A FUTURE RATE AND ITS SCRIPT ROW; SESSION 7 IS DATED 2026.
            Database.Seed(
                "INSERT INTO EXCH_CTRL_TABLE VALUES ('101', 'B'); INSERT INTO EXCH_CTRL_TABLE VALUES ('202', 'S');" +
                "INSERT INTO EXCHANGE_MARKETRATE VALUES ('101', 'B', TRUNC(SYSDATE), 'EOD', 1, TRUNC(SYSDATE), 'Y', 1, 0);" +
                "INSERT INTO EXCHANGE_MARKETRATE VALUES ('202', 'S', TRUNC(SYSDATE), 'EOD', 2, TRUNC(SYSDATE), 'Y', 2, 0);" +
                "INSERT INTO PROCESS_LOG VALUES ('101', 'B', TRUNC(SYSDATE), 1, 'E1', 'CLOSED'); INSERT INTO PROCESS_LOG VALUES ('202', 'S', TRUNC(SYSDATE), 1, 'E1', 'CLOSED');" +
                "INSERT INTO DATA_SESSION VALUES (7, DATE '2026-01-01'); INSERT INTO DATA_SESSION VALUES (6, DATE '2025-01-01');" +
                "INSERT INTO HR_INITIAL_MASTER VALUES ('E1', 'MR', 'RAVI', 'K', 'SHAH');" +
                "INSERT INTO EXCH_USTKXCHGTRATE VALUES ('101', 'B', 'INFY', 'FUT', DATE '2026-11-30', 1650, 0, 0, 'N', 'Y');" +
                "INSERT INTO EXCH_USTKXCHGTRATE VALUES ('202', 'S', 'TCS', 'FUT', DATE '2026-11-30', 3400, 0, 1, 'N', 'Y');" +
                "INSERT INTO EXCH_SCRIPTRATE VALUES ('101', 'BFO', 'B', 'INFY', 'FUT', DATE '2026-11-01', DATE '2026-12-31', DATE '2026-11-30');" +
                "INSERT INTO EXCH_SCRIPTRATE VALUES ('202', 'NFO', 'S', 'TCS', 'FUT', DATE '2026-11-01', DATE '2026-12-31', DATE '2026-11-30');" +
                "INSERT INTO EXCH_UFCSTMST VALUES ('101', 'INFY', 'B', 'FUTSTK'); INSERT INTO EXCH_UFCSTMST VALUES ('202', 'TCS', 'S', 'FUTSTK');");

            // SESSION 7 FOR CASH GIVES ONE ROW, FOR EXCHANGE 101, WITH THE SESSION ID AS A DECIMAL
            // AND PROCESSBY JOINED FROM E1'S FOUR NAME PARTS WITH SPACES.
            DataTable loEodcash = Database.Session().Closingmarketrate(7, false, 1);
            Assert.Equal(1, loEodcash.Rows.Count);
            Assert.Equal(7m, loEodcash.Rows[0]["SESSIONID"]);
            Assert.Equal("BSE", loEodcash.Rows[0]["EXCHANGE1"]);
            Assert.Equal("MR RAVI K SHAH", loEodcash.Rows[0]["PROCESSBY"]);
            Assert.Equal("01_CASH", loEodcash.Rows[0]["EXPOSURE"]);

            DataTable loSodcash = Database.Session().Closingmarketrate(0, false, 0);
            Assert.Equal(1, loSodcash.Rows.Count);
            Assert.Equal("OPEN PRICE", loSodcash.Rows[0]["TYPE"]);

            DataTable loEodderivatives = Database.Session().Closingmarketrate(0, true, 1);
            // FOR DERIVATIVES WITH 1, THE FIRST TWO ROWS COME BACK IN THE ORDER EOD, THEN ESCROW.
            Assert.Equal(new object[] { "EOD", "ESCROW" }, new[] { loEodderivatives.Rows[0]["CLSTYPE"], loEodderivatives.Rows[1]["CLSTYPE"] });

            ldclasslibrary loVelmera = Database.Session();
            DataTable loSodderivatives = loVelmera.Closingmarketrate(0, true, 0);
            Assert.Equal(1, loSodderivatives.Rows.Count);
            // 1650 IS THE INFY FUTURE RATE SEEDED FOR 101, AND THE MESSAGE CARRIES 1, MATCHING THE
            // SINGLE ROW.
            Assert.Equal(1650m, loSodderivatives.Rows[0]["CLOSEDRATE"]);
            Assert.Equal("SUCCESSFULLY FETCHED 1", loVelmera.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loVelmera.gcConn.State);
        }

        [Fact]
        public void Closingmarketrate_refuses_a_closed_connection()
        {
            // A LIBRARY NOT MADE BY Database.Session() HAS NO OPEN CONNECTION, SO THE CALL RETURNS
            // NULL AND SETS THE MESSAGE.
            ldclasslibrary loVelmera = new ldclasslibrary();
            Assert.Null(loVelmera.Closingmarketrate(0, false, 1));
            Assert.Equal("Database Connection Was Not Established...", loVelmera.gcErrormessage);
        }
    }
}
