/*
 * Builds an XML report of tax-invoice rows that have no failure status code, gathered from every
 * active per-service database. The constructor takes a SqlConnection and opens it if needed.
 * GetResponsePendingNtsDocInfo first uses that connection to list services in state '1' or '8'
 * whose per-service database exists, then opens a separate connection for each service to read its
 * ntstaxinvoice rows. Results nest as
 * ALRILIA/ResponsePendingNtsDocInfo/TaxBillServiceList/TaxBillService/NtsDocList/NtsDoc and come
 * back as text in ProcReturnInfo.ReturnValue. The finalizer passes cleanup to the base class's
 * DisposeClass.
 */
using System;
using System.Data;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Xml.Linq;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public class clsSystem : clsCommon
    {
        /// <summary>
        /// This is the connection for the service-list query, and the constructor leaves it open
        /// for later calls.
        /// </summary>
        public SqlConnection sqlConn;

        private string m_IsWriteEventLog = null;
        private string m_LogFilePath = null;
        private string m_DbCommandTimeout = null;

        public clsSystem(SqlConnection DbConn, string isWriteEventLog, string logFilePath, string dbCommandTimeout)
        {
            sqlConn = DbConn;

            // SqlConnection.Open throws if the connection is already open, so it is called only
            // when the state is anything other than Open.
            if (sqlConn.State != System.Data.ConnectionState.Open)
            {
                sqlConn.Open();
            }

            // The three settings are stored as they are given, as strings, with no parsing or
            // checks here.
            this.m_IsWriteEventLog = isWriteEventLog;
            this.m_LogFilePath = logFilePath;
            this.m_DbCommandTimeout = dbCommandTimeout;
        }

        /// <summary>
        /// This runs on the finalizer thread whenever the garbage collector reclaims the object, so
        /// when DisposeClass runs cannot be predicted.
        /// </summary>
        ~clsSystem()
        {
            this.DisposeClass();
        }

        /// <summary>
        /// 홈택스 대량 응답 보류 청구서 및 세금계산서 목록
        /// </summary>
        public ProcReturnInfo GetResponsePendingNtsDocInfo(string expectedResponseArrivedTimeInHour, string searchRangeLimit)
        {
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            XElement rootNode = new XElement("ALRILIA");
            // RET is always OK and MSG is always empty, because a non-numeric hour value, a failed
            // connection or a query error throws out of the method instead of being reported here.
            rootNode.Add(new XElement("RET", "OK"));
            rootNode.Add(new XElement("MSG", new XCData("")));
            xmlDoc.Add(rootNode);

            XElement infoNode = new XElement("ResponsePendingNtsDocInfo");
            rootNode.Add(infoNode);

            // RequestInfo echoes only non-empty inputs: with both empty it is left out, and with
            // one empty only the other one's Parameter appears.
            if (!String.IsNullOrEmpty(expectedResponseArrivedTimeInHour) || !String.IsNullOrEmpty(searchRangeLimit))
            {
                XElement requestInfoNode = new XElement("RequestInfo");
                infoNode.Add(requestInfoNode);

                XElement paramListNode = new XElement("ParameterList");
                requestInfoNode.Add(paramListNode);

                if (!String.IsNullOrEmpty(expectedResponseArrivedTimeInHour))
                {
                    paramListNode.Add(GetParameterElement("ExpectedResponseArrivedTimeInHour", expectedResponseArrivedTimeInHour));
                }

                if (!String.IsNullOrEmpty(searchRangeLimit))
                {
                    paramListNode.Add(GetParameterElement("SearchRangeLimit", searchRangeLimit));
                }
            }

            SqlConnection DbConn = this.sqlConn;

            // The LEFT JOIN keeps a service even when svrinfo has no match, which leaves its
            // server fields null. The sys.databases check keeps a service only when a database
            // named 'tax' plus sinch_no exists on the server behind sqlConn.
            string searchTaxBillListSql = "SELECT A.*, db.name FROM ( SELECT 'tax'+m.sinch_no as dbname, m.sinch_no as sinch_no, si.svr_ip, si.svr_port, si.login_id, si.login_pwd FROM alrilia..sinchmst m LEFT JOIN alrilia..svrinfo si ON m.svr_code = si.svr_code WHERE m.curr_state in ('1', '8') ) A LEFT JOIN sys.databases db ON A.dbname = db.name WHERE db.name is not null";
            DataTable taxBillListDt = DBLib.ExecuteQueryAsDataTable(searchTaxBillListSql, DbConn);

            // With no qualifying services there is no TaxBillServiceList element at all.
            if (taxBillListDt.Rows.Count > 0)
            {
                XElement taxBillServiceListNode = new XElement("TaxBillServiceList");
                infoNode.Add(taxBillServiceListNode);

                foreach (DataRow dr in taxBillListDt.Rows)
                {
                    string sinchNo = DataLib.GetFieldValueByColumnNameAsString(dr, "sinch_no");
                    string svrIp = DataLib.GetFieldValueByColumnNameAsString(dr, "svr_ip");
                    string svrPort = DataLib.GetFieldValueByColumnNameAsString(dr, "svr_port");
                    string loginId = DataLib.GetFieldValueByColumnNameAsString(dr, "login_id");
                    string loginPwd = DataLib.GetFieldValueByColumnNameAsString(dr, "login_pwd");

                    string svrIpPort = "";

                    // An empty port leaves only the host, and otherwise SQL Server's host,port
                    // form is used, so host H with port 1433 becomes "H,1433".
                    if (String.IsNullOrEmpty(svrPort))
                    {
                        svrIpPort = svrIp;
                    }
                    else
                    {
                        svrIpPort = svrIp + "," + svrPort;
                    }

                    // This rebuilds the same 'tax' plus sinch_no name whose existence the central
                    // query checked.
                    string dbName = "tax" + sinchNo;

                    string connString = DBLib.GetConnectionString(svrIpPort, dbName, loginId, loginPwd);

                    // Each service gets its own connection, which is disposed at the end of the
                    // iteration. A failure to open it stops the whole report with an exception.
                    using (SqlConnection conn = new SqlConnection(connString))
                    {
                        conn.Open();

                        // Each time bound is skipped when its parameter is NULL, and both bounds
                        // are exclusive. Only rows with a NULL or empty failreson_statuscode are
                        // kept.
                        string taxBillNtsDocListSql = "\r\nSELECT \r\n    issue_id, return_state, receipt_id, refsubmit_id, ntsrespon_time, process_statuscode, ntstax_doctype, create_time, dockey, procresult_time, failreson_statuscode \r\n\r\nFROM \r\n    ntstaxinvoice \r\n\r\nWHERE \r\n    (@SearchRangeLimit IS NULL OR create_time > @SearchRangeLimit) \r\n    AND \r\n    (@ExpectedResponseArrivedTime IS NULL OR create_time < @ExpectedResponseArrivedTime)\r\n    AND \r\n    (failreson_statuscode is null OR failreson_statuscode = '')\r\n";
                        object expectedResponseArrivedTimeString = DBNull.Value;
                        if (!String.IsNullOrEmpty(expectedResponseArrivedTimeInHour))
                        {
                            // The cutoff is local now minus the given hours, so "3" at 15:00 gives
                            // 12:00, and only rows created before 12:00 qualify. The parse sits
                            // inside the loop, so a non-numeric value throws only when at least
                            // one service row exists.
                            TimeSpan timeSpan = new TimeSpan(Int32.Parse(expectedResponseArrivedTimeInHour), 0, 0);
                            DateTime expectedResponseArrivedTime = DateTime.Now.Subtract(timeSpan);
                            // The cutoff is sent as 24-hour text, and SQL Server converts it when
                            // comparing it with create_time.
                            expectedResponseArrivedTimeString = expectedResponseArrivedTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        // Dots become dashes, so yyyy.MM.dd text becomes yyyy-MM-dd. No other
                        // check is made, and an empty value becomes DBNull so the lower bound is
                        // skipped.
                        object searchRangeLimitValue = String.IsNullOrEmpty(searchRangeLimit) ? (object)DBNull.Value : searchRangeLimit.Replace(".", "-");

                        // Passing DBNull.Value makes a parameter NULL, which makes its "IS NULL
                        // OR" branch true.
                        DataTable taxBillNtsDocListDt = DBLib.ExecuteQueryAsDataTable(taxBillNtsDocListSql, conn, new SqlParameter("@SearchRangeLimit", searchRangeLimitValue), new SqlParameter("@ExpectedResponseArrivedTime", expectedResponseArrivedTimeString));

                        // A service with no matching rows gets no TaxBillService element, so
                        // TaxBillServiceList can end up empty.
                        if (taxBillNtsDocListDt.Rows.Count > 0)
                        {
                            XElement taxBillServiceNode = new XElement("TaxBillService", new XElement("SinchNo", new XCData(sinchNo)));
                            taxBillServiceListNode.Add(taxBillServiceNode);

                            XElement ntsDocListNode = new XElement("NtsDocList");
                            taxBillServiceNode.Add(ntsDocListNode);

                            foreach (DataRow ntsDocListDr in taxBillNtsDocListDt.Rows)
                            {
                                var nts = new
                                {
                                    IssueId = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "issue_id"),
                                    ReturnState = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "return_state"),
                                    ReceiptId = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "receipt_id"),
                                    RefSubmitId = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "refsubmit_id"),
                                    NtsResponTime = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "ntsrespon_time"),
                                    ProcessStatusCode = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "process_statuscode"),
                                    NtsTaxDocType = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "ntstax_doctype"),
                                    CreateTime = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "create_time"),
                                    Dockey = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "dockey"),
                                    ProcResultTime = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "procresult_time"),
                                    FailReasonStatusCode = DataLib.GetFieldValueByColumnNameAsString(ntsDocListDr, "failreson_statuscode"),
                                };

                                // Every field is wrapped in CDATA in a fixed element order, so
                                // each NtsDoc always has the same eleven children.
                                ntsDocListNode.Add(new XElement("NtsDoc"
                                    , new XElement("IssueId", new XCData(nts.IssueId))
                                    , new XElement("ReturnState", new XCData(nts.ReturnState))
                                    , new XElement("ReceiptId", new XCData(nts.ReceiptId))
                                    , new XElement("RefSubmitId", new XCData(nts.RefSubmitId))
                                    , new XElement("NtsResponTime", new XCData(nts.NtsResponTime))
                                    , new XElement("ProcessStatusCode", new XCData(nts.ProcessStatusCode))
                                    , new XElement("NtsTaxDocType", new XCData(nts.NtsTaxDocType))
                                    , new XElement("CreateTime", new XCData(nts.CreateTime))
                                    , new XElement("Dockey", new XCData(nts.Dockey))
                                    , new XElement("ProcResultTime", new XCData(nts.ProcResultTime))
                                    , new XElement("FailReasonStatusCode", new XCData(nts.FailReasonStatusCode))
                                ));
                            }
                        }
                    }
                }
            }

            // XDocument.ToString leaves out the XML declaration, so the returned text starts at
            // the ALRILIA element.
            returnInfo.ReturnValue = xmlDoc.ToString();

            return returnInfo;
        }

        private XElement GetParameterElement(string parameterName, string parameterValue)
        {
            // This builds Parameter/Name/Value with both texts in CDATA, and it is used only to
            // echo the request inputs.
            return new XElement("Parameter", new XElement("Name", new XCData(parameterName)), (new XElement("Value", new XCData(parameterValue))));
        }
    }
}
