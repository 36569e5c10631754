/*
 * Handles tax invoice requests. Page_Load logs the request, prepares request data, then builds one
 * clsTaxInvoice from m_sSinchNo, the shared sqlConn and many Settings values, and doExecuteCommand
 * routes the mode to a handler. Handlers answer in different ways: most use xmlCmd.sendResponse,
 * MAKETAXINVOICE and CHECKIDN write the returned string straight to the HTTP response as text/xml,
 * and the two ASP handlers pass a string to xmlCmd.sendXmlData. Every handler that calls
 * clsTaxInvoice passes the result through doCheckError before reading ReturnValue. Exceptions
 * other than a thread abort become FAIL with the exception text, and the object is disposed in
 * finally.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

using System.Web;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public class _taxinvoice : basePage
	{ 
    /// <summary>
    /// Holds the connection, mail, script-file and NTS agent settings given at construction. It is
    /// null until Page_Load builds it, which is why finally checks it.
    /// </summary>
    private clsTaxInvoice taxinvoice;
		
    protected void Page_Load(object sender, System.EventArgs e)
		{
      try
			{
        WriteRequestLog("_taxinvoice.aspx");
        SetDefaultData();

        // The argument order must match the clsTaxInvoice constructor exactly. Many neighbouring
        // values come from Settings and share types, such as host, user, password and name, so
        // swapping two of them would go unnoticed by the compiler.
        taxinvoice = new clsTaxInvoice(m_sSinchNo,
                                       sqlConn, 
                                       this.Settings.MasterDbHost, 
                                       this.Settings.MasterDbPort, 
                                       this.Settings.MasterDbUser, 
                                       this.Settings.MasterDbPwd,
                                       this.Settings.MasterDbName,
                                       this.Settings.MailTemplatePath, 
                                       this.Settings.SiteUrl, 
                                       this.Settings.IsWritingEventLog,
                                       this.Settings.UserDbTimeout,
                                       this.Settings.SmtpHost,
                                       this.Settings.SmtpUserName,
                                       this.Settings.SmtpUserPwd,
                                       this.Settings.LogFilePath,
                                       this.Settings.CreateTableScriptFile,
                                       this.Settings.SpScriptFilePath,
                                       this.Settings.DbSelectYn,
                                       this.Settings.DbSelectId,
                                       this.Settings.NtsId,
                                       this.Settings.NtsAgentUrl,
                                       this.Settings.MailAgentUrl,
                                       this.Settings.DbCommandTimeout);
        doExecuteCommand();
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
			{
        xmlCmd.sendResponse("FAIL", ex.Message, null , null); 
      }
      finally
      {
        if (taxinvoice != null) taxinvoice.DisposeClass();
      }

    }

    #region [화면 기능 수행 Method]

    /// <summary>
    /// 명령어별로 수행 로직 분리
    /// </summary>
    private void doExecuteCommand()
    {
      // Mode matching ignores case and surrounding spaces. An unknown mode does nothing and sends
      // no reply.
      switch(m_sMODE.Trim().ToUpper())
      {
        case "GETTAXINVOICELIST":   procGETTAXINVOICELIST(); break;
        case "REQNTS":              procREQNTS();            break;
        case "MAKETAXINVOICE":      procMAKETAXINVOICE();    break;
        case "RECVRECEIPT":         procRECVRECEIPT();       break;
        case "RECVRESULT":          procRECVRESULT();        break;
        case "DELNTS":              procDELNTS();            break;
        case "GETASPEMAILLIST":     procGETASPEMAILLIST();   break;
        case "RESENDNTSMAIL":       procRESENDNTSMAIL();     break;
        case "CHECKIDN":            procCHECKIDN();          break;
        case "VALIDATEIDN":         procVALIDATEIDN();       break;
        default: break;
      }
    }

    /// <summary>
    /// 계산서 리스트 가져오기 (Bill_21) 
    /// </summary>
    private void procGETTAXINVOICELIST()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // dockeys is a comma-separated list, so "A,B" gives {"A","B"}. Items are not trimmed one by
      // one, and a blank value gives a one-element array holding an empty string.
      string[] arrDockeys = m_hParamData.GetString("dockeys").Trim().Split(',');

      procReturnInfo = taxinvoice.CreateTaxInvoiceXml(arrDockeys);

      doCheckError(ref procReturnInfo);

      // The result is a hashtable whose "xmldoc" entry holds the built XmlDocument.
      XmlDocument resultXml = (procReturnInfo.ReturnValue as drabetroHashtable)["xmldoc"] as XmlDocument; // XmlDocument 는 resultXml 변수 담음

      string innerText = resultXml.InnerXml;
      // The XML text is Base64-encoded as UTF-8 and sent in the message slot of sendResponse with
      // no data list, so callers read it from there.
      innerText = StringLib.Base64Encode(innerText, "UTF-8");
     
      // 가져온 xml(=innerText)을 인코딩하여 전송
      xmlCmd.sendResponse("OK", innerText, null, "");
      
    }

    /// <summary>
    /// 국세청 신고하기
    /// </summary>
    private void procREQNTS()
    {
      //1. 필수 항목 체크
      List<ParameterValidList> validList = new List<ParameterValidList>();
      // Each entry pairs a required key with the message to report when it is missing, and
      // ProcParameterVaild checks them before any processing. issue_date is not in the list and
      // may arrive blank.
      validList.Add(new ParameterValidList("sinch_no", "서비스 신청번호(sinch_no)는 필수입니다."));
      validList.Add(new ParameterValidList("dockeys",  "신고대상 문서키(dockeys)는 필수입니다."));
      validList.Add(new ParameterValidList("svc_key",  "API 서비스키(svc_key)는 필수입니다."));
      ProcParameterVaild(validList);

      //실제처리
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      string[] arrDockeys = m_hParamData.GetString("dockeys").Trim().Split(',');
      string issueDate = m_hParamData.GetString("issue_date").Trim();
      procReturnInfo = taxinvoice.ReqNTS(arrDockeys, issueDate);
      doCheckError(ref procReturnInfo);

      drabetroHashtable returnHash = procReturnInfo.ReturnValue as drabetroHashtable;
      StringBuilder logXml = new StringBuilder();
      // The counts from ReqNTS are copied into the extra XML of the reply, which is sent whether
      // the call ends OK or FAIL.
      logXml.Append("<TOTAL_QUANTITY>" + returnHash["total_quantity"].ToString() + "</TOTAL_QUANTITY>\n");
      logXml.Append("<ALLOWD_QUANTITY>" + returnHash["allowd_quantity"].ToString() + "</ALLOWD_QUANTITY>\n");
      logXml.Append("<DENIED_QUANTITY>" + returnHash["denied_quantity"].ToString() + "</DENIED_QUANTITY>\n");

      //FAIL_LIST
      StringBuilder xmlError = new StringBuilder();
      string errorCode = "";
      Dictionary<string, string> failcode_list = returnHash["failcode_list"] as Dictionary<string, string>;
      xmlError.Append("<FAILCODE_LIST>\n");
      foreach (string key in failcode_list.Keys)
      {
        // Each failure value has the form "issue id|code", with the document key as the dictionary
        // key. For example, "X|CERT_ERROR" gives ISSUEID X and CODE CERT_ERROR.
        string[] arrValue = failcode_list[key].Trim().Split('|');
        xmlError.Append(" <FAILCODE>\n");
        xmlError.Append("     <DOCKEY>" + key + "</DOCKEY>\n");
        xmlError.Append("     <ISSUEID>" + arrValue[0].Trim() + "</ISSUEID>\n");
        xmlError.Append("     <CODE>" + arrValue[1].Trim() + "</CODE>\n");
        xmlError.Append(" </FAILCODE>\n");

        // Only the first failure with a recognised code sets the user message. Later codes are
        // still listed in the XML but do not replace it, and if no code is one of the three known
        // ones, FAIL is sent with an empty message.
        if(errorCode.Trim() == "")
        {
          switch (arrValue[1].Trim().ToUpper())
          {
            case "CERT_ERROR":
              errorCode = "인증서가 등록되지 않았거나 정상적인 인증서가 아닙니다.";
              break;
            case "INSERT_ERROR":
              errorCode = "데이터베이스 처리 도중 오류가 발생하였습니다. 관리자에게 문의하여 주시기 바랍니다.";
              break;
            case "SIGN_ERROR":
              errorCode = "전자서명을 진행하는 도중 오류가 발생하였습니다. 관리자에게 문의하여 주시기 바랍니다.";
              break;
          }
        }
      }
      xmlError.Append("</FAILCODE_LIST>\n");
      logXml.Append(xmlError.ToString());

      //LOGFAIL_LIST
      StringBuilder xmlLog = new StringBuilder();
      // These entries map a document key to an issue id only, with no code part to split.
      Dictionary<string, string> logfail_list = returnHash["logfail_list"] as Dictionary<string, string>;

      xmlLog.Append("<LOGFAIL_LIST>\n");
      foreach (string key in logfail_list.Keys)
      {
        xmlLog.Append(" <LOGFAIL>\n");
        xmlLog.Append("     <DOCKEY>" + key + "</DOCKEY>\n");
        xmlLog.Append("     <ISSUEID>" + logfail_list[key].Trim() + "</ISSUEID>\n");
        xmlLog.Append(" </LOGFAIL>\n");
      }
      xmlLog.Append("</LOGFAIL_LIST>\n");

      logXml.Append(xmlLog.ToString());

      // Any entry in either list turns the whole reply into FAIL, even if other documents were
      // allowed. The same count and list XML is sent in both cases.
      if (failcode_list.Count > 0 || logfail_list.Count > 0)
        xmlCmd.sendResponse("FAIL", errorCode, null, logXml.ToString());
      else
        xmlCmd.sendResponse("OK", "", null, logXml.ToString());
    }

    /// <summary>
    /// [시나리오별 기능 함수] 계산서 저장방식 변경
    /// </summary>
    private void procMAKETAXINVOICE()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // Reads "dockey", not "dockeys", but still splits it on commas.
      string[] arrDockeys = m_hParamData.GetString("dockey").Trim().Split(',');

      procReturnInfo = taxinvoice.MakeTaxInvoice(arrDockeys);
      doCheckError(ref procReturnInfo);

      // Bypasses xmlCmd: the string form of the returned value is written as the raw body, with a
      // UTF-8 charset and text/xml type.
      HttpContext.Current.Response.Charset = "utf-8";
      HttpContext.Current.Response.AddHeader("Content-Type", "text/xml");
      HttpContext.Current.Response.Write(procReturnInfo.ReturnValue.ToString());
    }
    /// <summary>
    /// 전자문서를 접수받음
    /// </summary>
    private void procRECVRECEIPT()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      // The whole parameter map is handed over and nothing is read from it here. Success is
      // answered with an empty OK.
      procReturnInfo = taxinvoice.RecvReceipt(m_hParamData);
      doCheckError(ref procReturnInfo);

      xmlCmd.sendResponse("OK", "", null, "");
    }
    /// <summary>
    /// 전자문서 처리결과를 접수받음
    /// </summary>
    private void procRECVRESULT()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      procReturnInfo = taxinvoice.RecvResult(m_hParamData);
      // Same shape as procRECVRECEIPT, with the map going to RecvResult.
      doCheckError(ref procReturnInfo);
 
      xmlCmd.sendResponse("OK", "", null, "");
    }
    /// <summary>
    /// 더 이상 사용하지 않는 명령어
    /// </summary>
    private void procDELNTS()
    {
        // Always answers FAIL and never touches clsTaxInvoice.
        xmlCmd.sendResponse("FAIL", "DELNTS 명령어는 더 이상 사용할 수 없습니다. 관리자에게 문의해 주세요.", null, "");
        return;
    }

    /// <summary>
    /// [ASP전용] ASP국세청 전송문서의 메일 정보를 가져옴
    /// </summary>
    private void procGETASPEMAILLIST()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      procReturnInfo = taxinvoice.GetAspEmailList();
      doCheckError(ref procReturnInfo);
      // The returned value's string form goes out through sendXmlData instead of sendResponse.
      xmlCmd.sendXmlData(procReturnInfo.ReturnValue.ToString());
    }

    /// <summary>
    /// [ASP전용] ASP 국세청 전송문서 중 이메일을 재전송하기
    /// </summary>
    private void procRESENDNTSMAIL()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      // issue_id and ntstax_email are both trimmed and passed on without a required-key check.
      procReturnInfo = taxinvoice.ReSendNtsMail(m_hParamData.GetString("issue_id").Trim(),
                                                m_hParamData.GetString("ntstax_email").Trim());
      doCheckError(ref procReturnInfo);
      xmlCmd.sendXmlData(procReturnInfo.ReturnValue.ToString());
    }

    /// <summary>
    /// 국세청 등록번호 유효성 체크
    /// </summary>
    private void procCHECKIDN()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      string idn = m_hParamData.GetString("idn").Trim();
      // Unlike procVALIDATEIDN, a blank idn is not rejected here and reaches CheckIdn as an empty
      // string. The reply is written raw, as in procMAKETAXINVOICE.
      procReturnInfo = taxinvoice.CheckIdn(idn);
      doCheckError(ref procReturnInfo);

      HttpContext.Current.Response.Charset = "utf-8";
      HttpContext.Current.Response.AddHeader("Content-Type", "text/xml");
      HttpContext.Current.Response.Write(procReturnInfo.ReturnValue.ToString());
    }

    /// <summary>
    /// 국세청 등록번호 유효성 체크(ASP)
    /// </summary>
    private void procVALIDATEIDN()
    {
      //1. 필수 항목 체크
      List<ParameterValidList> validList = new List<ParameterValidList>();
      validList.Add(new ParameterValidList("idn", "등록번호(idn)는 필수입니다."));
      ProcParameterVaild(validList);

      //실제처리
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      string idn = m_hParamData.GetString("idn").Trim();

      procReturnInfo = taxinvoice.ValidateIdn(idn);
      doCheckError(ref procReturnInfo);

      drabetroHashtable returnHash = procReturnInfo.ReturnValue as drabetroHashtable;
      StringBuilder responseString = new StringBuilder();
      // VARIFY is always read from the result. ExpiryDate is added only when the hashtable holds a
      // non-null value for it.
      responseString.Append("<VARIFY>" + returnHash["VARIFY"].ToString() + "</VARIFY>\n");
      if (returnHash["ExpiryDate"] != null)
        responseString.Append("<ExpiryDate>" + returnHash["ExpiryDate"].ToString() + "</ExpiryDate>\n");

      xmlCmd.sendResponse("OK", "", null, responseString.ToString());
    }
    #endregion
  }
}
