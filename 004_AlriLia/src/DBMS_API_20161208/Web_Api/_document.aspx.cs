/*
 * Serves a web API page that reads a MODE value, runs the matching handler and answers through
 * xmlCmd with an OK or FAIL reply. Page_Load builds the customer, item, document, stamp and tax
 * invoice helpers on the page's shared SQL connection and settings, then doExecuteCommand calls
 * one proc method per mode. Most handlers read request values from m_hParamData, default a blank
 * buy_gubn to "0", call a helper, pass each ProcReturnInfo through doCheckError before using its
 * ReturnValue, and reply with DataTables, DataRows, hashtables or raw XML text. The multi list and
 * select handlers first re-check stale send states against a MySQL database and an HTTP agent, and
 * may read their data a second time. The helpers live for one request and are disposed in
 * Page_Load's finally block.
 */
#pragma warning disable 1591

namespace DRABETRO.AlriLia.Application.Web.Api
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Net;
    using System.Text;

    using DRABETRO.CommonLibrary;
    using DRABETRO.AlriLia.ClassLibrary;

    using MySql.Data.MySqlClient;

    /// <summary>
    /// Page class derived from basePage; members used here but not declared in this class, such as
    /// sqlConn, m_sMODE, m_hParamData, m_sSinchNo, m_sApiReqGubn, xmlCmd, userinfo, function, auth
    /// and doCheckError, come from basePage or its bases.
    /// </summary>
    public class _document : basePage
    {
        /// <summary>
        /// Party helper used to look up a party by registration number and then insert or update it
        /// before a document is written.
        /// </summary>
        private clsCustomer customer;
        /// <summary>
        /// Shares the page's connection and is disposed in Page_Load; item rows themselves are
        /// parsed through clsItem's static methods.
        /// </summary>
        private clsItem item;
        /// <summary>
        /// Main document helper: state lookups, inserts, updates, cancels, sends, XML building and
        /// image building all go through it.
        /// </summary>
        private clsDocument document;
        /// <summary>
        /// Stamp helper whose GetStamp result supplies the stamp value passed to each preview image
        /// builder in procGETIMG.
        /// </summary>
        private clsStamp stamp;
        /// <summary>
        /// Receives the subscriber number as its first constructor argument, unlike the document
        /// helper, which gets it through m_SinchNo after construction.
        /// </summary>
        private clsTaxInvoice taxinvoice;

        /// <summary>
        /// Set by the first list or select handler that re-reads its data after an agent re-query;
        /// because it is never reset, that re-read happens at most once per page instance.
        /// </summary>
        private bool bMULTILIST = false;

        /// <summary>
        /// Request entry point: logs the request, builds the helpers, runs the handler for the
        /// requested mode and turns any other exception into a FAIL reply carrying the exception
        /// text.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Logging comes before any setup, so a request is logged even when a later step
                // throws.
                WriteRequestLog("_document.aspx");

                this.SetDefaultData();

                // All helpers are handed the same sqlConn, so their queries for this request share
                // one connection.
                customer = new clsCustomer(this.sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);
                item = new clsItem(this.sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);
                // Besides the shared connection the document helper receives master database,
                // site, agent, image path, mail, SMTP, log, script and timeout settings from
                // Settings.
                document = new clsDocument(this.sqlConn, Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.SiteUrl, Settings.NtsId,
                                           Settings.NtsAgentUrl, Settings.TaxTmpImgPath, Settings.IsWritingEventLog, Settings.MailTemplatePath, Settings.UserDbTimeout, Settings.SmtpHost, Settings.SmtpUserName,
                                           Settings.SmtpUserPwd, Settings.LogFilePath, Settings.CreateTableScriptFile, Settings.SpScriptFilePath, Settings.DbSelectYn, Settings.DbSelectId, Settings.MailAgentUrl,
                                           Settings.DbCommandTimeout);
                stamp = new clsStamp(this.sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);
                // The subscriber number is set on the document helper after construction; several
                // handlers also pass m_sSinchNo to its methods explicitly.
                document.m_SinchNo = this.m_sSinchNo;

                // Built with the same kinds of settings as the document helper, in a different
                // argument order.
                taxinvoice = new clsTaxInvoice(this.m_sSinchNo, this.sqlConn, Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.MailTemplatePath, Settings.SiteUrl, Settings.IsWritingEventLog, Settings.UserDbTimeout, Settings.SmtpHost, Settings.SmtpUserName,
                                               Settings.SmtpUserPwd, Settings.LogFilePath, Settings.CreateTableScriptFile, Settings.SpScriptFilePath, Settings.DbSelectYn, Settings.DbSelectId, Settings.NtsId, Settings.NtsAgentUrl, Settings.MailAgentUrl, Settings.DbCommandTimeout);

                // Dispatch happens only after every helper is assigned, so handlers use customer,
                // document and stamp without null checks.
                doExecuteCommand();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // 쓰레드 종료에 대한 예외는 무시한다.
            }
            catch (Exception ex)
            {
                // Any other exception is answered with FAIL, the exception message, an empty data
                // list and no extra XML text.
                ArrayList DataSetList = new ArrayList();

                // Throughout the page sendResponse takes status, message, data list and raw XML
                // text in that order.
                xmlCmd.sendResponse("FAIL", ex.Message, DataSetList, "");
            }
            finally
            {
                // Each helper is tested for null because an exception during construction leaves
                // the later fields unassigned.
                if (stamp != null) stamp.DisposeClass();
                if (document != null) document.DisposeClass();
                if (item != null) item.DisposeClass();
                if (customer != null) customer.DisposeClass();
            }
        }

        /// <summary>
        /// Maps the MODE value to a handler. Matching uses the trimmed, upper-cased value, so "
        /// select" and "Select" both reach procSELECT. A name with the _C suffix reaches the same
        /// handler as the plain name, and the handler is not told which one arrived.
        /// </summary>
        private void doExecuteCommand()
        {
            // There is no default branch: an unknown mode calls no handler and this method writes
            // no reply for it.
            switch (this.m_sMODE.Trim().ToUpper())
            {
                case "MULTILIST":
                case "MULTILIST_C":
                    procMULTILIST();
                    break;

                case "SINGLELIST":
                case "SINGLELIST_C":
                    procSINGLELIST();
                    break;

                case "SIMPLELIST":
                case "SIMPLELIST_C":
                    procSIMPLELIST();
                    break;

                case "ITEMS":
                case "ITEMS_C":
                    procITEMS();
                    break;

                case "SELECT":
                case "SELECT_C":
                    procSELECT(false);
                    break;

                // SELECTX differs from SELECT only by wrapping the ITEMS elements of the reply in
                // an ITEMSLIST element.
                case "SELECTX":
                case "SELECTX_C":
                    procSELECT(true);
                    break;

                case "INSERT":
                case "INSERT_C":
                    procINSERT();
                    break;

                // INSERT_NTS and INSERT_MAIL, like several modes below, have no _C variant.
                case "INSERT_NTS":
                    procINSERT_NTS();
                    break;

                case "INSERT_MAIL":
                    procINSERT_MAIL();
                    break;

                case "UPDATE":
                case "UPDATE_C":
                    procUPDATE();
                    break;

                // The SENDDELETE and DELETE families run the same cancel-and-notify handler; only
                // FDELETE calls document.Delete.
                case "SENDDELETE":
                case "SENDDELETE_C":
                case "DELETE":
                case "DELETE_C":
                    procSENDDELETE();
                    break;

                case "FDELETE":
                    procFDELETE();
                    break;

                case "SEND":
                case "SEND_C":
                    procSEND();
                    break;


                case "GETIMG":
                    procGETIMG();
                    break;

                case "DELIMG":
                    procDELIMG();
                    break;

                case "GETXML":
                    procGETXML();
                    break;

                case "GETXML2":
                case "GETXML2_C":
                    procGETXML2();
                    break;

                case "GETXMLLIST":
                case "GETXMLLIST_C":
                    procGETXMLLIST();
                    break;

                case "PRINT":
                case "PRINT_C":
                    procPRINT();
                    break;

                case "PRINTOUT":
                case "PRINTOUT_C":
                    procPRINTOUT();
                    break;

                case "PRINTOUT_ACCKEY":
                    procPRINTOUT_ACCKEY();
                    break;

                case "ACCEPT":
                case "ACCEPT_C":
                    procACCEPT();
                    break;

                case "ACCEPT_ACCKEY":
                    procACCEPT_ACCKEY();
                    break;

                case "CONFIRM":
                case "CONFIRM_C":
                    procCONFIRM();
                    break;

                case "REJECT":
                case "REJECT_C":
                    procREJECT();
                    break;

                case "REJECT_ACCKEY":
                    procREJECT_ACCKEY();
                    break;

                case "AGREEMENT":
                case "AGREEMENT_C":
                    procAGREEMENT();
                    break;

                case "AGREEMENT_ACCKEY":
                    procAGREEMENT_ACCKEY();
                    break;

                case "DOWNLOAD":
                    procDOWNLOAD();
                    break;

                case "GETPROVIDER":
                    procGETPROVIDER();
                    break;

                // UPDATESIGNATURE and DOCSIGN are accepted but call nothing, so no reply is
                // written by this page for them.
                case "UPDATESIGNATURE":
                case "DOCSIGN":
                    break;

                case "DOCDELETE":
                    procDOCDELETE();
                    break;

                case "GETOKFAILMSG":	
                    procGETOKFAILMSG();
                    break;

                case "SUBTRACTVOLUME":
                    procSUBTRACTVOLUME();
                    break;

                case "GETSENDERINFO":
                    procGETSENDERINFO();
                    break;

                case "GETSENDERINFO_ACCKEY":
                    procGETSENDERINFO_ACCKEY();
                    break;

                // Both modify-flag modes go through this.auth rather than the document helper.
                case "GETAPIDOCMODIFYYN":
                    GetApiDocModifyYn();
                    break;

                case "GETDOCSTATE":
                    procGETDOCSTATE();
                    break;

                case "GETDOCSTATE_ACCKEY":
                    procGETDOCSTATE_ACCKEY();
                    break;

                case "SETAPIDOCMODIFYYN":
                    SetApiDocModifyYn();
                    break;

                case "INSERTATTACHFILE":
                    procINSERTATTACHFILE();
                    break;

                case "INSERTATTACHFILELIST":
                    procINSERTATTACHFILELIST();
                    break;

                case "SELECTATTACHFILE":
                    procSELECTATTACHFILE();
                    break;

                case "SELECTATTACHFILE_ACCKEY":
                    procSELECTATTACHFILE_ACCKEY();
                    break;

                case "DELETEATTACHFILE":
                    procDELETEATTACHFILE();
                    break;

                case "UPDATETAXASPEMAIL":
                    procUPDATETAXASPEMAIL();
                    break;

                case "RESETAPPROVALSTATE":
                    procRESETAPPROVALSTATE();
                    break;
            }
        }

        /// <summary>
        /// Returns a page of documents plus their total count. Before replying it copies the four
        /// send-state columns of every row, lets GetReStatefromNTSAgent query the agent for stale
        /// rows, and reads the list once more if any submit ID was found.
        /// </summary>
        private void procMULTILIST()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            // A blank buy_gubn is stored back as "0" so every later call in the handler sees the
            // same value.
            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // The count is read before the list and kept as text; it is not read again when the
            // list is re-fetched below.
            pr = document.GetTotalCount(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData);
            doCheckError(ref pr);
            string sTotalCount = pr.ReturnValue.ToString();

            pr = document.GetList(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData);
            doCheckError(ref pr);

            try
            {
                // The state columns are copied into a separate four-column table so the re-query
                // step works on plain strings and never touches the list table itself.
                DataTable DT_State = new DataTable("SendState");
                // A newly created DataTable has no columns, so this branch always adds them.
                if (DT_State.Columns.Count <= 0)
                {
                    DT_State.Columns.Add("NTS_return_state", typeof(string));
                    DT_State.Columns.Add("NTS_create_time", typeof(string));
                    DT_State.Columns.Add("NTS_refsubmit_id", typeof(string));
                    DT_State.Columns.Add("MST_issue_id", typeof(string));
                }
                // ReturnValue is used as a DataTable holding all four state columns; a missing
                // column makes the row indexer throw, which the catch below reports.
                foreach (DataRow row in (pr.ReturnValue as DataTable).Rows)
                {
                    DataRow NewRow = DT_State.NewRow();
                    NewRow["NTS_return_state"] = "";
                    // The DataRow indexer returns DBNull.Value rather than null, so this test
                    // passes for database nulls, and DBNull.ToString yields an empty string.
                    if (row["NTS_return_state"] != null)
                    {
                        NewRow["NTS_return_state"] = row["NTS_return_state"].ToString();
                    }
                    NewRow["NTS_create_time"] = "";
                    if (row["NTS_create_time"] != null)
                    {
                        NewRow["NTS_create_time"] = row["NTS_create_time"].ToString();
                    }
                    NewRow["NTS_refsubmit_id"] = "";
                    if (row["NTS_refsubmit_id"] != null)
                    {
                        NewRow["NTS_refsubmit_id"] = row["NTS_refsubmit_id"].ToString();
                    }
                    NewRow["MST_issue_id"] = "";
                    if (row["MST_issue_id"] != null)
                    {
                        NewRow["MST_issue_id"] = row["MST_issue_id"].ToString();
                    }
                    DT_State.Rows.Add(NewRow);
                }

                List<string> SubmitList = new List<string>();
                // Fills SubmitList with distinct submit IDs for stale rows and calls the agent for
                // each of them.
                this.GetReStatefromNTSAgent(SubmitList, DT_State);
                EventLog.WriteEntry("AlriLiaApi_MULTILIST_ReQuery", "SubmitList.Count> " + SubmitList.Count);
                // A non-empty list means at least one row qualified; the list is then read again,
                // but only once per page because bMULTILIST stays set.
                if (SubmitList.Count > 0 && !bMULTILIST)
                {
                    bMULTILIST = true;

                    pr = document.GetList(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData);
                    doCheckError(ref pr);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure in the re-query, including an unparsable NTS_create_time, becomes an
                // error result whose message starts with the agent-state prefix.
                pr.IsError = true;
                pr.ReturnMessage = "NTSAgent API 상태값 갱신처리 오류발생\r\n" + ex.Message.ToString();
                doCheckError(ref pr);
            }

            // Whichever GetList result is in pr last becomes the reply table, renamed so its
            // element is called document.
            DataTable DT_Document = pr.ReturnValue as DataTable;
            DT_Document.TableName = "document";

            drabetroHashtable hTotalCount = new drabetroHashtable();
            // The count from the first query goes out under total_count after the table.
            hTotalCount.Add("total_count", sTotalCount);

            DataSetList.Add(DT_Document);
            DataSetList.Add(hTotalCount);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Selects rows that have a non-empty create time, a return state of "1" or "2" and an age
        /// of at least 12 hours, collects submit IDs for them from the row and from the agent's
        /// MySQL database, then calls the agent once per distinct ID. It always returns true;
        /// lookup and call failures are handed to doCheckError, while a date parse error leaves the
        /// method.
        /// </summary>
        private bool GetReStatefromNTSAgent(List<string> SubmitList, DataTable DT_State)
        {
            // Read once so every row is aged against the same instant.
            System.DateTime currentAgentTime = System.DateTime.Now;

            foreach (DataRow row in DT_State.Rows)
            {
                string NTS_return_state = "";
                if (row["NTS_return_state"] != null)
                {
                    NTS_return_state = row["NTS_return_state"].ToString();
                }

                string NTS_create_time = "";
                if (row["NTS_create_time"] != null)
                {
                    NTS_create_time = row["NTS_create_time"].ToString();
                }
                // && binds tighter than ||, so this reads as a non-empty create time together with
                // state "2", or a non-empty create time together with state "1".
                if (NTS_create_time != "" && NTS_return_state == "2" || NTS_create_time != "" && NTS_return_state == "1")
                {
                    // Convert.ToDateTime parses with the current culture; text it cannot parse
                    // throws FormatException, which nothing inside this method catches.
                    TimeSpan dateDiff = currentAgentTime - Convert.ToDateTime(NTS_create_time);
                    // Days > 0 or Hours >= 12 means an age of at least 12 hours: 11h59m gives Days
                    // 0, Hours 11 and is skipped, 12h05m qualifies through Hours, and 1d02h
                    // qualifies through Days. A create time in the future gives negative parts and
                    // is skipped.
                    if (dateDiff.Days > 0 || (dateDiff.Hours >= 12))
                    {
                        EventLog.WriteEntry("AlriLiaApi_MULTILIST_ReQuery", "dateDiff.6Hours> " + dateDiff.Hours + " MST_issue_id>" + row["MST_issue_id"]);
                        // 1. 매출자 NTSAgent에 NTS_refsubmit_id로 재조회
                        string NTS_refsubmit_id = "";
                        if (row["NTS_refsubmit_id"] != null && row["NTS_refsubmit_id"].ToString() != "")
                        {
                            NTS_refsubmit_id = row["NTS_refsubmit_id"].ToString();
                        }
                        // A blank reference submit ID is not added, and add keeps the list free of
                        // duplicates.
                        if (NTS_refsubmit_id.Trim() != "")
                        {
                            add(SubmitList, NTS_refsubmit_id);
                        }
                        // 2. NTSAgent Server 검색하여 가져오기
                        try
                        {
                            string MST_issue_id = "";
                            // As above, the null test does not filter DBNull; it becomes an empty
                            // string and the next check skips it.
                            if( row["MST_issue_id"] != null )
                            { 
                                MST_issue_id = row["MST_issue_id"].ToString();
                            }
                            if (MST_issue_id != null && MST_issue_id != "")
                            {
                                EventLog.WriteEntry("AlriLiaApi_MULTILIST_ReQuery", "FindNTSAgentSubmitID>issueID> " + MST_issue_id);
                                // Searches the agent database by issue ID and appends any further
                                // submit IDs to the same list.
                                FindNTSAgentSubmitID(SubmitList, MST_issue_id );
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Lookup failures reach doCheckError with the message filled in;
                            // IsError is not set on this result.
                            ProcReturnInfo pr = new ProcReturnInfo();
                            pr.ReturnMessage = "NTSAgent API 상태값 NTSAgent Server 검색중 오류발생\r\n" + ex.Message.ToString();
                            doCheckError(ref pr);
                        }
                    }
                }
            }

            //3. NTSAgent API xml 값 조회
            for (int i = 0; i < SubmitList.Count; i++)
            {
                // Every ID in the list is distinct by now, so the agent is called at most once per
                // submit ID in this request.
                string submitID = SubmitList[i].ToString();
                if (submitID != null && submitID != "" )
                {
                    EventLog.WriteEntry("AlriLiaApi_MULTILIST_ReQuery", "NTSAgentSubmitID Call> " + submitID);
                    NTSAgentSubmitID(submitID);
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up, in the agent's MySQL database, the submit IDs of the tax invoice package that
        /// holds the given issue ID, and appends each non-blank one to SubmitList. Exceptions leave
        /// the method and are caught by the caller.
        /// </summary>
        private bool FindNTSAgentSubmitID(List<string> SubmitList, string issueID )
        {
            StringBuilder sbQuery = new StringBuilder();
            // ifnull turns a NULL submitID into an empty string, which the loop below skips.
            sbQuery.AppendLine("select ifnull(submitID,'') as submitID ");
            sbQuery.AppendLine("from submit ");
			// The inner select must yield at most one package ID; if several taxinvoice rows share
			// the issueID, MySQL rejects the comparison because the subquery returns more than one
			// row.
			sbQuery.AppendLine("where taxinvoicepackageid = (select a.taxInvoicePackageID ");
			sbQuery.AppendLine("from ");
			sbQuery.AppendLine("( ");
			sbQuery.AppendLine("	select taxInvoicePackageID ");
			sbQuery.AppendLine("	from taxinvoice   ");
			sbQuery.AppendLine("	where issueID=@issueID ");
			sbQuery.AppendLine(") as a) ");

            // getMysqlConnect returns null when building the connection failed, and CreateCommand
            // on null then throws.
            MySqlConnection conn = getMysqlConnect();
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = sbQuery.ToString();
            // The issue ID is bound as a parameter rather than placed in the SQL text.
            cmd.Parameters.AddWithValue("@issueID", issueID);
            conn.Open();
            MySqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                string submitID = "";
                // HasRows is already true inside a successful Read, so the IsDBNull test on column
                // 0 is the check that filters values.
                if (!rdr.IsDBNull(0) && rdr.HasRows && rdr["submitID"] != null)
                {
                    submitID = rdr["submitID"].ToString();
                }
                if (submitID.Trim().Length > 0)
                {
                    EventLog.WriteEntry("AlriLiaApi_MULTILIST_ReQuery", "ERROR FindNTSAgentSubmitID> " + submitID);
                    add(SubmitList, submitID);
                }
            }
            conn.Close();
            return true;
        }

        /// <summary>
        /// Reports whether a host name or address resolves to a loopback address or to one of this
        /// machine's own addresses; for example "localhost" resolves to a loopback address and
        /// returns true. A DNS failure or any other exception makes it return false.
        /// </summary>
        public static bool IsLocalIpAddress(string host)
        {
            try
            {
                // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        // IPAddress.Equals compares address family and bytes, so an IPv4 address
                        // never matches an IPv6 one here.
                        if (hostIP.Equals(localIP)) return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Completion handler in the shape of WebClient.DownloadStringCompleted: on success it
        /// parses the downloaded text as XML and reads its first node as text; a parse failure is
        /// handed to doCheckError.
        /// </summary>
        private void HttpsCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // Result is read only when Error is null, because WebClient throws from Result
                // after a failed download.
                if (e.Error == null)
                {
                    var result = System.Xml.Linq.XDocument.Parse(e.Result, System.Xml.Linq.LoadOptions.None);
                    var res1 = result.FirstNode.ToString();
                }
            }
            catch (System.Exception ex)
            {
                ProcReturnInfo pr = new ProcReturnInfo();
                pr.ReturnMessage = "NTSAgent API 상태값갱신중 오류발생\r\n" + ex.Message.ToString();
                doCheckError(ref pr);
            }
        }

        /// <summary>
        /// Asks the agent's HTTP result endpoint about one submit ID and writes the response body
        /// to the event log; nothing is returned or stored.
        /// </summary>
        private void NTSAgentSubmitID(string submitid)
        {
            try
            {
                String QurRootUrl = "http://ntsagent.example:8090/";
                // The submit ID is placed into the query string as given; a submit ID of S100
                // yields the query submitId=S100.
                String request2 = string.Format(QurRootUrl + "NTSAgent/action/taxinvoice/result.drabetro?submitId={0}", submitid);
                HttpWebRequest okRequest2 = (HttpWebRequest)WebRequest.Create(request2);
                // Redirects are not followed, so the response comes from the first server that
                // answers.
                okRequest2.AllowAutoRedirect = false;
                // A non-success status makes GetResponse throw a WebException, which lands in the
                // outer catch.
                HttpWebResponse okResponse = (HttpWebResponse)okRequest2.GetResponse();
                try
                {
                    string tmpString = null;
                    // The text encoding comes from the response's charset; a name GetEncoding does
                    // not know throws, the inner catch swallows it, and nothing is logged for that
                    // call.
                    System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(okResponse.CharacterSet);
                    using (var reader = new System.IO.StreamReader(okResponse.GetResponseStream(), encoding))
                    {
                        tmpString = reader.ReadToEnd();
                    }
                    EventLog.WriteEntry("AlriLiaApi_MULTILIST_ReQuery", "NTSAgentSubmitID XML>\n" + tmpString.ToString());
                }
                catch { }
                okRequest2 = null;
                // The response is closed after the body is read, whether or not reading it failed.
                okResponse.Close();
            }
            catch (System.Exception ex)
            {
                // Call failures reach doCheckError with the message filled in; IsError is not set
                // here.
                ProcReturnInfo pr = new ProcReturnInfo();
                pr.ReturnMessage = "NTSAgent API 상태값 호출중 오류발생\r\n" + ex.Message.ToString();
                doCheckError(ref pr);
            }
        }

        /// <summary>
        /// Builds an unopened MySqlConnection from the NtsAgentMySql connection string in the
        /// application configuration; callers open and close it.
        /// </summary>
        private MySqlConnection getMysqlConnect()
        {
            // If that entry is missing, the ConnectionStrings indexer returns null and reading
            // ConnectionString throws here, outside the try block.
            string constr = System.Configuration.ConfigurationManager.ConnectionStrings["NtsAgentMySql"].ConnectionString;
            MySqlConnection conn = null;
            try
            {
                // The constructor parses the string; a malformed one throws, is reported with
                // IsError set, and null is returned.
                conn = new MySqlConnection(constr);
            }
            catch (System.Exception ex)
            {
                // Show any error message.
                ProcReturnInfo pr = new ProcReturnInfo();
                pr.IsError = true;
                pr.ReturnMessage = "MySqlConnection 오류발생\r\n" + ex.Message.ToString();
                doCheckError(ref pr);
            }
            return conn;
        }

        /// <summary>
        /// Appends str only if an equal string is not already present, keeping the list distinct in
        /// insertion order. The comparison is ordinal and case-sensitive: with ["A1"], adding "A1"
        /// leaves the list unchanged while adding "a1" appends it.
        /// </summary>
        private void add(List<string> SubmitList, string str)
        {
            bool bFind = false;
            for (int i = 0; i < SubmitList.Count; i++)
            {
                if (SubmitList[i].ToString().Equals(str))
                {
                    bFind = true;
                    break;
                }
            }
            if (!bFind)
            {
                SubmitList.Add(str);
            }
        }

        /// <summary>
        /// Returns the history rows for the requested buy_gubn and parameters as one table named
        /// history; no agent re-query is made.
        /// </summary>
        private void procSINGLELIST()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetHistory(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData);
            doCheckError(ref pr);

            DataTable DT_History = pr.ReturnValue as DataTable;
            DT_History.TableName = "history";

            DataSetList.Add(DT_History);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Like the multi list, but reads through GetDetailsList, names the table layer_document,
        /// returns the count under document_total_count and skips the agent re-query.
        /// </summary>
        private void procSIMPLELIST()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetTotalCount(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData);
            doCheckError(ref pr);
            string sTotalCount = pr.ReturnValue.ToString();

            pr = document.GetDetailsList(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData);
            doCheckError(ref pr);

            DataTable DT_Document = pr.ReturnValue as DataTable;
            DT_Document.TableName = "layer_document";

            drabetroHashtable hTotalCount = new drabetroHashtable();
            hTotalCount.Add("document_total_count", sTotalCount);

            DataSetList.Add(DT_Document);
            DataSetList.Add(hTotalCount);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Returns the item rows of one document as hand-built XML rather than through the data
        /// list: one ITEMS element per row, holding one element per column.
        /// </summary>
        private void procITEMS()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // The dockey value is used whole; it is not split on commas as in procSELECT.
            pr = document.GetItems(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("dockey"));
            doCheckError(ref pr);

            DataTable DT_Items = pr.ReturnValue as DataTable;

            StringBuilder sbData = new StringBuilder();

            foreach (DataRow row in DT_Items.Rows)
            {
                sbData.Append("   <ITEMS>\n");

                for (int i = 0; i < row.Table.Columns.Count; i++)
                {
                    // Element names are the trimmed column names: a column item_name with value
                    // Pen becomes <item_name><![CDATA[Pen]]></item_name>.
                    string sColName = row.Table.Columns[i].ColumnName.Trim();
                    string sContents = row[i].ToString();

                    sbData.Append("<" + sColName + "><![CDATA[" + sContents + "]]></" + sColName + ">\n");
                }

                sbData.Append("   </ITEMS>\n");
            }

            // The data list is null and the built text goes out as the raw XML part of the reply.
            xmlCmd.sendResponse("OK", "", null, sbData.ToString());
        }

        /// <summary>
        /// Returns one document's detail: its master row with item columns added, its state row,
        /// and XML text holding consignor fields and item rows. It first runs the same stale-state
        /// agent re-query as the multi list and, if a submit ID was found, reads detail and
        /// consignor data once more. Only the first detail entry is used even when several
        /// comma-separated dockeys are given.
        /// </summary>
        private void procSELECT(bool IsItemsListTag)
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            // The dockey value is split on commas; a value without a comma yields a one-element
            // array, and an empty value yields one empty string.
            string[] dockeys = this.m_hParamData["dockey"].ToString().Trim().Split(',');

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetDetail(this.m_hParamData.GetString("buy_gubn"), dockeys);
            doCheckError(ref pr);
            // Each entry of the SortedList is read below as a hashtable holding master, slave,
            // details and jmnstate values.
            SortedList Detail = pr.ReturnValue as SortedList;

            // Consign is read by key further down; a key it lacks throws KeyNotFoundException.
            Dictionary<string, string> Consign = document.GetDetailConsign(this.m_hParamData.GetString("buy_gubn"), dockeys);

            // GetByIndex(0) takes the first entry by position; an empty list throws
            // ArgumentOutOfRangeException.
            DataRow master = ((drabetroHashtable)Detail.GetByIndex(0))["master"] as DataRow;

            try
            {
                DataTable DT_State = new DataTable("SendState");
                if (DT_State.Columns.Count <= 0)
                {
                    DT_State.Columns.Add("NTS_return_state", typeof(string));
                    DT_State.Columns.Add("NTS_create_time", typeof(string));
                    DT_State.Columns.Add("NTS_refsubmit_id", typeof(string));
                    DT_State.Columns.Add("MST_issue_id", typeof(string));
                }

                // Every row of the master row's table is copied, not just the master row itself.
                foreach (DataRow row in master.Table.Rows)
                {
                    DataRow NewRow = DT_State.NewRow();
                    NewRow["NTS_return_state"] = "";
                    if (row["NTS_return_state"] != null)
                    {
                        NewRow["NTS_return_state"] = row["NTS_return_state"].ToString();
                    }

                    NewRow["NTS_create_time"] = "";
                    if (row["NTS_create_time"] != null)
                    {
                        NewRow["NTS_create_time"] = row["NTS_create_time"].ToString();
                    }

                    NewRow["NTS_refsubmit_id"] = "";
                    if (row["NTS_refsubmit_id"] != null)
                    {
                        NewRow["NTS_refsubmit_id"] = row["NTS_refsubmit_id"].ToString();
                    }

                    NewRow["MST_issue_id"] = "";
                    if (row["NTS_issue_id"] != null)
                    {
                        NewRow["MST_issue_id"] = row["issue_id"].ToString();
                    }

                    DT_State.Rows.Add(NewRow);
                }

                List<string> SubmitList = new List<string>();
                this.GetReStatefromNTSAgent(SubmitList, DT_State);
                // As in the multi list, the detail is re-read only once per page, guarded by
                // bMULTILIST.
                if (SubmitList.Count > 0 && !bMULTILIST)
                {
                    bMULTILIST = true;

                    pr = document.GetDetail(this.m_hParamData.GetString("buy_gubn"), dockeys);
                    doCheckError(ref pr);
                    Detail = pr.ReturnValue as SortedList;

                    Consign = document.GetDetailConsign(this.m_hParamData.GetString("buy_gubn"), dockeys);

                    master = ((drabetroHashtable)Detail.GetByIndex(0))["master"] as DataRow;

                    doCheckError(ref pr);
                }
            }
            catch (System.Exception ex)
            {
                pr.IsError = true;
                pr.ReturnMessage = "NTSAgent API 상태값 갱신처리 오류발생\r\n" + ex.Message.ToString();
                doCheckError(ref pr);
            }

            // The state row comes from the detail list after any refresh, so it matches the master
            // read last.
            DataRow state = ((drabetroHashtable)Detail.GetByIndex(0))["jmnstate"] as DataRow;

            // For document types other than "4", each slave row's columns are added to the master
            // as item__ columns with a 1-based row suffix: column qty of the first slave row
            // becomes item__qty1, of the second item__qty2.
            if (master["doc_gubn"].ToString() != "4")
            {
                ArrayList slave = ((drabetroHashtable)Detail.GetByIndex(0))["slave"] as ArrayList;

                for (int i = 0; i < slave.Count; i++)
                {
                    DataRow row = slave[i] as DataRow;

                    for (int j = 0; j < row.Table.Columns.Count; j++)
                    {
                        string fieldName = "item__" + row.Table.Columns[j].ColumnName + (i + 1).ToString();

                        // Columns.Add throws DuplicateNameException if the master table already
                        // has a column of that name.
                        master.Table.Columns.Add(new DataColumn(fieldName));

                        master[fieldName] = row[j].ToString();
                    }
                }
            }

            ArrayList details = null;

            // Type "4" documents list their slave rows as items; other types use the separate
            // details list.
            if (master["doc_gubn"].ToString() == "4")
            {
                details = ((drabetroHashtable)Detail.GetByIndex(0))["slave"] as ArrayList;
            }
            else
            {
                details = ((drabetroHashtable)Detail.GetByIndex(0))["details"] as ArrayList;
            }

            //세금계산서 수탁자
            StringBuilder sbData = new StringBuilder();
            // The consignor fields are written as COLUMN elements ahead of the items for every
            // document, whether or not it has a consignor.
            sbData.Append("<COLUMN NAME=\"consignor_firm_name\"><![CDATA[" + Consign["consignor_firm_name"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_regist_no\"><![CDATA[" + Consign["consignor_regist_no"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_jong_mng_no\"><![CDATA[" + Consign["consignor_jong_mng_no"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_owner_name\"><![CDATA[" + Consign["consignor_owner_name"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_zip_no\"><![CDATA[" + Consign["consignor_zip_no"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_addr\"><![CDATA[" + Consign["consignor_addr"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_upte\"><![CDATA[" + Consign["consignor_upte"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_jongmok\"><![CDATA[" + Consign["consignor_jongmok"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_name\"><![CDATA[" + Consign["consignor_mng_name"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_tel\"><![CDATA[" + Consign["consignor_mng_tel"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_htel\"><![CDATA[" + Consign["consignor_mng_htel"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_email\"><![CDATA[" + Consign["consignor_mng_email"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_name2\"><![CDATA[" + Consign["consignor_mng_name2"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_tel2\"><![CDATA[" + Consign["consignor_mng_tel2"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_htel2\"><![CDATA[" + Consign["consignor_mng_htel2"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_email2\"><![CDATA[" + Consign["consignor_mng_email2"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_mng_selgubn\"><![CDATA[" + Consign["consignor_mng_selgubn"] + "]]></COLUMN>\n");
            sbData.Append("<COLUMN NAME=\"consignor_rmk\"><![CDATA[" + Consign["consignor_rmk"] + "]]></COLUMN>\n");

            // Only SELECTX passes true, so only it gets the ITEMSLIST wrapper.
            if (IsItemsListTag)
                sbData.Append("<ITEMSLIST>\n");

            for (int i = 0; i < details.Count; i++)
            {
                DataRow dr = details[i] as DataRow;

                sbData.Append("   <ITEMS>\n");

                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    string sColName = dr.Table.Columns[j].ColumnName.Trim();
                    string sContents = dr[j].ToString();

                    sbData.Append("<" + sColName + "><![CDATA[" + sContents + "]]></" + sColName + ">\n");
                }

                sbData.Append("   </ITEMS>\n");
            }

            if (IsItemsListTag)
                sbData.Append("</ITEMSLIST>\n");

            // The data list holds the master row first and the state row second; the XML text
            // carries the rest.
            DataSetList.Add(master); //0
            DataSetList.Add(state); //1

            xmlCmd.sendResponse("OK", "", DataSetList, sbData.ToString());
        }

        /// <summary>
        /// Creates a document from request parameters. It first upserts parties by registration
        /// number: the parsed customer always, the provider when buy_gubn is "1", and the consignor
        /// when surtax_gubn is "4" or "5". It then inserts the main document, optionally a linked
        /// type "4" detail document, records the last user and, when doc__proc_state is "S", sends
        /// them. The reply carries dockey and subkey.
        /// </summary>
        private void procINSERT()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            //공급자 정보

            drabetroHashtable customerInfo = clsCustomer.parseCustomerInfo(this.m_hParamData);

            // CheckExists yields an empty string when no party has this registration number;
            // otherwise its value is the key passed to Update.
            pr = customer.CheckExists(((Hashtable)customerInfo)["regist_no"].ToString().Trim());
            doCheckError(ref pr);

            string saup_no = pr.ReturnValue.ToString();

            if (saup_no == "") //신규거래처 등록
            {
                pr = customer.Insert(customerInfo);
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();
            }
            else //거래처 정보 갱신
            {
                pr = customer.Update(saup_no, customerInfo);
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();
            }

            //공급받자 정보
            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // The provider block runs only for buy_gubn "1".
            if (this.m_hParamData.GetString("buy_gubn") == "1")
            {
                drabetroHashtable providerInfo = clsCustomer.parseProviderInfo(this.m_hParamData);

                pr = customer.CheckExists(((Hashtable)providerInfo)["regist_no"].ToString().Trim());
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();

                if (saup_no == "") //신규거래처 등록
                {
                    pr = customer.Insert(providerInfo);
                    doCheckError(ref pr);

                    saup_no = pr.ReturnValue.ToString();
                }
                else //거래처 정보 갱신
                {
                    pr = customer.Update(saup_no, providerInfo);
                    doCheckError(ref pr);

                    saup_no = pr.ReturnValue.ToString();
                }
            }

            //수탁자 정보
            if (m_hParamData.GetString("doc__surtax_gubn").Trim() == "4" || m_hParamData.GetString("doc__surtax_gubn").Trim() == "5")
            {
                // Consignor data is parsed and upserted only for surtax_gubn "4" or "5".
                drabetroHashtable consignInfo = clsCustomer.parseConsignInfo(this.m_hParamData);

                pr = customer.CheckExists(((Hashtable)consignInfo)["regist_no"].ToString().Trim());
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();

                if (saup_no == "") //신규거래처 등록
                {
                    pr = customer.Insert(consignInfo);
                    doCheckError(ref pr);

                    saup_no = pr.ReturnValue.ToString();
                }
                else //거래처 정보 갱신
                {
                    pr = customer.Update(saup_no, consignInfo);
                    doCheckError(ref pr);

                    saup_no = pr.ReturnValue.ToString();
                }
            }

            // Items and document fields are parsed from the same request hashtable; apireq_gubn is
            // then set to the page's API request type.
            DataTable goods = clsItem.parseItemList(this.m_hParamData);

            drabetroHashtable docInfo = clsDocument.parseDocInfo(this.m_hParamData);
            ((Hashtable)docInfo)["apireq_gubn"] = this.m_sApiReqGubn;

            // 수정분일 경우 참조문서(이전문서키)가 꼭 필요함..!!
            if (m_hParamData.GetString("doc__ntstax_doctype").Trim() == "2" || m_hParamData.GetString("doc__ntstax_doctype").Trim() == "3")
            {
                // Only a null ref_dockey is rejected for doctype "2" or "3"; an empty string
                // passes, and the reference lookup below is then skipped because its trimmed
                // length is zero.
                if (this.m_hParamData["ref_dockey"] == null)
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "수정계산서를 발행할 경우 ref_dockey(이전문서키)를 넣어야 합니다.";
                    doCheckError(ref pr);
                }
            }

            String ref_issue_id = "";
            string ref_dockey = this.m_hParamData.GetString("ref_dockey").Trim();
            DataRow refDataRow;
            try
            {
                // The referenced document is always read with buy_gubn "0". Any exception in this
                // block, including one coming out of doCheckError, is swallowed and ref_issue_id
                // stays empty.
                if (ref_dockey.Length > 0)
                {
                    pr = document.GetState("0", ref_dockey);
                    doCheckError(ref pr);

                    refDataRow = pr.ReturnValue as DataRow;
                    try
                    {
                        ref_issue_id = refDataRow["issue_id"].ToString();
                    }
                    catch (System.Exception)
                    {
                        ref_issue_id = "";
                    }
                }
            }
            catch
            {
            }

            // 세금계산서, 계산서, 거래명세서, 영수증
            pr = document.Insert(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("ref_bizinf").Trim(), ref_issue_id, docInfo, goods, this.m_hParamData);
            // The first insert also receives the full request hashtable; its ReturnValue is the
            // new dockey, which the detail document points to through pkey.
            doCheckError(ref pr);

            string dockey_0 = pr.ReturnValue.ToString();

            //세금계산서,계산서 상세
            drabetroHashtable detailsInfo = clsDocument.parseDetails(this.m_hParamData);
            // Detail items come from a separate parse of the same request; with no rows no detail
            // document is created and subkey stays empty.
            DataTable items = clsItem.parseItemList(detailsInfo);
            string subkey = "";
            if (items.Rows.Count > 0)
            {
                ((Hashtable)docInfo)["doc_gubn"] = "4";
                ((Hashtable)docInfo)["payable_amt"] = detailsInfo.GetString("doc__payable_amt");
                ((Hashtable)docInfo)["paid_amt"] = detailsInfo.GetString("doc__paid_amt");
                ((Hashtable)docInfo)["unpaid_amt"] = detailsInfo.GetString("doc__unpaid_amt");
                ((Hashtable)docInfo)["svc_amt"] = detailsInfo.GetString("doc__svc_amt");
                ((Hashtable)docInfo)["tax_amt"] = detailsInfo.GetString("doc__tax_amt");
                ((Hashtable)docInfo)["tot_amt"] = detailsInfo.GetString("doc__tot_amt");
                ((Hashtable)docInfo)["pkey"] = dockey_0;
                // This shorter Insert overload takes neither the reference issue ID nor the
                // request hashtable.
                pr = document.Insert(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("ref_bizinf").Trim(), docInfo, items);
                doCheckError(ref pr);

                subkey = pr.ReturnValue.ToString(); ;
            }

            // The last user is recorded only when mng_id is given, for the main document and then
            // for the detail one.
            if (this.m_hParamData.GetString("mng_id").Trim() != "")
            {
                document.UpdateLastUser(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("mng_id").Trim(), dockey_0);

                if (subkey.Trim() != "")
                {
                    document.UpdateLastUser(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("mng_id").Trim(), subkey);
                }
            }

            // keys is the only data list entry: dockey and subkey, with subkey empty when no
            // detail document exists.
            drabetroHashtable keys = new drabetroHashtable();
            keys.Add("dockey", dockey_0);
            keys.Add("subkey", subkey);

            DataSetList.Add(keys);

            if (this.m_hParamData.GetString("doc__proc_state").Trim() == "S")
            {
                // The send list always has two slots; the second stays empty unless a detail
                // document exists with a key other than "0".
                string[] dockeys = { dockey_0, "" };

                if (subkey.Trim() != "" && subkey.Trim() != "0")
                {
                    dockeys[1] = subkey;
                }

                string stamp_id = this.m_hParamData.GetString("doc__stamp_id").Trim();
                string sms_send_yn = this.m_hParamData.GetString("sms_send_yn").Trim();
                string mng_memo = this.m_hParamData.GetString("doc__mng_memo").Trim();
                // Sending uses the stamp, SMS flag and memo from the request plus the page's
                // userinfo; its result is checked with a mail failure message.
                pr = document.Send(this.m_hParamData.GetString("buy_gubn"), dockeys, userinfo, stamp_id, (sms_send_yn == "Y"), mng_memo);
                doCheckError(ref pr, "메일 발송에 실패하였습니다.");
            }

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }


        /// <summary>
        /// Creates new documents that refer to the document given by ref_dockey. Insert_NTS returns
        /// a dockey and a minus dockey; the handler then loads the referenced document and, when it
        /// has a detail document, inserts detail documents with negated amounts linked to the new
        /// keys, plus for modcause_gubn "1" a copy of the original slave rows. When doc__proc_state
        /// is "S" it sends the new pair, and for modcause_gubn "1" or "5" sends it again in swapped
        /// order.
        /// </summary>
        private void procINSERT_NTS()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // 공급자 정보는 조회한 원본 전자문서의 정보를 사용한다.
            pr = document.GetState("0", this.m_hParamData["ref_dockey"].ToString());
            doCheckError(ref pr);

            DataRow refDataRow = pr.ReturnValue as DataRow;
            // A consignor on a type "4" or "5" document is refused before anything is written.
            if (refDataRow["surtax_gubn"].ToString().Trim() == "4" || refDataRow["surtax_gubn"].ToString().Trim() == "5")
            {
                if (refDataRow["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "위탁자는 수정세금계산서 발행/저장 불가합니다.";
                    doCheckError(ref pr);
                }
            }

            DataTable goods = clsItem.parseItemList(this.m_hParamData);

            drabetroHashtable docInfo = clsDocument.parseDocInfo(this.m_hParamData);
            ((Hashtable)docInfo)["apireq_gubn"] = this.m_sApiReqGubn;

            // 수정전자문서 수정사유코드(doc__modcause_gubn) : 1 착오로 인한 사유
            string modcause_gubn = this.m_hParamData.GetString("doc__modcause_gubn").Trim();
            // The cause code comes from doc__modcause_gubn, or from modcause_gubn when that is
            // blank.
            if (modcause_gubn.Trim() == "")
            {
                modcause_gubn = this.m_hParamData.GetString("modcause_gubn").Trim();
            }
            ((Hashtable)docInfo)["modcause_gubn"] = modcause_gubn;

            String org_issue_id = "";
            try
            {
                // Hashtable.Add throws if docInfo already holds org_issue_id; the catch then
                // empties the local value, but the existing entry stays in docInfo.
                org_issue_id = refDataRow["issue_id"].ToString();
                ((Hashtable)docInfo).Add("org_issue_id", org_issue_id);
            }
            catch
            {
                org_issue_id = "";
            }

            // 1. 별도 Process에서 처리되는 수정세금 계산서 발행(+분,-분) 문서입력
            pr = document.Insert_NTS(this.m_sSinchNo,
                                    this.m_hParamData["ref_dockey"].ToString(),
                                    modcause_gubn,
                                    docInfo,
                                    goods);
            doCheckError(ref pr);

            // Insert_NTS returns a dictionary with dockey_0, dockey_1, minus_dockey_0 and
            // minus_dockey_1; a missing key throws KeyNotFoundException.
            Dictionary<string, string> reDockeyInfo = pr.ReturnValue as Dictionary<string, string>;
            string rtnKey = reDockeyInfo["dockey_0"].Trim();
            string dockey_1 = reDockeyInfo["dockey_1"].Trim();
            string minus_dockey_0 = reDockeyInfo["minus_dockey_0"].Trim();
            string minus_dockey_1 = reDockeyInfo["minus_dockey_1"].Trim();

            // The reply lists the new dockey and the minus dockey.
            drabetroHashtable keys = new drabetroHashtable();
            keys.Add("dockey", rtnKey);
            keys.Add("minusdockey", minus_dockey_0);
            DataSetList.Add(keys);

            drabetroHashtable detailsInfo = clsDocument.parseDetails(this.m_hParamData);
            DataTable items = clsItem.parseItemList(detailsInfo);

            // 2. 원본세금계산서 DB 상세 내역서 생성
            string ref_dockey = this.m_hParamData["ref_dockey"].ToString();
            long refDockeyNo;
            // TryParse leaves 0 for a non-numeric key, so the queries then look for dockey 0; only
            // the parsed number enters the SQL text.
            long.TryParse(ref_dockey.Trim(), out refDockeyNo);
            StringBuilder sbQuery = new StringBuilder();
            // One batch yields three result sets: the referenced master, its slave rows, and the
            // master rows whose pkey is the referenced key, that is its detail document.
            sbQuery.AppendLine(" SELECT * FROM doclstmst WHERE dockey = " + refDockeyNo + " ");
            sbQuery.AppendLine(" SELECT * FROM doclstslv WHERE dockey = " + refDockeyNo + " ");
            sbQuery.AppendLine(" SELECT * FROM doclstmst WHERE pkey = " + refDockeyNo + " ");
            DataSet quaryDataSet = new DataSet();
            string procReturnValue = DbUtil.fnGetDataSet(ref this.sqlConn, sbQuery.ToString(), ref quaryDataSet);
            // fnGetDataSet reports success as "1", and exactly one referenced master row is
            // required.
            if (!procReturnValue.Trim().Equals("1") || quaryDataSet.Tables[0].Rows.Count != 1)
            {
                pr.IsError = true;
                pr.ReturnMessage = "수정세금계산서 참조문서 정보를 가져오는 도중 오류가 발생했습니다.(2)";
                pr.SqlQuery = sbQuery.ToString().Trim();
                doCheckError(ref pr, "수정세금계산서 참조문서 정보를 가져오는 도중 오류가 발생했습니다.(2)");
            }

            DataTable tmstMST = quaryDataSet.Tables[0];
            DataTable tmstSLV = quaryDataSet.Tables[1];
            DataTable tmstDetailMST = quaryDataSet.Tables[2];

            string orgDetailCode = "";
            if (tmstDetailMST.Rows.Count > 0)
            {
                // Only the first detail master row is used.
                orgDetailCode = tmstDetailMST.Rows[0]["dockey"].ToString();
            }
            // Everything in this block, the modcause "1" copy included, runs only when the
            // referenced document has a detail document.
            if (!orgDetailCode.Trim().Equals(""))
            {
                // Detail Slip 문서 Copy
                long orgDetailNo;
                long.TryParse(orgDetailCode.Trim(), out orgDetailNo);
                sbQuery = new StringBuilder();
                // Same pattern for the detail document itself: its master and slave rows, again
                // requiring exactly one master row.
                sbQuery.AppendLine(" SELECT * FROM doclstmst WHERE dockey = " + orgDetailNo + " ");
                sbQuery.AppendLine(" SELECT * FROM doclstslv WHERE dockey = " + orgDetailNo + " ");
                quaryDataSet = new DataSet();
                procReturnValue = DbUtil.fnGetDataSet(ref this.sqlConn, sbQuery.ToString(), ref quaryDataSet);
                if (!procReturnValue.Trim().Equals("1") || quaryDataSet.Tables[0].Rows.Count != 1)
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "수정세금계산서 참조문서 정보를 가져오는 도중 오류가 발생했습니다.(3)" + procReturnValue.Trim() + " > pkey" + orgDetailCode;
                    pr.SqlQuery = sbQuery.ToString().Trim();
                    doCheckError(ref pr, "수정세금계산서 참조문서 정보를 가져오는 도중 오류가 발생했습니다.(3)");
                }

                DataTable detailMST = quaryDataSet.Tables[0];
                DataTable detailSLV = quaryDataSet.Tables[1];

                //세금계산서,계산서 상세 ( 상세 내역서 생성 )
                if (items.Rows.Count > 0)
                {
                    ((Hashtable)docInfo)["doc_gubn"] = "4";
                    ((Hashtable)docInfo)["modcause_gubn"] = "";
                    ((Hashtable)docInfo)["ntstax_doctype"] = "";
                    // Each non-zero, non-empty amount of the original detail master is stored with
                    // a leading minus sign, so 15000 becomes -15000; a zero or empty amount leaves
                    // the value parsed from the request in docInfo.
                    if (detailMST.Rows.Count > 0)
                    {
                        if (detailMST.Rows[0]["payable_amt"].ToString() != "0" && detailMST.Rows[0]["payable_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["payable_amt"] = "-" + detailMST.Rows[0]["payable_amt"].ToString();
                        }
                        if (detailMST.Rows[0]["paid_amt"].ToString() != "0" && detailMST.Rows[0]["paid_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["paid_amt"] = "-" + detailMST.Rows[0]["paid_amt"];
                        }
                        if (detailMST.Rows[0]["unpaid_amt"].ToString() != "0" && detailMST.Rows[0]["unpaid_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["unpaid_amt"] = "-" + detailMST.Rows[0]["unpaid_amt"];
                        }
                        if (detailMST.Rows[0]["svc_amt"].ToString() != "0" && detailMST.Rows[0]["svc_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["svc_amt"] = "-" + detailMST.Rows[0]["svc_amt"].ToString();
                        }
                        if (detailMST.Rows[0]["tax_amt"].ToString() != "0" && detailMST.Rows[0]["tax_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["tax_amt"] = "-" + detailMST.Rows[0]["tax_amt"];
                        }
                        if (detailMST.Rows[0]["tot_amt"].ToString() != "0" && detailMST.Rows[0]["tot_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["tot_amt"] = "-" + detailMST.Rows[0]["tot_amt"];
                        }
                        if (detailMST.Rows[0]["cash_amt"].ToString() != "0" && detailMST.Rows[0]["cash_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["cash_amt"] = "-" + detailMST.Rows[0]["cash_amt"];
                        }
                        if (detailMST.Rows[0]["check_amt"].ToString() != "0" && detailMST.Rows[0]["check_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["check_amt"] = "-" + detailMST.Rows[0]["check_amt"];
                        }
                        if (detailMST.Rows[0]["bill_amt"].ToString() != "0" && detailMST.Rows[0]["bill_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["bill_amt"] = "-" + detailMST.Rows[0]["bill_amt"];
                        }
                        if (detailMST.Rows[0]["credit_amt"].ToString() != "0" && detailMST.Rows[0]["credit_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["credit_amt"] = "-" + detailMST.Rows[0]["credit_amt"];
                        }
                    }
                    ((Hashtable)docInfo)["pkey"] = rtnKey;

                    ((Hashtable)docInfo).Remove("org_issue_id");

                    // 2-1 원본세금계산서 공급조건 정리(공급자가 로그인한 세금계산서가 아닌경우 수정세금계산서 발행/저장히 기존정보로 들어가는것을 조정)
                    string ref_bizinf = this.m_hParamData.GetString("ref_bizinf").Trim();
                    string buy_gubn = this.m_hParamData.GetString("buy_gubn").Trim();
                    // A blank buy_gubn is defaulted here as well, both locally and in the request
                    // hashtable.
                    if (buy_gubn == "")
                    {
                        buy_gubn = "0";
                        this.m_hParamData["buy_gubn"] = "0";
                    }
                    // When ref_bizinf is "1" or blank the party fields are replaced with the
                    // subscriber's own business data from GetBizInf: provider_ fields for buy_gubn
                    // "0", plain fields for buy_gubn "1".
                    if (ref_bizinf.Trim() == "1" || ref_bizinf.Trim() == "")
                    {
                        ProcReturnInfo pr_bizinf = function.GetBizInf(this.m_sSinchNo);
                        DataRow bizinfRow = pr_bizinf.ReturnValue as DataRow;

                        if (buy_gubn == "0")
                        {
                            ((Hashtable)docInfo)["provider_regist_no"] = bizinfRow["saup_no"].ToString();
                            ((Hashtable)docInfo)["provider_firm_name"] = bizinfRow["bupin_name"].ToString();
                            ((Hashtable)docInfo)["provider_owner_name"] = bizinfRow["owner_name"].ToString();
                            ((Hashtable)docInfo)["provider_zip_no"] = bizinfRow["zip_no"].ToString();
                            ((Hashtable)docInfo)["provider_addr"] = bizinfRow["zip_addr"].ToString();
                            ((Hashtable)docInfo)["provider_upte"] = bizinfRow["upte"].ToString();
                            ((Hashtable)docInfo)["provider_jongmok"] = bizinfRow["jongmok"].ToString();
                            ((Hashtable)docInfo)["provider_jong_mng_no"] = bizinfRow["jong_mng_no"].ToString();
                        }
                        else if (buy_gubn == "1")
                        {
                            ((Hashtable)docInfo)["regist_no"] = bizinfRow["saup_no"].ToString();
                            ((Hashtable)docInfo)["firm_name"] = bizinfRow["bupin_name"].ToString();
                            ((Hashtable)docInfo)["owner_name"] = bizinfRow["owner_name"].ToString();
                            ((Hashtable)docInfo)["zip_no"] = bizinfRow["zip_no"].ToString();
                            ((Hashtable)docInfo)["addr"] = bizinfRow["zip_addr"].ToString();
                            ((Hashtable)docInfo)["upte"] = bizinfRow["upte"].ToString();
                            ((Hashtable)docInfo)["jongmok"] = bizinfRow["jongmok"].ToString();
                            ((Hashtable)docInfo)["jong_mng_no"] = bizinfRow["jong_mng_no"].ToString();
                        }
                    }
                    // The detail document goes under the new dockey through pkey, using the detail
                    // items parsed from the request.
                    pr = document.Insert(this.m_sSinchNo,
                                        this.m_hParamData.GetString("buy_gubn").Trim(),
                                        this.m_hParamData.GetString("ref_bizinf").Trim(),
                                        docInfo,
                                        items);
                    doCheckError(ref pr);
                    string subkey = pr.ReturnValue.ToString();
                }

                //세금계산서,계산서 상세
                if (modcause_gubn == "1")
                {
                    ((Hashtable)docInfo)["doc_gubn"] = "4";
                    ((Hashtable)docInfo)["modcause_gubn"] = "";
                    ((Hashtable)docInfo)["ntstax_doctype"] = "";
                    // docInfo keeps the values set by the block above unless replaced here;
                    // non-zero amounts of the referenced master are negated the same way, and the
                    // copy is linked to the minus dockey.
                    if (tmstMST.Rows.Count > 0)
                    {
                        if (tmstMST.Rows[0]["payable_amt"].ToString() != "0" && tmstMST.Rows[0]["payable_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["payable_amt"] = "-" + tmstMST.Rows[0]["payable_amt"].ToString();
                        }
                        if (tmstMST.Rows[0]["paid_amt"].ToString() != "0" && tmstMST.Rows[0]["paid_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["paid_amt"] = "-" + tmstMST.Rows[0]["paid_amt"];
                        }
                        if (tmstMST.Rows[0]["unpaid_amt"].ToString() != "0" && tmstMST.Rows[0]["unpaid_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["unpaid_amt"] = "-" + tmstMST.Rows[0]["unpaid_amt"];
                        }
                        if (tmstMST.Rows[0]["svc_amt"].ToString() != "0" && tmstMST.Rows[0]["svc_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["svc_amt"] = "-" + tmstMST.Rows[0]["svc_amt"].ToString();
                        }
                        if (tmstMST.Rows[0]["tax_amt"].ToString() != "0" && tmstMST.Rows[0]["tax_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["tax_amt"] = "-" + tmstMST.Rows[0]["tax_amt"];
                        }
                        if (tmstMST.Rows[0]["tot_amt"].ToString() != "0" && tmstMST.Rows[0]["tot_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["tot_amt"] = "-" + tmstMST.Rows[0]["tot_amt"];
                        }
                        if (tmstMST.Rows[0]["cash_amt"].ToString() != "0" && tmstMST.Rows[0]["cash_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["cash_amt"] = "-" + tmstMST.Rows[0]["cash_amt"];
                        }
                        if (tmstMST.Rows[0]["check_amt"].ToString() != "0" && tmstMST.Rows[0]["check_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["check_amt"] = "-" + tmstMST.Rows[0]["check_amt"];
                        }
                        if (tmstMST.Rows[0]["bill_amt"].ToString() != "0" && tmstMST.Rows[0]["bill_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["bill_amt"] = "-" + tmstMST.Rows[0]["bill_amt"];
                        }
                        if (tmstMST.Rows[0]["credit_amt"].ToString() != "0" && tmstMST.Rows[0]["credit_amt"].ToString() != "")
                        {
                            ((Hashtable)docInfo)["credit_amt"] = "-" + tmstMST.Rows[0]["credit_amt"];
                        }
                    }
                    ((Hashtable)docInfo)["pkey"] = minus_dockey_0;
                    // The referenced slave rows' svc_amt, tax_amt and quantity get a leading minus
                    // sign unless zero or empty; a quantity of 3 becomes -3.
                    for (int i = 0; i < tmstSLV.Rows.Count; i++)
                    {
                        if (tmstSLV.Rows[i]["svc_amt"].ToString() != "0" && tmstSLV.Rows[i]["svc_amt"].ToString() != "")
                        {
                            tmstSLV.Rows[i]["svc_amt"] = "-" + tmstSLV.Rows[i]["svc_amt"];
                        }
                        if (tmstSLV.Rows[i]["tax_amt"].ToString() != "0" && tmstSLV.Rows[i]["tax_amt"].ToString() != "")
                        {
                            tmstSLV.Rows[i]["tax_amt"] = "-" + tmstSLV.Rows[i]["tax_amt"];
                        }
                        if (tmstSLV.Rows[i]["quantity"].ToString() != "0" && tmstSLV.Rows[i]["quantity"].ToString() != "")
                        {
                            tmstSLV.Rows[i]["quantity"] = "-" + tmstSLV.Rows[i]["quantity"];
                        }
                    }
                    // AcceptChanges marks the edited rows unchanged, and merging into an empty
                    // table copies schema and rows, so Insert receives the slave rows as a fresh
                    // item table.
                    tmstSLV.AcceptChanges();
                    items = new DataTable();
                    items.Merge(tmstSLV);
                    pr = document.Insert(this.m_sSinchNo,
                                        this.m_hParamData.GetString("buy_gubn").Trim(),
                                        this.m_hParamData.GetString("ref_bizinf").Trim(),
                                        docInfo,
                                        items);
                    doCheckError(ref pr);
                    string subkey = pr.ReturnValue.ToString();
                }
            }

            // When mng_id is given, the last user is recorded with buy_gubn "0" for the new and
            // the minus documents.
            if (this.m_hParamData.GetString("mng_id").Trim() != "")
            {
                if (rtnKey != "")
                {
                    document.UpdateLastUser("0", this.m_hParamData.GetString("mng_id").Trim(), rtnKey);
                }

                if (minus_dockey_0.Trim() != "")
                {
                    document.UpdateLastUser("0", this.m_hParamData.GetString("mng_id").Trim(), minus_dockey_0);
                }
            }

            if (this.m_hParamData.GetString("doc__proc_state").Trim() == "S")
            {
                // Slots fill in order: with dockey 101 and minus 102 the array is [101, 102]; with
                // only minus 102 it is [102, ""]; keys equal to "0" are skipped.
                string[] dockeys = { "", "" };
                if (rtnKey.Trim() != "" && rtnKey.Trim() != "0")
                {
                    dockeys[0] = rtnKey.Trim();
                }
                if (minus_dockey_0.Trim() != "" && minus_dockey_0.Trim() != "0")
                {
                    if (dockeys[0].Trim() == "")
                    {
                        dockeys[0] = minus_dockey_0;
                    }
                    else
                    {
                        dockeys[1] = minus_dockey_0;
                    }
                }

                string stamp_id = this.m_hParamData.GetString("doc__stamp_id").Trim();
                string sms_send_yn = this.m_hParamData.GetString("sms_send_yn").Trim();
                string mng_memo = this.m_hParamData.GetString("doc__mng_memo").Trim();
                pr = document.Send("0",
                    dockeys,
                    userinfo,
                    stamp_id,
                    (sms_send_yn == "Y"),
                    mng_memo,
                    "",
                    "",
                    "",
                    "",
                    true); // NTS전송직후 blnNTSSend = true
                doCheckError(ref pr, "메일 발송에 실패하였습니다.");

                // 취소(환급) 위해 2개 JMN 필요
                if (modcause_gubn == "1" ||
					modcause_gubn == "5")
                {
                    // The second send swaps the slots, so with [101, 102] the minus document 102
                    // is first; with a single key the pair becomes ["", key].
                    string[] dockeys2 = { dockeys[1], dockeys[0] };
                    pr = document.Send("0",
                        dockeys2,
                        userinfo,
                        stamp_id,
                        (sms_send_yn == "Y"),
                        mng_memo,
                        "",
                        "",
                        "",
                        "",
                        true); // NTS전송직후 blnNTSSend = true
                    doCheckError(ref pr, "마이너스 문서의 메일 발송에 실패하였습니다.");
                }
            }

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }


        /// <summary>
        /// Stores a document received as Base64 text: enc_taxinvoice is decoded as UTF-8 into an
        /// XML string, handed to Insert_Mail, and the new dockey is returned.
        /// </summary>
        private void procINSERT_MAIL()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            string enc_taxinvoice = this.m_hParamData.GetString("enc_taxinvoice");
            string xmlString = CommonLibrary.StringLib.Base64Decode(enc_taxinvoice, "UTF-8");

            pr = document.Insert_Mail(this.m_sSinchNo, xmlString);
            doCheckError(ref pr);

            string rtnKey = pr.ReturnValue.ToString().Trim();

            drabetroHashtable keys = new drabetroHashtable();
            keys.Add("dockey", rtnKey);
            DataSetList.Add(keys);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Changes an existing document. After the state checks it upserts the customer and, for
        /// surtax_gubn "4" or "5", the consignor. A document in proc_state S, O or F, or holding an
        /// NTS issue ID, gets a new revision inserted with doc_state "U" while the old dockey and
        /// any given subkey are cancelled; other documents are updated in place. When
        /// doc__proc_state is "S" the result is sent, and the last user is recorded in every case.
        /// </summary>
        private void procUPDATE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();

            drabetroHashtable docInfo = clsDocument.parseDocInfo(this.m_hParamData);
            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            ((Hashtable)docInfo)["apireq_gubn"] = this.m_sApiReqGubn;


            // The state row decides which checks apply and which branch runs below.
            pr = document.GetState(this.m_hParamData.GetString("buy_gubn").Trim(), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);

            DataRow stateInfo = pr.ReturnValue as DataRow;

            // An NTS issue ID without a failure status code is refused.
            if (stateInfo["nts_issue_id"].ToString().Trim() != "" && stateInfo["failreson_statuscode"].ToString().Trim() == "")
            {
                pr.IsError = true;
                pr.ReturnMessage = "국세청 전송 중인 문서는 수정할 수 없습니다.";
                doCheckError(ref pr);
            }

            // 국세청 전송완료된 문서(SUC001, SYN003, SYN004) 수정불가 
            if( stateInfo["nts_issue_id"].ToString().Trim() != "")
            {
                string failreson_statuscode = stateInfo["failreson_statuscode"].ToString().Trim();
                if (failreson_statuscode == "SUC001" || failreson_statuscode == "SYN003" || failreson_statuscode == "SYN004")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "국세청 전송 결과가 SUC001, SYN003, SYN004 인 문서는 수정 할 수 없습니다.";
                    doCheckError(ref pr);
                }
            }

            // read_state "2" blocks any change.
            if (stateInfo["read_state"].ToString().Trim() == "2")
            {
                pr.IsError = true;
                pr.ReturnMessage = "이 문서는 수정할 수 없습니다.";
                doCheckError(ref pr);
            }

            if (stateInfo["surtax_gubn"].ToString().Trim() == "4" || stateInfo["surtax_gubn"].ToString().Trim() == "5")
            {
                if (stateInfo["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "위탁자는 문서를 수정할 수 없습니다.";
                    doCheckError(ref pr);
                }
            }

            // A document in proc_state "D" is refused.
            if (stateInfo["proc_state"].ToString().Trim() == "D")
            {
                pr.IsError = true;
                pr.ReturnMessage = "폐기된 문서는 수정할 수 없습니다.";
                doCheckError(ref pr);
            }

            string dockey_0 = "";
            string dockey_1 = "";

            // Only the customer and the consignor are upserted here; the provider block INSERT
            // runs for buy_gubn "1" has no counterpart in this handler.
            drabetroHashtable customerInfo = clsCustomer.parseCustomerInfo(this.m_hParamData);
            pr = customer.CheckExists(((Hashtable)customerInfo)["regist_no"].ToString().Trim());
            doCheckError(ref pr);

            string saup_no = pr.ReturnValue.ToString();

            if (saup_no == "") //신규거래처 등록
            {
                pr = customer.Insert(customerInfo);
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();
            }
            else //거래처 정보 갱신
            {
                pr = customer.Update(saup_no, customerInfo);
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();
            }

            if (this.m_hParamData.GetString("doc__surtax_gubn").Trim() == "4" || this.m_hParamData.GetString("doc__surtax_gubn").Trim() == "5")
            {
                drabetroHashtable consignInfo = clsCustomer.parseConsignInfo(this.m_hParamData);

                pr = customer.CheckExists(((Hashtable)consignInfo)["regist_no"].ToString().Trim());
                doCheckError(ref pr);

                saup_no = pr.ReturnValue.ToString();

                if (saup_no == "") //신규거래처 등록
                {
                    pr = customer.Insert(consignInfo);
                    doCheckError(ref pr);

                    saup_no = pr.ReturnValue.ToString();
                }
                else //거래처 정보 갱신
                {
                    pr = customer.Update(saup_no, consignInfo);
                    doCheckError(ref pr);

                    saup_no = pr.ReturnValue.ToString();
                }
            }

            DataTable goods = clsItem.parseItemList(this.m_hParamData);

            string sub_gkey = "";

            try
            {
                // org_issue_id is read if the state row has that column; a missing column throws,
                // the exception is ignored and sub_gkey stays empty.
                sub_gkey = stateInfo["org_issue_id"].ToString().Trim();
            }
            catch
            {
                // ignore
            }

            // Documents already in proc_state S, O or F, or holding an NTS issue ID, get a new
            // revision instead of an in-place change.
            if (stateInfo["proc_state"].ToString() == "S" || stateInfo["proc_state"].ToString() == "O" || stateInfo["proc_state"].ToString() == "F" || stateInfo["nts_issue_id"].ToString().Trim() != "")
            {
                ((Hashtable)docInfo)["doc_state"] = "U"; // 수정
                ((Hashtable)docInfo)["gkey"] = (stateInfo["gkey"].ToString().Trim() == "") ? ((Hashtable)this.m_hParamData)["dockey"].ToString() : stateInfo["gkey"].ToString().Trim();

                // gkey ties the revision to the old document: the stored gkey when present, else
                // the old dockey. The insert runs before the cancel, so a failed insert reaches
                // doCheckError before the old row is touched.
                pr = document.Insert(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), "0", sub_gkey, docInfo, goods);

                if (pr.IsError)
                {
                    // Failures are written to the event log only when IsWritingEventLog is "1".
                    if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
                    {
                        string LogMsg = "procUPDATE>Insert_C11 : \nReturnMessage : " + pr.ReturnMessage + "\nSqlQuery : " + pr.SqlQuery + "\nSqlMessage : " + pr.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", LogMsg);
                    }
                }
                doCheckError(ref pr);

                dockey_0 = pr.ReturnValue.ToString();

                // The old dockey is cancelled only after the new revision exists.
                pr = document.Cancel(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
                if (pr.IsError)
                {
                    if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
                    {
                        string LogMsg = "procUPDATE>Cancel_C11 : \nReturnMessage : " + pr.ReturnMessage + "\nSqlQuery : " + pr.SqlQuery + "\nSqlMessage : " + pr.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", LogMsg);
                    }
                }
                doCheckError(ref pr);

                //세금계산서,계산서 상세
                drabetroHashtable detailsInfo = clsDocument.parseDetails(this.m_hParamData);
                DataTable items = clsItem.parseItemList(detailsInfo);

                if (items.Rows.Count > 0)
                {
                    ((Hashtable)docInfo)["doc_gubn"] = "4";
                    ((Hashtable)docInfo)["payable_amt"] = detailsInfo.GetString("doc__payable_amt");
                    ((Hashtable)docInfo)["paid_amt"] = detailsInfo.GetString("doc__paid_amt");
                    ((Hashtable)docInfo)["unpaid_amt"] = detailsInfo.GetString("doc__unpaid_amt");
                    ((Hashtable)docInfo)["svc_amt"] = detailsInfo.GetString("doc__svc_amt");
                    ((Hashtable)docInfo)["tax_amt"] = detailsInfo.GetString("doc__tax_amt");
                    ((Hashtable)docInfo)["tot_amt"] = detailsInfo.GetString("doc__tot_amt");
                    ((Hashtable)docInfo)["pkey"] = dockey_0;
                    // The revision's detail document points to the new dockey through pkey.
                    pr = document.Insert(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), docInfo, items);
                    if (pr.IsError)
                    {
                        if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
                        {
                            string LogMsg = "procUPDATE>Insert_C12 : \nReturnMessage : " + pr.ReturnMessage + "\nSqlQuery : " + pr.SqlQuery + "\nSqlMessage : " + pr.SqlMessage;
                            EventLog.WriteEntry("AlriLiaApi", LogMsg);
                        }
                    }
                    doCheckError(ref pr);

                    dockey_1 = pr.ReturnValue.ToString();
                }

                // A given subkey is cancelled as the old detail document; gkey is set from the
                // stored sub_gkey or else the subkey.
                if (this.m_hParamData.GetString("subkey").Trim() != "")
                {
                    ((Hashtable)docInfo)["gkey"] = (stateInfo["sub_gkey"].ToString().Trim() == "") ? ((Hashtable)this.m_hParamData)["subkey"].ToString() : stateInfo["sub_gkey"].ToString().Trim();

                    pr = document.Cancel(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["subkey"].ToString());
                    if (pr.IsError)
                    {
                        if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
                        {
                            string LogMsg = "procUPDATE>Cancel_C12 : \nReturnMessage : " + pr.ReturnMessage + "\nSqlQuery : " + pr.SqlQuery + "\nSqlMessage : " + pr.SqlMessage;
                            EventLog.WriteEntry("AlriLiaApi", LogMsg);
                        }
                    }
                    doCheckError(ref pr);
                }
            }
            else
            {
                // In-place update of the same dockey; its ReturnValue becomes dockey_0.
                pr = document.Update(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString(), docInfo, goods);
                if (pr.IsError)
                {
                    if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
                    {
                        string LogMsg = "procUPDATE>Update_C21 : \nReturnMessage : " + pr.ReturnMessage + "\nSqlQuery : " + pr.SqlQuery + "\nSqlMessage : " + pr.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", LogMsg);
                    }
                }
                doCheckError(ref pr);

                dockey_0 = pr.ReturnValue.ToString();

                drabetroHashtable detailsInfo = clsDocument.parseDetails(this.m_hParamData);
                DataTable items = clsItem.parseItemList(detailsInfo);

                if (items.Rows.Count > 0)
                {
                    ((Hashtable)docInfo)["doc_gubn"] = "4";
                    ((Hashtable)docInfo)["payable_amt"] = detailsInfo.GetString("doc__payable_amt");
                    ((Hashtable)docInfo)["paid_amt"] = detailsInfo.GetString("doc__paid_amt");
                    ((Hashtable)docInfo)["unpaid_amt"] = detailsInfo.GetString("doc__unpaid_amt");
                    ((Hashtable)docInfo)["svc_amt"] = detailsInfo.GetString("doc__svc_amt");
                    ((Hashtable)docInfo)["tax_amt"] = detailsInfo.GetString("doc__tax_amt");
                    ((Hashtable)docInfo)["tot_amt"] = detailsInfo.GetString("doc__tot_amt");
                    ((Hashtable)docInfo)["pkey"] = dockey_0;

                    // With a subkey the existing detail document is updated, otherwise a new one
                    // is inserted.
                    if (this.m_hParamData.GetString("subkey").Trim() != "")
                    {
                        pr = document.Update(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["subkey"].ToString(), docInfo, items);
                    }
                    else
                    {
                        pr = document.Insert(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), docInfo, items);
                    }

                    if (pr.IsError)
                    {
                        if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
                        {
                            string LogMsg = "procUPDATE>Update_C22 : \nReturnMessage : " + pr.ReturnMessage + "\nSqlQuery : " + pr.SqlQuery + "\nSqlMessage : " + pr.SqlMessage;
                            EventLog.WriteEntry("AlriLiaApi", LogMsg);
                        }
                    }
                    doCheckError(ref pr);

                    dockey_1 = pr.ReturnValue.ToString();
                }
            }

            // Slot two is an empty string rather than null when there is no detail document.
            string[] dockeys = new string[2];
            dockeys[0] = dockey_0;
            if (dockey_1.Trim() != "")
            {
                dockeys[1] = dockey_1;
            }
            else
            {
                dockeys[1] = "";
            }

            if (this.m_hParamData.GetString("doc__proc_state").Trim() == "S")
            {
                string stamp_id = this.m_hParamData.GetString("doc__stamp_id").Trim();
                string sms_send_yn = this.m_hParamData.GetString("sms_send_yn").Trim();
                string mng_memo = this.m_hParamData.GetString("doc__mng_memo").Trim();
                string taxasp_email = this.m_hParamData.GetString("doc__taxasp_email").Trim();

                // Unlike INSERT, this send also passes the taxasp email from the request.
                pr = document.Send(this.m_hParamData.GetString("buy_gubn"), dockeys, userinfo, stamp_id, (sms_send_yn == "Y"), mng_memo, "", "", "", "", false, taxasp_email);
                doCheckError(ref pr, "메일 발송에 실패하였습니다.");
            }

            // A blank mng_id falls back to the stored last_id, so UpdateLastUser runs for dockey_0
            // every time.
            string last_id = this.m_hParamData.GetString("mng_id").Trim();
            if (last_id.Trim() == "")
            {
                last_id = stateInfo["last_id"].ToString().Trim();
            }

            document.UpdateLastUser(this.m_hParamData.GetString("buy_gubn"), last_id, dockey_0);

            if (dockey_1.Trim() != "")
            {
                document.UpdateLastUser(this.m_hParamData.GetString("buy_gubn"), last_id, dockey_1);
            }

            drabetroHashtable keys = new drabetroHashtable();
            keys.Add("dockey", dockey_0);
            keys.Add("subkey", dockey_1);

            DataSetList.Add(keys);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Cancels a document and, if given, its subkey, after the same NTS and consignor checks as
        /// UPDATE. Unless the document's proc_state was "W" before the cancel, a delete notice is
        /// also sent through DeleteSend.
        /// </summary>
        private void procSENDDELETE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetState(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);

            DataRow stateInfo = pr.ReturnValue as DataRow;
            // proc_state is kept from before the cancel and later decides whether the delete
            // notice goes out.
            string proc_state = stateInfo["proc_state"].ToString(); // S or W

            if (stateInfo["nts_issue_id"].ToString().Trim() != "" && stateInfo["failreson_statuscode"].ToString().Trim() == "")
            {
                pr.IsError = true;
                pr.ReturnMessage = "국세청 전송 중인 문서는 폐기할 수 없습니다.";
                doCheckError(ref pr);
            }

            // 국세청 전송완료된 문서(SUC001, SYN003, SYN004) 폐기불가 
            if (stateInfo["nts_issue_id"].ToString().Trim() != "")
            {
                string failreson_statuscode = stateInfo["failreson_statuscode"].ToString().Trim();
                if (failreson_statuscode == "SUC001" || failreson_statuscode == "SYN003" || failreson_statuscode == "SYN004")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "국세청 전송 결과가 SUC001, SYN003, SYN004 인 문서는 폐기 할 수 없습니다.";
                    doCheckError(ref pr);
                }
            }

            if (stateInfo["surtax_gubn"].ToString().Trim() == "4" || stateInfo["surtax_gubn"].ToString().Trim() == "5")
            {
                if (stateInfo["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "위탁자는 문서를 폐기할 수 없습니다.";
                    doCheckError(ref pr);
                }
            }

            // The cancel carries mng_memo and memo; its ReturnValue becomes dockey_0.
            pr = document.Cancel(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("dockey"), this.m_hParamData.GetString("mng_memo"), this.m_hParamData.GetString("memo"));

            string dockey_0 = "";
            doCheckError(ref pr);
            dockey_0 = pr.ReturnValue.ToString();


            string dockey_1 = "";

            if (this.m_hParamData.GetString("subkey").Trim() != "")
            {
                pr = document.Cancel(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("subkey"), this.m_hParamData.GetString("mng_memo"), this.m_hParamData.GetString("memo"));
                doCheckError(ref pr);
                // dockey_1 is the subkey as given in the request, not a value returned by Cancel.
                dockey_1 = ((Hashtable)this.m_hParamData)["subkey"].ToString();
            }

            if (this.m_hParamData.GetString("mng_id").Trim() != "")
            {
                document.UpdateLastUser(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("mng_id").Trim(), dockey_0);

                if (dockey_1.Trim() != "")
                {
                    document.UpdateLastUser(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("mng_id").Trim(), dockey_1);
                }
            }

            // A document in state "W" gets no notice; ToUpper makes the test case-insensitive.
            if (!proc_state.ToUpper().Equals("W"))
            {
            // Slot two stays null when there is no subkey or it is "0".
            string[] dockeys = new string[2];
            dockeys[0] = dockey_0;
            if (dockey_1.Trim() != "" && dockey_1 != "0")
            {
                dockeys[1] = dockey_1;
            }

            // Here stamp_id is read without the doc__ prefix that INSERT uses.
            string stamp_id = this.m_hParamData.GetString("stamp_id").Trim();
            string sms_send_yn = this.m_hParamData.GetString("sms_send_yn").Trim();
            string mng_memo = this.m_hParamData.GetString("mng_memo").Trim();

            pr = document.DeleteSend(this.m_hParamData.GetString("buy_gubn"), dockeys, userinfo, stamp_id, (sms_send_yn == "Y"), mng_memo);
            doCheckError(ref pr);
            }
            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Deletes the document by dockey through document.Delete with no state or consignor
        /// checks.
        /// </summary>
        private void procFDELETE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.Delete(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Sends an existing document and its subkey after refusing consignors. Recipient name,
        /// email and phone, modify_mnginfo and the taxasp email are passed through from the
        /// request, taxasp_email serving as fallback for doc__taxasp_email. Exceptions from
        /// GetState are only logged; exceptions from Send become an error result.
        /// </summary>
        private void procSEND()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            try
            {
                // If GetState throws, the exception is logged and pr remains the fresh result
                // created above when doCheckError receives it.
                pr = document.GetState(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            }
            catch (System.Exception ex)
            {
                string LogMsg = "clsDocument>SEND: \nFunction : GetState: \nError : " + ex.Message.ToString();
                EventLog.WriteEntry("AlriLiaApi_debug_Send", LogMsg);
            }
            doCheckError(ref pr);
            DataRow stateInfo = pr.ReturnValue as DataRow;
            if (stateInfo["surtax_gubn"].ToString().Trim() == "4" || stateInfo["surtax_gubn"].ToString().Trim() == "5")
            {
                if (stateInfo["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "위탁자는 문서를 발송할 수 없습니다.";
                    doCheckError(ref pr);
                }
            }

            try
            {
                string[] dockeys = new string[2];
                dockeys[0] = this.m_hParamData.GetString("dockey").Trim();
                dockeys[1] = this.m_hParamData.GetString("subkey").Trim();

                string stamp_id = this.m_hParamData.GetString("stamp_id").Trim();
                string sms_send_yn = this.m_hParamData.GetString("sms_send_yn").Trim();
                string mng_memo = this.m_hParamData.GetString("mng_memo").Trim();
                string recv__mng_name = this.m_hParamData.GetString("recv__mng_name").Trim();
                string recv__mng_email = this.m_hParamData.GetString("recv__mng_email").Trim();
                string recv__mng_htel = this.m_hParamData.GetString("recv__mng_htel").Trim();
                string modify_mnginfo = this.m_hParamData.GetString("modify_mnginfo").Trim();
                string taxasp_email = this.m_hParamData.GetString("doc__taxasp_email").Trim();
                if (taxasp_email.Trim() == "")
                {
                    taxasp_email = this.m_hParamData.GetString("taxasp_email").Trim();
                }

                pr = document.Send(this.m_hParamData.GetString("buy_gubn"), dockeys, userinfo,
                    stamp_id,
                    (sms_send_yn == "Y"),
                    mng_memo,
                    recv__mng_name,
                    recv__mng_email,
                    recv__mng_htel,
                    modify_mnginfo,
                    false,
                    taxasp_email);
            }
            catch (System.Exception ex)
            {
                string LogMsg = "clsDocument>SEND: \nFunction : Send: \nError : " + ex.Message.ToString();
                EventLog.WriteEntry("AlriLiaApi_debug_Send", LogMsg);
                // The exception text becomes the result message so the check below can include it.
                pr.IsError = true;
                pr.ReturnMessage = ex.Message.ToString();
            }
            // The failure message appends ReturnMessage in parentheses; the OK reply carries
            // ReturnMessage too.
            doCheckError(ref pr, "메일 발송에 실패하였습니다.\n(" + pr.ReturnMessage.Trim() + ")");

            xmlCmd.sendResponse("OK", pr.ReturnMessage, null, "");
        }

        /// <summary>
        /// Builds preview images from request data alone, without reading a stored document. It
        /// gathers document, item, detail and sender fields, adds sender details from senderInfo,
        /// swaps in the second recipient for recv_selgubn "2" and trades sender and recipient for
        /// buy_gubn "1", then asks the document helper for one temporary image per page by doc_gubn
        /// and combines them with MakeImg.
        /// </summary>
        private void procGETIMG()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            SortedList Detail = new SortedList();

            Dictionary<string, string> GeneralDoc = clsDocument.parseDocInfoDic(this.m_hParamData);
            List<Dictionary<string, string>> GeneralDocItem = clsItem.parseItemListDic(this.m_hParamData);

            Dictionary<string, string> GeneralDocDetails = clsDocument.parseDetailsDic(this.m_hParamData);
            List<Dictionary<string, string>> GeneralDocDetailsItem = clsItem.parseDetailsItemListDic(this.m_hParamData);

            Dictionary<string, string> Sender = clsDocument.parseSender(this.m_hParamData);

            ProcReturnInfo SenderInfo = new ProcReturnInfo();
            // sinch_no and mng_id are taken from the request parameters, not from m_sSinchNo.
            SenderInfo = document.senderInfo(((Hashtable)this.m_hParamData)["sinch_no"].ToString(), ((Hashtable)this.m_hParamData)["mng_id"].ToString());
            doCheckError(ref SenderInfo);
            Dictionary<string, string> senderInfo = SenderInfo.ReturnValue as Dictionary<string, string>;
            Sender.Add("send_name", senderInfo["send_name"].Trim());
            Sender.Add("send_tel", senderInfo["send_tel"].Trim());
            Sender.Add("send_email", senderInfo["send_email"].Trim());

            // For recv_selgubn "2" the second contact replaces the recipient; entries are removed
            // before Add because Dictionary.Add throws on an existing key.
            if (Sender["recv_selgubn"].Trim() == "2")
            {
                Sender.Remove("recv_name");
                Sender.Remove("recv_tel");
                Sender.Remove("recv_email");
                Sender.Add("recv_name", Sender["recv_name2"].Trim());
                Sender.Add("recv_tel", Sender["recv_tel2"].Trim());
                Sender.Add("recv_email", Sender["recv_email2"].Trim());
            }

            // For buy_gubn "1" sender and recipient trade places, and jong_mng_no moves to
            // provider_jong_mng_no, leaving jong_mng_no empty.
            if (this.m_hParamData.GetString("buy_gubn").Trim() == "1")
            {
                string recv_name = Sender["recv_name"].Trim();
                string recv_tel = Sender["recv_tel"].Trim();
                string recv_email = Sender["recv_email"].Trim();

                string send_name = senderInfo["send_name"].Trim();
                string send_tel = senderInfo["send_tel"].Trim();
                string send_email = senderInfo["send_email"].Trim();

                string ref_jong_mng_no = "";
                string jong_mng_no = GeneralDoc["jong_mng_no"].Trim();

                Sender.Remove("recv_name");
                Sender.Remove("recv_tel");
                Sender.Remove("recv_email");
                Sender.Remove("send_name");
                Sender.Remove("send_tel");
                Sender.Remove("send_email");
                GeneralDoc.Remove("provider_jong_mng_no");
                GeneralDoc.Remove("jong_mng_no");

                Sender.Add("send_name", recv_name);
                Sender.Add("send_tel", recv_tel);
                Sender.Add("send_email", recv_email);
                Sender.Add("recv_name", send_name);
                Sender.Add("recv_tel", send_tel);
                Sender.Add("recv_email", send_email);
                GeneralDoc.Add("provider_jong_mng_no", jong_mng_no);
                GeneralDoc.Add("jong_mng_no", ref_jong_mng_no);
            }

            // The stamp result's ReturnValue is cast to string and passed to each image builder
            // below.
            ProcReturnInfo stamp_file = stamp.GetStamp(this.m_hParamData.GetString("doc__stamp_id").Trim());

            List<Dictionary<string, string>> _fileNames = new List<Dictionary<string, string>>();

            // doc_gubn "1" and "2" render a main page plus detail pages, "4" detail pages only,
            // "3" one slip page; any other value leaves the list empty for MakeImg.
            string doc_gubn = GeneralDoc["doc_gubn"].Trim();

            if (doc_gubn == "1")
            {
                if (GeneralDocDetailsItem.Count <= 0)
                {
                    _fileNames.Add(document.MakeTaxbillTempImg(GeneralDoc, GeneralDocItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], "0"));
                }
                else
                {
                    int itemCount = GeneralDocDetailsItem.Count;
                    int pageCount = 1;

                    // The first detail page holds 25 items and each further page 31: 25 items give
                    // 1 page, 26 give 2, 56 give 2, and 57 give 3 since 32 extra items need two
                    // more pages.
                    if (itemCount > 25)
                    {
                        int itemEachPage = (itemCount - 25) / 31;
                        int itemEachRmoder = (itemCount - 25) % 31;

                        pageCount = pageCount + itemEachPage;

                        if (itemEachRmoder > 0)
                        {
                            pageCount++;
                        }
                    }

                    _fileNames.Add(document.MakeTaxbillTempImg(GeneralDoc, GeneralDocItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], "0"));

                    for (int i = 0; i < pageCount; i++)
                    {
                        // Page numbers go to the builder 1-based, as strings.
                        _fileNames.Add(document.MakeDetailTempImg(GeneralDocDetails, GeneralDocDetailsItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], (i + 1).ToString(), "0"));
                    }
                }
            }
            else if (doc_gubn == "2")
            {
                if (GeneralDocDetailsItem.Count <= 0)
                {
                    _fileNames.Add(document.MakeBillTempImg(GeneralDoc, GeneralDocItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], "0"));
                }
                else
                {
                    int itemCount = GeneralDocDetailsItem.Count;
                    int pageCount = 1;

                    if (itemCount > 25)
                    {
                        int itemEachPage = (itemCount - 25) / 31;
                        int itemEachRmoder = (itemCount - 25) % 31;

                        pageCount = pageCount + itemEachPage;

                        if (itemEachRmoder > 0)
                        {
                            pageCount++;
                        }
                    }

                    _fileNames.Add(document.MakeBillTempImg(GeneralDoc, GeneralDocItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], "0"));

                    for (int i = 0; i < pageCount; i++)
                    {
                        _fileNames.Add(document.MakeDetailTempImg(GeneralDocDetails, GeneralDocDetailsItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], (i + 1).ToString(), "0"));
                    }
                }
            }
            else if (doc_gubn == "4")
            {
                // For type "4" the page count comes from the main item list, and the main fields
                // and items themselves are drawn as detail pages.
                int itemCount = GeneralDocItem.Count;
                int pageCount = 1;

                if (itemCount > 25)
                {
                    int itemEachPage = (itemCount - 25) / 31;
                    int itemEachRmoder = (itemCount - 25) % 31;

                    pageCount = pageCount + itemEachPage;

                    if (itemEachRmoder > 0)
                    {
                        pageCount++;
                    }
                }

                for (int i = 0; i < pageCount; i++)
                {
                    _fileNames.Add(document.MakeDetailTempImg(GeneralDoc, GeneralDocItem, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], (i + 1).ToString(), "0"));
                }
            }
            else if (doc_gubn == "3")
            {
                _fileNames.Add(document.MakeSlipTempImg(GeneralDoc, Sender, ((string)stamp_file.ReturnValue), GeneralDoc["img_color"], "0"));
            }

            // MakeImg receives the list by reference, and its ReturnValue string goes out as the
            // raw XML part of the reply.
            pr = document.MakeImg(ref _fileNames);
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", string.Empty, null, ((string)pr.ReturnValue));
        }

        /// <summary>
        /// Deletes a temporary image by file name after validating that file_name is present.
        /// </summary>
        private void procDELIMG()
        {
            #region parameter validation
            List<ParameterValidList> vaild_List = new List<ParameterValidList>();
            vaild_List.Add(new ParameterValidList("file_name", "파일이름(file_name)은 필수입니다."));
            this.ProcParameterVaild(vaild_List);
            #endregion parameter validation

            ProcReturnInfo pr = new ProcReturnInfo();

            pr = document.DelImg(this.m_hParamData.GetString("file_name"));
            doCheckError(ref pr);

            // The reply message is the helper's ReturnMessage.
            xmlCmd.sendResponse("OK", pr.ReturnMessage.ToString(), null, string.Empty);
        }

        /// <summary>
        /// Builds document XML straight from the request without storing anything. Entry 0 holds
        /// the parsed master fields and items; entry 1 is added only when detail items exist.
        /// </summary>
        private void procGETXML()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            SortedList doc = new SortedList();

            drabetroHashtable docInfo = clsDocument.parseDocInfo(this.m_hParamData);
            DataTable goods = clsItem.parseItemList(this.m_hParamData);

            drabetroHashtable doc1 = new drabetroHashtable();
            doc1.Add("master", docInfo);
            doc1.Add("slave", goods);

            doc.Add(0, doc1);

            drabetroHashtable detailsInfo = clsDocument.parseDetails(this.m_hParamData);
            DataTable items = clsItem.parseItemList(detailsInfo);

            if (items.Rows.Count > 0)
            {
                // The detail master is a copy, so setting doc_gubn "4" and the detail amounts
                // leaves entry 0's fields as parsed; pkey is empty because no key exists yet.
                drabetroHashtable doc2_docInfo = ((drabetroHashtable)docInfo).Copy();

                ((Hashtable)doc2_docInfo)["doc_gubn"] = "4";
                ((Hashtable)doc2_docInfo)["payable_amt"] = detailsInfo.GetString("doc__payable_amt").Trim();
                ((Hashtable)doc2_docInfo)["paid_amt"] = detailsInfo.GetString("doc__paid_amt").Trim();
                ((Hashtable)doc2_docInfo)["unpaid_amt"] = detailsInfo.GetString("doc__unpaid_amt").Trim();
                ((Hashtable)doc2_docInfo)["svc_amt"] = detailsInfo.GetString("doc__svc_amt").Trim();
                ((Hashtable)doc2_docInfo)["tax_amt"] = detailsInfo.GetString("doc__tax_amt").Trim();
                ((Hashtable)doc2_docInfo)["tot_amt"] = detailsInfo.GetString("doc__tot_amt").Trim();
                ((Hashtable)doc2_docInfo)["pkey"] = "";

                drabetroHashtable doc2 = new drabetroHashtable();
                doc2.Add("master", doc2_docInfo);
                doc2.Add("slave", items);

                doc.Add(1, doc2);
            }

            // MakeXml gets the subscriber number, the entries, a false flag and the reply's
            // charset; sendXmlData then sends the text as the reply.
            pr = document.MakeXml(this.m_sSinchNo, doc, false, xmlCmd.sCharset.Trim());
            doCheckError(ref pr);
            string xmlData = pr.ReturnValue.ToString();

            xmlCmd.sendXmlData(xmlData);
        }

        /// <summary>
        /// Builds XML for a stored document, adding its detail document as a second entry when the
        /// master row has a subkey.
        /// </summary>
        private void procGETXML2()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            SortedList doc = new SortedList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // The dockey value is used whole here; there is no comma split.
            string[] dockeys = { this.m_hParamData.GetString("dockey") };

            pr = document.GetDetail(this.m_hParamData.GetString("buy_gubn"), dockeys);
            doCheckError(ref pr);
            // The SortedList indexer looks up the key 0, not position 0; a list without that key
            // gives null.
            drabetroHashtable doc1 = ((SortedList)pr.ReturnValue)[0] as drabetroHashtable;
            doc.Add(0, doc1);

            // A master row without a subkey column throws here, since the DataRow indexer requires
            // the column to exist.
            if (((DataRow)((Hashtable)doc1)["master"])["subkey"].ToString().Trim() != "")
            {
                string[] dockeys2 = { ((DataRow)((Hashtable)doc1)["master"])["subkey"].ToString().Trim() };

                pr = document.GetDetail(this.m_hParamData.GetString("buy_gubn"), dockeys2);
                doCheckError(ref pr);
                drabetroHashtable doc2 = ((SortedList)pr.ReturnValue)[0] as drabetroHashtable;
                doc.Add(1, doc2);
            }

            pr = document.MakeXml(this.m_sSinchNo, doc, false, xmlCmd.sCharset.Trim());
            doCheckError(ref pr);
            string xmlData = pr.ReturnValue.ToString();

            xmlCmd.sendXmlData(xmlData);
        }

        /// <summary>
        /// Builds XML for one or many dockeys. A repeated dockey parameter arriving as string[] is
        /// used as is; any other value becomes a one-element array.
        /// </summary>
        private void procGETXMLLIST()
        {
            ProcReturnInfo pr = new ProcReturnInfo();


            string[] dockeys = new string[0];

            if (((Hashtable)this.m_hParamData)["dockey"].GetType() == typeof(string[]))
            {
                dockeys = ((Hashtable)this.m_hParamData)["dockey"] as string[];
            }
            else
            {
                dockeys = new string[1];
                dockeys[0] = ((Hashtable)this.m_hParamData)["dockey"].ToString();
            }

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // get_subdoc_yn and split_doc_yn count as true only when exactly "1".
            pr = document.MakeXml(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), dockeys, (this.m_hParamData.GetString("get_subdoc_yn") == "1" ? true : false), (this.m_hParamData.GetString("split_doc_yn") == "1" ? true : false), xmlCmd.sCharset.Trim());
            doCheckError(ref pr);
            string xmlData = pr.ReturnValue.ToString();

            xmlCmd.sendXmlData(xmlData);
        }

        /// <summary>
        /// Marks documents as printed, except that a consignor on a type "4" or "5" document gets
        /// an OK reply with no change made.
        /// </summary>
        private void procPRINTOUT()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            string[] dockeys = this.m_hParamData["dockey"].ToString().Trim().Split(',');

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetState(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);

            DataRow stateInfo = pr.ReturnValue as DataRow;

            bool blnPrintNoting = false;

            if (stateInfo["surtax_gubn"].ToString().Trim() == "4" || stateInfo["surtax_gubn"].ToString().Trim() == "5")
            {
                if (stateInfo["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    blnPrintNoting = true;
                }
            }

            if (blnPrintNoting)
            {
                // 위탁자인경우에는 인쇄했음. 상태로 변경하지 않는다.
                pr.IsError = false;
                pr.ReturnMessage = "";
            }
            else
            {
                // print_gubn defaults to "2" when blank.
                if (this.m_hParamData.GetString("print_gubn").Trim() == "")
                {
                    this.m_hParamData["print_gubn"] = "2";
                }

                pr = document.UpdatePrintInfo(this.m_hParamData.GetString("buy_gubn"), dockeys, this.m_hParamData.GetString("print_gubn"));
                doCheckError(ref pr);
            }

            xmlCmd.sendResponse("OK", "", null, "");
        }


        /// <summary>
        /// Same print update addressed by acckey instead of dockey, with no consignor check.
        /// </summary>
        private void procPRINTOUT_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("print_gubn").Trim() == "")
            {
                this.m_hParamData["print_gubn"] = "2";
            }

            pr = document.UpdatePrintInfo_AccKey(this.m_hParamData.GetString("acckey"), this.m_hParamData.GetString("print_gubn"));
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Returns XML for printing: the details of the comma-split dockeys go to MakeXml with the
        /// print flag set.
        /// </summary>
        private void procPRINT()
        {
            ProcReturnInfo pr = new ProcReturnInfo();


            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            string[] dockeys = this.m_hParamData["dockey"].ToString().Trim().Split(',');

            pr = document.GetDetail(this.m_hParamData.GetString("buy_gubn"), dockeys);
            doCheckError(ref pr);

            pr = document.MakeXml(this.m_sSinchNo, pr.ReturnValue as SortedList, true, xmlCmd.sCharset.Trim());
            doCheckError(ref pr);
            string xmlData = pr.ReturnValue.ToString();

            // Every ampersand in the finished text is replaced, so "a & b" becomes "a &amp; b".
            xmlData = xmlData.Replace("&", "&amp;"); // 확장자 XML문제

            xmlCmd.sendXmlData(xmlData);
        }

        /// <summary>
        /// Marks the document as accepted through document.Accept; no state or consignor check is
        /// made here.
        /// </summary>
        private void procACCEPT()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.Accept(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Accept addressed by the trimmed acckey.
        /// </summary>
        private void procACCEPT_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            pr = document.Accept_AccKey(this.m_hParamData.GetString("acckey").Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Looks up sending information by regist_no and sendkey and returns the row as the only
        /// data list entry.
        /// </summary>
        private void procCONFIRM()
        {
            ProcReturnInfo pr = new ProcReturnInfo();
            ArrayList DataSetList = new ArrayList();


            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetSendingInfo(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("regist_no").Trim(), this.m_hParamData.GetString("sendkey").Trim());
            doCheckError(ref pr);
            DataRow comfirm_info = pr.ReturnValue as DataRow;

            DataSetList.Add(comfirm_info);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Rejects a document with the request comment after refusing consignors; the reply carries
        /// a fixed completion message.
        /// </summary>
        private void procREJECT()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetState(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);
            DataRow stateInfo = pr.ReturnValue as DataRow;

            if (stateInfo["surtax_gubn"].ToString().Trim() == "4" || stateInfo["surtax_gubn"].ToString().Trim() == "5")
            {
                if (stateInfo["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "위탁자는 문서 반려가 불가능 합니다.";
                    doCheckError(ref pr);
                }
            }

            pr = document.Reject(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString().Trim(), this.m_hParamData.GetString("comment"));
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "거절이 완료되었습니다.", null, "");
        }

        /// <summary>
        /// Reject addressed by acckey, without the consignor check.
        /// </summary>
        private void procREJECT_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            pr = document.Reject_AccKey(this.m_hParamData.GetString("acckey").Trim(), this.m_hParamData.GetString("comment"));
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "거절이 완료되었습니다.", null, "");
        }

        /// <summary>
        /// Approves a document with the request comment after refusing consignors; the reply
        /// carries a fixed completion message.
        /// </summary>
        private void procAGREEMENT()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetState(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString());
            doCheckError(ref pr);
            DataRow stateInfo = pr.ReturnValue as DataRow;

            if (stateInfo["surtax_gubn"].ToString().Trim() == "4" || stateInfo["surtax_gubn"].ToString().Trim() == "5")
            {
                if (stateInfo["cnsgn_gubn"].ToString().Trim() == "1")
                {
                    pr.IsError = true;
                    pr.ReturnMessage = "위탁자는 문서 승인이 불가능 합니다.";
                    doCheckError(ref pr);
                }
            }

            pr = document.Agreement(this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("dockey").Trim(), this.m_hParamData.GetString("comment"));
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "승인이 완료되었습니다.", null, "");
        }

        /// <summary>
        /// Approval addressed by acckey, without the consignor check.
        /// </summary>
        private void procAGREEMENT_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            pr = document.Agreement_AccKey(this.m_hParamData.GetString("acckey").Trim(), this.m_hParamData.GetString("comment"));
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "승인이 완료되었습니다.", null, "");
        }

        /// <summary>
        /// Replies OK with no data and no XML text.
        /// </summary>
        private void procDOWNLOAD()
        {
            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Returns the provider row for the subscriber and the prefix parameter; the cast throws if
        /// ReturnValue is not a DataRow.
        /// </summary>
        private void procGETPROVIDER()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            pr = function.GetProvider(this.m_sSinchNo, this.m_hParamData.GetString("prefix").Trim()); //전자문서 양식에 노출되는 사업자정보
            doCheckError(ref pr);

            ArrayList DataSetList = new ArrayList();
            DataSetList.Add((DataRow)pr.ReturnValue);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Replies with the deletion message after passing a freshly created result to
        /// doCheckError; no document helper method is called.
        /// </summary>
        private void procDOCDELETE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "삭제가 완료되었습니다.", null, "");
        }

        /// <summary>
        /// Returns the stored OK or fail message of one document as the reply message, not as data.
        /// </summary>
        private void procGETOKFAILMSG()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetOkFailMsg(this.m_hParamData.GetString("buy_gubn"), ((Hashtable)this.m_hParamData)["dockey"].ToString().Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", pr.ReturnMessage.Trim(), null, "");
        }

        /// <summary>
        /// Passes a volume and the remark parameter to ProcTaxBillOneCount and replies with the
        /// string it returns.
        /// </summary>
        private void procSUBTRACTVOLUME()
        {
            string reqVolume = this.m_hParamData.GetString("volume");
            // A blank volume means 1.
            int iVolume = 1;

            try
            {
                if (reqVolume.Trim() != "")
                {
                    // Int32.Parse accepts an optional sign, so "-2" goes through as -2; text such
                    // as "abc" or a value beyond Int32.MaxValue throws and gets a FAIL reply.
                    iVolume = Int32.Parse(reqVolume);
                }
            }
            catch
            {
                xmlCmd.sendResponse("FAIL", "volume 파라미터 형식이 올바르지 않습니다.", null, "");
                // Returning here keeps the OK reply below from being written after the FAIL.
                return;
            }

            string response = function.ProcTaxBillOneCount(this.m_sSinchNo, iVolume, this.m_hParamData.GetString("remark"));

            xmlCmd.sendResponse("OK", response, null, "");
        }

        /// <summary>
        /// Returns the sender information of one document as the only data list entry.
        /// </summary>
        private void procGETSENDERINFO()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            // Uses the page's subscriber number together with buy_gubn and dockey.
            pr = document.GetSenderInfo(this.m_sSinchNo, this.m_hParamData.GetString("buy_gubn"), this.m_hParamData.GetString("dockey").Trim());
            doCheckError(ref pr);

            DataSetList.Add(pr.ReturnValue);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Sender information addressed by acckey.
        /// </summary>
        private void procGETSENDERINFO_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            pr = document.GetSenderInfo_AccKey(this.m_hParamData.GetString("acckey"));
            doCheckError(ref pr);

            DataSetList.Add(pr.ReturnValue);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Returns the full state row of one document, the same row the write handlers check.
        /// </summary>
        private void procGETDOCSTATE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.GetState(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("dockey").Trim());
            doCheckError(ref pr);
            DataRow stateInfo = pr.ReturnValue as DataRow;

            DataSetList.Add(stateInfo);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// State row addressed by the trimmed acckey.
        /// </summary>
        private void procGETDOCSTATE_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            pr = document.GetState_AccKey(this.m_hParamData.GetString("acckey").Trim());
            doCheckError(ref pr);
            DataRow stateInfo = pr.ReturnValue as DataRow;

            DataSetList.Add(stateInfo);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Parses attachment rows from the request and stores them under buy_gubn and dockey;
        /// buy_gubn is not defaulted in this handler.
        /// </summary>
        private void procINSERTATTACHFILELIST()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            DataTable attachFiles = clsDocument.parseAttachFileList(this.m_hParamData);

            pr = document.InsertAttachFileList(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("dockey").Trim(), attachFiles);
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Stores one attachment record built from filename and acc_key.
        /// </summary>
        private void procINSERTATTACHFILE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            pr = document.InsertAttachFileInfo(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("dockey").Trim(), this.m_hParamData.GetString("filename").Trim(), this.m_hParamData.GetString("acc_key").Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Returns the attachment table of one document as the only data list entry.
        /// </summary>
        private void procSELECTATTACHFILE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            pr = document.SelectAttachFileList(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("dockey").Trim());
            doCheckError(ref pr);
            DataTable attachFiles = pr.ReturnValue as DataTable;

            DataSetList.Add(attachFiles);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Attachment table addressed by acckey.
        /// </summary>
        private void procSELECTATTACHFILE_ACCKEY()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            pr = document.SelectAttachFileList_AccKey(this.m_hParamData.GetString("acckey").Trim());
            doCheckError(ref pr);
            DataTable attachFiles = pr.ReturnValue as DataTable;

            DataSetList.Add(attachFiles);

            xmlCmd.sendResponse("OK", "", DataSetList, "");
        }

        /// <summary>
        /// Removes the attachment identified by sid from the given document.
        /// </summary>
        private void procDELETEATTACHFILE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            ArrayList DataSetList = new ArrayList();

            pr = document.DeleteAttachFileList(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("dockey").Trim(), this.m_hParamData.GetString("sid").Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Has no body, so this mode ends without any reply written by this page.
        /// </summary>
        private void procUPDATETAXASPEMAIL()
        {
        }

        /// <summary>
        /// Resets the approval state of one document through the document helper.
        /// </summary>
        private void procRESETAPPROVALSTATE()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            if (this.m_hParamData.GetString("buy_gubn").Trim() == "")
            {
                this.m_hParamData["buy_gubn"] = "0";
            }

            pr = document.ResetApprovalState(this.m_hParamData.GetString("buy_gubn").Trim(), this.m_hParamData.GetString("dockey").Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }

        /// <summary>
        /// Reads the modify flag for the request's sinch_no through auth and returns it as the
        /// reply message.
        /// </summary>
        private void GetApiDocModifyYn()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            pr = this.auth.GetApiDocModifyYn(this.m_hParamData.GetString("sinch_no").Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", pr.ReturnValue.ToString(), null, "");
        }

        /// <summary>
        /// Stores apidoc_modify_yn for the request's sinch_no through auth.
        /// </summary>
        private void SetApiDocModifyYn()
        {
            ProcReturnInfo pr = new ProcReturnInfo();

            pr = this.auth.SetApiDocModifyYn(this.m_hParamData.GetString("sinch_no").Trim(), this.m_hParamData.GetString("apidoc_modify_yn").Trim());
            doCheckError(ref pr);

            xmlCmd.sendResponse("OK", "", null, "");
        }
    }
}
