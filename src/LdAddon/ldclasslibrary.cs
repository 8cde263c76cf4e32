/*
 * Looks up the settlements whose start-to-end period contains a given date, sorted by settlement
 * number. Errors are handled as in the other report methods: the message is set, the error logged,
 * the connection closed and null returned.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    public class ldclasslibrary
    {
        /// <summary>
        /// Returns the settlements (tcphrasecode, ttsementtype, settingno) whose period holds
        /// tdTransactiondate, and leaves the connection open for the caller.
        /// </summary>
        public DataTable getSettlementmaster(int tnArg1, int tnArg2, string tcArg3, string tcArg4, int tnArg5, DateTime tdTransactiondate, Velmera.ldclasslibrary loVelmera)
        {
            string lcSqlstatement = string.Empty;
            DataTable loTable = new DataTable();
            try
            {
                // BETWEEN includes both ends, so a date equal to a settlement's start or end date
                // still selects it, and overlapping settlements all come back.
                lcSqlstatement = "select settlement_master.tcphrasecode, settlement_master.ttsementtype, settlement_master.settingno" +
                                 " from settlement_master" +
                                 " where :TRANSACTIONDATE between settlement_master.startdate and settlement_master.enddate" +
                                 " order by settlement_master.settingno";
                // This adapter replaces the one held in the session, so whatever adapter a caller
                // left in moDataadapter is gone after this call.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("TRANSACTIONDATE", tdTransactiondate));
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
    }
}
