/*
 * Exports a summary list of tax and billing documents as an HTML table that Excel opens as an .xls
 * download. Page_Load calls SetDefaultData, creates a clsStatistics on sqlConn, and runs
 * procDOCDOWNLOAD. That method gives doc_gubn a default, queries the summary with five request
 * values, and writes a 61-column header. It then writes one 61-cell row per result row. If the
 * query reports no result, the file still downloads with only the header row. Exceptions become a
 * FAIL response, the ThreadAbortException from Response.End is ignored, and statistics is disposed
 * in finally.
 */
using System;
using System.Text;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api {
  public partial class DocDownload : basePage {
    /// <summary>
    /// Kept as a field so the finally block in Page_Load can dispose it whether or not the export
    /// succeeded.
    /// </summary>
    private clsStatistics statistics;

    protected void Page_Load(object sender, EventArgs e) {
      try {
        // Runs before the statistics class is built and before m_hParamData is read in
        // procDOCDOWNLOAD.
        SetDefaultData();

        statistics = new clsStatistics(sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);

        // A completed export ends in Response.End; the empty ThreadAbortException catch keeps that
        // from being reported as a failure.
        doExecuteCommand();
      } catch (System.Threading.ThreadAbortException) {
      } catch (Exception ex) {
        // Any other exception is reported as FAIL with its message, and no file is produced.
        xmlCmd.sendResponse("FAIL", ex.Message);
      } finally {
        // Null when SetDefaultData or the constructor threw, so disposal is skipped in that case.
        if (statistics != null) statistics.DisposeClass();
      }
    }

    #region doExecuteCommand
    private void doExecuteCommand() {
      procDOCDOWNLOAD();
    }
    #endregion

    #region 문서 리스트 다운로드
    private void procDOCDOWNLOAD() {
      // The empty instance is replaced right away by the query result.
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // A blank doc_gubn is written back into the parameter table as "1", so the query always
      // receives a document kind.
      if (m_hParamData.GetString("doc_gubn").Trim() == "") {
        m_hParamData["doc_gubn"] = "1";
      }

      // The mode, date range, user and document kind go to the query as raw request strings;
      // nothing is parsed or range-checked here.
      procReturnInfo = statistics.GetSummaryDocList(m_hParamData.GetString("mode"), m_hParamData.GetString("date_from"), m_hParamData.GetString("date_to"), m_hParamData.GetString("user_id"), m_hParamData.GetString("doc_gubn"));

      StringBuilder sb = new StringBuilder();

      // The Office namespaces let Excel read the HTML as a sheet, and they declare the x prefix
      // used on the data cells.
      sb.Append("<html xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns=\"http://www.w3.org/TR/REC-html40\"> ");
      sb.Append("<table border=\"1\">");
      // The header row is 40 high, twice the data rows, because several captions wrap onto a
      // second line with br.
      sb.Append("\t<tr align=\"center\" height=\"40\">");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">일련번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">승인번호</td>");
      // This caption lists the codes 01 and 02. The column is filled from surtax_gubn, written
      // as-is.
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">전자(세금)계산서종류<br>(01:일반, 02:영세율)</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">작성일자</td>");
      // The caption asks for registration numbers without hyphens, but the data cells copy
      // regist_no values unchanged.
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">공급자 등록번호<br>(\"-\" 없이 입력)</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급자<br>종사업장번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급자 상호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급자 성명</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">공급자 사업장주소</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급자 업태</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급자 종목</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"150\">공급자 이메일</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급받는자 등록번호<br>(\"-\" 없이 입력)</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">공급받는자<br>종사업장번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급받는자 상호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급받는자 성명</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">공급받는자 사업장주소</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급받는자 업태</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급받는자 종목</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"150\">공급받는자 이메일1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"150\">공급받는자 이메일2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">공급가액</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"70\">세액</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">비고</td>");
      // Four item blocks of eight columns follow: day, item, spec, quantity, unit price, supply
      // amount, tax and remark. The caption says the day holds two digits without year and month.
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">일자1<br>(2자리, 작성 년월 제외)</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">품목1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">규격1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">수량1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">단가1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급가액1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">세액1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">품목비고1</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">일자2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">품목2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">규격2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">수량2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">단가2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급가액2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">세액2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">품목비고2</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">일자3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">품목3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">규격3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">수량3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">단가3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급가액3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">세액3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">품목비고3</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">일자4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">품목4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">규격4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">수량4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">단가4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">공급가액4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">세액4</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"80\">품목비고4</td>");
      // Four payment-split amount columns follow, then a receipt-or-claim code column (01 or 02)
      // filled from ask_gubn.
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"90\">현금</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"90\">수표</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"90\">어음</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"90\">외상미수금</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"90\">영수(01),청구(02)</td>");
      sb.Append("\t</tr>");

      // When Result is false, the loop is skipped and the file holds the header only; no error
      // reaches the client.
      if (procReturnInfo.Result) {
        System.Data.DataTable dt = procReturnInfo.ReturnValue as System.Data.DataTable;

        // Each row must match the header column for column. Adding or moving a column means
        // editing both Append lists in the same order, 61 entries each.
        for (int i = 0; i < dt.Rows.Count; i++) {
          System.Data.DataRow dr = dt.Rows[i];
          sb.Append("\t<tr align=\"center\" height=\"20\">");
          // Every cell, amounts included, is marked x:str, so Excel keeps leading zeros but stores
          // the amounts as text rather than numbers.
          sb.Append("\t\t<td x:str>" + dr["bill_no"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["issue_id"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["surtax_gubn"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["dp_date"].ToString() + "</td>");
          // Fields with the provider_ prefix fill the supplier columns.
          sb.Append("\t\t<td x:str>" + dr["provider_regist_no"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_jong_mng_no"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_firm_name"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_owner_name"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_addr"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_upte"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_jongmok"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["provider_email"].ToString() + "</td>");
          // Fields without a prefix fill the receiver columns, in the same order as the supplier
          // block.
          sb.Append("\t\t<td x:str>" + dr["regist_no"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["jong_mng_no"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["firm_name"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["owner_name"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["addr"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["upte"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["jongmok"].ToString() + "</td>");
          // The two receiver e-mail columns come from mng_email and mng_email2.
          sb.Append("\t\t<td x:str>" + dr["mng_email"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["mng_email2"].ToString() + "</td>");
          // The document totals, supply amount and tax, come before the remark and the item
          // blocks.
          sb.Append("\t\t<td x:str>" + dr["svc_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["tax_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["remark"].ToString() + "</td>");
          // The i1_ through i4_ fields fill the four item blocks in the header's order: day, item,
          // detail, quantity, price, supply amount, tax, remark.
          sb.Append("\t\t<td x:str>" + dr["i1_day"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_item"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_detail"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_quantity"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_price"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_svc_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_tax_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i1_rmk"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_day"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_item"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_detail"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_quantity"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_price"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_svc_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_tax_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i2_rmk"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_day"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_item"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_detail"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_quantity"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_price"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_svc_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_tax_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i3_rmk"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_day"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_item"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_detail"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_quantity"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_price"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_svc_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_tax_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["i4_rmk"].ToString() + "</td>");
          // The payment amounts follow the header order of cash, check, bill and credit.
          sb.Append("\t\t<td x:str>" + dr["cash_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["check_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["bill_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["credit_amt"].ToString() + "</td>");
          sb.Append("\t\t<td x:str>" + dr["ask_gubn"].ToString() + "</td>");
          sb.Append("\t</tr>");

        }
      }

      sb.Append("</table>");

      // Clear drops anything buffered before, so the response body is only the table.
      Response.Clear();
      // The file name is only the current time in the format yyyyMMddHHss plus .xls, with no
      // prefix.
      Response.AddHeader("content-disposition", "download;filename=" + System.DateTime.Now.ToString("yyyyMMddHHss") + ".xls");
      Response.ContentType = "application/vnd.ms-excel";
      Response.Write(sb.ToString());
      // Stops the page with ThreadAbortException, which Page_Load swallows.
      Response.End();
    }
    #endregion
  }
}
