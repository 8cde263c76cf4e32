/*
 * Maps operation names to short exchange codes, appends diagnostic entries to a shared text log,
 * and loads closing-market-rate rows from an Oracle database into a DataTable. The lookup and the
 * query method share the class's connection gcConn and report outcomes through the gcErrormessage
 * field rather than by throwing; when an exception is caught, each returns null after putting a
 * stack-trace line number into that message. Closingmarketrate needs gcConn already open, and it
 * closes the connection on every path past its open-state check, so a caller must reopen it before
 * the next call. Both catch blocks pass their details to WriteToErrorLog, which appends a block to
 * ErrorLog\ErrLog.txt under the application base directory.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;

//ADDITIONAL NAMESPACES OF LD CLASS LIBRARY
using System.Reflection;

using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Microsoft.Win32;

namespace Velmera
{
    //---------------------- START OF LD CLASS LIBRARY ------------------------//
    public partial class ldclasslibrary
    {
        /// <summary>
        /// Returns the code mapped to the trimmed, case-sensitive operation name, an empty string
        /// for any name not listed, and null if an exception is raised, for example when
        /// tcOperationtype is null and Trim throws. Several names share a code (Y, P and M each
        /// appear twice), so a code cannot be mapped back to a single operation.
        /// </summary>
        public string getStockexchangecode(string tcOperationtype)
        {
            //----------------- FOR STOCK EXCHANGE CODE ----------------//
            //---------------- GCSARBITRAGEEXCHANGE --------------------//
            try
            {
                string lcExchangecode = string.Empty;
                switch (tcOperationtype.Trim())
                {
                    // These three names fall through to one shared code.
                    case "NONDERIVATIVEFINQ":
                    case "NORMALLEDGERINQ":
                    case "FINANCIALREPORTINQ":
                        lcExchangecode = "IONSE";
                        break;
                    case "DERIVATIVESFINQ":
                        lcExchangecode = "NFO";
                        break;
                    case "ARBITRAGEPOSITIONDETAILS":
                        lcExchangecode = "BFOBSE";
                        break;
                    case "BACKOFFICEENTRY":
                        lcExchangecode = "O";
                        break;
                    case "BACKOFFICESOCKET":
                        lcExchangecode = "Q";
                        break;
                    case "CALCULATEATTENDANCE":
                        lcExchangecode = "F";
                        break;
                    case "CALCULATEBROKERAGE":
                        lcExchangecode = "C";
                        break;
                    case "CALLAUCTION":
                        lcExchangecode = "K";
                        break;
                    case "CALLAUCTIONFINQ":
                        lcExchangecode = "S";
                        break;
                    case "CLOSINGMARKETRATE":
                        lcExchangecode = "Y";
                        break;
                    case "CLOSINGMARKETRATEUPDATE":
                        lcExchangecode = "U";
                        break;
                    case "CONDITIONALORDERFINQ":
                        lcExchangecode = "D";
                        break;
                    case "CONDITIONALORDERUPDATE":
                        lcExchangecode = "G";
                        break;
                    case "CORPORATEACTIONBROWSER":
                        lcExchangecode = "Z";
                        break;
                    case "CORPORATEACTIONPOSTING":
                        lcExchangecode = "P";
                        break;
                    case "CORPORATEACTIONPROCESS":
                        lcExchangecode = "E";
                        break;
                    case "CORPORATEACTIONPROMOTER":
                        lcExchangecode = "I";
                        break;
                    case "CORPORATEACTIONREPORTS":
                        lcExchangecode = "M";
                        break;
                    case "CORPORATEACTIONRIGHTS":
                        lcExchangecode = "R";
                        break;
                    case "CORPORATEACTIONUPDATE":
                        lcExchangecode = "A";
                        break;
                    case "DAILYPOSITIONTRN":
                        lcExchangecode = "T";
                        break;
                    case "DERIVATIVESBOUPDATE":
                        // Same code as CLOSINGMARKETRATE, so the result alone cannot tell the two
                        // operations apart.
                        lcExchangecode = "Y";
                        break;
                    case "DERIVATIVESSETTLEMENT":
                        lcExchangecode = "FOBSE";
                        break;
                    case "DERIVATIVESSOUPDATE":
                        lcExchangecode = "P";
                        break;
                    case "DERIVATIVESSTKUPDATE":
                        lcExchangecode = "M";
                        break;
                    case "MARKETRATE":
                        lcExchangecode = "W";
                        break;
                    // Unlisted or differently cased names, e.g. "marketrate", land here and yield
                    // an empty string rather than null, so callers can tell an unknown name from a
                    // failure.
                    default:
                        lcExchangecode = "";
                        break;
                }
                return lcExchangecode;
            }
            catch (Exception lo_Exc)
            {
                int lnErrorLineNo = 0;
                // A line number exists only when the stack trace carries file and line
                // information, as when debug symbols are present; otherwise lnErrorLineNo stays 0.
                if (Regex.IsMatch(lo_Exc.StackTrace, "line \\d"))
                {
                    if (Regex.Match(lo_Exc.StackTrace, "line").Index > 0)
                    {
                        lnErrorLineNo = Convert.ToInt32(Regex.Match(lo_Exc.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                // The message reads, e.g., "PROCESS ERROR..<exception message>", a newline, then
                // "ERROR LINE NO..getStockexchangecode,42". The method name comes from reflection,
                // so it follows a rename.
                this.gcErrormessage = "PROCESS ERROR.." + lo_Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name + "," + lnErrorLineNo;

                // The shared connection is closed on failure, so the caller must reopen it before
                // the next database call.
                if (this.gcConn.State == ConnectionState.Open)
                {
                    this.gcConn.Close();
                }
                // Arguments follow WriteToErrorLog's parameter order: the method name lands in the
                // ERROR MESSAGE line and the formatted gcErrormessage in ERROR TITLE. The user
                // login is gcUserid and gcLoginipaddress joined with no separator, and no SQL text
                // is passed.
                this.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Exc.StackTrace, this.gcErrormessage, this.gcFirmnumber, this.gcUserid + this.gcLoginipaddress, "");
                // A null return marks a failure, as distinct from the empty string returned for an
                // unknown name.
                return null;
            }
        }

        /// <summary>
        /// Appends one block to ErrorLog\ErrLog.txt under the application base directory: the
        /// caller's details, machine and process figures, then processor details read from the
        /// registry. Its own errors are neither thrown nor logged again; only gcErrormessage
        /// records them, so the method never calls itself.
        /// </summary>
        public void WriteToErrorLog(string tcMessage, string tcStkTrace, string tcTitle, string tcFirmnumber, string tcUserlogin, string tcSqlquery)
        {
            try
            {
                // The folder is created on first use; CreateDirectory also succeeds when the
                // folder already exists, so two writers reaching this line together do not fail.
                if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\"))
                {
                    System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\");
                }

                //ADDED ON 24/11/2014 TO OVERCOME THE PROBLEM OF FILENOTFOUND EXCEPTION WHEN MULTIPLE USERS ARE TRYING TO WRITE THE SAME FILE
                System.IO.FileStream lo_Fstream2 = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\ErrLog.txt", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                System.IO.StreamWriter lswriter = new System.IO.StreamWriter(lo_Fstream2);
                // The writer and stream are closed straight away and nothing is written; the open
                // only makes sure ErrLog.txt exists and leaves its contents untouched.
                lswriter.Close();
                lo_Fstream2.Close();

                //USED CLASS PROPETIES OF ENVIRONMENT CLASS OF SYSTEM
                string lcMachineName = Environment.MachineName; //[ ] PROPETY	: MACHINENAME; RETRUNS THE MACHINENAME
                int lnProcessorCount = Environment.ProcessorCount; //[ ] PROPETY	: PROCESSORCOUNT; RETRUNS THE NO OF PROCESSORS IN THE MACHINE
                string lcOsVersion = Environment.OSVersion.ToString(); ///[ ] PROPETY	: OSVERSION; RETRUNS THE OSVERSION OF THE SYSTEM
                long lnWorkingSet = Environment.WorkingSet;  // [ ] PROPETY	: WORKINGSET; RETURNS THE ALLOCATED WORKING SPACE FOR THE SYSTEM
                bool llIsShuttingDown = System.Environment.HasShutdownStarted; //WHETHER THE APPLICATION IS SHUTTING DOWN OR NOT
                string lcUserName = Environment.UserName; //RETURNS PROPETY OF USERNAME OF THE CURRENT USER

                long lnWorkingSet64 = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
                // Append positions at the end of the file and must be paired with write-only
                // access. FileShare.ReadWrite lets other threads or processes keep the same file
                // open while this entry is written.
                System.IO.FileStream lo_FStream = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\ErrLog.txt", System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                System.IO.StreamWriter lo_StreamWriter = new System.IO.StreamWriter(lo_FStream);
                lo_StreamWriter.WriteLine("-------------------------------------------------------------------------------");
                lo_StreamWriter.WriteLine("USER LOGIN COMBINATION.." + tcUserlogin);
                lo_StreamWriter.WriteLine("ERROR TITLE.." + tcTitle);
                lo_StreamWriter.WriteLine("ERROR MESSAGE.." + tcMessage);
                lo_StreamWriter.WriteLine("SYSTEM TRACE DETAILS.." + tcStkTrace);
                lo_StreamWriter.WriteLine("SYSTEM NAME.." + lcMachineName);
                lo_StreamWriter.WriteLine("NO OF PROCESSORS.." + lnProcessorCount);
                lo_StreamWriter.WriteLine("OS VERSION.." + lcOsVersion);
                lo_StreamWriter.WriteLine("WORKING SET SPACE.." + lnWorkingSet);
                lo_StreamWriter.WriteLine("IS SHUTTING DOWN.." + (llIsShuttingDown ? "YES" : "NO"));
                lo_StreamWriter.WriteLine("USER NAME.." + lcUserName);
                // The caller's statement text, or an empty string for callers that have none, such
                // as getStockexchangecode.
                lo_StreamWriter.WriteLine("SQL QUERY.." + tcSqlquery);
                // Second working-set line under the same label: the line above uses
                // Environment.WorkingSet and this one the current process's WorkingSet64, both in
                // bytes.
                lo_StreamWriter.WriteLine("WORKING SET SPACE.." + lnWorkingSet64.ToString());

                // The processor values come from registry keys under HKEY_LOCAL_MACHINE, the name and
                // MHz from the first processor's own key.
                // OpenSubKey returns null when a key is missing, and GetValue returns null when a
                // value is missing; a null value is written as an empty placeholder in the
                // formatted lines.
                RegistryKey lo_ProcessNameRegistry = Registry.LocalMachine;
                lo_ProcessNameRegistry = lo_ProcessNameRegistry.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0");
                Object lo_ProcessNameValue = lo_ProcessNameRegistry.GetValue("ProcessorNameString");
                lo_ProcessNameRegistry.Close();
                lo_StreamWriter.WriteLine("NAME OF THE PROCESSOR..{0}", lo_ProcessNameValue);
                // The same processor key is opened a second time for the MHz value; each handle is
                // closed right after its single read.
                RegistryKey lo_ProcessMhzRegistry = Registry.LocalMachine;
                lo_ProcessMhzRegistry = lo_ProcessMhzRegistry.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0");
                Object lo_ProcessMhzValue = lo_ProcessMhzRegistry.GetValue("~MHz");
                lo_ProcessMhzRegistry.Close();
                lo_StreamWriter.WriteLine("MHZ OF THE PROCESSOR..{0}", lo_ProcessMhzValue);

                RegistryKey lo_CentralProcessRegistry = Registry.LocalMachine;
                lo_CentralProcessRegistry = lo_CentralProcessRegistry.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment");
                // Unlike the processor-key reads above, this block and the two after it check both
                // the key and the value for null and skip the line when either is missing.
                if (lo_CentralProcessRegistry != null)
                {
                    object lo_CentralProcessValue = lo_CentralProcessRegistry.GetValue("Processor_Architecture");
                    if (lo_CentralProcessValue != null)
                    {
                        lo_StreamWriter.WriteLine("CENTRAL PROCESSOR ARCHITECTURE..{0}", lo_CentralProcessValue);
                    }
                    lo_CentralProcessRegistry.Close();
                }

                RegistryKey lo_ProcessIdentifierRegistry = Registry.LocalMachine;
                // Reads ControlSet001 rather than CurrentControlSet; the next block opens this
                // same key again for Processor_Architecture.
                lo_ProcessIdentifierRegistry = lo_ProcessIdentifierRegistry.OpenSubKey("SYSTEM\\ControlSet001\\Control\\Session Manager\\Environment");
                if (lo_ProcessIdentifierRegistry != null)
                {
                    object lo_ProcessIdentifierValue = lo_ProcessIdentifierRegistry.GetValue("PROCESSOR_IDENTIFIER");
                    if (lo_ProcessIdentifierValue != null)
                    {
                        lo_StreamWriter.WriteLine("CENTRAL PROCESSOR IDENTIFIER..{0}", lo_ProcessIdentifierValue);
                    }
                    lo_ProcessIdentifierRegistry.Close();
                }

                RegistryKey lo_CentralProcessRegistry32 = Registry.LocalMachine;
                lo_CentralProcessRegistry32 = lo_CentralProcessRegistry32.OpenSubKey("SYSTEM\\ControlSet001\\Control\\Session Manager\\Environment");

                if (lo_CentralProcessRegistry32 != null)
                {
                    object lo_CentralProcessValue32 = lo_CentralProcessRegistry32.GetValue("Processor_Architecture");
                    // The timestamp and closing separator are written only when this value exists,
                    // so without it an entry ends with no date. The next entry's opening separator
                    // still divides the blocks.
                    if (lo_CentralProcessValue32 != null)
                    {
                        lo_StreamWriter.WriteLine("CENTRAL PROCESSOR ARCHITECTURE32..{0}", lo_CentralProcessValue32);
                        lo_StreamWriter.WriteLine("CURRENT DATE AND TIME.." + DateTime.Now.ToString());
                        lo_StreamWriter.WriteLine("-------------------------------------------------------------------------------");
                    }
                    lo_CentralProcessRegistry32.Close();
                }

                // Closing the writer flushes its buffer and closes lo_FStream with it, so the
                // second Close has nothing left to do.
                lo_StreamWriter.Close();
                lo_FStream.Close();
            }
            catch (Exception Exc)
            {
                // A string here, so a trace without line information leaves the number blank
                // rather than showing 0.
                string lcErrLineNo = string.Empty;
                if (Regex.IsMatch(Exc.StackTrace, "line \\d"))
                {
                    if (Regex.Match(Exc.StackTrace, "line").Index > 0)
                    {
                        lcErrLineNo = Regex.Match(Exc.StackTrace, "line (\\d+)").Groups[1].Value;
                    }
                }

                // No log write is attempted from this catch; the failure is visible only through
                // gcErrormessage.
                this.gcErrormessage = "PROCESS ERROR.." + Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name + "," + lcErrLineNo;
            }
        }

        /// <summary>
        /// Builds one of four Oracle queries, chosen by tnAngleselection and tlDerivatives, binds
        /// the parameters that query names, and returns the filled table. It returns null with
        /// gcErrormessage set when gcConn is not open, when a 32-bit process runs on a 64-bit OS,
        /// or when any step throws. tndatasessionid is used only by the end-of-day cash query.
        /// </summary>
        public DataTable Closingmarketrate(int tndatasessionid, Boolean tlDerivatives, int tnAngleselection)
        {
            // Starts empty so that the catch can log whatever statement text was built, or an
            // empty query line if the failure came before any was built.
            String lcSqlstatement = "";
            DataTable loTable;                                  //TABLE OBJECT TO CREATE AN INSTANCE OF DATATABLE CLASS

            try
            {
                // No connection is opened here; the caller must open gcConn first. This early
                // return is the only failure path that leaves the connection as it was.
                if (this.gcConn.State != ConnectionState.Open)
                {
                    gcErrormessage = "Database Connection Was Not Established...";
                    return null;
                }

                // CHECKS WHETHER A 32-BIT PROCESS IS RUNNING ON A 64-BIT OPERATING SYSTEM
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    // This path closes the connection even though no query runs.
                    this.gcErrormessage = "PLEASE RUN OLD LD EXE IN 64-BIT OS";
                    if (this.gcConn.State == ConnectionState.Open)
                    {
                        this.gcConn.Close();
                    }
                    return null;
                }
                else
                {
                    //---------------------------------------------------------
                    //PERFORM THE OPERATION IN ORDINARY FASHION
                    //---------------------------------------------------------
                    //POPULATE TABLE BASED OF RECORDS FROM CLOSINGMARKETRATE 
                    loTable = new DataTable();

                    // Only the value 1 selects the end-of-day queries; any other value, including
                    // 0 or a negative number, falls to the start-of-day queries in the outer else.
                    if (tnAngleselection == 1) //1 IS TOTAL EOD - MD
                    {
                        // The else branch holds the end-of-day derivatives query. It keeps rows
                        // whose MDATE is on or before today: both BETWEEN bounds equal the earlier
                        // of MDATE and TRUNC(SYSDATE), so yesterday's MDATE matches itself, while
                        // tomorrow's gives a range from today to today and drops out. Its CLSTYPE
                        // takes the first true test among completion, escrow, SOD flag and EOD
                        // flag, and is null otherwise. The query also requires MDATE to fall
                        // within FROMDATE to TODATE.
                        if (!tlDerivatives)
                        {
                            // FETCHES THE RECORDS FOR NORMAL EOD PROCESS
                            //----------------------------------------------------//
                            lcSqlstatement = "SELECT EXCH_CTRL_TABLE.EXCHANGECODE EXCHANGE, ";

                            // The exchange code is selected twice under the same alias EXCHANGE, so
                            // ORDER BY names the column itself. The second copy turns B, S and C
                            // into BSE, NSE and CSE and passes any other code through unchanged.
                            lcSqlstatement += "   DECODE(EXCH_CTRL_TABLE.EXCHANGECODE,  " +
                                              "            'B'  , 'BSE'," +
                                              "            'S'  , 'NSE'," +
                                              "            'C'  , 'CSE'," +
                                              "             EXCH_CTRL_TABLE.EXCHANGECODE)  EXCHANGE,";

                            // PROCESSBY is the employee's name parts joined by spaces; Oracle
                            // treats a null part as empty, so a missing middle name leaves two
                            // spaces. If the subquery matched more than one employee row, Oracle
                            // would raise an error that the catch below handles. The EXPOSURE
                            // labels carry 01_ to 09_ prefixes, so the ascending text sort follows
                            // RECORDTYPE order; any other type gives a null EXPOSURE.
                            lcSqlstatement += " EXCHANGE_MARKETRATE.MARKETDATE M_DATE, " +
                                              " EXCHANGE_MARKETRATE.REASONCODE," +

                                              "(SELECT HR_INITIAL_MASTER.INITIAL||' '||HR_INITIAL_MASTER.FNAME||' '||HR_INITIAL_MASTER.MNAME||' '||HR_INITIAL_MASTER.LNAME" +
                                              " FROM HR_INITIAL_MASTER WHERE HR_INITIAL_MASTER.EMPLOYEECODE = PROCESS_LOG.PROCESSBY) PROCESSBY," +


                                              " PROCESS_LOG.PROCESSDATE ," +
                                              " PROCESS_LOG.PROCESSPARAMETER MARKETSTATUS," +
                                              " EXCHANGE_MARKETRATE.RECORDTYPE, " +
                                              " CASE EXCHANGE_MARKETRATE.RECORDTYPE  WHEN 1 THEN '01_CASH'" +
                                              "                                   WHEN 2 THEN '02_EXCHANGEEXPOSURE'" +
                                              "                                   WHEN 3 THEN '03_CATEGORYEXPOSURE'" +
                                              "                                   WHEN 4 THEN '04_COMMONEXPOSURE'" +

                                              "					  WHEN 5 THEN '05_ADHOCEXPOSURE'" +
                                              "					  WHEN 6 THEN '06_POSITIONEXPOSURE'" +
                                              "					  WHEN 7 THEN '07_SHORTSHARELIMIT'" +
                                              "					  WHEN 8 THEN '08_TRADING_LIMIT'" +
                                              "					  WHEN 9 THEN '09_NORMAL_DELIVERY_LTD' " +

                                              "					END EXPOSURE ," +
                                              " EXCHANGE_MARKETRATE.EFFECTIVEDATE ,EXCHANGE_MARKETRATE.LEDGERCLOSINGSTATUS, DATA_SESSION.SESSIONID";

                            // Only the session tndatasessionid of firm gcFirmnumber: its market
                            // rates dated on or after its business date. PROCESS_LOG rows must be
                            // process code 1 and must carry the same date as the market rate.
                            lcSqlstatement = lcSqlstatement +

                            //COMBINATION OF TABLES [EXCH_CTRL_TABLE --> EXCHANGE_MARKETRATE --> PROCESS_LOG -->DATA_SESSION]

                                                   "   FROM EXCH_CTRL_TABLE,EXCHANGE_MARKETRATE, PROCESS_LOG, DATA_SESSION " +
                                                   "  WHERE EXCHANGE_MARKETRATE.MARKETDATE >= DATA_SESSION.BUSINESSDATE" +
                                                   "	  AND EXCHANGE_MARKETRATE.FIRMNUMBER = EXCH_CTRL_TABLE.FIRMNUMBER " +
                                                   "	  AND EXCHANGE_MARKETRATE.EXCHANGESEGMENT = EXCH_CTRL_TABLE.EXCHANGECODE  " +

                                                   "	  AND PROCESS_LOG.FIRMNUMBER 		= EXCH_CTRL_TABLE.FIRMNUMBER 		" +
                                                   "	  AND PROCESS_LOG.EXCHANGEID			= EXCH_CTRL_TABLE.EXCHANGECODE 		" +
                                                   "	  AND PROCESS_LOG.PROCESSDATE			= EXCHANGE_MARKETRATE.MARKETDATE 	" +
                                                   "	  AND PROCESS_LOG.PROCESSCODE = 1									" +
                                                   "	  AND EXCH_CTRL_TABLE.FIRMNUMBER = :FIRMNUMBER" +
                                                   "	  AND DATA_SESSION.SESSIONID = :DATASESSIONID" +
                                                   "   ORDER BY EXCH_CTRL_TABLE.EXCHANGECODE, PROCESSDATE DESC,EXPOSURE ASC			 	   ";
                        }
                        else
                        {
                            //-----------------------------------------------------------------------------------//
                            //FETCHES THE RECORDS FOR DERIVATIVE EOD
                            //-----------------------------------------------------------------------------------//

                            lcSqlstatement = "SELECT EXCH_SCRIPTRATE.FIRMEXCHANGE EXCHANGE, " +
                                             "	CASE WHEN EXCH_USTKXCHGTRATE.COMPLETION_XXXX=1 THEN 'COMPLETED'" +
                                             "    ELSE CASE WHEN EXCH_USTKXCHGTRATE.CAPTURED_ESCROW_FLAG= 1 THEN 'ESCROW'" +
                                             "              ELSE CASE WHEN EXCH_USTKXCHGTRATE.CAPTURED_SOD_FLAG= 'Y' THEN 'SOD'" +
                                             "                        ELSE CASE WHEN EXCH_USTKXCHGTRATE.CAPTURED_EOD_FLAG= 'Y' THEN 'EOD' END" +
                                             "               END END " +
                                             "	END CLSTYPE," +

                                             "	EXCH_USTKXCHGTRATE.SPOT_CLOSING_PRICE CLOSEDRATE, " +
                                             "	EXCH_USTKXCHGTRATE.CONTRACTPWSUFFIX PWSUFFIX, " +
                                             "	EXCH_UFCSTMST.INSTRUMENTCODE INSTRUMENTCODE, " +
                                             "   EXCH_USTKXCHGTRATE.MDATE M_DATE" +

                                             "	FROM EXCH_CTRL_TABLE, EXCH_SCRIPTRATE, EXCH_USTKXCHGTRATE INNER JOIN EXCH_UFCSTMST" +
                                             "    ON EXCH_UFCSTMST.FIRMNUMBER 		= 	EXCH_USTKXCHGTRATE.FIRMNUMBER" +
                                             "	AND EXCH_UFCSTMST.SCRIPCODE 		= 	EXCH_USTKXCHGTRATE.SCRIPCODE" +
                                             "	AND EXCH_UFCSTMST.CONTROLFLAG		= 	EXCH_USTKXCHGTRATE.EXCHANGECODE " +

                                             "	 WHERE EXCH_USTKXCHGTRATE.MDATE BETWEEN (CASE WHEN EXCH_USTKXCHGTRATE.MDATE > TRUNC(SYSDATE) THEN TRUNC(SYSDATE) ELSE  EXCH_USTKXCHGTRATE.MDATE END) AND (CASE WHEN EXCH_USTKXCHGTRATE.MDATE > TRUNC(SYSDATE) THEN TRUNC(SYSDATE) ELSE  EXCH_USTKXCHGTRATE.MDATE END)	" +
                                             "	AND EXCH_USTKXCHGTRATE.FIRMNUMBER = EXCH_CTRL_TABLE.FIRMNUMBER    		     " +
                                             "	AND EXCH_USTKXCHGTRATE.EXCHANGECODE = EXCH_CTRL_TABLE.EXCHANGECODE			     " +
                                             "	AND EXCH_USTKXCHGTRATE.FIRMNUMBER = EXCH_SCRIPTRATE.FIRMNUMBER 	 		     " +
                                             "	AND EXCH_USTKXCHGTRATE.EXCHANGECODE = EXCH_SCRIPTRATE.EXCHANGECODE		     " +
                                             "	AND EXCH_USTKXCHGTRATE.SCRIPCODE = EXCH_SCRIPTRATE.SCRIPCODE			     " +
                                             "	AND EXCH_USTKXCHGTRATE.MDATE BETWEEN 	EXCH_SCRIPTRATE.FROMDATE 			AND EXCH_SCRIPTRATE.TODATE	" +
                                             "	AND EXCH_USTKXCHGTRATE.CONTRACTPWSUFFIX = EXCH_SCRIPTRATE.CONTRACTPWSUFFIX   	" +
                                             "	AND EXCH_USTKXCHGTRATE.MDATE = EXCH_SCRIPTRATE.MDATE 				 		    " +
                                             "	order by EXCH_USTKXCHGTRATE.SCRIPCODE";
                        }
                    }//ENDIF *** END OF EOD METHOD ***
                    else
                    {
                        // -----------------------------------------------------------------------------
                        //BEGINNING OF SOD METHOD
                        //FETCHES THE RECORDS FOR NORMAL SOD PROCESS
                        // -----------------------------------------------------------------------------
                        if (!tlDerivatives)
                        {
                            // Start-of-day cash returns only today's rates for the firm. TYPE is
                            // OPEN PRICE for RATETYPE 1, CALL AUCTION PRICE for 2, and null
                            // otherwise, and the DATE alias is quoted because DATE is an Oracle
                            // reserved word. The derivatives query in the else uses the same date
                            // rule as its end-of-day counterpart but filters on :FIRMNUMBER, skips
                            // the FROMDATE to TODATE check, and has no ORDER BY, so its row order
                            // is not fixed.
                            lcSqlstatement = "SELECT EXCH_CTRL_TABLE.EXCHANGECODE EXCHANGE," +
                                             "	 CASE EXCHANGE_MARKETRATE.RATETYPE WHEN 1 THEN 'OPEN PRICE'" +
                                             "                 			 WHEN 2 THEN 'CALL AUCTION PRICE' END AS TYPE," +
                                             "	 EXCHANGE_MARKETRATE.RATE,EXCHANGE_MARKETRATE.MARKETDATE \"DATE\",EXCHANGE_MARKETRATE.RATETYPE" +
                                             "	 FROM EXCH_CTRL_TABLE,EXCHANGE_MARKETRATE" +
                                             "	 WHERE EXCH_CTRL_TABLE.FIRMNUMBER = :FIRMNUMBER" +
                                             "		 AND EXCHANGE_MARKETRATE.MARKETDATE = TRUNC (SYSDATE)" +
                                             "		 AND EXCHANGE_MARKETRATE.FIRMNUMBER = EXCH_CTRL_TABLE.FIRMNUMBER" +
                                             "		 AND EXCHANGE_MARKETRATE.EXCHANGESEGMENT = EXCH_CTRL_TABLE.EXCHANGECODE";
                        }
                        else
                        {
                            // -----------------------------------------------------------------------------
                            // BEGINNING OF DERIVATIVE SOD METHOD
                            // FETCHES THE RECORDS FOR DERIVATIVE SOD PROCESS
                            // -----------------------------------------------------------------------------

                            lcSqlstatement = "SELECT EXCH_SCRIPTRATE.FIRMEXCHANGE EXCHANGE, " +
                                             "	CASE WHEN EXCH_USTKXCHGTRATE.COMPLETION_XXXX=1 THEN 'COMPLETED'" +
                                             "    ELSE CASE WHEN EXCH_USTKXCHGTRATE.CAPTURED_ESCROW_FLAG= 1 THEN 'ESCROW'" +
                                             "	 WHEN EXCH_USTKXCHGTRATE.CAPTURED_SOD_FLAG= 'Y' THEN 'SOD'" +
                                             "   WHEN EXCH_USTKXCHGTRATE.CAPTURED_EOD_FLAG= 'Y' THEN 'EOD' END END CLSTYPE," +
                                             "	EXCH_USTKXCHGTRATE.SPOT_CLOSING_PRICE CLOSEDRATE, " +
                                             "	EXCH_USTKXCHGTRATE.CONTRACTPWSUFFIX PWSUFFIX, " +
                                             "	EXCH_UFCSTMST.INSTRUMENTCODE INSTRUMENTCODE, " +
                                             "  EXCH_USTKXCHGTRATE.MDATE M_DATE" +
                                             "	FROM EXCH_CTRL_TABLE, EXCH_SCRIPTRATE, EXCH_USTKXCHGTRATE INNER JOIN EXCH_UFCSTMST" +
                                             "	ON EXCH_UFCSTMST.FIRMNUMBER 		= 	EXCH_USTKXCHGTRATE.FIRMNUMBER" +
                                             "	AND EXCH_UFCSTMST.SCRIPCODE 		= 	EXCH_USTKXCHGTRATE.SCRIPCODE" +
                                             "	AND EXCH_UFCSTMST.CONTROLFLAG		= 	EXCH_USTKXCHGTRATE.EXCHANGECODE " +
                                             "	WHERE EXCH_CTRL_TABLE.FIRMNUMBER = :FIRMNUMBER" +
                                             "	 AND EXCH_USTKXCHGTRATE.MDATE BETWEEN (CASE WHEN EXCH_USTKXCHGTRATE.MDATE > TRUNC(SYSDATE) THEN TRUNC(SYSDATE) ELSE  EXCH_USTKXCHGTRATE.MDATE END) AND (CASE WHEN EXCH_USTKXCHGTRATE.MDATE > TRUNC(SYSDATE) THEN TRUNC(SYSDATE) ELSE  EXCH_USTKXCHGTRATE.MDATE END)	" +
                                             "	 AND EXCH_USTKXCHGTRATE.FIRMNUMBER = EXCH_CTRL_TABLE.FIRMNUMBER" +
                                             "	 AND EXCH_USTKXCHGTRATE.EXCHANGECODE = EXCH_CTRL_TABLE.EXCHANGECODE" +
                                             "	 AND EXCH_USTKXCHGTRATE.FIRMNUMBER = EXCH_SCRIPTRATE.FIRMNUMBER" +
                                             "	 AND EXCH_USTKXCHGTRATE.EXCHANGECODE = EXCH_SCRIPTRATE.EXCHANGECODE" +
                                             "	 AND EXCH_USTKXCHGTRATE.SCRIPCODE = EXCH_SCRIPTRATE.SCRIPCODE" +
                                             "	 AND EXCH_USTKXCHGTRATE.CONTRACTPWSUFFIX = EXCH_SCRIPTRATE.CONTRACTPWSUFFIX" +
                                             "	 AND EXCH_USTKXCHGTRATE.MDATE = EXCH_SCRIPTRATE.MDATE";
                        }
                    }//ENDIF
                }//ENDIF *** END OF MEMORY OPERATING METHOD  

                // moDataadapter is replaced on each call. ODP.NET binds parameters by position
                // unless BindByName is set, so they must be added in the order their placeholders
                // appear in the statement.
                moDataadapter = new OracleDataAdapter(lcSqlstatement, gcConn);
                // Every statement but the end-of-day derivatives one contains the :FIRMNUMBER
                // placeholder, and the end-of-day cash one :DATASESSIONID after it; each parameter
                // is bound only where its placeholder is.
                if (tnAngleselection != 1 || !tlDerivatives)
                {
                    // A null gcFirmnumber is sent as DBNull. The comparison
                    // EXCH_CTRL_TABLE.FIRMNUMBER = NULL is never true in Oracle, so the
                    // queries then return no rows.
                    moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", (object)gcFirmnumber ?? DBNull.Value));
                }
                // DATASESSIONID is added after FIRMNUMBER because :DATASESSIONID comes later in
                // the end-of-day cash statement; reversing the two Add calls would swap the
                // values.
                if (tnAngleselection == 1 && !tlDerivatives)
                {
                    moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("DATASESSIONID", tndatasessionid));
                }
                // Fill runs the query and appends the rows to loTable. gcConn is already open
                // here, so Fill leaves it open.
                moDataadapter.Fill(loTable);
                // Set even when no rows come back, e.g. "SUCCESSFULLY FETCHED 0"; a caller detects
                // failure from the null return, not from this message.
                gcErrormessage = "SUCCESSFULLY FETCHED " + loTable.Rows.Count.ToString();

                // The connection is closed on success too, so every call after this one needs
                // gcConn reopened.
                if (this.gcConn.State == ConnectionState.Open)
                {
                    this.gcConn.Close();
                }
                return loTable;
            }
            catch (Exception lo_Exc)
            {
                // Same line-number extraction as in getStockexchangecode: 0 when the trace has no
                // line information.
                int lnErrorLineNo = 0;
                if (Regex.IsMatch(lo_Exc.StackTrace, "line \\d"))
                {
                    if (Regex.Match(lo_Exc.StackTrace, "line").Index > 0)
                    {
                        lnErrorLineNo = Convert.ToInt32(Regex.Match(lo_Exc.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                this.gcErrormessage = "PROCESS ERROR.." + lo_Exc.Message + Environment.NewLine + "ERROR LINE NO.." + MethodBase.GetCurrentMethod().Name + "," + lnErrorLineNo;

                // Logs the statement text, the firm number and a fixed user login of UNKNOWN, with
                // the formatted message passed as the error title. The log is written before the
                // connection is closed.
                WriteToErrorLog("CLOSINGMARKETRATE", lo_Exc.StackTrace, gcErrormessage, gcFirmnumber, "UNKNOWN", lcSqlstatement);
                if (this.gcConn.State == ConnectionState.Open)
                {
                    this.gcConn.Close();
                }
                return null;
            }
        }
    }
    //---------------------- END OF LD CLASS LIBRARY ------------------------//
}
