/*
 * Handles member accounts: login, listing, registration, update, detail lookup, existence check
 * and closing, chosen by the request mode. Page_Load logs the request, loads request data with
 * SetMasterDefaultData and runs doCheckMasterAuth on auth before anything else. It then creates a
 * clsMember on the page's sqlConn, which every handler shares and the finally block disposes.
 * Handlers read values from m_hParamData, call clsMember, pass the ProcReturnInfo to doCheckError
 * and reply through xmlCmd.sendResponse. Rule violations answer FAIL and end the request with
 * Response.End, whose ThreadAbortException Page_Load catches and ignores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// 회원정보
    /// </summary>
    public partial class _member : basePage
    {
        /// <summary>
        /// Null until Page_Load constructs it. The finally block checks for null, so a failure in
        /// logging, data loading or auth does not raise a second error while disposing.
        /// </summary>
        private clsMember member;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                WriteRequestLog("_member.aspx");
                SetMasterDefaultData();
                // Auth runs before clsMember is created. An exception here skips every handler and
                // becomes a FAIL reply with nothing to dispose.
                doCheckMasterAuth(ref auth);
                member = new clsMember(sqlConn, Settings.IsWritingEventLog, Settings.LogFilePath, Settings.DbCommandTimeout);
                doExecuteCommand();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                xmlCmd.sendResponse("FAIL", ex.Message, null, null);
            }
            finally
            {
                if (member != null) member.DisposeClass();
            }
        }

        private void doExecuteCommand()
        {
            // The mode is trimmed and upper-cased. Any mode not listed does nothing here, so this
            // method writes no reply.
            switch (m_sMODE.Trim().ToUpper())
            {
                case "LOGIN":
                    procLogin();
                    break;
                case "MULTILIST":
                case "SINGLELIST":
                case "SIMPLELIST":
                    procLIST();
                    break;
                case "INSERT":
                    procINSERT();
                    break;
                case "UPDATE":
                    procUPDATE();
                    break;
                case "SELECT":
                    procSELECT();
                    break;
                case "CHECKEXISTS":
                    procCHECKEXISTS();
                    break;
                case "CLOSEMEMBER":
                    ProcCloseMember();
                    break;
            }
        }
        private void procLogin()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList selected = new ArrayList();            
            // Id and password are read with GetString and passed to ProcLogin. The matching member
            // comes back as one DataRow at index 0.
            PRInfo = member.ProcLogin(m_hParamData.GetString("mem_id"), m_hParamData.GetString("mem_pwd"));
            doCheckError(ref PRInfo);
            DataRow dr = PRInfo.ReturnValue as DataRow;
            selected.Add(dr);/* index = 0 */
            xmlCmd.sendResponse("OK", "", selected, "");
        }
        private void procLIST()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList selected = new ArrayList();
            // The count is fetched first, then the rows, both from the same request data. The
            // table is always named member, and the count key is total_count whichever list mode
            // was requested.
            PRInfo = member.GetTotalCount(m_hParamData);
            doCheckError(ref PRInfo);
            string totalcount = PRInfo.ReturnValue.ToString();
            PRInfo = member.GetList(m_hParamData);
            doCheckError(ref PRInfo);
            DataTable tblRecord = PRInfo.ReturnValue as DataTable;
            tblRecord.TableName = "member";
            DRABETRO.CommonLibrary.drabetroHashtable htCount = new DRABETRO.CommonLibrary.drabetroHashtable();
            htCount.Add("total_count", totalcount);
            selected.Add(tblRecord);/* index = 0 */
            selected.Add(htCount);  /* index = 1 */
            xmlCmd.sendResponse("OK", "", selected, "");
        }
        private void procINSERT()
        {
            #region 파라미터 체크
            List<ParameterValidList> list = new List<ParameterValidList>();
            // Id, password and business number are all required before any duplicate check runs.
            list.Add(new ParameterValidList("mem_id", "회원 아이디(mem_id)는 필수입니다."));
            list.Add(new ParameterValidList("mem_pwd", "회원 패스워드(mem_pwd)는 필수입니다."));
            list.Add(new ParameterValidList("mem_saup_no", "회원 사업자번호(mem_saup_no)는 필수입니다."));
            ProcParameterVaild(list);
            #endregion
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            #region 중복 체크
            // Two uniqueness rules apply in order: the id must be new, then the business number
            // must not belong to an active member. Whichever fails first decides the FAIL message.
            PRInfo = member.CheckExists(m_hParamData.GetString("mem_id"));
            doCheckError(ref PRInfo);
            if (PRInfo.Result == true)
            {
                xmlCmd.sendResponse("FAIL", "해당 회원ID는 이미 등록되어 있습니다.", null, "");
                Response.End();
                return;
            }
            PRInfo = member.CheckActiveSaupNo(m_hParamData.GetString("mem_saup_no"));
            doCheckError(ref PRInfo);
            if (PRInfo.Result == true)
            {
                xmlCmd.sendResponse("FAIL", "해당 회원 사업자번호는 이미 회원으로 등록되어 있습니다.", null, "");
                Response.End();
                return;
            }
            #endregion
            #region 회원insert 실행
            PRInfo = member.Insert(m_hParamData);
            doCheckError(ref PRInfo);
            #endregion
            // The new mem_no from Insert is returned inside a hashtable at index 0, not as the
            // message.
            drabetroHashtable htReturn = new drabetroHashtable();
            htReturn.Add("mem_no", PRInfo.ReturnValue.ToString());
            ArrayList arrlist = new ArrayList();
            arrlist.Add(htReturn);
            xmlCmd.sendResponse("OK", "", arrlist, "");
        }
        private void procUPDATE()
        {
            #region 파라미터 체크
            List<ParameterValidList> list = new List<ParameterValidList>();
            // Update needs both mem_no and mem_id.
            list.Add(new ParameterValidList("mem_no", "회원 번호(mem_no)는 필수입니다."));
            list.Add(new ParameterValidList("mem_id", "회원 아이디(mem_id)는 필수입니다."));
            ProcParameterVaild(list);
            #endregion
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            #region 존재 체크
            // This is the opposite of insert: the id must already exist, so Result false refuses
            // the update before Update runs.
            PRInfo = member.CheckExists(m_hParamData.GetString("mem_id"));
            doCheckError(ref PRInfo);
            if (PRInfo.Result == false)
            {
                xmlCmd.sendResponse("FAIL", "회원ID 에 해당하는 회원이 없습니다.", null, "");
                Response.End();
                return;
            }
            #endregion
            #region 회원UPDATE 실행
            PRInfo = member.Update(m_hParamData);
            doCheckError(ref PRInfo);
            #endregion
            // The reply has the same shape as insert: mem_no from Update's ReturnValue in a
            // hashtable at index 0.
            drabetroHashtable htReturn = new drabetroHashtable();
            htReturn.Add("mem_no", PRInfo.ReturnValue.ToString());
            ArrayList arrlist = new ArrayList();
            arrlist.Add(htReturn);
            xmlCmd.sendResponse("OK", "", arrlist, "");
        }
        private void procSELECT()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList selected = new ArrayList();
            // mem_no selects the member, and its detail is sent as one DataRow at index 0.
            PRInfo = member.GetDetail(m_hParamData["mem_no"].ToString());
            doCheckError(ref PRInfo);
            DataRow dr = PRInfo.ReturnValue as DataRow;
            selected.Add(dr);/* index = 0 */
            xmlCmd.sendResponse("OK", "", selected, "");
        }
        private void procCHECKEXISTS()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            // Refuses nothing; the CheckExists ReturnValue is sent as the OK message text, so
            // callers can test an id before registering.
            PRInfo = member.CheckExists(m_hParamData.GetString("mem_id"));
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnValue.ToString(), null, "");
        }
        private void ProcCloseMember()
        {
            #region 파라미터 체크
            // Closing needs the id, the password and the IP of the requester. CloseMember gets the
            // full request data, and its ReturnValue is sent as the message.
            List<ParameterValidList> list = new List<ParameterValidList>();
            list.Add(new ParameterValidList("mem_id", "회원 아이디(mem_id)는 필수입니다."));
            list.Add(new ParameterValidList("mem_pwd", "회원 패스워드(mem_pwd)는 필수입니다."));
            list.Add(new ParameterValidList("pclose_ip", "회원탈퇴 요청측 IP는 필수입니다."));
            ProcParameterVaild(list);
            #endregion
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = member.CloseMember(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnValue.ToString(), null, "");
        }
    }
}
