/*
 * Builds a client ledger statement with a running balance from one query over the ledger table.
 * All ledger rows up to the end date are read in date order. Rows before the start date are only
 * summed into the opening balance; the rest are copied with the balance after each one, framed by
 * opening and closing rows. Failure sets the session message, logs the statement, closes the
 * connection and gives null.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Velmera;

namespace financialstatement
{
    public class financestmt
    {
        /// <summary>
        /// Returns the client's ledger in firm tcFirmnumber from tdStartdate to tdEnddate: an
        /// OPENING BALANCE row, the period's rows in date order and a CLOSING BALANCE row, with a
        /// running BALANCE of debits less credits. A period without rows gives an empty table
        /// unless tnPrintacctwithouttran is 1.
        /// </summary>
        public DataSet getFinancialstatement(DateTime tdStartdate, DateTime tdEnddate, int tnArg3, int tnAngleselection, int tnArg5, string tcArg6, string tcArg7, string tcClientfilter, string tcArg9, int tnArg10, int tnArg11, int tnParticularexchange, string tcExchangecode, int tnArg14, string tcBillcurtype, string tcFirmnumber, ldclasslibrary loVelmera, int tnEconfirmFlag, int tnPrintacctwithouttran, int tnArg20)
        {
            string lcSqlstatement = string.Empty;
            DataTable loLedger = new DataTable();
            DataTable loTable;
            DataSet loDataset = new DataSet();
            decimal lnBalance = 0;
            try
            {
                lcSqlstatement = "select ledger.voucherdate VOUCHERDATE, ledger.exchangecode EXCHANGECODE, ledger.narration NARRATION," +
                                 " nvl(ledger.debit, 0) DEBIT, nvl(ledger.credit, 0) CREDIT" +
                                 " from ledger, client_vw client" +
                                 " where client.firm_number = ledger.firm_number and client.clientcode = ledger.clientcode" +
                                 " and ledger.firm_number = :FIRMNUMBER and ledger.voucherdate <= :ENDDATE" + tcClientfilter;
                if (tnParticularexchange == 1)
                {
                    lcSqlstatement += " and ledger.exchangecode = :EXCHANGECODE";
                }
                if (!string.IsNullOrEmpty(tcBillcurtype))
                {
                    lcSqlstatement += " and client.bill_curtype = :BILLCURTYPE";
                }
                lcSqlstatement += " order by ledger.voucherdate";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", tcFirmnumber));
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("ENDDATE", tdEnddate));
                // Bound under the same tests as the conditions above, so each placeholder and its
                // value are added together or not at all.
                if (tnParticularexchange == 1)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("EXCHANGECODE", tcExchangecode));
                }
                if (!string.IsNullOrEmpty(tcBillcurtype))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("BILLCURTYPE", tcBillcurtype));
                }
                loVelmera.moDataadapter.Fill(loLedger);

                // Clone copies the five selected columns without rows; BALANCE becomes the sixth
                // column, which is the order every Rows.Add below fills.
                loTable = loLedger.Clone();
                loTable.Columns.Add("BALANCE", typeof(decimal));
                // ROWS BEFORE THE PERIOD COME FIRST AND MAKE UP THE OPENING BALANCE
                foreach (DataRow loRow in loLedger.Rows)
                {
                    // The opening row is added at the first row dated on or after the start,
                    // before that row's amount joins the balance. Example with the start on day
                    // 10: a day-5 debit of 100 only raises the balance to 100; a day-12 credit of
                    // 30 then adds OPENING BALANCE 100, itself with 70, and finally CLOSING
                    // BALANCE 70.
                    if (Convert.ToDateTime(loRow["VOUCHERDATE"]) >= tdStartdate && loTable.Rows.Count == 0)
                    {
                        loTable.Rows.Add(tdStartdate, null, "OPENING BALANCE", null, null, lnBalance);
                    }
                    lnBalance += Convert.ToDecimal(loRow["DEBIT"]) - Convert.ToDecimal(loRow["CREDIT"]);
                    if (loTable.Rows.Count > 0)
                    {
                        loTable.Rows.Add(loRow["VOUCHERDATE"], loRow["EXCHANGECODE"], loRow["NARRATION"], loRow["DEBIT"], loRow["CREDIT"], lnBalance);
                    }
                }
                // The table is still empty here only when every ledger row predates the start or
                // there are none, so this opening balance is the sum of all rows, or 0.
                if (loTable.Rows.Count == 0 && tnPrintacctwithouttran == 1)
                {
                    loTable.Rows.Add(tdStartdate, null, "OPENING BALANCE", null, null, lnBalance);
                }
                // A closing row follows only an opening row, so a statement with no opening row
                // stays completely empty.
                if (loTable.Rows.Count > 0)
                {
                    loTable.Rows.Add(tdEnddate, null, "CLOSING BALANCE", null, null, lnBalance);
                }
                loDataset.Tables.Add(loTable);
                loVelmera.gcErrormessage = "OK";
                return loDataset;
            }
            catch (Exception lo_Exc)
            {
                loVelmera.gcErrormessage = "PROCESS ERROR.." + lo_Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name;
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Exc.StackTrace, loVelmera.gcErrormessage, tcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstatement);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
}
