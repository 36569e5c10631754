/*
 * Builds the XML text that the script side reads for tax invoices and transaction statements, and
 * returns it inside a ProcReturnInfo whose Result is true and whose ReturnValue holds the string;
 * failures set IsError and ReturnMessage instead. One MakeXml overload works from documents
 * already held in memory and writes each certificate element itself. The other takes document
 * keys, queries the master rows, any one-to-one sub-documents and their item rows, and passes each
 * row set to GenXmlDoc. It can also wrap each document as its own Base64 payload. All queries run
 * on the fields sqlConn, m_DbCommandTimeout and service, and logging follows m_IsWriteEventLog;
 * none of these is set here.
 */
#region 사용 네임스페이스
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using DRABETRO.CommonLibrary;
#endregion

namespace DRABETRO.AlriLia.ClassLibrary {
    /// <summary>
    /// 계산서,거래명세서,견적서 관련 Class
    /// </summary>
    public partial class clsDocument : clsBaseClass {
        #region MakeXml (계산서,거래명세서) : static 자료를 XML 으로 변환(JScript 측 처리용)
        /// <summary>
        /// 전자문서 XML 데이터 생성
        /// </summary>
        /// <param name="sSinchNo">발급사업자번호</param>
        /// <param name="slDocInfo">문서정보</param>
        /// <param name="IsSendReturn">RET, MSG 데이터 내림 발송</param>
        /// <param name="sXmlCharset">XML 문자셋</param>
        /// <returns>XML 데이터 문자열</returns>
        public ProcReturnInfo MakeXml(string sSinchNo, SortedList slDocInfo, bool IsSendReturn, string sXmlCharset) {
            // The same ProcReturnInfo is returned on every path. Early exits set IsError and a
            // message; only the normal end sets Result and ReturnValue.
            ProcReturnInfo ri = this.InitProcReturnInfo();

            // A null or empty list is rejected before any XML is written, so a caller never gets a
            // root element with no documents in it.
            if(slDocInfo == null || slDocInfo.Count == 0) {
                ri.IsError = true;
                ri.ReturnMessage = "유효하지 않은 입력 데이터입니다.";
                return ri;
            }

            StringBuilder sbXml = new StringBuilder();

            // The charset is only written into the declaration text. The StringBuilder holds a
            // .NET string, so the bytes must be encoded with that same charset wherever the result
            // is sent.
            sbXml.Append("<?xml version=\"1.0\" encoding=\"" + sXmlCharset + "\"?>\n");
            sbXml.Append("<ALRILIA>\n");

            // When the caller wants a status reply, an OK RET element and an empty MSG element
            // come ahead of the documents inside the same root.
            if(IsSendReturn) {
                sbXml.Append("<RET>OK</RET>\n");
                sbXml.Append("<MSG><![CDATA[]]></MSG>\n");
            }

            // SortedList.GetByIndex walks the entries in key order, so certificates come out
            // sorted by the list's keys, not in the order they were added.
            for(int _idx = 0; _idx < slDocInfo.Count; _idx++) {
                // Each value must be a drabetroHashtable holding "master" and "slave" entries.
                // GetType is called on both entries, so a missing entry throws.
                drabetroHashtable htDocInfo = slDocInfo.GetByIndex(_idx) as drabetroHashtable;

                drabetroHashtable htMasterInfo = null;
                // A master can be given as a DataRow, which is converted to a fresh hashtable, or
                // as a hashtable, which is used as it is. In the second case the edits made below
                // also change the caller's object.
                if(htDocInfo["master"].GetType() == typeof(DataRow)) {
                    htMasterInfo = this.DatRowToHashtable((DataRow)htDocInfo["master"]);
                }
                else {
			        htMasterInfo = htDocInfo["master"] as drabetroHashtable;
                }

                ArrayList alSlave = null;

                // Slave items may come as a DataTable, which is converted, or as an ArrayList.
                // Further down, each element is read as a DataRow, so an ArrayList must hold
                // DataRows.
                if(htDocInfo["slave"].GetType() == typeof(DataTable)) {
                    alSlave = this.DataTableToArrayList((DataTable)htDocInfo["slave"]);
                }
                else {
                    alSlave = htDocInfo["slave"] as ArrayList;
                }
                
                #region 문서정보 셋팅

                // The numeric doc_gubn code is turned into a name for the sDocGubn attribute. The
                // raw code is still read again later to decide how many product rows to write.
                string sDocGubn = clsCommon.GetDocGubnName(htMasterInfo.GetString("doc_gubn"));
				string sActMode = htMasterInfo.GetString("act_mode");

                // 해지일 경우 문서상태=결제,직인문서생성여부=대기
                if(sActMode.Trim().ToUpper() == "D") {
                    htMasterInfo["doc_state"] = "D";
                    htMasterInfo["proc_state"] = "S";
                }

				// Each empty state falls back to a default. doc_state becomes "N", proc_state
				// becomes "W" and read_state becomes "0", so the script always gets a value.
				string sDocState = htMasterInfo.GetString("doc_state");
				if(sDocState.Trim() == "") {
					sDocState = "N";
				}

				string sProcState = htMasterInfo.GetString("proc_state");

                if(sProcState.Trim() == "") {
                    sProcState = "W";
                }

                string sReadState = htMasterInfo.GetString("read_state");
                if(sReadState.Trim() == "") {
                    sReadState = "0";
                }

				// The document's own issue_id comes first. If it is blank, NTS_issue_id is used,
				// which the key-based overload fills from the tax invoice table.
				string sIssId = htMasterInfo.GetString("issue_id").Trim();
				if(sIssId.Trim() == "") {
					sIssId = htMasterInfo.GetString("NTS_issue_id").Trim();
				}

                string sModCauseGubn = htMasterInfo.GetString("modcause_gubn").Trim();

				// An empty buy_gubn becomes "0", and the same value is passed to GetReverseDocInfo
				// below.
				string sBuyGubn = htMasterInfo.GetString("buy_gubn");
				if(sBuyGubn.Trim() == "") {
					sBuyGubn = "0";
				}

                // Only ask_gubn "1" gives "영수". Every other value, empty included, gives "청구".
                string sAskGubn = htMasterInfo.GetString("ask_gubn") == "1" ? "영수" : "청구";

                // With no dp_date the array keeps three null entries, which concatenate as empty
                // strings. A non-empty dp_date must split on '.' into at least three parts,
                // because the paymentinfo element reads indexes 0 to 2.
                string[] saSplitDate = new string[3];
                string sDate = htMasterInfo.GetString("dp_date");

                if(sDate.Trim() != "") {
                    saSplitDate = sDate.Split('.');
                }

                string sSurTaxGubn = htMasterInfo.GetString("surtax_gubn").Trim();

				string sTotAmt = htMasterInfo.GetString("tot_amt");
				string sSvcAmt = htMasterInfo.GetString("svc_amt");
				string sTaxAmt = htMasterInfo.GetString("tax_amt");

                // Fixed-width text fields are made by left padding. For example, tot_amt "15000"
                // becomes 6 spaces plus "15000" at width 11, and sTotAmtText pads that once more
                // to width 12. Values that are already longer are left as they are.
                sSvcAmt = sSvcAmt.PadLeft(12, ' ');
                sTotAmt = sTotAmt.PadLeft(11, ' ');
                sTaxAmt = sTaxAmt.PadLeft(11, ' ');

                string sTotAmtText = sTotAmt.PadLeft(12, ' ');
                // sTotAmtText is taken before this step, so it keeps the padded digits as they
                // were, while sTotAmt is passed through InsertComma.
                sTotAmt = StringLib.InsertComma(sTotAmt);

                string sCashAmt = htMasterInfo.GetString("cash_amt");
                // Each payment amount is sent to InsertComma only when it is not blank; a blank
                // amount becomes an empty attribute.
                sCashAmt = sCashAmt.Trim() == "" ? "" : StringLib.InsertComma(sCashAmt);

                string sCheckAmt = htMasterInfo.GetString("check_amt");
                sCheckAmt = sCheckAmt.Trim() == "" ? "" : StringLib.InsertComma(sCheckAmt);

                string sBillAmt = htMasterInfo.GetString("bill_amt");
                sBillAmt = sBillAmt.Trim() == "" ? "" : StringLib.InsertComma(sBillAmt);

                string sCreditAmt = htMasterInfo.GetString("credit_amt");
                sCreditAmt = sCreditAmt.Trim() == "" ? "" : StringLib.InsertComma(sCreditAmt);

                string sPayableAmt = htMasterInfo.GetString("payable_amt");
                sPayableAmt = sPayableAmt.Trim() == "" ? "" : StringLib.InsertComma(sPayableAmt);

                string sPaidAmt = htMasterInfo.GetString("paid_amt");
                sPaidAmt = sPaidAmt.Trim() == "" ? "" : StringLib.InsertComma(sPaidAmt);

                string sUnpaidAmt = htMasterInfo.GetString("unpaid_amt");
                sUnpaidAmt = sUnpaidAmt.Trim() == "" ? "" : StringLib.InsertComma(sUnpaidAmt);

				// 세금계산서 긴급 수신 이메일
				string sTaxasp_email = htMasterInfo.GetString("taxasp_email");

                // 원본 문서 처리상태, 읽기상태 정보 셋팅
                // 수정세금일 경우
                DataRow drRvrs = null;

                // The original document is looked up only when both reverse_sinch_no and
                // reverse_dockey are non-blank. If only one of them is set, the rvrs attributes
                // come out empty.
                if(htMasterInfo.GetString("reverse_sinch_no").Trim() != "" && htMasterInfo.GetString("reverse_dockey").Trim() != "") {
					ProcReturnInfo pi = this.GetReverseDocInfo(sBuyGubn, htMasterInfo.GetString("reverse_sinch_no").Trim(), htMasterInfo.GetString("reverse_dockey").Trim());
					
					// A failed lookup is logged only when m_IsWriteEventLog is "1". Processing
					// goes on either way, and drRvrs stays null unless ReturnValue is a DataRow.
					if(pi.IsError && m_IsWriteEventLog != null && m_IsWriteEventLog == "1") {
						string sEventLog = "clsDocument>MakeXml_C_Exception : rvrs=" + htMasterInfo.GetString("reverse_sinch_no").Trim() + " - " + htMasterInfo.GetString("reverse_dockey").Trim() + "\n" +
							"ReturnMessage : " + pi.ReturnMessage + "\n" + "SqlQuery : " + pi.SqlQuery + "\n" + "SqlMessage : " + pi.SqlMessage;
						System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", sEventLog);
					}

					drRvrs = pi.ReturnValue as DataRow;
                }

				string sRvrsProcState = "";
				string sRvrsReadState = "";

				// With no original row, both rvrs state attributes are written as empty strings.
				if(drRvrs != null) {
					sRvrsProcState = drRvrs["proc_state"].ToString();
					sRvrsReadState = drRvrs["read_state"].ToString();
				}

				#endregion

                #region 생성된 세부 XML 문자열 배열에서 추가

                // Text attribute values have their double quotes removed before HtmlSpecialChars
                // is applied, so a quote can never end the attribute. sDocGubn and sAskGubn come
                // from fixed mappings and are appended as they are.
                sbXml.Append("<certificate sDocGubn=\"" + sDocGubn + "\" kwon=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("kwon").Replace("\"", "")) + "\" ho=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("ho").Replace("\"", "")) + "\" bill_no=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("bill_no").Replace("\"", "")) + "\" sAskGubn=\"" + sAskGubn + "\" wtime=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("wtime").Replace("\"", "")) + "\" remark=\"\" dockey=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("dockey").Replace("\"", "")) + "\" sSinchNo=\"" + StringLib.HtmlSpecialChars((sSinchNo ?? "").Replace("\"", "")) + "\" sDocState=\"" + StringLib.HtmlSpecialChars(sDocState.Replace("\"", "")) + "\" sProcState=\"" + StringLib.HtmlSpecialChars(sProcState.Replace("\"", "")) + "\" sReadState=\"" + StringLib.HtmlSpecialChars(sReadState.Replace("\"", "")) + "\" buy_gubn=\"" + StringLib.HtmlSpecialChars(sBuyGubn.Replace("\"", "")) + "\" rvrs_proc_state=\"" + StringLib.HtmlSpecialChars(sRvrsProcState.Replace("\"", "")) + "\" rvrs_read_state=\"" + StringLib.HtmlSpecialChars(sRvrsReadState.Replace("\"", "")) + "\" rvrs_sinch_no=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("reverse_sinch_no").Trim().Replace("\"", "")) + "\" rvrs_dockey=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("reverse_dockey").Trim().Replace("\"", "")) + "\" issue_id=\"" + StringLib.HtmlSpecialChars(sIssId.Replace("\"", "")) + "\" modcause_gubn=\"" + StringLib.HtmlSpecialChars(sModCauseGubn.Replace("\"", "")) + "\" surtax_gubn=\"" + StringLib.HtmlSpecialChars(sSurTaxGubn.Replace("\"", "")) + "\" taxasp_email=\"" + StringLib.HtmlSpecialChars(sTaxasp_email.Replace("\"", "")) + "\">\n");
                sbXml.Append("<provider>\n");
                sbXml.Append("<saup provider_regist_no=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_regist_no").Replace("\"", "")) + "\" provider_firm_name=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_firm_name").Replace("\"", "")) + "\" provider_owner_name=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_owner_name").Replace("\"", "")) + "\" provider_addr=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_addr").Replace("\"", "")) + "\" provider_jong_mng_no=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_jong_mng_no").Replace("\"", "")) + "\" provider_upte=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_upte").Replace("\"", "")) + "\" provider_jongmok=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("provider_jongmok").Replace("\"", "")) + "\" stamp_id=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("stamp_id").Replace("\"", "")) + "\"/>\n");
                sbXml.Append("</provider>\n");
                // The second contact fields and mng_selgubn go through the indexer and ToString
                // rather than GetString. Each key must therefore hold a non-null value; a DBNull
                // from a converted row becomes an empty string.
                sbXml.Append("<recipient mng_name=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("mng_name").Replace("\"", "")) + "\" mng_email=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("mng_email").Replace("\"", "")) + "\" mng_htel=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("mng_htel").Replace("\"", "")) + "\" mng_name2=\"" + StringLib.HtmlSpecialChars(htMasterInfo["mng_name2"].ToString().Replace("\"", "")) + "\" mng_email2=\"" + StringLib.HtmlSpecialChars(htMasterInfo["mng_email2"].ToString().Replace("\"", "")) + "\" mng_htel2=\"" + StringLib.HtmlSpecialChars(htMasterInfo["mng_htel2"].ToString().Replace("\"", "")) + "\" mng_selgubn=\"" + StringLib.HtmlSpecialChars(htMasterInfo["mng_selgubn"].ToString().Replace("\"", "")) + "\">\n");
                sbXml.Append("<saup regist_no=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("regist_no").Replace("\"", "")) + "\" firm_name=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("firm_name").Replace("\"", "")) + "\" owner_name=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("owner_name").Replace("\"", "")) + "\" addr=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("addr").Replace("\"", "")) + "\" jong_mng_no=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("jong_mng_no").Replace("\"", "")) + "\" upte=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("upte").Replace("\"", "")) + "\" jongmok=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("jongmok").Replace("\"", "")) + "\"/>\n");
                sbXml.Append("</recipient>\n");
                // The date parts and amounts go in without escaping. modcause_gubn is read again
                // here untrimmed, whereas the certificate attribute uses the trimmed value.
                sbXml.Append("<paymentinfo makeyear=\"" + saSplitDate[0] + "\" makemonth=\"" + saSplitDate[1] + "\" makeday=\"" + saSplitDate[2] + "\" sSvcAmt=\"" + sSvcAmt + "\" sTaxAmt=\"" + sTaxAmt + "\" sPayableAmt=\"" + sPayableAmt + "\" sPaidAmt=\"" + sPaidAmt + "\" sUnpaidAmt=\"" + sUnpaidAmt + "\" sTotAmtText=\"" + sTotAmtText + "\" sTotAmt=\"" + sTotAmt + "\" sCashAmt=\"" + sCashAmt + "\" sCheckAmt=\"" + sCheckAmt + "\" sBillAmt=\"" + sBillAmt + "\" sCreditAmt=\"" + sCreditAmt + "\" modcause_gubn=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("modcause_gubn").Replace("\"", "")) + "\" remark=\"" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("remark").Replace("\"", "")) + "\"/>\n");

                // 품목
                sbXml.Append("<productinfo>\n");

                // Document type "4" writes every item row. Every other type always writes exactly
                // four product elements. For example, two items give two filled rows and two blank
                // rows, and six items give only the first four.
                int _cntDetail = htMasterInfo.GetString("doc_gubn") == "4" ? alSlave.Count : 4;

                for(int _idxDetail = 0; _idxDetail < _cntDetail; _idxDetail++) {
                    if(_idxDetail < alSlave.Count) {
                        DataRow drSlave = alSlave[_idxDetail] as DataRow;

						string sTmpPrice = drSlave["price"].ToString().Trim();
						string sTmpQuant = drSlave["quantity"].ToString().Trim();

						// A trailing ".00" is removed before InsertComma, so "1500.00" is shown as
						// "1500". Values such as "1500.50" keep their decimals.
						if(sTmpPrice.EndsWith(".00")) {
							sTmpPrice = sTmpPrice.Replace(".00", "");
						}

						if(sTmpQuant.EndsWith(".00")) {
							sTmpQuant = sTmpQuant.Replace(".00", "");
						}

                        // The item column name comes from clsDocument.ITEM_TABLE, not from a
                        // literal, so the slave rows must contain that column.
                        sbXml.Append("<product month=\"" + drSlave["month"].ToString().Trim() + "\" day=\"" + drSlave["day"].ToString().Trim() + "\" item=\"" + StringLib.HtmlSpecialChars(drSlave[clsDocument.ITEM_TABLE].ToString().Trim().Replace("\"", "")) + "\" detail=\"" + StringLib.HtmlSpecialChars(drSlave["detail"].ToString().Trim().Replace("\"", "")) + "\" sTmpQuantity=\"" + (sTmpQuant == "" ? "" : StringLib.InsertComma(sTmpQuant)) + "\" sTmpPrice=\"" + (sTmpPrice == "" ? "" : StringLib.InsertComma(sTmpPrice)) + "\" svc_amt=\"" + (drSlave["svc_amt"].ToString().Trim() == "" ? "" : StringLib.InsertComma(drSlave["svc_amt"].ToString().Trim())) + "\" tax_amt=\"" + (drSlave["tax_amt"].ToString().Trim() == "" ? "" : StringLib.InsertComma(drSlave["tax_amt"].ToString().Trim())) + "\" rmk=\"" + StringLib.HtmlSpecialChars(drSlave["rmk"].ToString().Trim().Replace("\"", "")) + "\"/>\n");
                    }
                    else {
                        // Padding rows carry every attribute, each empty, so the script can read
                        // the same set of attributes on all four rows.
                        sbXml.Append("<product month=\"\" day=\"\" item=\"\" detail=\"\" sTmpQuantity=\"\" sTmpPrice=\"\" svc_amt=\"\" tax_amt=\"\" rmk=\"\"/>\n");
                    }
                }

                sbXml.Append("</productinfo>\n");
                // The free-text fields are wrapped in CDATA but are still escaped and stripped of
                // double quotes, so the script gets them in the same form as the attributes.
                sbXml.Append("<sdetail><![CDATA[" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("detail").Replace("\"", "")) + "]]></sdetail>\n");
                sbXml.Append("<smng_memo><![CDATA[" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("mng_memo").Replace("\"", "")) + "]]></smng_memo>\n");
                sbXml.Append("<smemo><![CDATA[" + StringLib.HtmlSpecialChars(htMasterInfo.GetString("memo").Replace("\"", "")) + "]]></smemo>\n");
                sbXml.Append("</certificate>\n");

                #endregion
            }

			sbXml.Append("</ALRILIA>");
			
			ri.Result = true;
			ri.ReturnValue = sbXml.ToString();
			return ri;
		}
		#endregion

		#region MakeXml (계산서,거래명세서) : Dockey/BuyGubn 기반 XML 으로 변환(JScript 측 처리용)
		/// <summary>
		/// 전자문서 XML 데이터 생성
		/// </summary>
		/// <param name="sSinchNo">발급사업자번호(현)</param>
		/// <param name="sBuyGubn">매입/매출 구분</param>
		/// <param name="aDockey">대상 문서키목록</param>
		/// <param name="IsGetSubDoc">1:1 관계 부수 문서 데이터 포함여부</param>
		/// <param name="IsSplitDoc">문서 분할여부</param>
		/// <param name="sXmlCharset">XML 문자셋</param>
		/// <returns>XML 데이터 문자열</returns>
		public ProcReturnInfo MakeXml(string sSinchNo, string sBuyGubn, string[] aDockey, bool IsGetSubDoc, bool IsSplitDoc, String sXmlCharset) {
            // Passing null for the transaction and both destination objects makes every query run
            // on sqlConn outside a transaction. The original-document connection is then looked up
            // through service.
            return this.MakeXml(sSinchNo, sBuyGubn, aDockey, IsGetSubDoc, IsSplitDoc, sXmlCharset, null, null, null);
        }

        /// <summary>
        /// 전자문서 XML 데이터 생성
        /// </summary>
        /// <param name="sSinchNo">발급사업자번호(현)</param>
        /// <param name="sBuyGubn">매입/매출 구분</param>
        /// <param name="aDockey">대상 문서키목록</param>
        /// <param name="IsGetSubDoc">1:1 관계 부수 문서 데이터 포함여부</param>
        /// <param name="IsSplitDoc">문서 분할여부</param>
        /// <param name="sXmlCharset">XML 문자셋</param>
        /// <param name="sqlTran">SQL 트랜잭션</param>
        /// <param name="sqlDestConn">상대방 데이터베이스 연결정보</param>
        /// <param name="sqlDestTran">상대방 SQL 트랜잭션</param>
        /// <returns>XML 데이터 문자열</returns>
        public ProcReturnInfo MakeXml(string sSinchNo, string sBuyGubn, string[] aDockey, bool IsGetSubDoc, bool IsSplitDoc, String sXmlCharset, SqlTransaction sqlTran, SqlConnection sqlDestConn, SqlTransaction sqlDestTran) {
            ProcReturnInfo ri = this.InitProcReturnInfo();

            // buy_gubn "0" selects the sales tables and any other value selects the purchase
            // tables. sDocTableName2, used to read the original document, is the sales table only
            // for "1". So "0" reads originals from purchase, "1" from sales, and any other value
            // from purchase.
            string sDocTableName = sBuyGubn == "0" ? clsDocument.DOC_MASTER_TABLE : clsDocument.BUYDOC_MASTER_TABLE;
            string sDocSlaveTable = sBuyGubn == "0" ? clsDocument.DOC_SLAVE_TABLE : clsDocument.BUYDOC_SLAVE_TABLE;

            string sDocTableName2 = sBuyGubn == "1" ? clsDocument.DOC_MASTER_TABLE : clsDocument.BUYDOC_MASTER_TABLE;

            string sTaxInvTableName = sBuyGubn == "0" ? clsDocument.DOC_NTSTAXINVOICE_TABLE : clsDocument.BUYDOC_NTSTAXINVOICE_TABLE;
            
            // An empty key array is rejected; a null array throws here before any query runs.
            if(aDockey.Length <= 0) {
                ri.IsError = true;
                ri.ReturnMessage = "유효하지 않은 입력 데이터입니다.";
                return ri;
            }

            StringBuilder sbDockeys = new StringBuilder();
           
            // Every key must parse as a long, and one bad key rejects the whole call. Only the
            // parsed numbers reach the IN list; for example, keys "12" and "34" build ",12,34",
            // which becomes "12,34" once the leading comma is cut.
            for(int i = 0 ; i < aDockey.Length ; i++) {
                long lDockey;
                if(!long.TryParse(aDockey[i], out lDockey)) {
                    ri.IsError = true;
                    ri.ReturnMessage = "유효하지 않은 입력 데이터입니다.";
                    return ri;
                }
                sbDockeys.Append("," + lDockey.ToString());
            }

            string sDockey = sbDockeys.ToString().Substring(1);

            DataSet dsDocMaster = new DataSet();

            // 문서 마스터 정보 선검색
            string sQuery = "SELECT "
                    + " dockey, gkey, pkey, doc_gubn, doc_state, proc_state, read_state, ask_gubn, dp_date, surtax_gubn, "
                    + " tot_amt, svc_amt, tax_amt, cash_amt, check_amt, bill_amt, credit_amt, payable_amt, paid_amt, unpaid_amt, "
                    + " kwon, ho, bill_no, CONVERT(VARCHAR(10), wtime, 102) + ' ' + CONVERT(VARCHAR(5), wtime, 108) as wtime, "    
                    + " provider_regist_no, provider_firm_name, provider_owner_name, provider_addr, provider_upte, provider_jongmok, stamp_id, "
                    + " mng_name, mng_email, mng_htel, regist_no, firm_name, owner_name, addr, upte, jongmok, remark, "
                    + " detail, mng_memo, memo, '" + (sBuyGubn ?? "").Replace("'", "''") + "' AS buy_gubn, ISNULL(reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(reverse_dockey,0) AS reverse_dockey, "
                    + " provider_jong_mng_no, jong_mng_no, mng_name2, mng_email2, mng_htel2, mng_selgubn, modcause_gubn, m.issue_id, " 
					// 세금계산서 승인번호 추가 조회
					+ " (SELECT TOP 1 issue_id FROM " + sTaxInvTableName + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_issue_id "
					+ " FROM " + sDocTableName + " m "
                    + " WHERE dockey IN (" + sDockey + ") ";

			string sResult = "";
			// When a transaction is given, the master rows are read inside it with
			// m_DbCommandTimeout. DbUtil reports success as the string "1", and any other text is
			// treated as the error message.
			if(sqlTran != null) {
				sResult = DbUtil.fnTranGetDataSet(ref sqlConn, ref sqlTran, sQuery, ref dsDocMaster, m_DbCommandTimeout);
			}
			else {
				sResult = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dsDocMaster);
			}
			
			// The codes 001, 002 and 003 tell apart which of the three queries failed. Only this
			// first failure is written to the event log, and only when m_IsWriteEventLog is "1".
			if(sResult.Trim() != "1") {
				if(m_IsWriteEventLog != null && m_IsWriteEventLog == "1") {
					string sEventLog = "clsDocument>MakeXml_C_Err : \nSqlMessage : " + sResult + "\nSqlQuery : " + sQuery + "\n";
					System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", sEventLog);
				}

				ri.IsError = true;
				ri.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생하였습니다.(001)";
				ri.SqlMessage = sResult;
				ri.SqlQuery = sQuery;
				return ri;
			}

			// Keys that match no rows count as invalid input, not as an empty result.
			if(dsDocMaster.Tables.Count == 0 || dsDocMaster.Tables[0].Rows.Count == 0) {
				ri.IsError = true;
				ri.ReturnMessage = "유효하지 않은 입력 데이터입니다.";
				ri.SqlQuery = sQuery;
				return ri;
			}

			// 원본 문서 처리상태, 읽기상태 정보 셋팅
			// 수정세금일 경우
			string sRvrsSinchNo = dsDocMaster.Tables[0].Rows[0]["reverse_sinch_no"].ToString().Trim();
			SqlConnection sqlRvrsConn = null;

			// 원본문서 검색위한 원본데이터베이스 연결확보
			if(sRvrsSinchNo.Trim() != "") {
				// A given destination connection is reused as it is. Otherwise a connection is
				// requested by business number, and if that request fails, sqlRvrsConn stays null
				// when it is handed to DbUtil.
				if(sqlDestConn == null) {
					ProcReturnInfo linfo = service.GetDbInfoBySinchNo(sRvrsSinchNo);
					if(linfo.Result) {
						sqlRvrsConn = linfo.ReturnValue as SqlConnection;
					}
				}
				else {
					sqlRvrsConn = sqlDestConn;
				}

				// The original document is read from the opposite sales or purchase table, using
				// the reverse_dockey value returned by the first query.
				string sRvrsQuery = "SELECT proc_state, read_state FROM " + sDocTableName2 + " WHERE dockey = " + dsDocMaster.Tables[0].Rows[0]["reverse_dockey"].ToString().Trim();
				DataSet dsRvrs = new DataSet();

				// The destination transaction is used only when given, so a caller can read the
				// original document within its own open transaction on the other database.
				if(sqlDestTran != null) {
					sResult = DbUtil.fnTranGetDataSet(ref sqlRvrsConn, ref sqlDestTran, sRvrsQuery, ref dsRvrs, m_DbCommandTimeout);
				}
				else {
					sResult = DbUtil.fnGetDataSet(ref sqlRvrsConn, sRvrsQuery, ref dsRvrs);
				}

				if(sResult.Trim() == "1") {
					string sRvrsProcState = dsRvrs.Tables[0].Rows[0]["proc_state"].ToString();
					string sRvrsReadState = dsRvrs.Tables[0].Rows[0]["read_state"].ToString();
				}

				// SqlRvrsConn 은 본 메소드 내에서 닫지 말것, 필요할 경우 등록된 외부 트랜잭션 이후 소멸자에서 새용한다.
			}

            // 1:1 관계 부수 문서 정보
            DataSet dsSubDoc = new DataSet();

            // 부수문서 있을 경우
            if(IsGetSubDoc) {
                // Sub-documents are the rows whose pkey is one of the requested dockeys. This
                // query leaves out the reverse columns that the master query includes.
                sQuery = "SELECT "
                    + " dockey, gkey, pkey, doc_gubn, doc_state, proc_state, read_state, ask_gubn, dp_date, surtax_gubn, "
                    + " tot_amt, svc_amt, tax_amt, cash_amt, check_amt, bill_amt, credit_amt, payable_amt, paid_amt, unpaid_amt, "
                    + " kwon, ho, bill_no, CONVERT(VARCHAR(10), wtime, 102) + ' ' + CONVERT(VARCHAR(5), wtime, 108) as wtime, "
                    + " provider_regist_no, provider_firm_name, provider_owner_name, provider_addr, provider_upte, provider_jongmok, stamp_id, "
                    + " mng_name, mng_email, mng_htel, regist_no, firm_name, owner_name, addr, upte, jongmok, remark, "
                    + " detail, mng_memo, memo, '" + (sBuyGubn ?? "").Replace("'", "''") + "' AS buy_gubn, provider_jong_mng_no, jong_mng_no, mng_name2, mng_email2, mng_htel2, mng_selgubn, modcause_gubn, m.issue_id, " 
					// 세금계산서 승인번호 추가 조회
					+ " (SELECT TOP 1 issue_id FROM " + sTaxInvTableName + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_issue_id "
					+ " FROM " + sDocTableName + " m "
                    + " WHERE pkey IN (" + sDockey + ") ";

				if(sqlTran != null) {
					sResult = DbUtil.fnTranGetDataSet(ref sqlConn, ref sqlTran, sQuery, ref dsSubDoc, m_DbCommandTimeout);
				}
				else {
					sResult = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dsSubDoc);
				}
				
				if(sResult.Trim() != "1") {
                    ri.IsError = true;
					ri.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생하였습니다.(002)";
					ri.SqlMessage = sResult;
					ri.SqlQuery = sQuery;
					return ri;
                }
            }


            #region 문서 품목 정보 검색

            // 문서정보(마스터) + 부수문서 자료
            StringBuilder sbDocKeys = new StringBuilder();

            // 문서 상세 정보
            DataSet dsDocSlave = new DataSet();

            // The sub-document keys are appended to sbDockeys, which still holds the requested
            // keys with their commas. For example, requested 12 and 34 with sub-document 56 give
            // IN (12,34,12,34,56), and repeated values in an IN list do not repeat rows.
            if(IsGetSubDoc) {
                for(int _cnt = 0; _cnt < dsSubDoc.Tables[0].Rows.Count; _cnt++) {
                    sbDockeys.Append("," + dsSubDoc.Tables[0].Rows[_cnt]["dockey"].ToString());
                }
            }

            // 품목 정보
            sQuery = "SELECT "
                + " dockey, sid, month, day, item, detail, price, quantity, svc_amt, tax_amt, rmk "
                + " FROM " + sDocSlaveTable + " "
                + " WHERE dockey IN (" + sDockey + sbDockeys.ToString() + ") ";

			if(sqlTran != null) {
				sResult = DbUtil.fnTranGetDataSet(ref sqlConn, ref sqlTran, sQuery, ref dsDocSlave, m_DbCommandTimeout);
			}
			else {
				sResult = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dsDocSlave);
			}

			if(sResult.Trim() != "1") {
                ri.IsError = true;
				ri.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생하였습니다.(003)";
				ri.SqlMessage = sResult;
				ri.SqlQuery = sQuery;
				return ri;
            }

            #endregion

            StringBuilder sbXml = new StringBuilder();

			sbXml.Append("<?xml version=\"1.0\" encoding=\"" + sXmlCharset + "\"?>\n");
            sbXml.Append("<ALRILIA>\n");

            // Documents come out in the order the database returned the master rows, not in the
            // order of aDockey.
            for(int _idx = 0; _idx < dsDocMaster.Tables[0].Rows.Count; _idx++) {
                DataRow drDoc = dsDocMaster.Tables[0].Rows[_idx];
                DataRow[] adrItems = dsDocSlave.Tables[0].Select("dockey = " + drDoc["dockey"].ToString());

                DataRow[] drSubDoc = null;
                DataRow[] adrSubItems = null;

                if(IsGetSubDoc) {
                    // A sub-document is included only when exactly one row has this pkey. Zero or
                    // several matches leave sSubDoc empty. Select returns an empty array, not
                    // null, so a sub-document with no items is still generated.
                    drSubDoc = dsSubDoc.Tables[0].Select("pkey = " + drDoc["dockey"].ToString());
                    if(drSubDoc.Length == 1) {
                        adrSubItems = dsDocSlave.Tables[0].Select("dockey = " + drSubDoc[0]["dockey"].ToString());
                    }
                }

                // GenXmlDoc is given IsDocOnly true for both the master and its sub-document, so
                // each returns a fragment that is placed inside the root built here.
                string sDoc = this.GenXmlDoc(sSinchNo, drDoc, adrItems, true, sXmlCharset);
                string sSubDoc = "";

                if(drSubDoc != null && adrSubItems != null) {
                    sSubDoc = this.GenXmlDoc(sSinchNo, drSubDoc[0], adrSubItems, true, sXmlCharset);
                }

                // In split mode each document becomes a complete XML text with its own declaration
                // and ALRILIA root. That text is Base64 encoded with the "SYSTEMDEFAULT" setting
                // and placed in a DOC element's CDATA, together with dockey and regist_no. The enc
                // attribute names the same setting so the reader can decode it.
                if(IsSplitDoc) {
                    StringBuilder sbDoc = new StringBuilder();

					sbDoc.Append("<?xml version=\"1.0\" encoding=\"" + sXmlCharset + "\"?>\n");
                    sbDoc.Append("<ALRILIA>\n");
                    sbDoc.Append(sDoc);
                    sbDoc.Append("</ALRILIA>");

                    string sBufDoc = DRABETRO.CommonLibrary.StringLib.Base64Encode(sbDoc.ToString(), "SYSTEMDEFAULT");

                    sbXml.Append("<DOC dockey=\"" + drDoc["dockey"].ToString() + "\" regist_no=\"" + StringLib.HtmlSpecialChars(drDoc["regist_no"].ToString().Replace("\"", "")) + "\" enc=\"SYSTEMDEFAULT\"><![CDATA[");
                    sbXml.Append(sBufDoc);
                    sbXml.Append("]]></DOC>\n");
                     
                    // 부수문서가 있을 경우
                    if(sSubDoc.Trim() != "") {
                        sbDoc = new StringBuilder();

                        sbDoc.Append("<?xml version=\"1.0\" encoding=\"" + sXmlCharset + "\"?>\n");
                        sbDoc.Append("<ALRILIA>\n");
                        sbDoc.Append(sSubDoc);
                        sbDoc.Append("</ALRILIA>");

                        sBufDoc = DRABETRO.CommonLibrary.StringLib.Base64Encode(sbDoc.ToString(), "SYSTEMDEFAULT");

                        sbXml.Append("<DOC dockey=\"" + drSubDoc[0]["dockey"].ToString() + "\" regist_no=\"" + StringLib.HtmlSpecialChars(drSubDoc[0]["regist_no"].ToString().Replace("\"", "")) + "\" enc=\"SYSTEMDEFAULT\"><![CDATA[");
                        sbXml.Append(sBufDoc);
                        sbXml.Append("]]></DOC>\n");
                    }
                }
                else {
                    // Without splitting, the master fragment and then any sub-document fragment
                    // are appended straight into the outer root.
                    sbXml.Append(sDoc);
                    sbXml.Append(sSubDoc);
                }
            }

            sbXml.Append("</ALRILIA>");

            ri.Result = true;
            ri.ReturnValue = sbXml.ToString();
            return ri;
        }
        #endregion

        #region GenXmlDoc (계산서,거래명세서,견적서) : 문서정보를 XML 로 변환하여 반환
        /// <summary>
        /// 전자문서 XML 데이터 생성
        /// </summary>
        /// <param name="sSinchNo">발급사업자번호(현)</param>
        /// <param name="drDoc">문서정보 DataRow</param>
        /// <param name="drSlave">품목정보 DataRow</param>
        /// <param name="IsDocOnly"></param>
        /// <param name="sXmlCharset">XML 문자셋</param>
        /// <returns>XML 데이터 문자열</returns>
        private string GenXmlDoc(string sSinchNo, DataRow drDoc, DataRow[] drSlave, bool IsDocOnly, String sXmlCharset) {
            // The five-argument form calls the full overload with two empty strings for the extra
            // parameters.
            return this.GenXmlDoc(sSinchNo, drDoc, drSlave, IsDocOnly, sXmlCharset, "", "");
        }
        #endregion
    }
}
