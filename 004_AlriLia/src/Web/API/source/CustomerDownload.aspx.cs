/*
 * Exports the customer list as an HTML table sent with an Excel content type, so the browser
 * downloads it as a spreadsheet. Page_Load calls SetDefaultData, creates a clsCustomer on sqlConn,
 * and then runs procCUSTOMERDOWNLOAD. That method reads the list, runs one detail query per listed
 * cid, and writes one table row per customer. Exceptions become a FAIL response through xmlCmd,
 * while the ThreadAbortException raised by Response.End is swallowed. The customer object is
 * disposed in finally on every path.
 */
using System;
using System.Data;
using System.Text;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public partial class CustomerDownload : basePage
  {
    private clsCustomer customer;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        // Runs before the customer class is built and before m_hParamData is read in
        // procCUSTOMERDOWNLOAD.
        SetDefaultData();

        customer = new clsCustomer(sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);

        // A successful download ends in Response.End, which aborts the thread; the empty catch
        // below keeps that abort from being reported as a failure.
        doExecuteCommand();
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
      {
        // Any other exception is sent back as FAIL with its message instead of a file, including
        // the empty-list exception thrown during the export.
        xmlCmd.sendResponse("FAIL", ex.Message);
      }
      finally
      {
        // The class is created inside the try, so it can still be null here if SetDefaultData
        // throws.
        if (customer != null) customer.DisposeClass();
      }
    }

    #region doExecuteCommand
    private void doExecuteCommand()
    {
      procCUSTOMERDOWNLOAD();
    }
    #endregion

    #region 거래처 리스트 다운로드
    private void procCUSTOMERDOWNLOAD()
    {
      ProcReturnInfo procReturnInfo = new ProcReturnInfo();

      // The whole request parameter table is passed to the list query, but only its cid column is
      // used below.
      procReturnInfo = customer.GetList(m_hParamData);
      doCheckError(ref procReturnInfo);

      DataTable dtResult = procReturnInfo.ReturnValue as DataTable;

      // An empty list is treated as an error, so the client gets a FAIL message rather than a
      // spreadsheet with only headers.
      if (dtResult.Rows.Count <= 0)
      {
        throw new Exception("거래처 정보가 존재하지 않습니다.");
      }

      StringBuilder sb = new StringBuilder();

      // The Office namespaces let Excel read the HTML as a sheet, and they declare the x prefix
      // used by the x:str cells.
      sb.Append("<html xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns=\"http://www.w3.org/TR/REC-html40\"> ");
      sb.Append("<table border=\"1\">");
      sb.Append("\t<tr align=\"center\" height=\"20\">");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">상호(법인명)</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">성명(대표자)</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"150\">사업자등록번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">업태</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">종목</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"100\">우편번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"400\">주소</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">담당자1 이름</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">담당자1 전화번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"150\">담당자1 휴대폰번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">담당자1 이메일</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">담당자2 이름</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"120\">담당자2 전화번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"150\">담당자2 휴대폰번호</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">담당자2 이메일</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"200\">시스템 이메일</td>");
      sb.Append("\t\t<td style=\"background-color:#D4D0C8\" width=\"300\">비고</td>");
      sb.Append("\t</tr>");
      string cID;
      ProcReturnInfo pci;
      DataRow dr;
      // Each listed customer costs one more GetDetail query. Ten customers therefore mean eleven
      // database calls in total.
      foreach (DataRow dtRow in dtResult.Rows)
      {

        cID = dtRow["cid"].ToString();

        pci = new ProcReturnInfo();
        // The row written out comes from the detail lookup, not from the list row.
        pci = customer.GetDetail(cID, string.Empty);
        this.doCheckError(ref pci);

        dr = pci.ReturnValue as DataRow;

        sb.Append("\t<tr align=\"center\" height=\"20\">");
        // x:str makes Excel keep each value as text, so registration numbers, zip codes and phone
        // numbers keep their leading zeros. The cells must stay in the same order as the seventeen
        // header cells above.
        sb.Append("\t\t<td x:str>" + dr["firm_name"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["owner_name"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["regist_no"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["upte"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["jongmok"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["zip_no"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["addr"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_name"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_tel"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_htel"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_email"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_name2"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_tel2"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_htel2"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["mng_email2"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["taxasp_email"].ToString() + "</td>");
        sb.Append("\t\t<td x:str>" + dr["rmk"].ToString() + "</td>");
        sb.Append("\t</tr>");
      }

      sb.Append("</table>");

      // Clear drops anything already buffered, so the body holds only the table.
      Response.Clear();
      // The file name is Customer_ followed by the current time in the format yyyyMMddHHss.
      Response.AddHeader("content-disposition", "download;filename=Customer_" + System.DateTime.Now.ToString("yyyyMMddHHss") + ".xls");
      Response.ContentType = "application/vnd.ms-excel";
      Response.Write(sb.ToString());
      // Ends the page by throwing ThreadAbortException, which Page_Load catches and ignores.
      Response.End();
    }
    #endregion
  }
}
