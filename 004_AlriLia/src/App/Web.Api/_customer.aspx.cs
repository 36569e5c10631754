/*
 * Serves the customer API. Page_Load logs the request, loads defaults, creates a clsCustomer over
 * sqlConn and dispatches on the mode; the clsCustomer is disposed in finally if it was created.
 * Each proc method calls one or more clsCustomer methods and passes every ProcReturnInfo through
 * doCheckError before reading ReturnValue. It then replies through xmlCmd.sendResponse with OK,
 * EMPTY or FAIL. An unknown mode sends nothing.
 */
#region "2.4 거래처"
using System;
using System.Data;
using System.Collections;
using System.Text;

using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class _customer : basePage
    {
        /// <summary>
        /// Null until Page_Load creates it; the null check in finally covers a failure before that
        /// point.
        /// </summary>
        clsCustomer customer = null;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                //로그작성
                this.WriteRequestLog("_customer.aspx");
                SetDefaultData();
                customer = new clsCustomer(sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);
                this.doExecuteCommand();
            }
            catch (Exception ex)
            {
                // The exception is rethrown, so the finally block still disposes the customer
                // object.
                throw ex;
            }
            finally
            {
                if (customer != null) customer.DisposeClass();
            }
        }
        #region Method
        /// <summary>
        /// 실행하고자 하는 커맨드를 실행시킨다.
        /// </summary>
        private void doExecuteCommand()
        {
            switch (m_sMODE.Trim().ToUpper())
            {
                // All three list modes share procLIST, which uses the mode again only to choose
                // the table name and the count key.
                case "MULTILIST":
                case "SINGLELIST":
                case "SIMPLELIST":
                    this.procLIST();
                    break;
                case "GETNAME": // 3.5 사업자등록번호, 상호 유사명 조회
                    this.procGETNAME();
                    break;
                case "SELECT":
                    this.procSELECT();
                    break;
                case "INSERT":
                    this.procINSERT();
                    break;
                case "UPDATE":
                    this.procUPDATE();
                    break;
                case "DELETE":
                    this.procDELETE();
                    break;
                default:
                    break;
            }
        }
        private void procLIST()
        {
            ProcReturnInfo result = new ProcReturnInfo();

            ArrayList listData = new ArrayList();

            // The total count is read first and kept as a string, and the list is fetched
            // afterwards with the same m_hParamData.
            result = customer.GetTotalCount(m_hParamData);
            doCheckError(ref result);
            string listCount = result.ReturnValue.ToString();

            result = customer.GetList(m_hParamData);
            doCheckError(ref result);
            DataTable listTable = result.ReturnValue as DataTable;
            // 테이블명 변경
            drabetroHashtable countData = new drabetroHashtable();

            // SIMPLELIST names the table layer_customer with the key customer_total_count;
            // MULTILIST and SINGLELIST use customer and total_count.
            if (m_sMODE.Trim().ToUpper() == "SIMPLELIST")
            {
                listTable.TableName = "layer_customer";
                countData.Add("customer_total_count", listCount);
            }
            else
            {
                listTable.TableName = "customer";
                countData.Add("total_count", listCount);
            }

            // The reply holds the rows first and then the count hashtable.
            listData.Add(listTable);
            listData.Add(countData);
            xmlCmd.sendResponse("OK", "", listData, "");
        }
        /// <summary>
        /// 3.5 사업자등록번호, 상호 유사명 조회
        /// </summary>
        private void procGETNAME()
        {
            ProcReturnInfo result = new ProcReturnInfo();

            ArrayList listData = new ArrayList();

            // firm_name is read through GetReqData rather than m_hParamData.
            result = customer.GetSimilarNames(this.GetReqData("firm_name"));
            doCheckError(ref result);
            DataTable listTable = result.ReturnValue as DataTable;

            // With no matching rows, the reply is EMPTY with no data, and Response.End stops the
            // page.
            if (listTable.Rows.Count <= 0)
            {
                xmlCmd.sendResponse("EMPTY", "", null, "");
                Response.End();
                return;
            }

            //테이블명 변경
            listTable.TableName = "autocomplete";
            listData.Add(listTable);

            xmlCmd.sendResponse("OK", "", listData, "");
        }
        private void procSELECT()
        {
            ProcReturnInfo result = new ProcReturnInfo();

            ArrayList rowData = new ArrayList();

            // The detail is looked up by cid and prefix and returned as a single DataRow.
            result = customer.GetDetail(m_hParamData.GetString("cid"), m_hParamData.GetString("prefix"));
            doCheckError(ref result);
            DataRow rowTable = result.ReturnValue as DataRow;
            rowData.Add(rowTable);

            xmlCmd.sendResponse("OK", "", rowData, "");
        }
        private void procINSERT()
        {
            ProcReturnInfo result = new ProcReturnInfo();
            result = customer.CheckExists(m_hParamData.GetString("regist_no"));
            doCheckError(ref result);
            // Result true means a customer with this regist_no already exists, so the reply is
            // FAIL and nothing is inserted.
            if (result.Result)
            {
                xmlCmd.sendResponse("FAIL", "해당 등록번호와 일치하는 거래처는 이미 등록되어 있습니다.", null, "");
                Response.End();
                return;
            }

            result = customer.Insert(m_hParamData);
            doCheckError(ref result);

            // The ReturnValue of Insert is sent back as the message of the OK reply.
            xmlCmd.sendResponse("OK", result.ReturnValue.ToString(), null, "");
        }
        private void procUPDATE()
        {
            ProcReturnInfo result = new ProcReturnInfo();

            string custId = "";
            string mode = m_hParamData.GetString("cid").Trim();

            // CheckExists runs in both branches, but only the non-APIEX branch uses its
            // ReturnValue, as the id of the customer that holds regist_no.
            result = customer.CheckExists(m_hParamData.GetString("regist_no"));
            doCheckError(ref result);
            // In APIEX mode the literal "APIEX" is passed to Update as the id, and pre_regist_no
            // must not be blank.
            if (mode.ToUpper().Equals("APIEX")) // cid가 "APIEX" 이면 본 거래처에서 수정할 거래처로 이동
            {
                custId = "APIEX";

                string pre_regist_no = m_hParamData.GetString("pre_regist_no").Trim();
                if (pre_regist_no.Length == 0)
                {
                    xmlCmd.sendResponse("FAIL", "APIEX모드의 경우 pre_regist_no 파라메터 값이 필수입니다.", null, "");
                    Response.End();
                    return;
                }
            }
            else
            {
                // Example: the request has cid "C1". If regist_no belongs to "C2", the reply is
                // FAIL. If it belongs to "C1" or to no one, custId is set to the value CheckExists
                // returned.
                if (result.ReturnValue.ToString().Trim() != "" && result.ReturnValue.ToString().Trim() != m_hParamData.GetString("cid").Trim())
                {
                    xmlCmd.sendResponse("FAIL", "해당 등록번호와 일치하는 거래처는 이미 등록되어 있습니다.", null, "");
                    Response.End();
                    return;
                }
                else
                {
                    custId = result.ReturnValue.ToString();
                }
            }
            // The ReturnValue of Update is sent back as the message of the OK reply.
            result = customer.Update(custId, m_hParamData);
            doCheckError(ref result);

            xmlCmd.sendResponse("OK", result.ReturnValue.ToString(), null, "");
        }
        private void procDELETE()
        {
            ProcReturnInfo result = new ProcReturnInfo();

            // Deletes by cid; on success the reply is OK with no message and no data.
            result = customer.Delete(m_hParamData["cid"].ToString());
            doCheckError(ref result);

            xmlCmd.sendResponse("OK", "", null, "");
        }
        #endregion
    }
}
#endregion
