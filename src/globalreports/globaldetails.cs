/*
 * Produces two trade reports for a client: a first-in first-out profit and loss per matched lot,
 * and a net outstanding position per scrip. Both build their SQL around Tradefilter, which appends
 * the shared FROM and WHERE text and binds its parameters on the adapter passed to it. Both also
 * embed gcMarketratesql as a correlated subquery for the market rate. The profit and loss method
 * then walks the sorted trades in memory, keeping a queue of open buys per scrip and writing rows
 * through Addlot. On failure each method sets the session message, logs the statement, closes the
 * shared connection and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Velmera;

namespace globalreports
{
    public class globaldetails
    {
        // SPOT_CLOSING_PRICE OF THE TRADE'S FIRM, EXCHANGE AND SCRIP ON ITS LATEST MDATE,
        // ON OR BEFORE :MARKETDATE WHEN :MARKETHISTORY IS 1
        internal const string gcMarketratesql = "(select max(EXCH_USTKXCHGTRATE.SPOT_CLOSING_PRICE) from EXCH_USTKXCHGTRATE" +
            " where EXCH_USTKXCHGTRATE.FIRMNUMBER = trade.firm_number and EXCH_USTKXCHGTRATE.EXCHANGECODE = trade.exchangecode" +
            " and EXCH_USTKXCHGTRATE.SCRIPCODE = trade.scripcode and EXCH_USTKXCHGTRATE.MDATE =" +
            " (select max(latest.MDATE) from EXCH_USTKXCHGTRATE latest where latest.FIRMNUMBER = trade.firm_number" +
            " and latest.EXCHANGECODE = trade.exchangecode and latest.SCRIPCODE = trade.scripcode" +
            " and (:MARKETHISTORY <> 1 or latest.MDATE <= :MARKETDATE)))";

        /// <summary>
        /// Matches each scrip's sells first in, first out against earlier buys, a row per matched
        /// lot with its profit and term. Buys still open are valued at the market rate.
        /// </summary>
        public DataTable geteachtranprofitloss(int tnEntireexchange, string tcExchange, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndsettlement, DateTime tdStartdate, DateTime tdEnddate, int tnArg9, int tnAngleselection, int tnArg11, string tcArg12, string tcClientfilter, string tcArg14, string tcArg15, ldclasslibrary loVelmera, string tcFirmfilter, LdAddon.ldclasslibrary loLdAddon, int tnMarkethistory, DateTime tdMarketdate, bool tlArg21, string tcArg22, int tnArg23, string tcArg24, int tnArg25)
        {
            string lcSqlstatement = string.Empty;
            DataTable loTrades = new DataTable();
            DataTable loTable = new DataTable("PROFITLOSS");
            // loBuys and loBuyleft are parallel queues, oldest first, of the current scrip's open
            // buys and their still unmatched quantities.
            List<DataRow> loBuys = new List<DataRow>();
            List<decimal> loBuyleft = new List<decimal>();
            decimal lnSellleft;
            decimal lnLot;
            int i;
            try
            {
                // The adapter gets empty text first because Tradefilter binds its parameters on it
                // while the statement is still being built; the text is set afterwards.
                loVelmera.moDataadapter = new OracleDataAdapter(string.Empty, loVelmera.gcConn);
                // Sorting by date and then buysell puts a day's buys (B) ahead of its sells (S),
                // so a sell can be matched against a buy made the same day.
                lcSqlstatement = "select trade.exchangecode EXCHANGECODE, trade.scripcode SCRIPCODE, trade.tradedate TRADEDATE, trade.buysell BUYSELL," +
                                 " trade.quantity QUANTITY, trade.rate RATE, " + gcMarketratesql + " MARKETRATE" +
                                 Tradefilter(loVelmera.moDataadapter, tnEntireexchange, tcExchange, tnEntirebooktype, tcBooktypecode, tnStartsettlement, tnEndsettlement, tdStartdate, tdEnddate, tcClientfilter, tcFirmfilter, tnMarkethistory, tdMarketdate) +
                                 " order by trade.exchangecode, trade.scripcode, trade.tradedate, trade.buysell";
                loVelmera.moDataadapter.SelectCommand.CommandText = lcSqlstatement;
                loVelmera.moDataadapter.Fill(loTrades);

                // The columns are defined before the loop, so a client without trades gets an
                // empty table with this layout rather than null.
                loTable.Columns.Add("EXCHANGECODE", typeof(string));
                loTable.Columns.Add("SCRIPCODE", typeof(string));
                loTable.Columns.Add("BUYDATE", typeof(DateTime));
                loTable.Columns.Add("BUYRATE", typeof(decimal));
                loTable.Columns.Add("SELLDATE", typeof(DateTime));
                loTable.Columns.Add("SELLRATE", typeof(decimal));
                loTable.Columns.Add("QUANTITY", typeof(decimal));
                loTable.Columns.Add("PROFITLOSS", typeof(decimal));
                loTable.Columns.Add("TERM", typeof(string));
                loTable.Columns.Add("STATUS", typeof(string));
                for (i = 0; i < loTrades.Rows.Count; i++)
                {
                    DataRow loTrade = loTrades.Rows[i];
                    if (Convert.ToString(loTrade["BUYSELL"]) == "B")
                    {
                        loBuys.Add(loTrade);
                        loBuyleft.Add(Convert.ToDecimal(loTrade["QUANTITY"]));
                    }
                    else
                    {
                        lnSellleft = Convert.ToDecimal(loTrade["QUANTITY"]);
                        // Each pass uses up either the oldest buy or the rest of the sell.
                        // Example: buys of 100 at 10 and 50 at 12, then a sell of 120 at 15: a lot
                        // of 100 with profit 500 removes the first buy, and a lot of 20 with
                        // profit 60 leaves 30 on the second. Sold quantity beyond all open buys
                        // gives no row.
                        while (lnSellleft > 0 && loBuys.Count > 0)
                        {
                            lnLot = Math.Min(lnSellleft, loBuyleft[0]);
                            Addlot(loTable, loBuys[0], Convert.ToDateTime(loTrade["TRADEDATE"]), Convert.ToDecimal(loTrade["RATE"]), lnLot, "REALISED");
                            lnSellleft -= lnLot;
                            loBuyleft[0] -= lnLot;
                            // A buy leaves the queue only when nothing is left of it, so a partly
                            // used buy stays at the head for the next sell.
                            if (loBuyleft[0] == 0)
                            {
                                loBuys.RemoveAt(0);
                                loBuyleft.RemoveAt(0);
                            }
                        }
                    }
                    // LAST TRADE OF THE SCRIP: WHAT IS STILL BOUGHT IS VALUED AT THE MARKET RATE
                    if (i == loTrades.Rows.Count - 1 || Convert.ToString(loTrades.Rows[i + 1]["EXCHANGECODE"]) != Convert.ToString(loTrade["EXCHANGECODE"]) || Convert.ToString(loTrades.Rows[i + 1]["SCRIPCODE"]) != Convert.ToString(loTrade["SCRIPCODE"]))
                    {
                        // The first test short-circuits on the last row, so Rows[i + 1] is never
                        // read past the end. Remaining buys are valued on tdMarketdate, and a buy
                        // whose MARKETRATE is null gets no row.
                        for (int lnBuy = 0; lnBuy < loBuys.Count; lnBuy++)
                        {
                            if (loBuys[lnBuy]["MARKETRATE"] != DBNull.Value)
                            {
                                Addlot(loTable, loBuys[lnBuy], tdMarketdate, Convert.ToDecimal(loBuys[lnBuy]["MARKETRATE"]), loBuyleft[lnBuy], "UNREALISED");
                            }
                        }
                        // Clearing the queues here keeps one scrip's open buys from being matched
                        // against the next scrip's sells.
                        loBuys.Clear();
                        loBuyleft.Clear();
                    }
                }
                loVelmera.gcErrormessage = "OK";
                return loTable;
            }
            catch (Exception lo_Exc)
            {
                loVelmera.gcErrormessage = "PROCESS ERROR.." + lo_Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name;
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Exc.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstatement);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Returns, for each exchange and scrip, the bought, sold and net quantities, their values
        /// and the net quantity at the market rate; scrips with no net quantity are left out.
        /// </summary>
        public DataTable globalnetoutstandingposition(int tnEntireexchange, string tcExchange, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndsettlement, DateTime tdStartdate, DateTime tdEnddate, int tnArg9, int tnAngleselection, int tnArg11, string tcArg12, string tcArg13, string tcArg14, int tnArg15, string tcArg16, string tcArg17, bool tlCheckorder, string tcClientfilter, int tnArg20, int tnMarkethistory, DateTime tdMarketdate, string tcFirmfilter, ldclasslibrary loVelmera, string tcArg25, string tcArg26, LdAddon.ldclasslibrary loLdAddon, bool tlArg28, int tnArg29, string tcArg30, string tcArg31, int tnArg32)
        {
            string lcSqlstatement = string.Empty;
            DataTable loTable = new DataTable("NETPOSITION");
            try
            {
                // As in the profit and loss method, the adapter exists before Tradefilter runs,
                // because Tradefilter adds its bindings to this adapter's command.
                loVelmera.moDataadapter = new OracleDataAdapter(string.Empty, loVelmera.gcConn);
                // The inner query totals per exchange and scrip; the outer one drops flat scrips
                // and values the signed net. Example: 100 bought at 10 and 30 sold at 12 give
                // BUYQTY 100, SELLQTY 30, NETQTY 70, BUYVALUE 1000, SELLVALUE 360 and, at RATE 20,
                // MARKETVALUE 1400. A net sale gives a negative MARKETVALUE, and a missing rate
                // gives a null one.
                lcSqlstatement = "select pos.EXCHANGECODE, pos.SCRIPCODE, pos.BUYQTY, pos.SELLQTY, pos.NETQTY, pos.BUYVALUE, pos.SELLVALUE, pos.RATE," +
                                 " pos.NETQTY * pos.RATE MARKETVALUE from (" +
                                 "select trade.exchangecode EXCHANGECODE, trade.scripcode SCRIPCODE," +
                                 " sum(decode(trade.buysell, 'B', trade.quantity, 0)) BUYQTY," +
                                 " sum(decode(trade.buysell, 'S', trade.quantity, 0)) SELLQTY," +
                                 " sum(decode(trade.buysell, 'B', trade.quantity, -trade.quantity)) NETQTY," +
                                 " sum(decode(trade.buysell, 'B', trade.quantity * trade.rate, 0)) BUYVALUE," +
                                 " sum(decode(trade.buysell, 'S', trade.quantity * trade.rate, 0)) SELLVALUE," +
                                 " max(" + gcMarketratesql + ") RATE" +
                                 Tradefilter(loVelmera.moDataadapter, tnEntireexchange, tcExchange, tnEntirebooktype, tcBooktypecode, tnStartsettlement, tnEndsettlement, tdStartdate, tdEnddate, tcClientfilter, tcFirmfilter, tnMarkethistory, tdMarketdate) +
                                 " group by trade.exchangecode, trade.scripcode) pos" +
                                 " where pos.NETQTY <> 0 order by pos.EXCHANGECODE, pos.SCRIPCODE";
                loVelmera.moDataadapter.SelectCommand.CommandText = lcSqlstatement;
                loVelmera.moDataadapter.Fill(loTable);
                loVelmera.gcErrormessage = "OK";
                return loTable;
            }
            catch (Exception lo_Exc)
            {
                loVelmera.gcErrormessage = "PROCESS ERROR.." + lo_Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name;
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Exc.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstatement);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a lot of toBuy sold, or valued, at tnSellrate on tdSelldate; held more than 365
        /// days makes it LONG TERM.
        /// </summary>
        private static void Addlot(DataTable toTable, DataRow toBuy, DateTime tdSelldate, decimal tnSellrate, decimal tnQuantity, string tcStatus)
        {
            // Profit and term both come from the buy row's TRADEDATE and RATE, and the values
            // below follow the column order set in geteachtranprofitloss.
            DateTime ldBuydate = Convert.ToDateTime(toBuy["TRADEDATE"]);
            decimal lnBuyrate = Convert.ToDecimal(toBuy["RATE"]);
            // Profit is (sell rate - buy rate) × quantity, negative for a loss: 20 bought at 12
            // and sold at 15 gives 60. Only TotalDays over 365 counts as LONG TERM, so a lot held
            // exactly 365 days is SHORT TERM and one held 366 days is LONG TERM.
            toTable.Rows.Add(toBuy["EXCHANGECODE"], toBuy["SCRIPCODE"], ldBuydate, lnBuyrate, tdSelldate, tnSellrate, tnQuantity, (tnSellrate - lnBuyrate) * tnQuantity, (tdSelldate - ldBuydate).TotalDays > 365 ? "LONG TERM" : "SHORT TERM", tcStatus);
        }

        /// <summary>
        /// The FROM and WHERE of both reports: the client's trades in the firms of tcFirmfilter,
        /// the period, the settlement range and, unless the whole of each is asked for, one
        /// exchange and one book type. Binds its values and those of gcMarketratesql.
        /// </summary>
        private static string Tradefilter(OracleDataAdapter toAdapter, int tnEntireexchange, string tcExchange, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndsettlement, DateTime tdStartdate, DateTime tdEnddate, string tcClientfilter, string tcFirmfilter, int tnMarkethistory, DateTime tdMarketdate)
        {
            // Each comma-separated firm is trimmed of spaces and single quotes before binding, so
            // "'101', '102'" binds FIRM0 = 101 and FIRM1 = 102. A null filter throws here, inside
            // the caller's try block, so the caller returns null.
            string[] laFirms = tcFirmfilter.Split(',');
            // The date range and the settlement number range use BETWEEN and so include both ends;
            // settlement numbers select trades through their tcphrasecode in settlement_master.
            string lcFilter = " from trade, client_vw client" +
                              " where client.firm_number = trade.firm_number and client.clientcode = trade.clientcode" +
                              " and client.clientcode='" + tcClientfilter +
                              " and trade.tradedate between :STARTDATE and :ENDDATE" +
                              " and trade.tcphrasecode in (select settlement_master.tcphrasecode from settlement_master" +
                              " where settlement_master.settingno between :STARTSETTLEMENT and :ENDSETTLEMENT)" +
                              " and trade.firm_number in (";
            toAdapter.SelectCommand.Parameters.Add(new OracleParameter("STARTDATE", tdStartdate));
            toAdapter.SelectCommand.Parameters.Add(new OracleParameter("ENDDATE", tdEnddate));
            toAdapter.SelectCommand.Parameters.Add(new OracleParameter("STARTSETTLEMENT", tnStartsettlement));
            toAdapter.SelectCommand.Parameters.Add(new OracleParameter("ENDSETTLEMENT", tnEndsettlement));
            // These two values serve gcMarketratesql, which both callers place in their select
            // list.
            toAdapter.SelectCommand.Parameters.Add(new OracleParameter("MARKETHISTORY", tnMarkethistory));
            toAdapter.SelectCommand.Parameters.Add(new OracleParameter("MARKETDATE", tdMarketdate));
            for (int lnFirm = 0; lnFirm < laFirms.Length; lnFirm++)
            {
                lcFilter += (lnFirm > 0 ? ", " : "") + ":FIRM" + lnFirm;
                toAdapter.SelectCommand.Parameters.Add(new OracleParameter("FIRM" + lnFirm, laFirms[lnFirm].Trim().Trim('\'').Trim()));
            }
            lcFilter += ")";
            // Any value other than 1 narrows the trades to one exchange, and likewise below for
            // the book type; a value of 1 leaves out both the condition and its parameter.
            if (tnEntireexchange != 1)
            {
                lcFilter += " and trade.exchangecode = :EXCHANGE";
                toAdapter.SelectCommand.Parameters.Add(new OracleParameter("EXCHANGE", tcExchange));
            }
            if (tnEntirebooktype != 1)
            {
                lcFilter += " and trade.booktype = :BOOKTYPE";
                toAdapter.SelectCommand.Parameters.Add(new OracleParameter("BOOKTYPE", tcBooktypecode));
            }
            return lcFilter;
        }
    }
}
