/*
 * Code-behind for a page with a form and a file upload control; the load handler is empty, so
 * nothing here reads the upload.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class UploadTest : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.FileUpload stamp;

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
