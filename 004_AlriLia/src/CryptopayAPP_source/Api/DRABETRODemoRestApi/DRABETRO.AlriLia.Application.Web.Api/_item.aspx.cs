/*
 * Serves item records over a web request. Page_Load logs the request, loads the request data,
 * builds a clsItem bound to the page's sqlConn, then dispatches on the mode to a list, detail,
 * insert, update or delete handler. Each handler calls clsItem, passes the ProcReturnInfo to
 * doCheckError and replies OK through xmlCmd.sendResponse. Any other exception becomes a FAIL
 * reply carrying its message. The single clsItem instance is shared by every handler for the
 * request and released in the finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// 품목관리
    /// </summary>
    public partial class _item : basePage
    {
        /// <summary>
        /// Created per request in Page_Load and used by every handler. It stays null until then,
        /// which is why the finally block checks it before calling DisposeClass.
        /// </summary>
        private clsItem item;

        protected void Page_Load(object sender, EventArgs e)
        {
            // ThreadAbortException is caught and ignored because Response.End, called by insert
            // and update after a FAIL reply, ends the request by raising it. If the general catch
            // received it, a second reply would be sent.
            try
            {
                WriteRequestLog("_item.aspx");
                SetDefaultData();
                item = new clsItem(sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);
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
                if (item != null) item.DisposeClass();
            }
        }
        private void doExecuteCommand()
        {
            // The mode is trimmed and upper-cased first, so " simplelist" matches SIMPLELIST. An
            // unmatched mode runs no handler, and this method sends no reply.
            switch (m_sMODE.Trim().ToUpper())
            {
                // All three list modes share one handler; only SIMPLELIST changes the table name
                // and the count key inside it.
                case "MULTILIST":
                case "SINGLELIST":
                case "SIMPLELIST":
                    procLIST();
                    break;

                case "SELECT":
                    procSELECT();
                    break;

                case "INSERT":
                    procINSERT();
                    break;

                case "UPDATE":
                    procUPDATE();
                    break;

                case "DELETE":
                    procDELETE();
                    break;
            }
        }
        private void procLIST()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList selected = new ArrayList();
            // Two calls use the same request data: the total count first, kept as a string, then
            // the rows themselves.
            PRInfo = item.GetTotalCount(m_hParamData);
            doCheckError(ref PRInfo);
            string totalcount = PRInfo.ReturnValue.ToString();
            PRInfo = item.GetList(m_hParamData);
            doCheckError(ref PRInfo);
            DataTable tblRecord = PRInfo.ReturnValue as DataTable;
            DRABETRO.CommonLibrary.drabetroHashtable htCount = new DRABETRO.CommonLibrary.drabetroHashtable();
            // SIMPLELIST labels the table layer_item with the count key item_total_count.
            // MULTILIST and SINGLELIST use item and total_count, so clients read different names
            // depending on the mode.
            if (m_sMODE.Trim().ToUpper() == "SIMPLELIST")
            {
                tblRecord.TableName = "layer_item";
                htCount.Add("item_total_count", totalcount);
            }
            else
            {
                tblRecord.TableName = "item";
                htCount.Add("total_count", totalcount);
            }
            // The reply order is fixed: the record table at index 0 and the count hashtable at
            // index 1.
            selected.Add(tblRecord);/* index = 0 */
            selected.Add(htCount); /* index = 1 */
            xmlCmd.sendResponse("OK", "", selected, "");
        }
        private void procSELECT()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList selected = new ArrayList();
            // tid must be present in the request data. The detail comes back as a single DataRow,
            // sent at index 0.
            PRInfo = item.GetDetail(m_hParamData["tid"].ToString());
            doCheckError(ref PRInfo);
            DataRow dr = PRInfo.ReturnValue as DataRow;
            selected.Add(dr);/* index = 0 */
            xmlCmd.sendResponse("OK", "", selected, "");
        }
        private void procINSERT()
        {
            #region 파라미터 체크
            // Item name, detail and price are required; each entry pairs the key with the message
            // to report when it is missing.
            List<ParameterValidList> list = new List<ParameterValidList>();
            list.Add(new ParameterValidList("item", "품목명(item)은 필수입니다."));
            list.Add(new ParameterValidList("detail", "규격(detail)은 필수입니다."));
            list.Add(new ParameterValidList("price", "단가(price)는 필수입니다."));
            ProcParameterVaild(list);
            #endregion
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            #region 중복 체크
            // Name and detail together form the uniqueness key. Result true means a matching item
            // already exists, so the insert is refused.
            PRInfo = item.CheckExists(m_hParamData["item"].ToString(), m_hParamData["detail"].ToString());
            doCheckError(ref PRInfo);
            if (PRInfo.Result)
            {
                xmlCmd.sendResponse("FAIL", "해당 품목(품목명 + 규격)과 일치하는 품목이 이미 등록되어 있습니다.", null, "");
                // Response.End ends the request here, so Insert is never reached for a duplicate.
                Response.End();
                return;
            }
            #endregion
            #region 품목insert 실행
            PRInfo = item.Insert(m_hParamData);
            doCheckError(ref PRInfo);
            #endregion
            // Insert's ReturnValue, as text, is sent as the OK message.
            xmlCmd.sendResponse("OK", PRInfo.ReturnValue.ToString(), null, "");
        }
        private void procUPDATE()
        {
            #region 파라미터 체크
            List<ParameterValidList> list = new List<ParameterValidList>();
            list.Add(new ParameterValidList("item", "품목명(item)은 필수입니다."));
            list.Add(new ParameterValidList("detail", "규격(detail)은 필수입니다."));
            list.Add(new ParameterValidList("price", "단가(price)는 필수입니다."));
            ProcParameterVaild(list);
            #endregion
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            #region 중복 체크
            PRInfo = item.CheckExists(m_hParamData["item"].ToString(), m_hParamData["detail"].ToString());
            doCheckError(ref PRInfo);
            // A conflict is only a match that belongs to another record. With tid 7, a match of
            // "7" (the item itself) or "" (no match) lets the update proceed, while "9" is
            // rejected.
            if (PRInfo.ReturnValue.ToString().Trim() != "" && PRInfo.ReturnValue.ToString().Trim() != m_hParamData["tid"].ToString().Trim())
            {
                xmlCmd.sendResponse("FAIL", "해당 품목(품목명 + 규격)과 일치하는 품목이 이미 등록되어 있습니다.", null, "");
                Response.End();
                return;
            }
            #endregion
            #region 품목UPDATE 실행
            string tid = m_hParamData["tid"].ToString().Trim();
            // Update receives the trimmed tid separately from the full request data.
            PRInfo = item.Update(tid, m_hParamData);
            doCheckError(ref PRInfo);
            #endregion
            xmlCmd.sendResponse("OK", PRInfo.ReturnValue.ToString(), null, "");
        }
        private void procDELETE()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            // Delete runs with no existence or parameter check of its own, and the OK reply
            // carries no data.
            PRInfo = item.Delete(m_hParamData["tid"].ToString());
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", "", null, "");
        }
    }
}
