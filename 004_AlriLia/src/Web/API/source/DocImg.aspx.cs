/*
 * Renders the image of the document whose access key arrives as acckey. Page_Load reads the
 * request options and builds a clsDocument from the individual settings. It loads the document
 * fields and item list, optionally cuts the item list to limitrow entries, and loads the sender's
 * firm info. doc_gubn then picks one of four image builders. A missing acckey, an error result or
 * any exception ends the page silently, and the document is disposed in finally.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public partial class DocImg : basePage
  {
    /// <summary>
    /// Raw request values held as strings for the image builders; only print and color are given
    /// defaults.
    /// </summary>
    string m_sAccKey = string.Empty;
    string m_sColor = string.Empty;
    string m_sPage = string.Empty;
    string m_sPrint = string.Empty;
    string m_limitrow = string.Empty;
    private clsDocument document = null;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        m_sAccKey = GetReqData("acckey").Trim();
        m_sColor = GetReqData("color").Trim();
        m_sPage = GetReqData("page").Trim();
        m_sPrint = GetReqData("print").Trim();

        // A failure while reading limitrow leaves it empty, which turns off the truncation below.
        try
        {
          m_limitrow = GetReqData("limitrow").Trim();
        }
        catch
        {
          m_limitrow = "";
        }

        
        // A missing print flag is passed to the builders as "0".
        if (m_sPrint == "")
        {
          m_sPrint = "0";
        }

        // With no access key nothing is loaded, and finally finds document still null.
        if (m_sAccKey == "")
        {
          return;
        }

        // Unlike the other pages, this class is built from individual master-database, mail, path
        // and timeout settings rather than from sqlConn.
        document = new clsDocument
                                (
                                  this.Settings.MasterDbHost,
                                  this.Settings.MasterDbPort,
                                  this.Settings.MasterDbUser,
                                  this.Settings.MasterDbPwd,
                                  this.Settings.MasterDbName,
                                  this.Settings.SiteUrl,
                                  this.Settings.NtsId,
                                  this.Settings.NtsAgentUrl,
                                  this.Settings.TaxTmpImgPath,
                                  this.Settings.IsWritingEventLog,
                                  this.Settings.MailTemplatePath,
                                  this.Settings.UserDbTimeout,
                                  this.Settings.SmtpHost,
                                  this.Settings.SmtpUserName,
                                  this.Settings.SmtpUserPwd,
                                  this.Settings.LogFilePath,
                                  this.Settings.CreateTableScriptFile,
                                  this.Settings.SpScriptFilePath,
                                  this.Settings.DbSelectYn,
                                  this.Settings.DbSelectId,
                                  this.Settings.MailAgentUrl,
                                  this.Settings.DbCommandTimeout
                                );


        ProcReturnInfo pci = document.GetDocInfoByAccKey(m_sAccKey);
        try
        {
          // Keeps the first limitrow items. With 7 items and limitrow 3, the loop removes index 3
          // four times, leaving 3 items. Because 7 is more than 5, the third item's rmk becomes "외
          // 4건" with the dropped count. A non-numeric or out-of-range limit throws into the empty
          // catch; for 0, the items are already gone when the remark write fails.
          if (m_limitrow != "")
          {
            int row_int = Convert.ToInt32(m_limitrow);
            int totalCount = pci.lstReturnValue.Count;
            for (int i = 0; i < totalCount; i++)
            {
              if (i >= row_int)
              {
                pci.lstReturnValue.Remove(pci.lstReturnValue[row_int]);
              }
            }
            if (totalCount > 5)
            {
              pci.lstReturnValue[row_int - 1]["rmk"] = "외 " + (totalCount - row_int).ToString() + "건";
            }
          }
        }
        catch
        {
        }

        // The error flag is tested only after the truncation, whose failures the empty catch
        // hides.
        if (pci.IsError) return;

        Dictionary<string, string> dicDocInfo = pci.dicReturnValue;
        List<Dictionary<string, string>> lstDocItemInfo = pci.lstReturnValue;

        // The second lookup by the same key supplies the sender firm data for the image.
        pci = document.GetSenderInfo_AccKey(m_sAccKey);
        if (pci.IsError) return;

        Dictionary<string, string> dicFirmInfo = pci.ReturnValue as Dictionary<string, string>;

        // Any color other than "red", including blank, becomes "blue".
        if (m_sColor != "red")
        {
          m_sColor = "blue";
        }

        // doc_gubn 1 builds a tax bill, 2 a bill, 4 a detail image with the page value, and 3 a
        // slip without the item list. Any other value draws nothing.
        string sDocGubn = dicDocInfo["doc_gubn"].Trim();
        if (sDocGubn == "1")
        {
          // The stamp_value of the document record is trimmed and passed with the color and print
          // flag.
          document.MakeTaxbillImg
            (
              dicDocInfo,
              lstDocItemInfo,
              dicFirmInfo,
              dicDocInfo["stamp_value"].Trim(),
              m_sColor,
              m_sPrint
            );
        }
        else if (sDocGubn == "2")
        {
          document.MakeBillImg
            (
              dicDocInfo,
              lstDocItemInfo,
              dicFirmInfo,
              dicDocInfo["stamp_value"].Trim(),
              m_sColor,
              m_sPrint
            );
        }
        else if (sDocGubn == "4")
        {
          // Only the detail image receives m_sPage.
          document.MakeDetailImg
            (
              dicDocInfo,
              lstDocItemInfo,
              dicFirmInfo,
              dicDocInfo["stamp_value"].Trim(),
              m_sColor,
              m_sPage,
              m_sPrint
            );
        }
        else if (sDocGubn == "3")
        {
          document.MakeSlipImg
            (
              dicDocInfo,
              dicFirmInfo,
              dicDocInfo["stamp_value"].Trim(),
              m_sColor,
              m_sPrint
            );
        }
      }
      catch { return; }
      finally
      {
        // Runs on every exit, including the early returns, so the class is released once it
        // exists.
        if (document != null)
          document.DisposeClass();
      }
    }
  }
}
