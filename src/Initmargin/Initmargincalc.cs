/*
 * Computes initial margin for one client by running a grouped query once for each settlement list
 * it is given. Each non-empty list is SQL text used as a derived table of settlement phrase codes.
 * Its trades are netted per exchange and scrip, priced with globaldetails.gcMarketratesql, and
 * wrapped in an outer query that works out value and margin. Every query gets a fresh adapter
 * stored in the session's moDataadapter. On any failure the partial results are dropped, the error
 * is logged, the shared connection is closed and null is returned.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using globalreports;
using Velmera;

namespace Initmargin
{
    public class Initmargincalc
    {
        /// <summary>
        /// Returns a table for each settlement list that is not empty: per scrip the client's net
        /// quantity in those settlements up to tdTransactiondate, its market rate and value, and
        /// the margin at the scrip's margin rate.
        /// </summary>
        public DataSet Initialmargin(int tnAngleselection, string tcClientcode, string tcArg3, string tcArg4, string tcArg5, bool tlGlobalos, string tcArg7, string tcArg8, string tcArg9, string tcSQN, string tcSQB, string tcSQP, ldclasslibrary loVelmera, string tcArg14, string tcSQBOA, string tcSQROA, string tcArg17, string tcArg18, int tnMarkethistory, DateTime tdMarketdate, string tcProductfilter, LdAddon.ldclasslibrary loLdAddon, string tcArg23, string tcArg24, DateTime tdTransactiondate, string tcPhrasecodepending, string tcArg27, string tcArg28, int tnOnlyliquid, int tnOnlyApproved, DateTime tdIlliquiddate, DateTime tdPreviousdate, string tcArg33, bool tlArg34, int tnArg35)
        {
            string lcSqlstatement = string.Empty;
            // The five lists and their table names pair up by index, so result tables keep this
            // order with null or empty lists skipped; all five empty gives an empty DataSet and
            // message OK.
            string[] laLists = { tcSQN, tcSQB, tcSQP, tcSQBOA, tcSQROA };
            string[] laListnames = { "SQN", "SQB", "SQP", "SQBOA", "SQROA" };
            string[] laProducts = string.IsNullOrEmpty(tcProductfilter) ? new string[0] : tcProductfilter.Split(',');
            DataSet loDataset = new DataSet();
            DataTable loTable;
            try
            {
                for (int lnList = 0; lnList < laLists.Length; lnList++)
                {
                    if (string.IsNullOrEmpty(laLists[lnList]))
                    {
                        continue;
                    }
                    // A new adapter per list starts with no parameters, so the bindings added
                    // below do not pile up from one list to the next.
                    loVelmera.moDataadapter = new OracleDataAdapter(string.Empty, loVelmera.gcConn);
                    // NETQTY counts buys as positive and every other side as negative, so 300
                    // bought and 500 sold gives -200; the list text is joined in as it stands and
                    // has to yield a tcphrasecode column.
                    lcSqlstatement = "select trade.exchangecode EXCHANGECODE, trade.scripcode SCRIPCODE," +
                                     " sum(decode(trade.buysell, 'B', trade.quantity, -trade.quantity)) NETQTY," +
                                     " max(" + globaldetails.gcMarketratesql + ") RATE, max(scrip_master.marginrate) MARGINRATE" +
                                     " from trade, (" + laLists[lnList] + ") settlement, scrip_master" +
                                     " where trade.tcphrasecode = settlement.tcphrasecode and scrip_master.scripcode = trade.scripcode" +
                                     " and trade.clientcode = :CLIENTCODE and trade.firm_number = :FIRMNUMBER and trade.tradedate <= :TRANSACTIONDATE";
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("CLIENTCODE", tcClientcode));
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", loVelmera.gcFirmnumber));
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("TRANSACTIONDATE", tdTransactiondate));
                    // MARKETHISTORY and MARKETDATE do not appear in this method's own text; they
                    // are the placeholders inside gcMarketratesql.
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("MARKETHISTORY", tnMarkethistory));
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("MARKETDATE", tdMarketdate));
                    if (!tlGlobalos)
                    {
                        lcSqlstatement += " and trade.tcphrasecode = :PHRASECODEPENDING";
                        loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("PHRASECODEPENDING", tcPhrasecodepending));
                    }
                    if (tnOnlyliquid == 1)
                    {
                        lcSqlstatement += " and (scrip_master.illiquiddate is null or scrip_master.illiquiddate > :ILLIQUIDDATE)";
                        loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("ILLIQUIDDATE", tdIlliquiddate));
                    }
                    if (tnOnlyApproved == 1)
                    {
                        lcSqlstatement += " and scrip_master.approved = 1";
                    }
                    for (int lnProduct = 0; lnProduct < laProducts.Length; lnProduct++)
                    {
                        // A filter of "FUT, OPT" gives " and trade.product in (:PRODUCT0,
                        // :PRODUCT1)" bound to FUT and OPT; the closing bracket is added on the
                        // next line only when there was at least one product.
                        lcSqlstatement += (lnProduct == 0 ? " and trade.product in (" : ", ") + ":PRODUCT" + lnProduct;
                        loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("PRODUCT" + lnProduct, laProducts[lnProduct].Trim()));
                    }
                    lcSqlstatement += (laProducts.Length > 0 ? ")" : "") + " group by trade.exchangecode, trade.scripcode";
                    // The outer query uses the absolute quantity, so a net sale is margined like a
                    // net purchase: NETQTY -200 at RATE 50 gives VALUE 10000 and, at MARGINRATE
                    // 12, MARGIN 1200. A scrip without a market rate row gets a null RATE and so
                    // null VALUE and MARGIN.
                    lcSqlstatement = "select margin.EXCHANGECODE, margin.SCRIPCODE, margin.NETQTY, margin.RATE, abs(margin.NETQTY) * margin.RATE VALUE," +
                                     " margin.MARGINRATE, abs(margin.NETQTY) * margin.RATE * margin.MARGINRATE / 100 MARGIN" +
                                     " from (" + lcSqlstatement + ") margin order by margin.EXCHANGECODE, margin.SCRIPCODE";
                    loVelmera.moDataadapter.SelectCommand.CommandText = lcSqlstatement;
                    loTable = new DataTable(laListnames[lnList]);
                    loVelmera.moDataadapter.Fill(loTable);
                    loDataset.Tables.Add(loTable);
                }
                loVelmera.gcErrormessage = "OK";
                return loDataset;
            }
            catch (Exception lo_Exc)
            {
                // The message carries the method name, not a line; since the connection is closed
                // below, the caller must open it again before its next call.
                loVelmera.gcErrormessage = "PROCESS ERROR.." + lo_Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name;
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Exc.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstatement);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
}
