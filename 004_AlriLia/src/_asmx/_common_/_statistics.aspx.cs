/*
 * Serves statistics requests. Page_Load logs the request, prepares request data, builds a
 * clsStatistics on the shared sqlConn, and passes control to doExecuteCommand, which picks one
 * handler from the mode string. Each handler fills in blank parameters in m_hParamData and calls
 * one clsStatistics query. It then passes the ProcReturnInfo through doCheckError and sends an OK
 * reply through xmlCmd, holding either a renamed DataTable or a list the query already built. Any
 * exception other than a thread abort becomes a FAIL reply with the exception text, and the
 * clsStatistics object is released in finally whether the handler succeeded or not.
 */
using System;
using System.Data;
using System.Collections;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

using System.Web;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public class _statistics : basePage
	{ 
    /// <summary>
    /// Built per request in Page_Load and released in its finally block. Handlers are reached only
    /// through doExecuteCommand, which runs after construction, so they can use it without a null
    /// check.
    /// </summary>
    private clsStatistics statistics;
		
    protected void Page_Load(object sender, System.EventArgs e)
		{
      try
			{
        WriteRequestLog("_statistics.aspx");
        // Runs before the clsStatistics constructor, which is given sqlConn and Settings values.
        // If this call or the constructor throws, the field stays null and finally skips
        // DisposeClass.
        SetDefaultData();

        statistics = new clsStatistics(sqlConn, this.Settings.IsWritingEventLog, this.Settings.DbCommandTimeout);
        doExecuteCommand();
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
			{
        // Any other failure, such as a null table inside a handler, is reported as FAIL with the
        // exception text. A ThreadAbortException, which ASP.NET raises for Response.End, is
        // swallowed above so an ended response is not followed by a second reply.
        xmlCmd.sendResponse("FAIL", ex.Message, null , null); 
      }
      finally
      {
        // The field is still null when construction never finished, so disposal is skipped in that
        // case.
        if (statistics != null) statistics.DisposeClass();
      }

    }

    #region [화면 기능 수행 Method]

    /// <summary>
    /// 명령어별로 수행 로직 분리
    /// </summary>
    private void doExecuteCommand()
    {
      // Mode matching ignores case and surrounding spaces, so " listItem " selects LISTITEM. An
      // unmatched mode falls to default, and this class sends no reply at all.
      switch(m_sMODE.Trim().ToUpper())
      {
        case "SUMMARYDOCUMENT":     procSumDoc();        break;
        case "LISTDOCUMENT":        procListDoc();       break;
        case "SUMMARYCUSTOMER":     procSumCustomer();   break;
        case "LISTCUSTOMER":        procListCustomer();  break;
        case "SUMMARYITEM":         procSumItem();       break;
        case "LISTITEM":            procListItem();      break;
        case "PENDDOCUMENT":        procPendDoc();       break;
        case "MAINSUMMARY":         procMAINSUMMARY();   break;
        case "NTSSUMMARY":          procNTSSUMMARY();    break;
        case "SALESSUMMARY":        procSALESSUMMARY();  break;
        case "BUYSUMMARY":          procBUYSUMMARY();    break;
        default: break;
      }
    }

    /// <summary>
    /// 전자문서에 대한 합계 구하기
    /// </summary>
    private void procSumDoc()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      // A blank or whitespace-only buy_gubn is written back as "0" into m_hParamData itself. The
      // map passed as the second argument therefore carries the same default as the first
      // argument.
      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // This query returns a single DataTable, which is renamed "stat" below and sent as the only
      // item of the reply list.
      procReturnInfo = statistics.GetStatSummaryByDocument_C(m_hParamData.GetString("buy_gubn"), m_hParamData);
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable;
      returnTable.TableName = "stat";

      drabetroHashtable hash = new drabetroHashtable();

      sendXmlList.Add(returnTable);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 전자문서 목록 구하기
    /// </summary>
    private void procListDoc()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // Unlike the sibling handlers, the value is trimmed before passing, so " 1 " arrives as "1".
      // The map passed alongside still holds the untrimmed value.
      procReturnInfo = statistics.GetStatListByDocument_C(m_hParamData.GetString("buy_gubn").Trim(), m_hParamData);
      doCheckError(ref procReturnInfo);

      // Here the query itself returns the ready-made ArrayList that sendResponse takes, so this
      // handler renames no table.
      ArrayList sendXmlList = procReturnInfo.ReturnValue as ArrayList;

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 거래처별 합계 구하기
    /// </summary>
    private void procSumCustomer()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // Same buy_gubn default as above. The customer summary comes back as a ready list and is
      // sent unchanged.
      procReturnInfo = statistics.GetStatSummaryByCustomer_C(m_hParamData.GetString("buy_gubn"), m_hParamData);
      doCheckError(ref procReturnInfo);

      ArrayList sendXmlList = procReturnInfo.ReturnValue as ArrayList;

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 거래처별 목록 구하기
    /// </summary>
    private void procListCustomer()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // Per-customer rows also come back as a ready ArrayList, built inside clsStatistics from the
      // defaulted map.
      procReturnInfo = statistics.GetStatListByCustomer_C(m_hParamData.GetString("buy_gubn"), m_hParamData);
      doCheckError(ref procReturnInfo);

      ArrayList sendXmlList = procReturnInfo.ReturnValue as ArrayList;

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 품목별 합계 구하기
    /// </summary>
    private void procSumItem()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // Item summary follows the same pattern: default buy_gubn to "0", query with the value and
      // the map, and forward the returned list.
      procReturnInfo = statistics.GetStatSummaryByItem_C(m_hParamData.GetString("buy_gubn"), m_hParamData);
      doCheckError(ref procReturnInfo);

      ArrayList sendXmlList = procReturnInfo.ReturnValue as ArrayList;

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    /// <summary>
    /// 품목별 목록 구하기
    /// </summary>
    private void procListItem()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // Item list query, with its result forwarded as returned.
      procReturnInfo = statistics.GetStatListByItem_C(m_hParamData.GetString("buy_gubn"), m_hParamData);
      doCheckError(ref procReturnInfo);

      ArrayList sendXmlList = procReturnInfo.ReturnValue as ArrayList;

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 미처리 전자문서 구하기
    /// </summary>
    private void procPendDoc()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      if (m_hParamData.GetString("buy_gubn").Trim() == "")
        m_hParamData["buy_gubn"] = "0";

      // Only the buy_gubn value is passed; the rest of m_hParamData is not given to this query.
      procReturnInfo = statistics.GetStatPendingDocument_C(m_hParamData.GetString("buy_gubn"));
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable;
      // Renamed "document", unlike "stat" in procSumDoc, so the two replies carry differently
      // named tables.
      returnTable.TableName = "document";

      drabetroHashtable hash = new drabetroHashtable();

      sendXmlList.Add(returnTable);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 발행서비스 통계(건수 합계)
    /// </summary>
    private void procMAINSUMMARY()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      // A blank month defaults to the current server month, formatted "yyyy.MM": a four-digit
      // year, a dot, then a two-digit month.
      if (m_hParamData.GetString("month").Trim() == "")
        m_hParamData["month"] = DateTime.Now.ToString("yyyy.MM");

      // A blank doc_gubn defaults to "1". The same value later picks the table-name prefix, so the
      // default also decides the name.
      if (m_hParamData.GetString("doc_gubn").Trim() == "")
        m_hParamData["doc_gubn"] = "1";

      procReturnInfo = statistics.GetMainSummary(
                            m_hParamData.GetString("month"),
                            m_hParamData.GetString("doc_gubn"));
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable;

      // Exactly "1" gives the taxbill_ prefix and any other value gives the bill_ prefix, with the
      // month appended. For example, doc_gubn "2" and month M give "bill_main_summary_" + M.
      if (m_hParamData.GetString("doc_gubn") == "1")
        returnTable.TableName = "taxbill_main_summary_" + m_hParamData.GetString("month");
      else
        returnTable.TableName = "bill_main_summary_" + m_hParamData.GetString("month");

      drabetroHashtable hash = new drabetroHashtable();

      sendXmlList.Add(returnTable);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 국세청발행 통계(건수,금액 합계)
    /// </summary>
    private void procNTSSUMMARY()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      if (m_hParamData.GetString("doc_gubn").Trim() == "")
        m_hParamData["doc_gubn"] = "1";

      string dateFrom = string.Empty;
      string dateTo   = string.Empty;

      // The date range falls back key by key: date_from when it is non-blank, otherwise
      // search__wdate1. date_to and search__wdate2 work the same way. When both keys of a pair are
      // blank, an empty string is passed on.
      dateFrom = m_hParamData.GetString("date_from").Trim();
      if (dateFrom.Trim() == "")
        dateFrom = m_hParamData.GetString("search__wdate1").Trim();

      dateTo = m_hParamData.GetString("date_to").Trim();
      if (dateTo.Trim() == "")
        dateTo = m_hParamData.GetString("search__wdate2").Trim();

      // user_id goes through untrimmed and unchecked, and doc_gubn is the defaulted value.
      procReturnInfo = statistics.GetNtsSummary(
                            dateFrom,
                            dateTo,
                            m_hParamData.GetString("user_id"),
                            m_hParamData.GetString("doc_gubn"));
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable;

      // doc_gubn "1" names the table taxbill_nts_summary and any other value bill_nts_summary. No
      // period is appended here, unlike procMAINSUMMARY.
      if (m_hParamData.GetString("doc_gubn") == "1")
        returnTable.TableName = "taxbill_nts_summary";
      else
        returnTable.TableName = "bill_nts_summary";

      drabetroHashtable hash = new drabetroHashtable();

      sendXmlList.Add(returnTable);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    /// <summary>
    /// 매출 통계(건수,금액 합계)
    /// </summary>
    private void procSALESSUMMARY()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      if (m_hParamData.GetString("doc_gubn").Trim() == "")
        m_hParamData["doc_gubn"] = "1";

      string dateFrom = string.Empty;
      string dateTo   = string.Empty;

      // Same date_from/search__wdate1 and date_to/search__wdate2 fallback as procNTSSUMMARY, so
      // either naming of the range is accepted.
      dateFrom = m_hParamData.GetString("date_from").Trim();
      if (dateFrom.Trim() == "")
        dateFrom = m_hParamData.GetString("search__wdate1").Trim();

      dateTo = m_hParamData.GetString("date_to").Trim();
      if (dateTo.Trim() == "")
        dateTo = m_hParamData.GetString("search__wdate2").Trim();


      procReturnInfo = statistics.GetSalesSummary(
                            dateFrom,
                            dateTo,
                            m_hParamData.GetString("user_id"),
                            m_hParamData.GetString("doc_gubn"));
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable;

      // doc_gubn "1" gives taxbill_sales_summary; anything else gives bill_sales_summary.
      if (m_hParamData.GetString("doc_gubn") == "1")
        returnTable.TableName = "taxbill_sales_summary";
      else
        returnTable.TableName = "bill_sales_summary";

      drabetroHashtable hash = new drabetroHashtable();

      sendXmlList.Add(returnTable);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    /// <summary>
    /// Buy-side counterpart of procSALESSUMMARY. It uses the same doc_gubn default and date
    /// fallback, calls GetBuySummary, and names the table taxbill_buy_summary or bill_buy_summary
    /// depending on whether doc_gubn is exactly "1".
    /// </summary>
    private void procBUYSUMMARY()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      if (m_hParamData.GetString("doc_gubn").Trim() == "")
        m_hParamData["doc_gubn"] = "1";

      string dateFrom = string.Empty;
      string dateTo = string.Empty;

      dateFrom = m_hParamData.GetString("date_from").Trim();
      if (dateFrom.Trim() == "")
        dateFrom = m_hParamData.GetString("search__wdate1").Trim();

      dateTo = m_hParamData.GetString("date_to").Trim();
      if (dateTo.Trim() == "")
        dateTo = m_hParamData.GetString("search__wdate2").Trim();

      procReturnInfo = statistics.GetBuySummary(
                            dateFrom,
                            dateTo,
                            m_hParamData.GetString("user_id"),
                            m_hParamData.GetString("doc_gubn"));
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable;

      if (m_hParamData.GetString("doc_gubn") == "1")
        returnTable.TableName = "taxbill_buy_summary";
      else
        returnTable.TableName = "bill_buy_summary";

      drabetroHashtable hash = new drabetroHashtable();

      sendXmlList.Add(returnTable);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    #endregion
  }
}
