/*
 * Handles seal-image requests on one page. Page_Load logs the request, loads GET and POST values
 * into m_hParamData through SetDefaultData, builds a clsStamp on the shared connection and
 * dispatches on MODE. Its finally block calls DisposeClass once the object exists. Three MODE
 * values return a stored image id, return an image as base64, or delete the image, each as an XML
 * reply. Any other MODE, including an empty one, is handled as a multipart upload of a file field
 * named stamp. That path answers with a go-back page on error, or a redirect to gourl on success.
 */
using System;
using System.Collections;
using System.Web;

using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.CommonLibrary;


namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// 전산직불 인감이미지 등록 
    /// </summary>
    public class _stamp : basePage
    {
        private clsStamp stamp;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                //로그를 남기는 함수-기타:로그기록(세로)에 남는다 (삭제 금지)
                WriteRequestLog("_stamp.aspx");
                

                //0.SetDefaultData() 를 호출한다.(GET,POST방식으로 넘어오는 값을 m_hParamData에 담는 함수)
                SetDefaultData();

                // If an exception is thrown before this line, stamp stays null and the finally
                // block skips disposal.
                stamp = new clsStamp(
                                sqlConn,
                                Settings.IsWritingEventLog,
                                Settings.DbCommandTimeout
                                );

                //0.1 doExecuteCommand메서드들 호출 - GET,POST방식 MODE값에 따라서 서비스 호출
                doExecuteCommand();

            }
            catch (System.Threading.ThreadAbortException)
            {
                //Server.Transfer를 호출 하면 오류가 발생하는것을 대비한 처리
            }
            catch (System.Exception ex)
            {
                xmlCmd.sendResponse("FAIL", ex.Message, null, null);
            }
            finally
            {
                // The finally block also runs when Response.End aborts the thread, so the clsStamp
                // is released on those paths too.
                if (this.stamp != null) { this.stamp.DisposeClass(); }

            }
        }

        #region doExecuteCommand
        private void doExecuteCommand()
        {
            //함수명을 이런식으로 처리
            switch (m_sMODE.Trim().ToUpper())
            {
                case "GETSTAMPID":
                    GetStampId();
                    break;
                case "GETSTAMP":
                    GetStamp();
                    break;
                case "DELSTAMP":
                    DelStamp();
                    break;
                // An unknown or missing MODE falls to the upload path rather than failing.
                default:
                    StampFileUpload();
                    break;
            }
        }
        #endregion

        #region 사용자 인감 저장경로 id리스트 return
        private void GetStampId()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            ArrayList arStampId = new ArrayList();
            p = stamp.GetStampId();
            doCheckError(ref p);

            // The single id is wrapped as one row keyed stamp_id, so xmlCmd can send it as list
            // data.
            string stampId = p.ReturnValue.ToString();
            drabetroHashtable resultHash = new drabetroHashtable();
            resultHash.Add("stamp_id", stampId);
            arStampId.Add(resultHash);

            xmlCmd.sendResponse("OK", "", arStampId, "");
        }//end GetStampId()
        #endregion

        #region 사용자 인감 base64 return
        private void GetStamp()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            ArrayList arStampFile = new ArrayList();  // 인감파일리턴

            p = stamp.GetStamp(m_hParamData.GetString("stamp_id"));
            doCheckError(ref p);

            string stampString = p.ReturnValue.ToString();

            drabetroHashtable resultHash = new drabetroHashtable();
            // stamp_id is echoed from the request, not read from the result.
            resultHash.Add("stamp_id", m_hParamData.GetString("stamp_id"));
            resultHash.Add("stamp_base64", stampString);
            arStampFile.Add(resultHash);

            xmlCmd.sendResponse("OK", "", arStampFile, "");
        }//end GetStamp()
        #endregion

        #region 사용자 인감 삭제
        private void DelStamp()
        {
            ProcReturnInfo p = new ProcReturnInfo();

            // Delete takes no request values.
            p = stamp.Delete();

            doCheckError(ref p);

            xmlCmd.sendResponse("OK", "", null, "");
        }//end DelStamp()
        #endregion 사용자 인감 saup_no에 해당하는 tbsaupmst_tax_seal 값 NULL처리(삭제)


        #region StampFileUpload : 인감파일(gif)를 가져와 파일시스템에 저장하고 DB에 IMAGEKEY값을 저장한다.
        private void StampFileUpload()
        {
            if (Request.Files.Count > 0)
            {
                foreach (string file in Request.Files.AllKeys)
                {
                    // Only a field named stamp is uploaded, compared after trimming and lowering;
                    // other fields are ignored.
                    if (file.Trim().ToLower() == "stamp")
                    {
                        ProcReturnInfo p = stamp.Upload(Request.Files[file]);

                        if (p.IsError)
                        {
                            // On failure GoBack gets the message and -1, then Response.End stops
                            // the request.
                            function.GoBack(p.ReturnMessage, -1);
                            Response.End();
                            return;
                        }
                        else
                        {
                            // With a blank gourl nothing is written after a successful upload, and
                            // the loop goes on to the next field.
                            if (m_hParamData.GetString("gourl").Trim() != "")
                            {
                                // Passing false keeps Redirect from ending the request by itself,
                                // so the Response.End on the next line does that.
                                Response.Redirect(m_hParamData.GetString("gourl"), false);
                                Response.End();
                                return;
                            }
                        }
                    }
                } //end  foreach (string file in Request.Files.AllKeys)
            } //end if(Request.Files.Count > 0)
        } //end StampFileUpload
        #endregion
    } //end class
}//end namespace
