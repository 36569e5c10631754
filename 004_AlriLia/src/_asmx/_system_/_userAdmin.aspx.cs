/*
 * Manages user accounts. Page_Load logs the request, calls SetMasterDefaultData (where _statistics
 * and _taxinvoice call SetDefaultData), builds a clsUserAdmin on sqlConn, and dispatches by mode
 * to list, detail, insert, update, delete and department or employee lookups. Insert, update and
 * delete first run guard queries: a duplicate check, protection of a user whose user_mng_gubn is
 * "0", and an authority count. Each answers FAIL before the change call when its guard trips.
 * Exceptions other than a thread abort become FAIL with the exception text, and the object is
 * disposed in finally.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public class _userAdmin : basePage
	{ 
    private clsUserAdmin userAdmin;
		
    protected void Page_Load(object sender, System.EventArgs e)
		{
      try
			{
        WriteRequestLog("_userAdmin.aspx");
        SetMasterDefaultData();

        userAdmin = new clsUserAdmin(sqlConn, this.Settings.IsWritingEventLog, this.Settings.DbCommandTimeout);
        doExecuteCommand();
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
			{
        xmlCmd.sendResponse("FAIL", ex.Message, null , null); 
      }
      finally
      {
        if (userAdmin != null) userAdmin.DisposeClass();
      }

    }

    #region [화면 기능 수행 Method]

    /// <summary>
    /// 명령어별로 수행 로직 분리
    /// </summary>
    private void doExecuteCommand()
    {
      // Mode matching ignores case and surrounding spaces. An unknown mode sends no reply.
      switch(m_sMODE.Trim().ToUpper())
      {
        // Base Function
        case "SELECT":        procSELECT();        break;
        case "SELECTDETAIL":  procSELECTDETAIL();  break;
        case "INSERT":        procINSERT();        break;
        case "UPDATE":        procUPDATE();        break;
        case "DELETE":        procDELETE();        break;

        // Extend Function
        case "GETDEPT":       procGETDEPT();        break;
        case "GETUSER":       procGETUSER();        break;
        default: break;
      }
    }

    /// <summary>
    /// 사용자 리스트 가져오기
    /// </summary>
    private void procSELECT()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      // The total count is fetched with the same filter map before the rows are, and its string
      // form is sent alongside them.
      procReturnInfo = userAdmin.GetTotalCount(m_hParamData);
      doCheckError(ref procReturnInfo);
      string totalCount = procReturnInfo.ReturnValue.ToString();

      bool etc_info = false;
      // Only the exact string "1" turns etc_info on; " 1" or "true" leave it off.
      if (m_hParamData.GetString("etc_info") == "1") {
          etc_info = true;
      }
      procReturnInfo = userAdmin.Select(m_hParamData, etc_info);
      doCheckError(ref procReturnInfo);

      DataTable returnTable = procReturnInfo.ReturnValue as DataTable; // as : object 타입

      drabetroHashtable hash = new drabetroHashtable();
      if (m_sMODE.Trim().ToUpper() == "SIMPLELIST")
      {
        returnTable.TableName = "layer_useradmin";
        hash.Add("customer_total_count", totalCount);
      }
      else
      {
        returnTable.TableName = "useradmin";
        hash.Add("total_count", totalCount);
      }

      // The reply list carries the table first, then the hashtable holding the count.
      sendXmlList.Add(returnTable);
      sendXmlList.Add(hash);

      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }

    /// <summary>
    /// 사용자 상세 Row 가져오기
    /// </summary>
    private void procSELECTDETAIL()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      // Looks up one user by sid and sends the DataRow itself as the only list item.
      procReturnInfo = userAdmin.SelectDetail(m_hParamData.GetString("sid"));
      doCheckError(ref procReturnInfo);

      DataRow returnRow = procReturnInfo.ReturnValue as DataRow; // as : object 타입

      sendXmlList.Add(returnRow);
      
      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    /// <summary>
    /// 사용자 Row 저장하기
    /// </summary>
    private void procINSERT()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // 이미 등록된 사용자인지 체크
      procReturnInfo = userAdmin.CheckExists(m_hParamData.GetString("sinch_no"), m_hParamData.GetString("user_mng_id"));
      doCheckError(ref procReturnInfo);
      // Here Result being true means a user with this sinch_no and user_mng_id is already
      // registered.
      if (procReturnInfo.Result) // true:중복됨 
      {
        xmlCmd.sendResponse("FAIL", "해당 정보와 중복되는 일치하는 사용자는 이미 등록되어 있습니다.", null, "");
        // Response.End aborts the thread, and Page_Load swallows that ThreadAbortException. The
        // FAIL already sent is therefore the only reply, and Insert is never reached.
        Response.End();
        return;
      }
      // 처리하되 추가해주기
      procReturnInfo = userAdmin.Insert(m_hParamData);
      doCheckError(ref procReturnInfo);

      // The value returned by Insert is sent back as the message text.
      xmlCmd.sendResponse("OK", procReturnInfo.ReturnValue.ToString(), null, "");
    }
    /// <summary>
    /// 사용자 Row 수정하기
    /// </summary>
    private void procUPDATE()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // 사내에 사용자 정보가 존재하는지 체크하기 
      procReturnInfo = userAdmin.CheckExists(m_hParamData.GetString("sinch_no"), m_hParamData.GetString("user_mng_id"));
      doCheckError(ref procReturnInfo);

      // CheckExists is read differently from procINSERT: here ReturnValue is a pair holding the
      // user's sid and current user_mng_gubn. The update runs only when both are non-null;
      // otherwise FAIL is sent.
      string[] returnValues = procReturnInfo.ReturnValue as string[];

      if (returnValues[0] != null && returnValues[1] != null)
      {
        string currrentSid = returnValues[0];
        string currrentMngGubn = returnValues[1];

        // 현재 관리자 갯수그룹 체크
        procReturnInfo = userAdmin.CheckMngCount(currrentSid);
        doCheckError(ref procReturnInfo);
        string currentCountKey = procReturnInfo.ReturnValue.ToString();

        // 현재 소지권한 갯수그룹 체크
        procReturnInfo = userAdmin.CheckMnggubn(m_hParamData.GetString("sinch_no"), m_hParamData.GetString("user_mng_id"));
        doCheckError(ref procReturnInfo);
          // 최초 사용자의 권한을 임의 변경을 시도하고 있음
          if (currrentMngGubn == "0" &&
              m_hParamData.GetString("user_mng_gubn")!=null &&
              m_hParamData.GetString("user_mng_gubn").Trim() != "1")
          {
            xmlCmd.sendResponse("FAIL", "최초 등록 관리자의 권한은 변경할 수 없습니다.", null, null);
            return;
          }
          else if (currrentMngGubn == "0" &&
                   m_hParamData.GetString("user_mng_gubn").Trim() == "1")
            m_hParamData["user_mng_gubn"] = "0";   // 최초는 무조건 권한자로 강제변경

        // 사용자 정보 수정하기
        procReturnInfo = userAdmin.Update(currrentSid, m_hParamData);
        doCheckError(ref procReturnInfo);

        xmlCmd.sendResponse("OK", procReturnInfo.ReturnValue.ToString(), null, "");
      }
      else
        xmlCmd.sendResponse("FAIL", "존재하지 않는 사용자입니다.", null, "");
    }
    /// <summary>
    /// 사용자 Row 삭제하기
    /// </summary>
    private void procDELETE()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // 최초사용자는 삭제불가
      procReturnInfo = userAdmin.CheckUserAuthority(m_hParamData["sid"].ToString());
      doCheckError(ref procReturnInfo);

      string checkResult = procReturnInfo.ReturnValue.ToString();
      // CheckUserAuthority returns a number: 1 or more blocks deletion and 0 lets it go ahead. A
      // non-numeric value makes int.Parse throw, and Page_Load reports that as FAIL.
      if (int.Parse(checkResult) >= 1)
      {
        xmlCmd.sendResponse("FAIL", "최초 설정 관리자는 삭제가 불가합니다.", null, null);
        return;
      }

      // 사용자 삭제하기
      procReturnInfo = userAdmin.Delete(m_hParamData["sid"].ToString());
      doCheckError(ref procReturnInfo);

      xmlCmd.sendResponse("OK", "", null, "");
    }
    /// <summary>
    /// 부서 정보 Row 가져오기
    /// </summary>
    private void procGETDEPT()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      // Departments for the sinch_no come back as a table, which is renamed "GetDept" before
      // sending.
      procReturnInfo = userAdmin.GetDept(m_hParamData.GetString("sinch_no"));
      doCheckError(ref procReturnInfo);

      DataTable result = procReturnInfo.ReturnValue as DataTable; // as : object 타입
      result.TableName = "GetDept";
      sendXmlList.Add(result);
      
      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    
    /// <summary>
    /// 사원 정보 Row 가져오기
    /// </summary>
    private void procGETUSER()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();
      ArrayList sendXmlList = new ArrayList();

      // Employees are filtered by sinch_no and mng_dept, and the table is renamed "GetUser".
      procReturnInfo = userAdmin.GetUser(m_hParamData.GetString("sinch_no"), m_hParamData.GetString("mng_dept"));
      doCheckError(ref procReturnInfo);

      DataTable result = procReturnInfo.ReturnValue as DataTable; // as : object 타입
      result.TableName = "GetUser";
      sendXmlList.Add(result);
      
      xmlCmd.sendResponse("OK", "", sendXmlList, "");
    }
    #endregion
  }
}
