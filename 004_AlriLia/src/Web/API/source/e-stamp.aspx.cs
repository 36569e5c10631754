/*
 * Writes a stamp image as GIF bytes. A non-blank stamp parameter is Base64-decoded and written
 * directly. Otherwise, stamp_id from the request is used, or clsStamp supplies an id when stamp_id
 * is blank; that stamp's Base64 image is then loaded and written. Page_Load has no catch block,
 * unlike the other pages here.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public partial class e_stamp : basePage
  {
    clsStamp stamp;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      SetDefaultData(false/*인증하지 않는다*/);

      stamp = new clsStamp(sqlConn, this.Settings.IsWritingEventLog, this.Settings.DbCommandTimeout);

      BindStampImage();
    }

    private void BindStampImage()
    {
      Byte[] data;
      // Inline stamp data skips the database, although the stamp class has already been built.
      if (m_hParamData.GetString("stamp").Trim() != "")
      {
        data = StringLib.Base64DecodeToByteArray(m_hParamData.GetString("stamp").Trim());
        Response.ContentType = "IMAGE/GIF";
        Response.BinaryWrite(data);
        return;
      }
      else
      {
        ProcReturnInfo taskResult = new ProcReturnInfo();
        String stamp_id = "";
        if (m_hParamData.GetString("stamp_id").Trim() == "")
        {
          taskResult = stamp.GetStampId();
          if (taskResult.IsError || !taskResult.Result)
          {
            // Response.End throws, so the ReturnValue below is never read after a failed lookup,
            // and the response carries no image.
            Response.End();
          }
          stamp_id = taskResult.ReturnValue.ToString();
        }
        else
        {
          stamp_id = m_hParamData.GetString("stamp_id").Trim();
        }
        taskResult = stamp.GetStamp(stamp_id);
        if (taskResult.IsError || !taskResult.Result)
        {
          Response.End();
        }
        string sStampImage = taskResult.ReturnValue.ToString();
        Response.ContentType = "IMAGE/GIF";
        // The stored image is Base64 text, decoded to bytes before writing.
        Response.BinaryWrite(StringLib.Base64DecodeToByteArray(sStampImage));
      }
    }
  }
}
