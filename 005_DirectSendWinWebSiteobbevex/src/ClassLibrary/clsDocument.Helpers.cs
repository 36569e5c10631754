/*
 * Builds the XML form of a document with its item rows, reads the counterpart document's state
 * row, checks whether a document key already appears in a tax-invoice table, reads sender contact
 * data, and reshapes posted request values. The request parsers are static. They turn prefixed
 * keys such as "doc__", "details__" and "attach__" into hashtables, dictionaries or a DataTable by
 * cutting off or rewriting the prefix. The database methods report through ProcReturnInfo: Result
 * is true on success, and an exception sets IsError and puts its text in ReturnMessage.
 * GetReverseDocInfo opens its own connection and closes it itself, while CheckNtsTaxDoc and
 * senderInfo use the instance's sqlConn and sqlMstConn, which must already be open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Transactions;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
	/// 문서 관련 기능을 제공한다.
	/// </summary>
	public partial class clsDocument : clsBaseClass
	{
		/// <summary>
		/// 의뢰내역서 XML 을 생성한다.
		/// </summary>
		/// <param name="drDoc">문서 DataRow</param>
		/// <param name="drSlave">문서품목리스트(Datarow 배열</param>
		/// <returns></returns>
		private string GenXmlDoc(string sSinchNo, DataRow drDoc, DataRow[] drSlave, bool IsDocOnly, string sXmlCharset,
								 string sRvrsProcState, string sRvrsReadState)
		{
			// With IsDocOnly true, the result is a bare certificate element with no XML
			// declaration and no ALRILIA root. Otherwise sXmlCharset is only written as the
			// encoding label; the returned value is still an ordinary .NET string.
			StringBuilder sbXmlDoc = new StringBuilder();
			if (!IsDocOnly)
			{
				sbXmlDoc.Append("<?xml version=\"1.0\" encoding=\"" + sXmlCharset + "\"?>\n");
				sbXmlDoc.Append("<ALRILIA>\n");
			}

			string sDocGubn = clsCommon.GetDocGubnName(drDoc["doc_gubn"].ToString());
			string sDocState = drDoc["doc_state"].ToString();
			// Empty state columns get the defaults N, W and 0, so those attributes are never
			// blank.
			if (sDocState.Trim() == "") sDocState = "N";
			string sProcState = drDoc["proc_state"].ToString();
			if (sProcState.Trim() == "") sProcState = "W";
			string sReadState = drDoc["read_state"].ToString();
			if (sReadState.Trim() == "") sReadState = "0";
			string sIssueId = "";
			// Reading a column the table lacks throws, and the empty catch turns that into an
			// empty issue_id. NTS_issue_id is read only when issue_id is blank. A DBNull value
			// becomes "" through ToString.
			try
			{
				if (drDoc["issue_id"] != null)
					sIssueId = drDoc["issue_id"].ToString().Trim();

				if (sIssueId.Trim() == "")
				{
					if (drDoc["NTS_issue_id"] != null)
						sIssueId = drDoc["NTS_issue_id"].ToString().Trim();
				}
			}
			catch
			{
			}

			string sModcause_gubn = "";
			try
			{
				if (drDoc["modcause_gubn"] != null)
					sModcause_gubn = drDoc["modcause_gubn"].ToString().Trim();
			}
			catch
			{
			}

			// Unlike issue_id, modcause_gubn and surtax_gubn, buy_gubn is read outside a try, so
			// the column must exist. An empty value becomes "0".
			string sBuyGubn = drDoc["buy_gubn"] != null ? drDoc["buy_gubn"].ToString() : "";
			if (sBuyGubn == "")
				sBuyGubn = "0";

			// Only "1" maps to 영수; any other value, including an empty one, maps to 청구.
			string sAskGubn = drDoc["ask_gubn"].ToString() == "1" ? "영수" : "청구";

			// With an empty dp_date the array keeps three nulls, so makeyear, makemonth and
			// makeday are written empty. A non-empty dp_date must split on '.' into at least three
			// parts, or indexing arrMakeDate in the paymentinfo element throws.
			string[] arrMakeDate = new string[3];
			string sMakeDate = drDoc["dp_date"].ToString();
			if (sMakeDate.Trim() != "") arrMakeDate = sMakeDate.Split('.');

			string sSurtaxGubn = "";
			try
			{
				if (drDoc["surtax_gubn"] != null)
					sSurtaxGubn = drDoc["surtax_gubn"].ToString().Trim();
			}
			catch
			{
			}

			string sTotAmt = drDoc["tot_amt"].ToString();
			string sSvcAmt = drDoc["svc_amt"].ToString();
			string sTaxAmt = drDoc["tax_amt"].ToString();
			// PadLeft adds leading spaces and never truncates: svc_amt gets 12 columns, tot_amt
			// and tax_amt get 11. For tot_amt "50000", sTotAmt is six spaces plus "50000", and
			// sTotAmtText is that value with one more space. Only sTotAmt then goes through
			// InsertComma.
			sSvcAmt = sSvcAmt.PadLeft(12, ' ');
			sTotAmt = sTotAmt.PadLeft(11, ' ');
			sTaxAmt = sTaxAmt.PadLeft(11, ' ');
			string sTotAmtText = sTotAmt.PadLeft(12, ' ');
			sTotAmt = StringLib.InsertComma(sTotAmt);

			string sCashAmt = drDoc["cash_amt"].ToString();
			// An empty payment amount stays "" instead of being passed to InsertComma.
			sCashAmt = sCashAmt.Trim() == "" ? "" : StringLib.InsertComma(sCashAmt);

			string sCheckAmt = drDoc["check_amt"].ToString();
			sCheckAmt = sCheckAmt.Trim() == "" ? "" : StringLib.InsertComma(sCheckAmt);

			string sBillAmt = drDoc["bill_amt"].ToString();
			sBillAmt = sBillAmt.Trim() == "" ? "" : StringLib.InsertComma(sBillAmt);

			string sCreditAmt = drDoc["credit_amt"].ToString();
			sCreditAmt = sCreditAmt.Trim() == "" ? "" : StringLib.InsertComma(sCreditAmt);

			string sPayableAmt = drDoc["payable_amt"].ToString();
			sPayableAmt = sPayableAmt.Trim() == "" ? "" : StringLib.InsertComma(sPayableAmt);

			string sPaidAmt = drDoc["paid_amt"].ToString();
			sPaidAmt = sPaidAmt.Trim() == "" ? "" : StringLib.InsertComma(sPaidAmt);

			string sUnpaidAmt = drDoc["unpaid_amt"].ToString();
			sUnpaidAmt = sUnpaidAmt.Trim() == "" ? "" : StringLib.InsertComma(sUnpaidAmt);

			// Free-text values have double quotes removed and then pass through HtmlSpecialChars.
			// dockey, the registration numbers and stamp_id only lose their quotes. The remark
			// attribute here is always empty, because the remark column is written as 비고 on
			// paymentinfo. rvrs_sinch_no and rvrs_dockey are always empty too.
			sbXmlDoc.Append("<certificate sDocGubn=\"" + sDocGubn + "\" kwon=\"" + StringLib.HtmlSpecialChars(drDoc["kwon"].ToString().Replace("\"", "")) + "\" ho=\"" + StringLib.HtmlSpecialChars(drDoc["ho"].ToString().Replace("\"", "")) + "\" " +
						   "bill_no=\"" + StringLib.HtmlSpecialChars(drDoc["bill_no"].ToString().Replace("\"", "")) + "\" sAskGubn=\"" + sAskGubn + "\" wtime=\"" + StringLib.HtmlSpecialChars(drDoc["wtime"].ToString().Replace("\"", "")) + "\" " +
						   "remark=\"\" dockey=\"" + drDoc["dockey"].ToString().Replace("\"", "") + "\" sSinchNo=\"" + sSinchNo + "\" sDocState=\"" + sDocState + "\" " +
						   "sProcState=\"" + sProcState + "\" sReadState=\"" + sReadState + "\" buy_gubn=\"" + sBuyGubn + "\" rvrs_proc_state=\"" + sRvrsProcState + "\" " +
						   "rvrs_read_state=\"" + sRvrsReadState + "\" rvrs_sinch_no=\"\" rvrs_dockey=\"\" issue_id=\"" + sIssueId + "\" modcause_gubn=\"" + sModcause_gubn + "\" surtax_gubn=\"" + sSurtaxGubn + "\">\n");

			sbXmlDoc.Append("<provider>\n");
			sbXmlDoc.Append("<saup provider_regist_no=\"" + drDoc["provider_regist_no"].ToString().Replace("\"", "") + "\" provider_firm_name=\"" + StringLib.HtmlSpecialChars(drDoc["provider_firm_name"].ToString().Replace("\"", "")) + "\" " +
						   "provider_owner_name=\"" + StringLib.HtmlSpecialChars(drDoc["provider_owner_name"].ToString().Replace("\"", "")) + "\" provider_addr=\"" + StringLib.HtmlSpecialChars(drDoc["provider_addr"].ToString().Replace("\"", "")) + "\" provider_jong_mng_no=\"" + StringLib.HtmlSpecialChars(drDoc["provider_jong_mng_no"].ToString().Replace("\"", "")) + "\" provider_upte=\"" + StringLib.HtmlSpecialChars(drDoc["provider_upte"].ToString().Replace("\"", "")) + "\" " +
						   "provider_jongmok=\"" + StringLib.HtmlSpecialChars(drDoc["provider_jongmok"].ToString().Replace("\"", "")) + "\" stamp_id=\"" + drDoc["stamp_id"].ToString().Replace("\"", "") + "\"/>\n");
			sbXmlDoc.Append("</provider>\n");

			sbXmlDoc.Append("<recipient mng_name=\"" + StringLib.HtmlSpecialChars(drDoc["mng_name"].ToString().Replace("\"", "")) + "\" mng_email=\"" + StringLib.HtmlSpecialChars(drDoc["mng_email"].ToString().Replace("\"", "")) + "\" mng_htel=\"" + StringLib.HtmlSpecialChars(drDoc["mng_htel"].ToString().Replace("\"", "")) + "\" " +
						   "mng_name2=\"" + StringLib.HtmlSpecialChars(drDoc["mng_name2"].ToString().Replace("\"", "")) + "\" mng_email2=\"" + StringLib.HtmlSpecialChars(drDoc["mng_email2"].ToString().Replace("\"", "")) + "\" mng_htel2=\"" + StringLib.HtmlSpecialChars(drDoc["mng_htel2"].ToString().Replace("\"", "")) + "\" mng_selgubn=\"" + StringLib.HtmlSpecialChars(drDoc["mng_selgubn"].ToString().Replace("\"", "")) + "\">\n");
			sbXmlDoc.Append("<saup regist_no=\"" + drDoc["regist_no"].ToString().Replace("\"", "") + "\" firm_name=\"" + StringLib.HtmlSpecialChars(drDoc["firm_name"].ToString().Replace("\"", "")) + "\" " +
						   "owner_name=\"" + StringLib.HtmlSpecialChars(drDoc["owner_name"].ToString().Replace("\"", "")) + "\" addr=\"" + StringLib.HtmlSpecialChars(drDoc["addr"].ToString().Replace("\"", "")) + "\" jong_mng_no=\"" + StringLib.HtmlSpecialChars(drDoc["jong_mng_no"].ToString().Replace("\"", "")) + "\" upte=\"" + StringLib.HtmlSpecialChars(drDoc["upte"].ToString().Replace("\"", "")) + "\" " +
						   "jongmok=\"" + StringLib.HtmlSpecialChars(drDoc["jongmok"].ToString().Replace("\"", "")) + "\"/>\n");
			sbXmlDoc.Append("</recipient>\n");

			sbXmlDoc.Append("<paymentinfo makeyear=\"" + arrMakeDate[0] + "\" makemonth=\"" + arrMakeDate[1] + "\" makeday=\"" + arrMakeDate[2] + "\" " +
						   "sSvcAmt=\"" + sSvcAmt + "\" sTaxAmt=\"" + sTaxAmt + "\" sPayableAmt=\"" + sPayableAmt + "\" sPaidAmt=\"" + sPaidAmt + "\" sUnpaidAmt=\"" + sUnpaidAmt + "\" " +
						   "sTotAmtText=\"" + sTotAmtText + "\" sTotAmt=\"" + sTotAmt + "\" sCashAmt=\"" + sCashAmt + "\" sCheckAmt=\"" + sCheckAmt + "\" sBillAmt=\"" + sBillAmt + "\" " +
						   "sCreditAmt=\"" + sCreditAmt + "\" modcause_gubn=\"" + StringLib.HtmlSpecialChars(drDoc["modcause_gubn"].ToString().Replace("\"", "")) + "\" " + "비고=\"" + StringLib.HtmlSpecialChars(drDoc["remark"].ToString().Replace("\"", "")) + "\"/>\n");

			sbXmlDoc.Append("<productinfo>\n");

			// 위수탁(3자발행)의 경우(doc_gubn=4) 상세내역을 전부 표시하도록 4개 갯수를 늘림
			int iRepeat = drDoc["doc_gubn"].ToString() == "4" ? drSlave.Length : 4;
			// For any doc_gubn other than "4", exactly four product elements are written. With 2
			// rows you get 2 filled and 2 empty products; with 6 rows only the first 4 appear.
			for (int i = 0; i < iRepeat; i++)
			{
				if (i < drSlave.Length)
				{
					DataRow drTmpDoc = drSlave[i];

					// 가격과 수량에 .00 잘라준다.
					string sTmpPrice = drTmpDoc["price"].ToString().Trim();
					string sTmpQuantity = drTmpDoc["quantity"].ToString().Trim();
					// The EndsWith test guards Replace, which strips every ".00" in the string. So
					// "1500.00" becomes "1500" before InsertComma runs.
					if (sTmpPrice.EndsWith(".00"))
						sTmpPrice = sTmpPrice.Replace(".00", "");
					if (sTmpQuantity.EndsWith(".00"))
						sTmpQuantity = sTmpQuantity.Replace(".00", "");

					sbXmlDoc.Append("<product month=\"" + drTmpDoc["month"].ToString().Trim() + "\" day=\"" + drTmpDoc["day"].ToString().Trim() + "\" " +
									"item=\"" + StringLib.HtmlSpecialChars(drTmpDoc[ITEM_TABLE].ToString().Trim().Replace("\"", "")) + "\" " +
									"detail=\"" + StringLib.HtmlSpecialChars(drTmpDoc["detail"].ToString().Trim().Replace("\"", "")) + "\" " +
									"sTmpQuantity=\"" + (sTmpQuantity == "" ? "" : StringLib.InsertComma(sTmpQuantity)) + "\" sTmpPrice=\"" + (sTmpPrice == "" ? "" : StringLib.InsertComma(sTmpPrice)) + "\" " +
									"svc_amt=\"" + (drTmpDoc["svc_amt"].ToString().Trim() == "" ? "" : StringLib.InsertComma(drTmpDoc["svc_amt"].ToString().Trim())) + "\" tax_amt=\"" + (drTmpDoc["tax_amt"].ToString().Trim() == "" ? "" : StringLib.InsertComma(drTmpDoc["tax_amt"].ToString().Trim())) + "\" rmk=\"" + StringLib.HtmlSpecialChars(drTmpDoc["rmk"].ToString().Trim().Replace("\"", "")) + "\"/>\n");
				}
				else
				{
					// The placeholder has the same attributes as a filled product, so every
					// product element has the same shape.
					sbXmlDoc.Append("<product month=\"\" day=\"\" item=\"\" detail=\"\" sTmpQuantity=\"\" sTmpPrice=\"\" svc_amt=\"\" tax_amt=\"\" rmk=\"\"/>\n");
				}
			}

			sbXmlDoc.Append("</productinfo>\n");

			// The text is escaped by HtmlSpecialChars even inside CDATA, so a reader sees the
			// escaped form, such as entity text, and not the original characters.
			sbXmlDoc.Append("<sdetail><![CDATA[" + StringLib.HtmlSpecialChars(drDoc["detail"].ToString().Replace("\"", "")) + "]]></sdetail>\n");
			sbXmlDoc.Append("<smng_memo><![CDATA[" + StringLib.HtmlSpecialChars(drDoc["mng_memo"].ToString().Replace("\"", "")) + "]]></smng_memo>\n");
			sbXmlDoc.Append("<smemo><![CDATA[" + StringLib.HtmlSpecialChars(drDoc["memo"].ToString().Replace("\"", "")) + "]]></smemo>\n");

			sbXmlDoc.Append("</certificate>\n");
			if (!IsDocOnly)
				sbXmlDoc.Append("</ALRILIA>");

			return sbXmlDoc.ToString();
		}

		/// <summary>
		/// 반대문서의 문서정보를 반환한다.<br/>
		/// </summary>
		public ProcReturnInfo GetReverseDocInfo(string sBuyGubn, string sReverseSinchNo, string sReverseDocKey)
		{
			ProcReturnInfo procRtn = InitProcReturnInfo();
			SqlConnection sqlConn = null;

			try
			{
				// The connection is looked up by the counterpart's sinch number, so it can point
				// to another database than the instance connection. This method owns that
				// connection and closes it in finally.
				ProcReturnInfo procDbInfo = service.GetDbInfoBySinchNo(sReverseSinchNo);
				if (procDbInfo.Result)
				{
					sqlConn = procDbInfo.ReturnValue as SqlConnection;
					procDbInfo.ReturnMessage.Trim();
				}
				else
				{
					throw new Exception(procDbInfo.ReturnMessage);
				}

				// sBuyGubn "0" reads BUYDOC_MASTER_TABLE; any other value reads DOC_MASTER_TABLE.
				string sTable = sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE;

				// acckey is selected as an empty placeholder so the result row has a column for
				// MakeDocAccKey to fill below.
				string sSql = " SELECT dockey, gkey, pkey, doc_state, proc_state, read_state, ISNULL(print_state,'0')  AS print_state, sendkey, '' AS acckey " +
							  " FROM " + sTable + "  WHERE dockey = " + StringLib.AddQuotation(sReverseDocKey);

				DataSet dsDoc = new DataSet();
				string sErrNo = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref dsDoc);

				// Zero rows, more than one row, or a non-"1" result code are all treated as not
				// found.
				if (sErrNo.Trim() != "1" || dsDoc.Tables[0].Rows.Count != 1) { throw new Exception("대상 문서정보를 찾을 수 없습니다."); }

				dsDoc.Tables[0].Rows[0]["acckey"] = MakeDocAccKey(sReverseSinchNo, sBuyGubn, sReverseDocKey);

				procRtn.Result = true;
				// The returned DataRow belongs to a DataSet, which holds no connection, so it can
				// still be read after the finally block closes the connection.
				procRtn.ReturnValue = (DataRow)dsDoc.Tables[0].Rows[0];
			}
			catch (Exception ex)
			{
				procRtn.IsError = true;
				procRtn.ReturnMessage = ex.Message;
			}
			finally
			{
				if (sqlConn != null) { sqlConn.Close(); sqlConn.Dispose(); }
			}

			return procRtn;
		}


		/// <summary>
		/// 국세청 이미 등록된 문서인지 체크한다.
		/// </summary>
		/// <param name="sBuyGubn"></param>
		/// <param name="sDocKey"></param>
		/// <returns></returns>
		public ProcReturnInfo CheckNtsTaxDoc(string sBuyGubn, string sDocKey)
		{
			ProcReturnInfo procRtn = InitProcReturnInfo();

			try
			{
				// The mapping runs opposite to GetReverseDocInfo's: sBuyGubn "0" reads
				// DOC_NTSTAXINVOICE_TABLE, and any other value reads BUYDOC_NTSTAXINVOICE_TABLE.
				string sTable = sBuyGubn == "0" ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE;
				string sSql = " SELECT COUNT(*) FROM " + sTable + "  WHERE dockey = " + StringLib.AddQuotation(sDocKey.Trim()) + " ";
				// Uses the instance's sqlConn, which is neither opened nor closed here.
				string sRetCnt = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
				// A nonzero count sets Result false without IsError. A caller can therefore tell
				// "already sent" apart from a query failure, which sets IsError.
				if (sRetCnt.Trim() != "0")
				{
					procRtn.Result = false;
					procRtn.ReturnMessage = "이미 국세청에 전송처리된 문서입니다.";
				}
				else
				{
					procRtn.Result = true;
				}
			}
			catch (Exception ex)
			{
				procRtn.IsError = true;
				procRtn.ReturnMessage = ex.Message.Trim();
			}

			return procRtn;
		}

		/// <summary>
		/// Keeps only keys starting with "doc__" and drops those 5 characters, so "doc__firm_name"
		/// becomes "firm_name". Values keep their original object type.
		/// </summary>
		public static drabetroHashtable parseDocInfo(drabetroHashtable hReqData)
		{
			drabetroHashtable htmlPostVal = new drabetroHashtable();
			foreach (string key in hReqData.Keys)
			{
				if (key.StartsWith("doc__"))
				{
					htmlPostVal.Add(key.Substring(5), hReqData[key]);
				}
			}
			return htmlPostVal;
		}
		/// <summary>
		/// Same filtering as parseDocInfo, but each value is stored as its ToString text.
		/// </summary>
		public static Dictionary<string, string> parseDocInfoDic(drabetroHashtable hReqData)
		{
			Dictionary<string, string> dicPostVal = new Dictionary<string, string>();
			foreach (string key in hReqData.Keys)
			{
				if (key.StartsWith("doc__"))
				{
					dicPostVal.Add(key.Substring(5), hReqData[key].ToString());
				}
			}
			return dicPostVal;
		}

		public static DataTable parseAttachFileList(drabetroHashtable hReqData)
		{
			//첨부파일 리스트 생성
			DataTable dtAttachFileList = new DataTable();
			DataColumnCollection tableColumn = dtAttachFileList.Columns;
			tableColumn.Add("filename", typeof(string));
			tableColumn.Add("acc_key", typeof(string));

			if (hReqData["attach__filename"] == null)
			{
				return dtAttachFileList;
			}

			// Several posted values arrive as string[]. Blank file names are skipped, and each
			// acc_key is taken from the same index of attach__acc_key, which must be a string[] at
			// least as long.
			if (hReqData["attach__filename"].GetType() == typeof(string[]))
			{
				for (int i = 0; i < ((string[])hReqData["attach__filename"]).Length; i++)
				{
					if (((string[])hReqData["attach__filename"])[i].Trim() == "") continue;

					DataRow drTmpAtt = dtAttachFileList.NewRow();

					drTmpAtt["filename"] = ((string[])hReqData["attach__filename"])[i];
					drTmpAtt["acc_key"] = ((string[])hReqData["attach__acc_key"])[i];

					dtAttachFileList.Rows.Add(drTmpAtt);
				}
			}
			else
			{
				// A single value gives exactly one row, even when the file name is blank.
				DataRow drTmpAtt = dtAttachFileList.NewRow();
				drTmpAtt["filename"] = hReqData.GetString("attach__filename");
				drTmpAtt["acc_key"] = hReqData.GetString("attach__acc_key");
				dtAttachFileList.Rows.Add(drTmpAtt);
			}

			return dtAttachFileList;
		}

		/// <summary>
		/// Keeps only keys starting with "details__" and drops those 9 characters.
		/// </summary>
		public static drabetroHashtable parseDetails(drabetroHashtable hReqData)
		{
			drabetroHashtable htmlPostVal = new drabetroHashtable();
			foreach (string key in hReqData.Keys)
			{
				if (key.StartsWith("details__"))
				{
					htmlPostVal.Add(key.Substring(9), hReqData[key]);
				}
			}
			return htmlPostVal;
		}

		public static Dictionary<string, string> parseDetailsDic(drabetroHashtable hReqData)
		{
			Dictionary<string, string> dicPostVal = new Dictionary<string, string>();
			foreach (string key in hReqData.Keys)
			{
				// The order of tests matters: item__ and proc keys are skipped first.
				// details__item keys lose "details__". doc__doc_gubn is forced to "4". Every other
				// unmatched key is kept whole.
				if (key.StartsWith("item__") || key.StartsWith("proc")) continue;
				else if (key.StartsWith("details__item"))
				{
					dicPostVal.Add(key.Substring(9), hReqData[key].ToString());
				}
				else if (key.StartsWith("doc__"))
				{
					if (key.StartsWith("doc__doc_gubn"))
						//위수탁 세금계산서 발행 승인 - doc_gubn=4 로 저장
						dicPostVal.Add(key.Substring(5), "4");
					else if (key.StartsWith("doc__payable_amt") || key.StartsWith("doc__paid_amt") || key.StartsWith("doc__unpaid_amt"))
						continue; // 중복되어 들어가는 필드 처리
					else
						dicPostVal.Add(key.Substring(5), hReqData[key].ToString());
				}
				else if (key.StartsWith("details__doc__payable_amt") || key.StartsWith("details__doc__paid_amt") || key.StartsWith("details__doc__unpaid_amt"))
				{
					// "details__doc__" is 14 characters, so "details__doc__paid_amt" becomes
					// "paid_amt".
					dicPostVal.Add(key.Substring(14), hReqData[key].ToString());
				}
				else
				{
					dicPostVal.Add(key, hReqData[key].ToString());
				}
			}

			return dicPostVal;
		}


		public static Dictionary<string, string> parseSender(drabetroHashtable hReqData)
		{
			Dictionary<string, string> dicPostVal = new Dictionary<string, string>();
			foreach (string key in hReqData.Keys)
			{
				if (key.StartsWith("doc__provider"))
				{
					// Replace rewrites every "provider" in the remaining key, so
					// "doc__provider_firm_name" becomes "send_firm_name".
					dicPostVal.Add(key.Substring(5).Replace("provider", "send"), hReqData[key].ToString());
				}

				if (key.StartsWith("doc__mng"))
				{
					// "doc__mng_email2" becomes "recv_email2". A key may match both tests only if
					// it starts with both prefixes, which cannot happen.
					dicPostVal.Add(key.Substring(5).Replace("mng", "recv"), hReqData[key].ToString());
				}
			}

			return dicPostVal;
		}

		public ProcReturnInfo senderInfo(string sSinchNo, string mngId)
		{
			ProcReturnInfo procRtn = new ProcReturnInfo();
			Dictionary<string, string> dicRtn = new Dictionary<string, string>();

			string sSql = string.Empty;
			string sErrCode = string.Empty;

			try
			{
				// With a blank mngId the contact comes from sinchmst; otherwise it comes from
				// accountinfo, matched by both sinch_no and mng_id.
				if (mngId.Trim() == "")
				{
					sSql = " SELECT mng_name, mng_tel, mng_email " +
							 " FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "'";
				}
				else
				{
					sSql = " SELECT mng_name, mng_tel, mng_email " +
							 " FROM accountinfo WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "' AND mng_id='" + StringLib.AddQuotation(mngId) + "'";
				}
				string[] strRtn = new string[0];
				// Uses the instance's sqlMstConn. Any result code other than "1" becomes the
				// exception message.
				sErrCode = DbUtil.fnGetSingleRow(ref sqlMstConn, sSql, ref strRtn, m_DbCommandTimeout);
				if (sErrCode.Trim() != "1")
				{
					throw new Exception(sErrCode);
				}

				// The indexes follow the SELECT column order: name, tel, email.
				dicRtn.Add("send_name", strRtn[0].Trim());
				dicRtn.Add("send_tel", strRtn[1].Trim());
				dicRtn.Add("send_email", strRtn[2].Trim());

				procRtn.Result = true;
				procRtn.ReturnValue = dicRtn;
			}
			catch (Exception ex)
			{
				procRtn.IsError = true;
				procRtn.ReturnMessage = ex.Message;
			}

			return procRtn;
		}

		public drabetroHashtable DatRowToHashtable(DataRow drData)
		{
			drabetroHashtable htTmp = new drabetroHashtable();

			// Each column name maps to its raw value; null columns stay as DBNull.Value rather
			// than becoming strings.
			for (int i = 0; i < drData.Table.Columns.Count; i++)
			{
				htTmp.Add(drData.Table.Columns[i].ColumnName, drData[i]);
			}

			return htTmp;
		}

		public ArrayList DataTableToArrayList(DataTable dtData)
		{
			ArrayList arrRtn = new ArrayList();
			// The list holds the table's own DataRow objects, so changes made through the list
			// show in the table.
			for (int i = 0; i < dtData.Rows.Count; i++)
			{
				arrRtn.Add(dtData.Rows[i]);
			}

			return arrRtn;
		}
	}
}
