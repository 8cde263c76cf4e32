/*
 * Runs four client reports: a financial statement, per-transaction profit and loss, initial
 * margin, and net outstanding position. Each one checks the connection and process bitness, checks
 * the requested firms with Getfirmlist, and looks up the client's bill_curtype. It then hands the
 * work to a report class in another library. All state travels in the passed ldclasslibrary
 * object: its gcConn connection, its moDataadapter and gcErrormessage, which holds either an error
 * text or a success text starting with "OK". The four report methods close gcConn if it is open
 * before they return, so the caller must open it again for each call.
 */
using System;
using System.Data;
using Velmera;
using Oracle.ManagedDataAccess.Client;
using financialstatement;
using globalreports;
using Initmargin;
namespace SyreNix
{
    /// <summary>
    /// Has no fields of its own, so one instance can serve any number of calls; everything a call
    /// needs comes in through its parameters and the loVelmera object.
    /// </summary>
    public class pelteviaapi
    {
        public pelteviaapi()
        {
        }
        /// <summary>
        /// Returns the statement DataSet for one client, or null when a check fails or an exception
        /// is caught. It returns an empty DataSet when the statement builder leaves a message that
        /// does not start with "OK". It hands the builder loVelmera.gcFirmnumber, not tcFirmFilter,
        /// as the firm argument.
        /// </summary>
        public DataSet getFinancialstmt(DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, string tcClientcode, int tnAngleselection, int tnParticularexchange, string tcExchangecode, ldclasslibrary loVelmera, LdAddon.ldclasslibrary loLdAddon, int tnEconfirmFlag, int tnPrintacctwithouttran,string tcFirmFilter )
        {
            string lcbill_curtype = null;
            string lcsqlbillcurtype = null;
            DataTable loDatatable = new DataTable();
            // Unlike the other report methods, this filter is a complete condition with its own
            // leading " and" and both quotes. Quotesql doubles any quote in the code, so O'Hara
            // becomes O''Hara inside the literal.
            string lcClientfilter = " and client.clientcode='" + Quotesql(tcClientcode) + "'";
            string lcFirm = string.Empty;
            try
            {
                // The caller must open gcConn first; this exit closes nothing because the
                // connection is already not open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Invalid connection";
                    return default(DataSet);
                }
                // A 32-bit process on a 64-bit OS is turned away; on a 32-bit OS this check is
                // skipped entirely.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Invalid Request";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataSet);
                    }
                }
                lcFirm = Getfirmlist(tcFirmFilter, loVelmera);
                // The empty-string check matters because Getfirmlist returns an empty string when
                // its own query throws, and Substring(0, 2) on that would throw here. On failure
                // the caller gets Getfirmlist's text as the message, for example "Invalid
                // Request".
                if (string.IsNullOrEmpty(lcFirm) || lcFirm.Substring(0, 2) != "OK") {
                    loVelmera.gcErrormessage = lcFirm;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataSet);
                }
                // tcFirmFilter is placed into the IN list as given, after Getfirmlist has matched
                // each comma-separated item against the user's firms. If the client code exists
                // under several of those firms, only the first returned row's bill_curtype is
                // used.
                lcsqlbillcurtype = "select bill_curtype  from  client_vw client where firm_number in ( " + tcFirmFilter + ")  and  client.clientcode='" + Quotesql(tcClientcode) + "'";
                // The adapter is stored on loVelmera, replacing whatever adapter an earlier query
                // in this call or another call left there.
                loVelmera.moDataadapter = new OracleDataAdapter(lcsqlbillcurtype, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                // With no row, lcbill_curtype stays null and the statement still runs with no bill
                // currency. This differs from the other reports, which stop here.
                if (loDatatable.Rows.Count > 0)
                {
                    lcbill_curtype = Convert.ToString(loDatatable.Rows[0]["bill_curtype"]);
                }
                financestmt loFinancestmt = new financestmt();
                DataSet dsFinalCashBank;          
                // Apart from the caller's dates, angle, exchange and flags, this passes only the
                // client filter, the bill currency and the firm number; the other positional
                // arguments are fixed zeros and empty strings.
                dsFinalCashBank = loFinancestmt.getFinancialstatement(tdStartdate, tdEnddate, 0, tnAngleselection, 0, "", "", lcClientfilter, "", 0, 0, tnParticularexchange, tcExchangecode, 1, lcbill_curtype, loVelmera.gcFirmnumber, loVelmera, tnEconfirmFlag, tnPrintacctwithouttran, 0);
                // A null message counts as success. Returning an empty DataSet here, rather than
                // null, lets a caller tell a failure inside the builder from a failed check or a
                // caught exception.
                if (loVelmera.gcErrormessage != null)
                {
                    if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        dsFinalCashBank = new DataSet();
                    }
                }
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return dsFinalCashBank;
            }
            catch (Exception ex)
            {
                string lcPlinemethod = string.Empty;
                // The pattern's character class holds letters plus '(', '#' and ')', followed by a
                // literal '(', so it finds the first name-like run before a parenthesis. The tail
                // is cut only when that match does not start the trace.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "([a-z(##)A-Z]+?)[(]") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "([a-z(##)A-Z]+?)[(]").Index > 0)
                    {
                        // The tail starts six characters after the first "HRM" in the trace. If
                        // "HRM" is absent, IndexOf gives -1, so the tail starts at index 5 and the
                        // trace loses only its first five characters.
                        lcPlinemethod = ex.StackTrace.Substring(ex.StackTrace.IndexOf("HRM", 0) + 6);
                    }
                }

                // Produces "Error - <exception message>", a newline, then "Method -
                // getFinancialstmt: <tail>", because GetCurrentMethod names the method that is
                // running.
                loVelmera.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + "Method - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + lcPlinemethod;
                // The last argument is the bill-currency query text, which is still null if the
                // exception came before that query was built.
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", lcsqlbillcurtype);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return default(DataSet);
            }
        }
        /// <summary>
        /// Returns per-transaction profit and loss rows from globaldetails.geteachtranprofitloss
        /// for one client. On success gcErrormessage is set to "OK" plus the row count. An empty
        /// result still returns the empty table, but the message is "no data found". Failed checks
        /// and caught exceptions return null.
        /// </summary>
        public DataTable getshorttermlongterm(DateTime tdStartdate, DateTime tdEnddate, string tcClientcode, int tnMarkethistory, DateTime tdMarketdate, int tnAngleselection, string tcFirmfilter, ldclasslibrary loVelmera, LdAddon.ldclasslibrary loLdAddon, int tnEntireexchange, string tcExchange, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement)
        {

            string lcsqlbillcurtype = null;
            DataTable loDatatable = new DataTable();
            
            string lcFirm;
            string lcbill_curtype;
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Invalid connection";
                    return default(DataTable);
                }
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Invalid Request";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataTable);
                    }
                }
                lcFirm = Getfirmlist(tcFirmfilter, loVelmera);
                if (string.IsNullOrEmpty(lcFirm) || lcFirm.Substring(0, 2) != "OK")
                {
                    loVelmera.gcErrormessage = lcFirm;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataTable);
                }
                lcsqlbillcurtype = "select bill_curtype  from  client_vw client where firm_number in ( " + tcFirmfilter + ")  and  client.clientcode='" + Quotesql(tcClientcode) + "'";
                loVelmera.moDataadapter = new OracleDataAdapter(lcsqlbillcurtype, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                string lcClientfilter = string.Empty;
                // Unlike getFinancialstmt, a client with no bill_curtype row stops the report
                // here.
                if (loDatatable.Rows.Count > 0)
                {
                    lcbill_curtype = Convert.ToString(loDatatable.Rows[0]["bill_curtype"]);
                    // The fragment has no quote before the client code and none after the
                    // currency. For client A1 with currency USD it reads A1' and
                    // client.bill_curtype='USD, so it only forms valid SQL inside a literal that
                    // the receiving method opens and closes.
                    lcClientfilter = Quotesql(tcClientcode) + "' and client.bill_curtype='" + lcbill_curtype+ "'";

                }
                else {
                    loVelmera.gcErrormessage = "bill_currency which is mapped to  client:" + tcClientcode + " is not available";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataTable);
                }
                globaldetails loGlobaldetails = new globaldetails();
                // loDatatable is reused: the bill-currency lookup table is replaced by the report
                // result.
                loDatatable = loGlobaldetails.geteachtranprofitloss(tnEntireexchange, tcExchange, tnEntirebooktype, tcBooktypecode, tnStartsettlement, tnEndSettlement, tdStartdate, tdEnddate, 0, tnAngleselection, 0, "", lcClientfilter, "", "", loVelmera, tcFirmfilter, loLdAddon, tnMarkethistory, tdMarketdate, false, "", 0, "", 0);
                // On a message that does not start with "OK", the callee's message stays in
                // gcErrormessage for the caller, and null is returned.
                if (loVelmera.gcErrormessage != null)
                {
                    if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataTable);
                    }
                }
                // Any message left by the callee is overwritten here. Twelve rows give "OK12". "no
                // data found" does not start with "OK", so callers that test the prefix treat an
                // empty result as a failure.
                if (loDatatable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "no data found";
                }
                else {
                    loVelmera.gcErrormessage = "OK" + Convert.ToString(loDatatable.Rows.Count);
                }
           
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return loDatatable;
            }
            catch (Exception ex)
            {
                string lcPlinemethod = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "([a-z(##)A-Z]+?)[(]") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "([a-z(##)A-Z]+?)[(]").Index > 0)
                    {
                        lcPlinemethod = ex.StackTrace.Substring(ex.StackTrace.IndexOf("HRM", 0) + 6);
                    }
                }

                loVelmera.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + "Method - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + lcPlinemethod;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", lcsqlbillcurtype);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return default(DataTable);
            }
        }
        /// <summary>
        /// Sorts the settlement master rows for tdTransactiondate into five SQL lists of the form
        /// "select ... union select ...", then passes them to Initmargincalc.Initialmargin. The
        /// bill-currency lookup here only needs a matching client row to exist; without one, the
        /// report stops.
        /// </summary>
        public DataSet Initialmargin(int tnAngleselection, string tcClientcode, bool tlGlobalos, ldclasslibrary loVelmera, int tnMarkethistory, DateTime tdMarketdate, string tcProductfilter, LdAddon.ldclasslibrary loLdAddon, DateTime tdTransactiondate, int tnOnlyliquid, int tnOnlyApproved, DateTime tdIlliquiddate, DateTime tdPreviousdate, string tcFirmFilter )
        {

            string lcSql = null;
            DataTable loDatatable = new DataTable();
            DataTable loDTtcphrasedesc;
            // Each flag pairs with one string: llbSQN with lcSQN, llbSQB with lcSQB, llbSQP with
            // lcSQP, llbSQROAD with lcSQROA, and llbSQBOAD with lcSQBOA.
            bool llbSQN = false;
            bool llbSQB = false;
            bool llbSQP = false;
            bool llbSQROAD = false;
            bool llbSQBOAD = false;
            string lcSQN = string.Empty;
            string lcSQB = string.Empty;
            string lcSQP = string.Empty;
            string lcSQROA = string.Empty;
            string lcSQBOA = string.Empty;
            int b;
            Initmargincalc loInitmargincalc;
            string lcFirm;
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Invalid connection";
                    return default(DataSet);
                }
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Invalid Request";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataSet);
                    }
                }
                lcFirm = Getfirmlist(tcFirmFilter, loVelmera);
                if (string.IsNullOrEmpty(lcFirm) || lcFirm.Substring(0, 2) != "OK")
                {
                    loVelmera.gcErrormessage = lcFirm;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataSet);
                }
                lcSql = "select bill_curtype  from  client_vw client where firm_number in ( " + tcFirmFilter + ")  and  client.clientcode='" + Quotesql(tcClientcode) + "'";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count > 0)
                {
                    string lcbill_curtype = Convert.ToString(loDatatable.Rows[0]["bill_curtype"]);
                }
                else
                {
                    loVelmera.gcErrormessage = "bill_currency which is mapped to  client:" + tcClientcode + " is not available";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataSet);
                }
                // The rows must carry the columns tcphrasecode, ttsementtype and settingno, which
                // the loop below reads by name. This call reports through the same
                // loVelmera.gcErrormessage.
                loDTtcphrasedesc = loLdAddon.getSettlementmaster(1, 9, "", "", 0, tdTransactiondate, loVelmera);
                if (loVelmera.gcErrormessage != null)
                {
                    if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataSet);
                    }
                }
                // An empty master stops the report, so the loop always sees at least one row. A
                // single list can still stay empty when no row meets its rule.
                if (loDTtcphrasedesc.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "There is no settlement master is there for this date";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataSet);
                }
                llbSQN = false;
                llbSQB = false;
                llbSQP = false;
                llbSQROAD = false;
                llbSQBOAD = false;
                string lctcphrasecodepending;
                lctcphrasecodepending = string.Empty;
                // Rows are sorted by ttsementtype after trimming and upper-casing. A type outside
                // ROI, ROIINT, BOI and BOIINT goes to lcSQN, lcSQP and lcSQBOA. ROI goes to lcSQB,
                // lcSQP, lcSQBOA and lcSQROA. ROIINT and BOI go to lcSQB and lcSQROA. BOIINT goes
                // to lcSQB, lcSQP and lcSQROA.
                for (b = 0; b <= loDTtcphrasedesc.Rows.Count - 1; b++)
                {
                    // After the loop this holds the last row's tcphrasecode, which is the value
                    // passed on to Initmargincalc.
                    lctcphrasecodepending = Convert.ToString(loDTtcphrasedesc.Rows[b]["tcphrasecode"]);
                    if (loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "ROI" && loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "ROIINT" && loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "BOI" && loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "BOIINT")
                    {
                        // The first row added to a list opens it with " select", and each later
                        // row adds " union select" before its columns. The flag records whether the list
                        // has had its first row.
                        if (llbSQN == true)
                        {
                            lcSQN += " union select";
                        }
                        else
                        {
                            lcSQN += " select";
                        }
                        // A first row with code P1, type N and settingno 5 builds " select 'P1' as
                        // tcphrasecode , 'N' as settype,'5' as settingno". The settype column gets
                        // the raw value, without the trimming and upper-casing used for sorting.
                        lcSQN = lcSQN + " '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["tcphrasecode"]) + "' as tcphrasecode ";
                        lcSQN = lcSQN + ", '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["ttsementtype"]) + "' as settype";
                        lcSQN = lcSQN + ",'" + Convert.ToString(Convert.ToDouble(loDTtcphrasedesc.Rows[b]["settingno"])) + "' as settingno";
                        llbSQN = true;
                    }
                    else
                    {
                        if (llbSQB == true)
                        {
                            lcSQB += " union select";
                        }
                        else
                        {
                            lcSQB += " select";
                        }
                        lcSQB = lcSQB + " '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["tcphrasecode"]) + "' as tcphrasecode ";
                        lcSQB = lcSQB + ", '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["ttsementtype"]) + "' as settype";
                        lcSQB = lcSQB + ",'" + Convert.ToString(Convert.ToDouble(loDTtcphrasedesc.Rows[b]["settingno"])) + "' as settingno";
                        llbSQB = true;
                    }
                    // The single & evaluates both comparisons, which gives the same result here
                    // because they have no side effects.
                    if (loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "ROIINT" & loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "BOI")
                    {
                        if (llbSQP == true)
                        {
                            lcSQP += " union select";
                        }
                        else
                        {
                            lcSQP += " select";
                        }
                        lcSQP = lcSQP + " '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["tcphrasecode"]) + "' as tcphrasecode ";
                        lcSQP = lcSQP + ", '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["ttsementtype"]) + "' as settype";
                        lcSQP = lcSQP + ",'" + Convert.ToString(Convert.ToDouble(loDTtcphrasedesc.Rows[b]["settingno"])) + "' as settingno";
                        llbSQP = true;
                    }
                    if (loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "ROIINT" & loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "BOI" & loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() != "BOIINT")
                    {
                        if (llbSQBOAD == true)
                        {
                            lcSQBOA += " union select";
                        }
                        else
                        {
                            lcSQBOA += " select";
                        }
                        lcSQBOA = lcSQBOA + " '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["tcphrasecode"]) + "' as tcphrasecode ";
                        lcSQBOA = lcSQBOA + ", '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["ttsementtype"]) + "' as settype";
                        lcSQBOA = lcSQBOA + ",'" + Convert.ToString(Convert.ToDouble(loDTtcphrasedesc.Rows[b]["settingno"])) + "' as settingno";
                        llbSQBOAD = true;
                    }
                    // This rule picks exactly the types that go to lcSQB in the first branch, so
                    // lcSQROA and lcSQB always hold the same rows.
                    if (loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() == "ROI" || (loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() == "ROIINT" || (loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() == "BOI" || loDTtcphrasedesc.Rows[b]["ttsementtype"].ToString().Trim().ToUpperInvariant() == "BOIINT")))
                    {
                        if (llbSQROAD == true)
                        {
                            lcSQROA += " union select";
                        }
                        else
                        {
                            lcSQROA += " select";
                        }
                        lcSQROA = lcSQROA + " '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["tcphrasecode"]) + "' as tcphrasecode ";
                        lcSQROA = lcSQROA + ", '" + Convert.ToString(loDTtcphrasedesc.Rows[b]["ttsementtype"]) + "' as settype";
                        lcSQROA = lcSQROA + ",'" + Convert.ToString(Convert.ToDouble(loDTtcphrasedesc.Rows[b]["settingno"])) + "' as settingno";
                        llbSQROAD = true;
                    }
                }
                // Only a list that received rows gets a closing newline. A category with no rows
                // reaches the callee as an empty string.
                if (llbSQN == true)
                {
                    lcSQN += Environment.NewLine;
                }
                if (llbSQB == true)
                {
                    lcSQB += Environment.NewLine;
                }
                if (llbSQP == true)
                {
                    lcSQP += Environment.NewLine;
                }
                if (llbSQROAD == true)
                {
                    lcSQROA += Environment.NewLine;
                }
                if (llbSQBOAD == true)
                {
                    lcSQBOA += Environment.NewLine;
                }
                // The settlement rows are no longer needed once all five strings are built.
                loDTtcphrasedesc.Clear();
                loInitmargincalc = new Initmargincalc();
                // The lists are passed in the order lcSQN, lcSQB, lcSQP, then lcSQBOA before
                // lcSQROA, which differs from their declaration order. Swapping those two
                // arguments would swap the lists the calculation receives.
                DataSet loInitialmargin = loInitmargincalc.Initialmargin(tnAngleselection, tcClientcode, "", "", "", tlGlobalos, "", "", "", lcSQN, lcSQB, lcSQP, loVelmera, "", lcSQBOA, lcSQROA, "", "", tnMarkethistory, tdMarketdate, tcProductfilter, loLdAddon, "", "", tdTransactiondate, lctcphrasecodepending, "", "", tnOnlyliquid, tnOnlyApproved, tdIlliquiddate, tdPreviousdate, "", false, 0);
                if (loVelmera.gcErrormessage != null)
                {
                    if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        loInitialmargin = new DataSet();
                    }
                }
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return loInitialmargin;
            }
            catch (Exception ex)
            {
                string lcPlinemethod = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "([a-z(##)A-Z]+?)[(]") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "([a-z(##)A-Z]+?)[(]").Index > 0)
                    {
                        lcPlinemethod = ex.StackTrace.Substring(ex.StackTrace.IndexOf("HRM", 0) + 6);
                    }
                }

                loVelmera.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + "Method - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + lcPlinemethod;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", lcSql);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return default(DataSet);
            }
        }
        /// <summary>
        /// Returns net outstanding positions from globaldetails.globalnetoutstandingposition. It
        /// uses the same open-ended client fragment as getshorttermlongterm and the same
        /// "OK"-plus-count or "no data found" message convention. tcFirmFilter goes to the callee
        /// as well as into the lookup query.
        /// </summary>
        public DataTable getCashplusfoNetospos(int tnAngleselection, ldclasslibrary loVelmera, LdAddon.ldclasslibrary loLdAddon, string tcClientcode, DateTime tdStartdate, DateTime tdEnddate, int tnStartsettlement, int tnEndsettlement, int tnMarkethistory, DateTime tdMarketdate, string tcFirmFilter)
        {

            string lcsqlbillcurtype = null;
            DataTable loDatatable = new DataTable();
            string lcClientfilter;
            string lcFirm;
            bool llcheckorder;
            string lcbill_curtype;
            globaldetails loGlobaldetails;
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Invalid connection";
                    return default(DataTable);
                }
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Invalid Request";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataTable);
                    }
                }
                lcFirm = Getfirmlist(tcFirmFilter, loVelmera);
                if (string.IsNullOrEmpty(lcFirm) || lcFirm.Substring(0, 2) != "OK")
                {
                    loVelmera.gcErrormessage = lcFirm;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataTable);
                }

                lcsqlbillcurtype = "select bill_curtype  from  client_vw client where firm_number in ( " + tcFirmFilter + ")  and  client.clientcode='" + Quotesql(tcClientcode) + "'";
                loVelmera.moDataadapter = new OracleDataAdapter(lcsqlbillcurtype, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                lcClientfilter = string.Empty;
                // A client with no bill_curtype row under the allowed firms ends the report with
                // null and a message naming the client.
                if (loDatatable.Rows.Count > 0)
                {
                    lcbill_curtype = Convert.ToString(loDatatable.Rows[0]["bill_curtype"]);
                    lcClientfilter = Quotesql(tcClientcode) + "' and client.bill_curtype='" + lcbill_curtype + "'";

                }
                else
                {
                    loVelmera.gcErrormessage = "bill_currency which is mapped to  client:" + tcClientcode + " is not available";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return default(DataTable);
                }

                llcheckorder = false;
                loGlobaldetails = new globaldetails();
                // llcheckorder is fixed at false. Apart from the caller's settlements, dates,
                // angle, market-history values and filters, the other positional arguments are
                // fixed constants.
                loDatatable = loGlobaldetails.globalnetoutstandingposition(1, "", 1, "", tnStartsettlement, tnEndsettlement, tdStartdate, tdEnddate, 0, tnAngleselection, 0, "", "", "", 0, "", "", llcheckorder, lcClientfilter, 0, tnMarkethistory, tdMarketdate, tcFirmFilter, loVelmera, "", "", loLdAddon, false, -1, "", "", 0);
                if (loVelmera.gcErrormessage != null)
                {
                    if (loVelmera.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return default(DataTable);
                    }
                }
                if (loDatatable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "no data found";
                }
                else {
                    // For example, 3 rows leave "OK3". The count is part of the success message,
                    // so callers must test only the first two characters.
                    loVelmera.gcErrormessage = "OK" + Convert.ToString(loDatatable.Rows.Count);
                }
            
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return loDatatable;
            }
            catch (Exception ex)
            {
                string lcPlinemethod = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "([a-z(##)A-Z]+?)[(]") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "([a-z(##)A-Z]+?)[(]").Index > 0)
                    {
                        lcPlinemethod = ex.StackTrace.Substring(ex.StackTrace.IndexOf("HRM", 0) + 6);
                    }
                }

                loVelmera.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + "Method - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + lcPlinemethod;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", lcsqlbillcurtype);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return default(DataTable);
            }
        }
        /// <summary>
        /// Returns "OK" when every comma-separated item in tcFirmFilter is a firm_number mapped in
        /// r_user_firm to loVelmera.gcUserid for gcFinancialyear, otherwise "Invalid Request". On
        /// failure it closes gcConn; on success it leaves gcConn open so the calling report can go
        /// on using it.
        /// </summary>
        public string Getfirmlist(string tcFirmFilter, ldclasslibrary  loVelmera)
        {
            string lcSql = string.Empty;
            string lcFirm = string.Empty;
            DataTable loDatatable = new DataTable();
            try
            {
                lcSql = "select r.firm_number from  r_user_firm r ";
                lcSql += "where ";
                lcSql = lcSql + " r.arno='" + Quotesql(loVelmera.gcUserid) + "'";
                lcSql = lcSql + "    and  r.financial_year='" + Quotesql(loVelmera.gcFinancialyear) + "'";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                // A user with no mapped firms gets "Invalid Request" immediately followed by the
                // query text, whatever the filter holds.
                if (loDatatable.Rows.Count == 0)
                {
                    lcFirm = "Invalid Request" + lcSql;
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                }
                else
                {
                    lcFirm = "OK";
                    // A null filter becomes one empty item, which Isfirmallowed rejects. With
                    // allowed firms 1 and 3, the filter "1,'3'" passes, while "1,2" fails at 2 and
                    // the loop stops at that first rejected item.
                    foreach (string lcRequestedfirm in (tcFirmFilter ?? string.Empty).Split(','))
                    {
                        if (!Isfirmallowed(lcRequestedfirm, loDatatable))
                        {
                            lcFirm = "Invalid Request";
                            if (loVelmera.gcConn.State == ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            break;
                        }
                    }
                }

                return lcFirm;
            }
            catch (Exception ex)
            {
                string lcPlinemethod = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "([a-z(##)A-Z]+?)[(]") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "([a-z(##)A-Z]+?)[(]").Index > 0)
                    {
                        lcPlinemethod = ex.StackTrace.Substring(ex.StackTrace.IndexOf("HRM", 0) + 6);
                    }
                }

                loVelmera.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + "Method - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + lcPlinemethod;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", lcSql);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // lcFirm is returned as it stood when the exception hit, usually the empty string
                // from its declaration, which callers reject with their IsNullOrEmpty check.
                return lcFirm;
            }
        }

        /// <summary>
        /// Trims the requested item, strips one pair of surrounding single quotes and trims again,
        /// then compares the result as text with the first column of each allowed row. For example
        /// " '07' " becomes 07, which matches a row 07 but not 7. A lone quote has length 1, so it
        /// is kept as is and cannot match.
        /// </summary>
        private static bool Isfirmallowed(string tcFirm, DataTable toFirms)
        {
            string lcFirm = tcFirm.Trim();
            if (lcFirm.Length > 1 && lcFirm.StartsWith("'") && lcFirm.EndsWith("'"))
            {
                lcFirm = lcFirm.Substring(1, lcFirm.Length - 2).Trim();
            }
            if (lcFirm.Length == 0)
            {
                return false;
            }
            foreach (DataRow loRow in toFirms.Rows)
            {
                // The comparison is ordinal and ignores case, and the stored value is trimmed
                // before comparing, so trailing blanks in firm_number do not block a match.
                if (string.Equals(Convert.ToString(loRow[0]).Trim(), lcFirm, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a SQL string literal, so O'Hara
        /// becomes O''Hara. A null argument becomes an empty string, because it binds to
        /// Convert.ToString(object).
        /// </summary>
        private static string Quotesql(object toValue)
        {
            return Convert.ToString(toValue).Replace("'", "''");
        }

    }
}
