/*
 * Answers simple lookups chosen by the method value, compared after ToLower.
 * getconfig_servicedomain writes the ServiceDomain setting as plain text; any other value throws
 * and is returned as FAIL with an empty list. It logs the request and creates its own XmlCmd
 * instead of calling SetDefaultData.
 */
using System;
using System.Collections;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public partial class GetRequest : basePage
  {
    protected void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        WriteRequestLog("_GetRequest.aspx");
        // Created before dispatch so the catch block can send its FAIL response through it.
        xmlCmd = new XmlCmd();
        doExecuteCommand();
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
      {
        ArrayList rVal = new ArrayList();
        xmlCmd.sendResponse("FAIL", ex.Message, rVal, "");
      }
    }

    #region doExecuteCommand
    private void doExecuteCommand()
    {
      string sMethod = GetReqData("method").ToLower();

      switch (sMethod)
      {
        case "getconfig_servicedomain":
          System.Web.HttpContext.Current.Response.Write(this.Settings.ServiceDomain);
          return;
        default:
          throw new Exception("method 파라미터가 지정되지 않았거나 알 수 없는 값입니다.");
      }
    }
    #endregion    
  }
}
