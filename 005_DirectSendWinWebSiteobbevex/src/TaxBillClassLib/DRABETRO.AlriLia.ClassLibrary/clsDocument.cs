/*
 * Adds data access for issued documents and calls to an external agent API to the document class.
 * A buy flag of "0" selects DOC_MASTER_TABLE and any other value selects BUYDOC_MASTER_TABLE;
 * attachment rows are keyed by the same flag plus dockey. Most queries run on the instance
 * connections sqlConn and sqlMstConn. The _AccKey variants instead split an access key with
 * CheckDocAccKey, get that subscriber's connection from service.GetDbInfoBySinchNo, and close it
 * themselves. Agent calls build a form body with makeParam, post it through GetRequest and parse
 * the XML reply; GetSignedXmlDocument takes the issue id that GetIssueId returns.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using System.Diagnostics;

using DRABETRO.CommonLibrary;



namespace DRABETRO.AlriLia.ClassLibrary {
    public partial class clsDocument : clsBaseClass {

        #region [메일상용문서 : mails]

        //최종작업자 정보 변경 : base
        public ProcReturnInfo UpdateLastUser(string sBuyGubn, string sMngId, string sDocKey) {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();

            // Buy flag "0" picks the sales master table; any other value, including an empty
            // string, picks the buy-side table.
            string lsTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;

            // last_time comes from the database clock via GETDATE(), not the caller's clock; the
            // manager id is trimmed but the document key is not.
            string lsQry = " UPDATE " + lsTable + " SET last_id = '" + StringLib.AddQuotation(sMngId.Trim()) + "', last_time = GETDATE() WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "'";
            int ir = DbUtil.fnExecuteCommand(ref this.sqlConn, lsQry, this.m_DbCommandTimeout);
            // Success needs exactly one affected row. Zero rows (unknown dockey) and more than one
            // row are both reported as errors, and the query is kept in SqlQuery for diagnosis.
            if (ir != 1) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = "최종 작업자 정보를 저장하는 도중 오류가 발생하였습니다.";
                procRtn.SqlQuery = lsQry;

            }
            else {
                procRtn.Result = true;
            }

            return procRtn;
        }
        //국세청 전자문서 잔여건수 체크 : base
        // Return : result 국세청 전자계산서 잔여건수, remain 국세청 전자계산서 누적건수
        //잔여건수 체크
        public ProcReturnInfo CheckRemainCnt(string sSinchNo) {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();
            try
            {
                // Both counts come from scalar database functions on the master connection, keyed
                // by the trimmed subscriber number.
                string rem_sql = "SELECT dbo.TaxBillRemandCnt('" + StringLib.AddQuotation(sSinchNo.Trim()) + "')";
                string use_sql = "SELECT dbo.TaxBillUsedCnt('" + StringLib.AddQuotation(sSinchNo.Trim()) + "')";

                string lsRemCnt = DbUtil.fnGetScalarValue(ref this.sqlMstConn, rem_sql, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                string lsUseCnt = DbUtil.fnGetScalarValue(ref this.sqlMstConn, use_sql, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // A blank scalar is treated as a count of zero so that the parse below does not
                // fail on it.
                if (lsRemCnt.Trim() == "")
                {
                    lsRemCnt = "0";
                }
                if (lsUseCnt.Trim() == "")
                {
                    lsUseCnt = "0";
                }

                // Index 0 holds the remaining count and index 1 the used count. Example: scalars
                // "12" and "" give {12, 0}. A non-numeric value makes int.Parse throw, which the
                // catch turns into IsError with the exception text.
                int[] nArrCnts = { int.Parse(lsRemCnt), int.Parse(lsUseCnt) };

                procRtn.Result = true;
                procRtn.ReturnValue = nArrCnts;
            }
            catch (Exception ex)
            {
                procRtn.IsError = true;
                procRtn.ReturnMessage = ex.Message;
            }

            return procRtn;
        }

        //누적건수 증가
        public ProcReturnInfo UpdateUsedCnt(string sSinchNo, int nUseCnt)
        {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();
            return procRtn;
        }

        #endregion

        #region [국세청 API 전송 작업 관련]

        /// <summary>
        /// Posts the form-encoded parameters to sApiUrl and returns the whole response body as a
        /// string in ReturnValue. Any URI, network, HTTP or stream exception becomes IsError with
        /// the exception message, so callers check IsError before parsing the body.
        /// </summary>
        private ProcReturnInfo GetRequest(string sApiUrl, drabetroHashtable hParamData) {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();

            BinaryWriter WebReqBinaryWriter = null;
            WebResponse rsp = null;
            Stream StreamReader = null;
            StreamReader StreamReaderObj = null;

            string ls_result = "";

            try {
                string lsParam = makeParam(hParamData);

                Uri uri = new Uri(sApiUrl);
                // WebRequest.Create picks the request class from the URI scheme, so the agent URL
                // may be http or https.
                WebRequest WReq = WebRequest.Create(uri);

                WReq.Method = "POST";
                WReq.ContentType = "application/x-www-form-urlencoded";

                // The body is encoded with the system default code page, and ContentLength is set
                // from the byte count rather than the character count; the two differ for
                // multi-byte text.
                byte[] ByteArray = Encoding.Default.GetBytes(lsParam);
                WReq.ContentLength = ByteArray.Length;

                // The writer is closed right after writing so that the request body is complete
                // before GetResponse is called.
                WebReqBinaryWriter = new BinaryWriter(WReq.GetRequestStream());
                WebReqBinaryWriter.Write(ByteArray, 0, ByteArray.Length);
                WebReqBinaryWriter.Close();

                // GetResponse throws on HTTP error statuses, which the catch reports like any
                // other failure.
                rsp = WReq.GetResponse();
                StreamReader = rsp.GetResponseStream();
                StreamReaderObj = new StreamReader(StreamReader);
                // The reply is decoded by StreamReader's default UTF-8 handling, independent of
                // the code page used for the request body.
                ls_result = StreamReaderObj.ReadToEnd();
                StreamReaderObj.Close();
                rsp.Close();


                procRtn.Result = true;
                procRtn.ReturnValue = ls_result;
            } catch (Exception ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = ex.Message;
            }
            return procRtn;
        }

        /// <summary>
        /// Joins entries as key=value pairs separated by "&amp;", and a string[] value repeats its
        /// key once per element. Example: ntsId "A" and tags ["x","y"] give
        /// "ntsId=A&amp;tags=x&amp;tags=y", in the order the Keys enumeration yields them. A null
        /// table gives an empty string.
        /// </summary>
        private string makeParam(drabetroHashtable requestParam) {
            StringBuilder paramBuf = new StringBuilder();
            if (requestParam != null) {
                foreach (string key in requestParam.Keys) {
                    if (requestParam[key].GetType() == typeof(string[])) {
                        string[] valueArr = (string[])requestParam[key];

                        for (int i = 0; i < valueArr.Length; i++) {
                            // The separator is only added once the buffer already holds a pair, so
                            // the result never starts with "&".
                            if (paramBuf.Length > 0)
                                paramBuf.Append("&");

                            paramBuf.Append(key + "=" + valueArr[i]);
                        }
                    } else {
                        if (paramBuf.Length > 0)
                            paramBuf.Append("&");

                        // Non-array values are read through the table's GetString accessor.
                        paramBuf.Append(key + "=" + requestParam.GetString(key));
                    }
                }
            }
            return paramBuf.ToString();
        }

        /// <summary>
        /// Returns the Base64 text of the SHA-1 digest of the text's default code page bytes; the
        /// 20-byte digest always encodes to 28 characters.
        /// </summary>
        private string CalculateSHA1(string text) {
            byte[] buffer = Encoding.Default.GetBytes(text);
            SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            string hash = Convert.ToBase64String(cryptoTransformSHA1.ComputeHash(buffer));
            return hash;
        }


        /// <summary>
        /// Loads the reference email, sender email and sender name for a subscriber into the shared
        /// dMailInfo field, using a new master database connection built from the m_MasterDb
        /// settings.
        /// </summary>
        private void getMailInfo(string SinchNo) {
            DataSet ds = new DataSet();
            String sql = "SELECT tm_refer_email, tm_sender_email, tm_sender_name FROM sinchsetinfo"
                         + " WHERE sinch_no = '" + StringLib.AddQuotation(SinchNo) + "'";

            SqlConnection dbConn = this.function.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
            string ls_result = DbUtil.fnGetDataSet(ref dbConn, sql, ref ds);
            // fnGetDataSet reports success as "1". On any other result, or when the subscriber has
            // zero or several rows, dMailInfo keeps its previous values.
            if (ls_result.Trim() == "1") {
                if (ds.Tables[0].Rows.Count == 1) {
                    this.dMailInfo.refer_email = ds.Tables[0].Rows[0]["tm_refer_email"].ToString();
                    this.dMailInfo.sender_email = ds.Tables[0].Rows[0]["tm_sender_email"].ToString();
                    this.dMailInfo.sender_name = ds.Tables[0].Rows[0]["tm_sender_name"].ToString();
                }
            }
        }

        //문서승인번호 요청
        public ProcReturnInfo GetIssueId(string sDpDate) {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();

            // Dots are stripped from the trimmed input, so "12.34.56" becomes "123456" before it
            // is sent as issueDateTime.
            string lsIssueDateTime = sDpDate.Trim().Replace(".", "");
            // The log text collects the inputs, URL, form body and reply; it is written to the
            // event log only on the success path at the end.
            string lsLogMsg = "clsDocument>GetIssueId : \n"
                                + "sDpDate: " + sDpDate + "\n"
                                + "sIssueDateTime: " + lsIssueDateTime + "\n";


            string sNtsId = this.m_NtsId;
            string sNtsAgentUrl = this.m_NtsAgentUrl;
            // A missing trailing slash is appended so the endpoint name can be concatenated
            // directly; the check trims first, but it is the untrimmed value that gets extended.
            if (!sNtsAgentUrl.Trim().EndsWith("/")) {
                sNtsAgentUrl += "/"; //끝에 /가 없으면 붙여준다
            }

            string sApiUrl = sNtsAgentUrl + "issueid.drabetro";

            drabetroHashtable hParam = new drabetroHashtable();
            // The form body carries the configured id from m_NtsId and the cleaned date.
            hParam.Add("ntsId", sNtsId);
            hParam.Add("issueDateTime", lsIssueDateTime);

            lsLogMsg += "sApiUrl: " + sApiUrl + "\n";
            lsLogMsg += "hParam: " + makeParam(hParam) + "\n";

            // Transport failures are passed through with their message, and no XML parsing is
            // attempted.
            ProcReturnInfo procApi = this.GetRequest(sApiUrl, hParam);
            if (procApi.IsError) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = procApi.ReturnMessage;
                return procRtn;
            }

            // 응답결과 XML(요청 XML)
            // <GenerateIssueId>
            //      <IssueId>88160101-d5dc7235</IssueId>
            // </GenerateIssueId>

            XmlDocument xmlDoc = new XmlDocument();
            string sIssueId;
            try {
                // A reply without the IssueId element, such as an error document from the agent,
                // is returned verbatim as the error message. Malformed XML is caught separately as
                // XmlException.
                xmlDoc.LoadXml(procApi.ReturnValue.ToString());
                XmlNode xmlIssueIdNode = xmlDoc.SelectSingleNode("/GenerateIssueId/IssueId");
                if (xmlIssueIdNode == null) {
                    procRtn.IsError = true;
                    procRtn.ReturnMessage = procApi.ReturnValue.ToString();
                    return procRtn;
                }
                sIssueId = xmlIssueIdNode.InnerText.Trim();
            } catch (XmlException ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = ex.Message;
                return procRtn;
            }


            lsLogMsg += "xmlDoc.OuterXml:" + xmlDoc.OuterXml + "\n";
            lsLogMsg += "sIssueId: " + sIssueId + "\n";
            procRtn.Result = true;
            // On success ReturnValue holds the trimmed issue id as a string.
            procRtn.ReturnValue = sIssueId;

            //Debug Log ------------------------------------------------------
            EventLog.WriteEntry("AlriLiaApi_debug", lsLogMsg);
            //----------------------------------------------------------------

            return procRtn;
        }

        //서명된 문서 요청
        // issuedId : 위의 문서 승인번호
        // ret : 응답 텍스트/XML
        public ProcReturnInfo GetSignedXmlDocument(string sIssueId) {
            // Fetches the signed document for an issue id from the agent's show endpoint, using
            // the same base URL handling as GetIssueId.
            ProcReturnInfo procRtn = this.InitProcReturnInfo();


            string sNtsAgentUrl = this.m_NtsAgentUrl;
            if (!sNtsAgentUrl.Trim().EndsWith("/")) {
                sNtsAgentUrl += "/"; //끝에 /가 없으면 붙여준다
            }

            string sApiUrl = sNtsAgentUrl + "show.drabetro";

            drabetroHashtable hParam = new drabetroHashtable();
            // Only the issue id is sent, and it is not trimmed here.
            hParam.Add("issueId", sIssueId);

            ProcReturnInfo procApi = this.GetRequest(sApiUrl, hParam);
            if (procApi.IsError) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = procApi.ReturnMessage;
                return procRtn;
            }

            // 응답결과
            // 1) 오류결과 XML(요청 XML)
            // <ShowSingedTaxInvoice>
            // <RET status='NTS_BLANK_DOCUMENT'  msg=' 미등록 세금계산서 입니다.(db 조회결과가 없음)'/>  
            // </ShowSingedTaxInvoice>
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml sits outside any try, so a reply that is not well-formed XML throws to the
            // caller instead of being returned in ProcReturnInfo.
            xmlDoc.LoadXml(procApi.ReturnValue.ToString());
            // A RET element under ShowSingedTaxInvoice marks an unregistered document. Result
            // stays false and ReturnValue is null, but IsError is not set, so callers must check
            // Result to tell this case apart from a transport error.
            if (xmlDoc.SelectSingleNode("/ShowSingedTaxInvoice/RET") != null) {
                //미등록 문서 
                procRtn.Result = false;
                procRtn.ReturnValue = null;
                return procRtn;
            }

            // 2) 정상 결과 XML
            procRtn.Result = true;
            // Any other well-formed reply is treated as the signed document and returned as the
            // raw XML string.
            procRtn.ReturnValue = procApi.ReturnValue.ToString();
            return procRtn;
        }
        #endregion




        #region [상용문서관련 정보 조회 : base, attachfile]

        //문서에 대한 발행자 정보 조회 : base
        public ProcReturnInfo GetSenderInfo(string sSinchNo, string sBuyGubn, string sDocKey) {
            // Builds sender and receiver contact details for a document in two lookups. The
            // document row on sqlConn gives the receiver contacts and last_id, and that last_id
            // then selects the sender in accountinfo on sqlMstConn.
            ProcReturnInfo procRtn = this.InitProcReturnInfo();
            string lsQry = string.Empty;
            string lsRtn = string.Empty;

            try {
                /*
                    2. 수신자정보
                    	① 본서비스 가입자일 경우
                        -> 최종 수정한 담당자와 발행주체와의 상관관계 체크
                            ->발행주체(발행대리인) 정보 조회(accountinfo)
                        -> 본서비스 미가입자일 경우
                            -> 스마트빌 서비스는 발신 담당자가 1명이므로 최종 수정한 담당자 정보로 스마트빌 서비스사용자 DB에서 발행 담당자 정보 조회
                               수신담당자 정보 가져옴     
                */

                //수신담당자 정보 조회 : 스마트빌 서비스사용자
                lsQry = " SELECT CASE mng_selgubn WHEN '2' THEN mng_name2 ELSE mng_name END AS mng_name, "
                           + "        CASE mng_selgubn WHEN '2' THEN mng_tel2 ELSE mng_tel END AS mng_tel, "
                           + "        CASE mng_selgubn WHEN '2' THEN mng_htel2 ELSE mng_htel END AS mng_htel, "
                           + "        CASE mng_selgubn WHEN '2' THEN mng_email2 ELSE mng_email END AS mng_email, last_id "
                           + " FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                           + " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";

                // mng_selgubn '2' switches every contact column to the second manager set, and any
                // other value uses the first. fnGetSingleRow fills the array in SELECT order and
                // returns "1" on success, so index 4 is last_id.
                string[] arrRecvInfo = new string[0];
                lsRtn = DbUtil.fnGetSingleRow(ref this.sqlConn, lsQry, ref arrRecvInfo, this.m_DbCommandTimeout);
                // Any other status, such as no matching row, is thrown and ends in the catch with
                // the status text in SqlMessage.
                if (lsRtn.Trim() != "1") {
                    throw new Exception(lsRtn);
                }

                //발신 담당자 정보 조회 : 스마트빌 DB
                lsQry = " SELECT mng_name, mng_tel, mng_email, mng_id "
                       + " FROM accountinfo "
                       + " WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "' "
                       + "   AND mng_id = '" + StringLib.AddQuotation(arrRecvInfo[4].Trim()) + "' ";

                string[] arrSendMng = new string[0];
                // The sender must exist in accountinfo for the same subscriber; a last_id not
                // registered there makes the whole call fail.
                lsRtn = DbUtil.fnGetSingleRow(ref this.sqlMstConn, lsQry, ref arrSendMng, this.m_DbCommandTimeout);
                if (lsRtn.Trim() != "1") {
                    throw new Exception(lsRtn);
                }


                // The keys are fixed, and there is no send_htel because the accountinfo query does
                // not ask for a mobile number.
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                dicResult.Add("send_name", arrSendMng[0].Trim());
                dicResult.Add("send_tel", arrSendMng[1].Trim());
                dicResult.Add("send_email", arrSendMng[2].Trim());
                dicResult.Add("recv_name", arrRecvInfo[0].Trim());
                dicResult.Add("recv_tel", arrRecvInfo[1].Trim());
                dicResult.Add("recv_htel", arrRecvInfo[2].Trim());
                dicResult.Add("recv_email", arrRecvInfo[3].Trim());

                procRtn.Result = true;
                procRtn.ReturnValue = dicResult;
            } catch (Exception ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = "발행인 정보를 가져오는 도중 오류가 발생하였습니다.";
                procRtn.SqlMessage = ex.Message;
                // lsQry holds whichever query ran last, so SqlQuery shows the step that failed.
                procRtn.SqlQuery = lsQry;
            }

            return procRtn;
        }

        //문서에 대한 발행자 정보 조회 : 직배에서 사용 예정
        public ProcReturnInfo GetSenderInfo_AccKey(string sAccKey) {
            // Works like GetSenderInfo but starts from an access key and reads the subscriber's
            // own database. Buy-side documents get a different sender and receiver layout.
            ProcReturnInfo procRtn = this.InitProcReturnInfo();
            SqlConnection dbConn = null;

            string lsQry = string.Empty;
            string lsRtn = string.Empty;

            try {
                string lsAccKey = sAccKey.Trim();
                string ls_sinch = string.Empty;
                string ls_buy = string.Empty;
                string ls_dockey = string.Empty;
                string ls_msg = string.Empty;

                //accKey 체크 및 각각으로 분리
                if (!CheckDocAccKey(lsAccKey, out ls_sinch, out ls_buy, out ls_dockey, out ls_msg)) {
                    // A key that CheckDocAccKey rejects returns at once with its message, and the
                    // raw key goes into SqlMessage.
                    procRtn.IsError = true;
                    procRtn.ReturnMessage = ls_msg;
                    procRtn.SqlMessage = sAccKey;
                    return procRtn;
                }

                // The connection obtained here belongs to this method and is closed in finally on
                // every path once it is set.
                ProcReturnInfo procSinch = this.service.GetDbInfoBySinchNo(ls_sinch);
                if (procSinch.Result) {
                    dbConn = procSinch.ReturnValue as SqlConnection;
                } else {
                    procRtn.IsError = true;
                    procRtn.ReturnMessage = procSinch.ReturnMessage;
                    procRtn.SqlMessage = sAccKey;
                    return procRtn;
                }


                /*
                    2. 수신자정보
                        ① 본서비스 가입자일 경우
                            -> 최종 수정한 담당자와 발행주체와의 상관관계 체크
                                ->발행주체(발행대리인) 정보 조회(accountinfo)
                        -> 본서비스 미가입자일 경우
                            #####################################################
                            # 직배에서는 무조건 익스프레스에서 문서 생성하므로 없음
                            # -> 스마트빌 서비스는 발신 담당자가 1명이므로 최종 수정한 담당자 정보로 스마트빌 서비스사용자 DB에서 발행 담당자 정보 조회
                            #     수신담당자 정보 가져옴     
                            #####################################################
                */

                //수신담당자 정보 조회 : 스마트빌 서비스사용자
                lsQry = " SELECT CASE mng_selgubn WHEN '2' THEN mng_name2 ELSE mng_name END AS mng_name, "
                           + "        CASE mng_selgubn WHEN '2' THEN mng_tel2 ELSE mng_tel END AS mng_tel, "
                           + "        CASE mng_selgubn WHEN '2' THEN mng_htel2 ELSE mng_htel END AS mng_htel, "
                           + "        CASE mng_selgubn WHEN '2' THEN mng_email2 ELSE mng_email END AS mng_email, last_id, reverse_sinch_no "
                           + " FROM " + (ls_buy == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                           + " WHERE dockey = '" + StringLib.AddQuotation(ls_dockey) + "' ";

                // Unlike GetSenderInfo, this query also returns reverse_sinch_no at index 5.
                string[] arrRecvInfo = new string[0];
                lsRtn = DbUtil.fnGetSingleRow(ref dbConn, lsQry, ref arrRecvInfo, this.m_DbCommandTimeout);
                string lsReverseSinchNo = arrRecvInfo[4];
                if (lsRtn.Trim() != "1") {
                    throw new Exception(lsRtn);
                }

                //발신 담당자 정보 조회 : 스마트빌 DB
                lsQry = " SELECT mng_name, mng_tel, mng_email, mng_id "
                       + " FROM accountinfo "
                       + " WHERE sinch_no = '" + StringLib.AddQuotation(ls_sinch) + "' "
                       + "   AND mng_id = '" + StringLib.AddQuotation(arrRecvInfo[4].Trim()) + "' ";

                string[] arrSendMng = new string[0];
                // Here the sender lookup is optional. If no accountinfo row matches, the sender
                // fields stay empty strings instead of failing the call.
                lsRtn = DbUtil.fnGetSingleRow(ref sqlMstConn, lsQry, ref arrSendMng, this.m_DbCommandTimeout);
                string sSendName = string.Empty;
                string sSendTel = string.Empty;
                string sSendEmail = string.Empty;
                if (lsRtn.Trim() == "1") {
                    sSendName = arrSendMng[0].Trim();
                    sSendTel = arrSendMng[1].Trim();
                    sSendEmail = arrSendMng[2].Trim();
                }


                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                // For sales documents (flag "0") the layout matches GetSenderInfo, with the
                // document managers as receiver.
                if (ls_buy == "0") {
                    dicResult.Add("send_name", sSendName);
                    dicResult.Add("send_tel", sSendTel);
                    dicResult.Add("send_email", sSendEmail);
                    dicResult.Add("recv_name", arrRecvInfo[0].Trim());
                    dicResult.Add("recv_tel", arrRecvInfo[1].Trim());
                    dicResult.Add("recv_htel", arrRecvInfo[2].Trim());
                    dicResult.Add("recv_email", arrRecvInfo[3].Trim());
                } else {
                    // For buy documents the branch depends on lsReverseSinchNo. An empty value
                    // takes the sender from the business info that function.GetBizInf returns for
                    // the number at index 5. Otherwise the document managers become the sender and
                    // the accountinfo manager becomes the receiver.
                    if (lsReverseSinchNo == "") {
                        //본사 세팅 정보
                        string lsSinchNo = arrRecvInfo[5];

                        ProcReturnInfo procBiz = this.function.GetBizInf(lsSinchNo);
                        // GetBizInf's ReturnValue is used only if it is a DataRow; otherwise r is
                        // null and each sender field stays an empty string.
                        System.Data.DataRow r = procBiz.ReturnValue as System.Data.DataRow;

                        string sReverseSendName = "";
                        if (r != null
                            && r["mng_name"] != null
                        ) {
                            sReverseSendName = r["mng_name"].ToString().Trim();
                        }

                        dicResult.Add("send_name", sReverseSendName);

                        string sReverseSendTel = "";
                        if (r != null
                            && r["mng_tel"] != null
                        ) {
                            sReverseSendTel = r["mng_tel"].ToString().Trim();
                        }

                        dicResult.Add("send_tel", sReverseSendTel);

                        string sReverseSendEmail = "";
                        if (r != null
                            && r["mng_email"] != null
                        ) {
                            sReverseSendEmail = r["mng_email"].ToString().Trim();
                        }

                        dicResult.Add("send_email", sReverseSendEmail);
                        // In this branch the receiver values are added without Trim, unlike in the
                        // other branches.
                        dicResult.Add("recv_name", arrRecvInfo[0]);
                        dicResult.Add("recv_tel", arrRecvInfo[1]);
                        dicResult.Add("recv_htel", arrRecvInfo[2]);
                        dicResult.Add("recv_email", arrRecvInfo[3]);
                    } else {
                        dicResult.Add("send_name", arrRecvInfo[0].Trim());
                        dicResult.Add("send_tel", arrRecvInfo[1].Trim());
                        dicResult.Add("send_email", arrRecvInfo[3].Trim());
                        dicResult.Add("recv_name", sSendName);
                        dicResult.Add("recv_tel", sSendTel);
                        // The swapped layout has no mobile number for the receiver, so recv_htel
                        // is always empty here.
                        dicResult.Add("recv_htel", "");
                        dicResult.Add("recv_email", sSendEmail);
                    }
                }

                procRtn.Result = true;
                procRtn.ReturnValue = dicResult;
            } catch (Exception ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = "발행인 정보를 가져오는 도중 오류가 발생하였습니다.";
                procRtn.SqlMessage = ex.Message;
                procRtn.SqlQuery = lsQry;
            } finally {
                // The per-subscriber connection is closed and disposed after early returns and
                // exceptions as well.
                if (dbConn != null) {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }
            return procRtn;
        }

        //첨부파일 정보 입력 : attachfile
        public ProcReturnInfo InsertAttachFileList(string sBuyGubn, string sDocKey, DataTable dtAttachFileList) {
            // Adds a document's attachment rows in one batch while keeping the total per buy flag
            // and dockey at five or fewer.
            ProcReturnInfo procRtn = this.InitProcReturnInfo();
            StringBuilder sbQry = new StringBuilder();

            try {
                //저장된 첨부파일 갯수
                string lsCurrCnt = " SELECT COUNT(acc_key) "
                                  + "  FROM attachfile "
                                  + " WHERE buy_gubn = '" + StringLib.AddQuotation(sBuyGubn) + "' "
                                  + "   AND dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";
                string lsCnt = DbUtil.fnGetScalarValue(ref this.sqlConn, lsCurrCnt, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                // The existing count arrives as text and is parsed; a non-numeric result throws
                // into the catch.
                int n = int.Parse(lsCnt);

                // The limit counts every incoming row, including rows with a blank filename that
                // are skipped below. Example: 3 stored plus 3 new gives 5-3-3 = -1, so nothing is
                // inserted and the limit message is returned.
                if ((5 - n - dtAttachFileList.Rows.Count) < 0) {
                    throw new Exception("첨부파일은 5개 까지만 등록 가능합니다.");
                }

                foreach (DataRow r in dtAttachFileList.Rows) {
                    // Rows with a blank filename are skipped, and each remaining row adds one
                    // INSERT statement on its own line.
                    if (r["filename"].ToString().Trim() != "") {
                        sbQry.Append("INSERT INTO attachfile (buy_gubn, dockey, filename, acc_key) VALUES (");
                        sbQry.Append("'" + StringLib.AddQuotation(sBuyGubn) + "', ");
                        sbQry.Append("'" + StringLib.AddQuotation(sDocKey) + "', ");
                        sbQry.Append("'" + StringLib.AddQuotation(r["filename"].ToString().Trim()) + "', ");
                        sbQry.Append("'" + StringLib.AddQuotation(r["acc_key"].ToString().Trim()) + "') \n");
                    }
                }

                // All statements run as one command. If every row was blank, nothing is executed
                // and the call still succeeds. An affected count of zero or less is treated as
                // failure.
                if (sbQry.Length > 0) {
                    int ir = DbUtil.fnExecuteCommand(ref this.sqlConn, sbQry.ToString(), this.m_DbCommandTimeout);
                    if (ir <= 0) {
                        throw new Exception("첨부파일 정보를 등록하는 도중 오류가 발생하였습니다.(001)");
                    }
                }

                procRtn.Result = true;
            } catch (Exception ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = ex.Message;
                // SqlQuery carries the whole batch text, which is empty if the failure came before
                // any INSERT was built.
                procRtn.SqlQuery = sbQry.ToString();
            }

            return procRtn;
        }

        //첨부파일 정보 입력 : attachfile
        public ProcReturnInfo InsertAttachFileInfo(string sBuyGubn, string sDocKey, string sFileName, string sAccKey) {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();

            // Inserts one row through INSERT ... SELECT of literal values. The flag, filename and
            // access key are trimmed, but dockey is not; zero affected rows is reported with code
            // (101).
            string lsQry = " INSERT INTO attachfile (buy_gubn, dockey, filename, acc_key) "
                + " SELECT '" + StringLib.AddQuotation(sBuyGubn.Trim()) + "', "
                + "        '" + StringLib.AddQuotation(sDocKey) + "', "
                + "        '" + StringLib.AddQuotation(sFileName.Trim()) + "', "
                + "        '" + StringLib.AddQuotation(sAccKey.Trim()) + "' ";

            try {
                int ir = DbUtil.fnExecuteCommand(ref this.sqlConn, lsQry, this.m_DbCommandTimeout);
                if (ir <= 0) {
                    throw new Exception("첨부파일 정보를 등록하는 도중 오류가 발생하였습니다.(101)");
                }

                procRtn.Result = true;
            } catch (Exception ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = ex.Message;
                procRtn.SqlQuery = lsQry;
            }

            return procRtn;
        }

        //첨부파일 목록 가져오기
        public ProcReturnInfo SelectAttachFileList(string sBuyGubn, string sDocKey) {
            ProcReturnInfo procRtn = this.InitProcReturnInfo();

            // Returns the attachment rows for a buy flag and dockey as the first DataTable of the
            // result; an empty table still counts as success.
            string lsQry = "SELECT  sid, buy_gubn, dockey, filename, acc_key "
                          + "  FROM attachfile "
                          + " WHERE buy_gubn = '" + StringLib.AddQuotation(sBuyGubn.Trim()) + "' "
                          + "   AND dockey = '" + StringLib.AddQuotation(sDocKey) + "'";

            DataSet ds = new DataSet();
            string ls_result = DbUtil.fnGetDataSet(ref this.sqlConn, lsQry, ref ds);
            // fnGetDataSet returns "1" on success, and any other text is passed back in
            // SqlMessage.
            if (ls_result != "1") {
                procRtn.IsError = true;
                procRtn.ReturnMessage = "문서 첨부파일 조회 도중 오류가 발생하였습니다.";
                procRtn.SqlQuery = lsQry;
                procRtn.SqlMessage = ls_result;
                return procRtn;
            }

            procRtn.Result = true;
            procRtn.ReturnValue = ds.Tables[0];

            return procRtn;
        }

        //첨부파일 목록 가져오기
        public ProcReturnInfo SelectAttachFileList_AccKey(string sAccKey) {
            // Same lookup as SelectAttachFileList, but the buy flag and dockey come from splitting
            // the access key, and the query runs on the subscriber's own database.
            ProcReturnInfo procRtn = this.InitProcReturnInfo();
            SqlConnection dbConn = null;

            string lsQry = "";

            try {
                string lsAccKey = sAccKey.Trim();
                string ls_sinch = string.Empty;
                string ls_buy = string.Empty;
                string ls_dockey = string.Empty;
                string ls_msg = string.Empty;

                //accKey 체크 및 각각으로 분리
                if (!CheckDocAccKey(lsAccKey, out ls_sinch, out ls_buy, out ls_dockey, out ls_msg)) {
                    procRtn.IsError = true;
                    procRtn.ReturnMessage = ls_msg;
                    procRtn.SqlMessage = sAccKey;
                    return procRtn;
                }

                ProcReturnInfo procSinch = this.service.GetDbInfoBySinchNo(ls_sinch);
                if (procSinch.Result) {
                    dbConn = procSinch.ReturnValue as SqlConnection;
                } else {
                    procRtn.IsError = true;
                    procRtn.ReturnMessage = procSinch.ReturnMessage;
                    procRtn.SqlMessage = sAccKey;
                    return procRtn;
                }


                lsQry = "SELECT  sid, buy_gubn, dockey, filename, acc_key "
                              + "  FROM attachfile "
                              + " WHERE buy_gubn = '" + StringLib.AddQuotation(ls_buy.Trim()) + "' "
                              + "   AND dockey = '" + StringLib.AddQuotation(ls_dockey) + "'";
                DataSet ds = new DataSet();
                string ls_result = DbUtil.fnGetDataSet(ref dbConn, lsQry, ref ds);
                if (ls_result != "1") {
                    procRtn.IsError = true;
                    procRtn.ReturnMessage = "문서 첨부파일 조회 도중 오류가 발생하였습니다.";
                    procRtn.SqlQuery = lsQry;
                    procRtn.SqlMessage = ls_result;
                    return procRtn;
                }

                procRtn.Result = true;
                procRtn.ReturnValue = ds.Tables[0];
            } catch (Exception ex) {
                procRtn.IsError = true;
                procRtn.ReturnMessage = "문서 첨부파일 조회 도중 오류가 발생하였습니다.";
                procRtn.SqlQuery = lsQry;
                procRtn.SqlMessage = ex.Message;
            } finally {
                // Closes the connection from GetDbInfoBySinchNo on every path, including the early
                // return after a failed query.
                if (dbConn != null) {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }
            return procRtn;
        }

        //첨부파일 정보 삭제 : attachfile
        public ProcReturnInfo DeleteAttachFileList(string sBuyGubn, string sDocKey, string sSid) {
            ProcReturnInfo msDocInfo = this.InitProcReturnInfo();

            // sSid "ALL" (after trimming) removes every attachment of the document for that buy
            // flag; any other value removes only the row with that sid.
            string lsQry = " DELETE attachfile WHERE "
                + "buy_gubn = '" + StringLib.AddQuotation(sBuyGubn) + "' AND "
                + "dockey = '" + StringLib.AddQuotation(sDocKey) + "'"
                + (sSid.Trim() == "ALL" ? "" : " AND sid = '" + StringLib.AddQuotation(sSid) + "'") + " ";

            try {
                int ir = DbUtil.fnExecuteCommand(ref this.sqlConn, lsQry, this.m_DbCommandTimeout);
                // Zero deleted rows counts as failure, so deleting from a document with no
                // matching attachment returns IsError.
                if (ir <= 0) {
                    throw new Exception("첨부파일 정보를 삭제하는 도중 오류가 발생하였습니다.(101)");
                }

                msDocInfo.Result = true;
            } catch (Exception ex) {
                msDocInfo.IsError = true;
                msDocInfo.ReturnMessage = ex.Message;
                msDocInfo.SqlQuery = lsQry;
            }

            return msDocInfo;
        }

        #endregion
    }
}
